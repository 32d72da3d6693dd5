using System.ServiceModel;
using System.ServiceModel.Activation;
using LightClasses.Structuries;
using PrivaLio;
using TelraLia;

namespace WebServer
{
	/// <summary>
	/// The USB blocker's licence as the pages show it: the free (express) edition unless the full
	/// version is installed and its licence passes LicenseHelper's check.
	/// </summary>
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ServiceContract(Namespace = "")]
	public class LicenseService
	{
		[OperationContract]
		public License CurrentLicense()
		{
			UBAProduct product = new UBAProduct();
			bool fullVersion = AD_Utils.IsFullVersion(product.productcode, product.pathLicenseTargetHKLM);
			LicenseHelper helper = new LicenseHelper(product.productcode, product.productname, product.productshortcode, false, fullVersion, 4, 0);

			License license = new License();
			license.IsFreeVersion = !(fullVersion && helper.CheckLicense());
			license.IsEvaluationVersion = helper.IsEval();
			license.DaysLeft = helper.GetDaysLeft();
			return license;
		}
	}
}
