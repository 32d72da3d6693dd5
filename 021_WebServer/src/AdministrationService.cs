using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.Configuration;
using DBManager;

namespace WebServer
{
	/// <summary>
	/// The database settings of the administration console (001): checks and changes the
	/// connection through DBManager.DatabaseInstance and gives its current settings as defaults.
	/// </summary>
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ServiceContract(Namespace = "")]
	public class AdministrationService
	{
		static private readonly DatabaseInstance DBInstance = new DatabaseInstance();

		[OperationContract]
		public string ChangeDatabaseInstance(string server, string databaseName, string username, string password, bool integratedAuth)
		{
			using (HostingEnvironment.Impersonate())
			{
				return DBInstance.ChangeSettings(server, databaseName, username, password, integratedAuth);
			}
		}

		[OperationContract]
		public string CheckDatabase(string server, string databaseName, string username, string password, bool integratedAuth)
		{
			using (HostingEnvironment.Impersonate())
			{
				return DBInstance.CheckSettings(server, databaseName, username, password, integratedAuth);
			}
		}

		[OperationContract]
		public string Pinged(string server, string username, string password, bool integratedAuth)
		{
			using (HostingEnvironment.Impersonate())
			{
				return DBInstance.IsPinged(server, username, password, integratedAuth);
			}
		}

		[OperationContract]
		public string GetDefaultServer()
		{
			return DatabaseInstance.Server;
		}

		[OperationContract]
		public string GetDefaultDatabase()
		{
			return DatabaseInstance.DatabaseName;
		}

		[OperationContract]
		public string GetDefaultUsername()
		{
			return DatabaseInstance.Username;
		}

		[OperationContract]
		public string GetDefaultPassword()
		{
			return DatabaseInstance.Password;
		}

		[OperationContract]
		public bool GetDefaultUsingIntegratedAuth()
		{
			return DatabaseInstance.UseIntegratedAuthorisation;
		}

		/// <summary>
		/// Whether the console closes its window after the settings are saved (the web.config
		/// setting CloseAfterConfigure), rather than going on to the status list.
		/// </summary>
		[OperationContract]
		public bool CloseAfterConfigure()
		{
			return WebConfigurationManager.AppSettings["CloseAfterConfigure"] == "true";
		}
	}
}
