namespace AdministrationConsole.AdministrationService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="AdministrationService.AdministrationService")]
    public interface AdministrationService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/ChangeDatabaseInstance", ReplyAction="urn:AdministrationService/ChangeDatabaseInstanceResponse")]
        System.IAsyncResult BeginChangeDatabaseInstance(string server, string databaseName, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState);
        
        string EndChangeDatabaseInstance(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/CheckDatabase", ReplyAction="urn:AdministrationService/CheckDatabaseResponse")]
        System.IAsyncResult BeginCheckDatabase(string server, string databaseName, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState);
        
        string EndCheckDatabase(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/GetDefaultServer", ReplyAction="urn:AdministrationService/GetDefaultServerResponse")]
        System.IAsyncResult BeginGetDefaultServer(System.AsyncCallback callback, object asyncState);
        
        string EndGetDefaultServer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/GetDefaultDatabase", ReplyAction="urn:AdministrationService/GetDefaultDatabaseResponse")]
        System.IAsyncResult BeginGetDefaultDatabase(System.AsyncCallback callback, object asyncState);
        
        string EndGetDefaultDatabase(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/GetDefaultUsername", ReplyAction="urn:AdministrationService/GetDefaultUsernameResponse")]
        System.IAsyncResult BeginGetDefaultUsername(System.AsyncCallback callback, object asyncState);
        
        string EndGetDefaultUsername(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/GetDefaultPassword", ReplyAction="urn:AdministrationService/GetDefaultPasswordResponse")]
        System.IAsyncResult BeginGetDefaultPassword(System.AsyncCallback callback, object asyncState);
        
        string EndGetDefaultPassword(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/GetDefaultUsingIntegratedAuth", ReplyAction="urn:AdministrationService/GetDefaultUsingIntegratedAuthResponse")]
        System.IAsyncResult BeginGetDefaultUsingIntegratedAuth(System.AsyncCallback callback, object asyncState);
        
        bool EndGetDefaultUsingIntegratedAuth(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/Pinged", ReplyAction="urn:AdministrationService/PingedResponse")]
        System.IAsyncResult BeginPinged(string server, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState);
        
        string EndPinged(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:AdministrationService/CloseAfterConfigure", ReplyAction="urn:AdministrationService/CloseAfterConfigureResponse")]
        System.IAsyncResult BeginCloseAfterConfigure(System.AsyncCallback callback, object asyncState);
        
        bool EndCloseAfterConfigure(System.IAsyncResult result);
    }
}
