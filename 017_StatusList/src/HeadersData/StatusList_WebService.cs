namespace StatusList.HeadersData {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="HeadersData.HeadersData")]
    public interface HeadersData {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:HeadersData/GetStatusHeader", ReplyAction="urn:HeadersData/GetStatusHeaderResponse")]
        System.IAsyncResult BeginGetStatusHeader(System.AsyncCallback callback, object asyncState);
        
        string EndGetStatusHeader(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:HeadersData/GetNameHeader", ReplyAction="urn:HeadersData/GetNameHeaderResponse")]
        System.IAsyncResult BeginGetNameHeader(System.AsyncCallback callback, object asyncState);
        
        string EndGetNameHeader(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:HeadersData/GetHasBlockedDeviceHeader", ReplyAction="urn:HeadersData/GetHasBlockedDeviceHeaderResponse")]
        System.IAsyncResult BeginGetHasBlockedDeviceHeader(System.AsyncCallback callback, object asyncState);
        
        string EndGetHasBlockedDeviceHeader(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:HeadersData/GetRefreshButtonHeader", ReplyAction="urn:HeadersData/GetRefreshButtonHeaderResponse")]
        System.IAsyncResult BeginGetRefreshButtonHeader(System.AsyncCallback callback, object asyncState);
        
        string EndGetRefreshButtonHeader(System.IAsyncResult result);
    }
}


namespace StatusList.LicenseService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="LicenseService.LicenseService")]
    public interface LicenseService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:LicenseService/CurrentLicense", ReplyAction="urn:LicenseService/CurrentLicenseResponse")]
        System.IAsyncResult BeginCurrentLicense(System.AsyncCallback callback, object asyncState);
        
        LightClasses.Structuries.License EndCurrentLicense(System.IAsyncResult result);
    }
}


namespace StatusList.LogService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="LogService.LogService")]
    public interface LogService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:LogService/WriteLine", ReplyAction="urn:LogService/WriteLineResponse")]
        System.IAsyncResult BeginWriteLine(string str, System.AsyncCallback callback, object asyncState);
        
        void EndWriteLine(System.IAsyncResult result);
    }
}
