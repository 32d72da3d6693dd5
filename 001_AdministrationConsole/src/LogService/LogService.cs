namespace AdministrationConsole.LogService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="LogService.LogService")]
    public interface LogService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:LogService/WriteLine", ReplyAction="urn:LogService/WriteLineResponse")]
        System.IAsyncResult BeginWriteLine(string str, System.AsyncCallback callback, object asyncState);
        
        void EndWriteLine(System.IAsyncResult result);
    }
}
