using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace WebServer
{
	/// <summary>
	/// Writes the pages' log lines to the web services' trace log (WebTraceListener).
	/// </summary>
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ServiceContract(Namespace = "")]
	public class LogService
	{
		static LogService()
		{
			WebTraceListener listener = new WebTraceListener();
		}

		[OperationContract]
		public void WriteLine(string str)
		{
			Trace.WriteLine(str);
		}
	}
}
