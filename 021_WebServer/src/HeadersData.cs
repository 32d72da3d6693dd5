using System.ServiceModel;
using System.ServiceModel.Activation;

namespace WebServer
{
	/// <summary>
	/// The column headers of the status list (017).
	/// </summary>
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ServiceContract(Namespace = "")]
	public class HeadersData
	{
		[OperationContract]
		public string GetStatusHeader()
		{
			return "Status";
		}

		[OperationContract]
		public string GetNameHeader()
		{
			return "Computer";
		}

		[OperationContract]
		public string GetHasBlockedDeviceHeader()
		{
			return "Blocked devices";
		}

		[OperationContract]
		public string GetRefreshButtonHeader()
		{
			return "Refresh";
		}
	}
}
