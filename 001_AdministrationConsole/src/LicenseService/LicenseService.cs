namespace AdministrationConsole.LicenseService {
    using LightClasses.Structuries;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="LicenseService.LicenseService")]
    public interface LicenseService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:LicenseService/CurrentLicense", ReplyAction="urn:LicenseService/CurrentLicenseResponse")]
        System.IAsyncResult BeginCurrentLicense(System.AsyncCallback callback, object asyncState);
        
        LightClasses.Structuries.License EndCurrentLicense(System.IAsyncResult result);
    }
}
