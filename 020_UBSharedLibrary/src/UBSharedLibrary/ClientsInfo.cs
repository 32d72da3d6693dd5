namespace UBSharedLibrary
{
	/// <summary>
	/// The domain, organisational units and computers that blocking applies to or leaves out.
	/// </summary>
	public class ClientsInfo
	{
		public string DomainName = string.Empty;
		public bool UseBlockOUs;
		public string BlockOUs = string.Empty;
		public bool UseExcludedComputer;
		public string ExclComps = string.Empty;
		public string ExclCompsNames = string.Empty;
	}
}
