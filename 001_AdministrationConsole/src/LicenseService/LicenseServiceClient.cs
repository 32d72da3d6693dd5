// Client proxy of the LicenseService service, in the shape "Add Service Reference" generates for the pages.
namespace AdministrationConsole.LicenseService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class LicenseServiceClient : System.ServiceModel.ClientBase<LicenseService>, LicenseService {
        
        private BeginOperationDelegate onBeginCurrentLicenseDelegate;
        
        private EndOperationDelegate onEndCurrentLicenseDelegate;
        
        private System.Threading.SendOrPostCallback onCurrentLicenseCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public event System.EventHandler<CurrentLicenseCompletedEventArgs> CurrentLicenseCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        public LicenseServiceClient() {
        }
        
        public LicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LicenseService.BeginCurrentLicense(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCurrentLicense(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LightClasses.Structuries.License LicenseService.EndCurrentLicense(System.IAsyncResult result) {
            return base.Channel.EndCurrentLicense(result);
        }
        
        private System.IAsyncResult OnBeginCurrentLicense(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((LicenseService)(this)).BeginCurrentLicense(callback, asyncState);
        }
        
        private object[] OnEndCurrentLicense(System.IAsyncResult result) {
            LightClasses.Structuries.License retVal = ((LicenseService)(this)).EndCurrentLicense(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCurrentLicenseCompleted(object state) {
            if ((this.CurrentLicenseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CurrentLicenseCompleted(this, new CurrentLicenseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CurrentLicenseAsync() {
            this.CurrentLicenseAsync(null);
        }
        
        public void CurrentLicenseAsync(object userState) {
            if ((this.onBeginCurrentLicenseDelegate == null)) {
                this.onBeginCurrentLicenseDelegate = new BeginOperationDelegate(this.OnBeginCurrentLicense);
            }
            if ((this.onEndCurrentLicenseDelegate == null)) {
                this.onEndCurrentLicenseDelegate = new EndOperationDelegate(this.OnEndCurrentLicense);
            }
            if ((this.onCurrentLicenseCompletedDelegate == null)) {
                this.onCurrentLicenseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCurrentLicenseCompleted);
            }
            base.InvokeAsync(this.onBeginCurrentLicenseDelegate, null, this.onEndCurrentLicenseDelegate, this.onCurrentLicenseCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
        }
        
        private object[] OnEndClose(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
            return null;
        }
        
        private void OnCloseCompleted(object state) {
            if ((this.CloseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAsync() {
            this.CloseAsync(null);
        }
        
        public void CloseAsync(object userState) {
            if ((this.onBeginCloseDelegate == null)) {
                this.onBeginCloseDelegate = new BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override LicenseService CreateChannel() {
            return new LicenseServiceClientChannel(this);
        }
        
        private class LicenseServiceClientChannel : ChannelBase<LicenseService>, LicenseService {
            
            public LicenseServiceClientChannel(System.ServiceModel.ClientBase<LicenseService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginCurrentLicense(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("CurrentLicense", _args, callback, asyncState);
                return _result;
            }
            
            public LightClasses.Structuries.License EndCurrentLicense(System.IAsyncResult result) {
                object[] _args = new object[0];
                LightClasses.Structuries.License _result = ((LightClasses.Structuries.License)(base.EndInvoke("CurrentLicense", _args, result)));
                return _result;
            }
            
        }
    }
}
