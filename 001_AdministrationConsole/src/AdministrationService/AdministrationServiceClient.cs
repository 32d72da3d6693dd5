namespace AdministrationConsole.AdministrationService {
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AdministrationServiceClient : System.ServiceModel.ClientBase<AdministrationService>, AdministrationService {
        
        private BeginOperationDelegate onBeginChangeDatabaseInstanceDelegate;
        
        private EndOperationDelegate onEndChangeDatabaseInstanceDelegate;
        
        private System.Threading.SendOrPostCallback onChangeDatabaseInstanceCompletedDelegate;
        
        private BeginOperationDelegate onBeginCheckDatabaseDelegate;
        
        private EndOperationDelegate onEndCheckDatabaseDelegate;
        
        private System.Threading.SendOrPostCallback onCheckDatabaseCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetDefaultServerDelegate;
        
        private EndOperationDelegate onEndGetDefaultServerDelegate;
        
        private System.Threading.SendOrPostCallback onGetDefaultServerCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetDefaultDatabaseDelegate;
        
        private EndOperationDelegate onEndGetDefaultDatabaseDelegate;
        
        private System.Threading.SendOrPostCallback onGetDefaultDatabaseCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetDefaultUsernameDelegate;
        
        private EndOperationDelegate onEndGetDefaultUsernameDelegate;
        
        private System.Threading.SendOrPostCallback onGetDefaultUsernameCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetDefaultPasswordDelegate;
        
        private EndOperationDelegate onEndGetDefaultPasswordDelegate;
        
        private System.Threading.SendOrPostCallback onGetDefaultPasswordCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetDefaultUsingIntegratedAuthDelegate;
        
        private EndOperationDelegate onEndGetDefaultUsingIntegratedAuthDelegate;
        
        private System.Threading.SendOrPostCallback onGetDefaultUsingIntegratedAuthCompletedDelegate;
        
        private BeginOperationDelegate onBeginPingedDelegate;
        
        private EndOperationDelegate onEndPingedDelegate;
        
        private System.Threading.SendOrPostCallback onPingedCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseAfterConfigureDelegate;
        
        private EndOperationDelegate onEndCloseAfterConfigureDelegate;
        
        private System.Threading.SendOrPostCallback onCloseAfterConfigureCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public AdministrationServiceClient() {
        }
        
        public AdministrationServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AdministrationServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdministrationServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdministrationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Net.CookieContainer CookieContainer {
            get {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    return httpCookieContainerManager.CookieContainer;
                }
                else {
                    return null;
                }
            }
            set {
                System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
                if ((httpCookieContainerManager != null)) {
                    httpCookieContainerManager.CookieContainer = value;
                }
                else {
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an " +
                            "HttpCookieContainerBindingElement.");
                }
            }
        }
        
        public event System.EventHandler<ChangeDatabaseInstanceCompletedEventArgs> ChangeDatabaseInstanceCompleted;
        
        public event System.EventHandler<CheckDatabaseCompletedEventArgs> CheckDatabaseCompleted;
        
        public event System.EventHandler<GetDefaultServerCompletedEventArgs> GetDefaultServerCompleted;
        
        public event System.EventHandler<GetDefaultDatabaseCompletedEventArgs> GetDefaultDatabaseCompleted;
        
        public event System.EventHandler<GetDefaultUsernameCompletedEventArgs> GetDefaultUsernameCompleted;
        
        public event System.EventHandler<GetDefaultPasswordCompletedEventArgs> GetDefaultPasswordCompleted;
        
        public event System.EventHandler<GetDefaultUsingIntegratedAuthCompletedEventArgs> GetDefaultUsingIntegratedAuthCompleted;
        
        public event System.EventHandler<PingedCompletedEventArgs> PingedCompleted;
        
        public event System.EventHandler<CloseAfterConfigureCompletedEventArgs> CloseAfterConfigureCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginChangeDatabaseInstance(string server, string databaseName, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginChangeDatabaseInstance(server, databaseName, username, password, integratedAuth, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndChangeDatabaseInstance(System.IAsyncResult result) {
            return base.Channel.EndChangeDatabaseInstance(result);
        }
        
        private System.IAsyncResult OnBeginChangeDatabaseInstance(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string server = ((string)(inValues[0]));
            string databaseName = ((string)(inValues[1]));
            string username = ((string)(inValues[2]));
            string password = ((string)(inValues[3]));
            bool integratedAuth = ((bool)(inValues[4]));
            return ((AdministrationService)(this)).BeginChangeDatabaseInstance(server, databaseName, username, password, integratedAuth, callback, asyncState);
        }
        
        private object[] OnEndChangeDatabaseInstance(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndChangeDatabaseInstance(result);
            return new object[] {
                    retVal};
        }
        
        private void OnChangeDatabaseInstanceCompleted(object state) {
            if ((this.ChangeDatabaseInstanceCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.ChangeDatabaseInstanceCompleted(this, new ChangeDatabaseInstanceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ChangeDatabaseInstanceAsync(string server, string databaseName, string username, string password, bool integratedAuth) {
            this.ChangeDatabaseInstanceAsync(server, databaseName, username, password, integratedAuth, null);
        }
        
        public void ChangeDatabaseInstanceAsync(string server, string databaseName, string username, string password, bool integratedAuth, object userState) {
            if ((this.onBeginChangeDatabaseInstanceDelegate == null)) {
                this.onBeginChangeDatabaseInstanceDelegate = new BeginOperationDelegate(this.OnBeginChangeDatabaseInstance);
            }
            if ((this.onEndChangeDatabaseInstanceDelegate == null)) {
                this.onEndChangeDatabaseInstanceDelegate = new EndOperationDelegate(this.OnEndChangeDatabaseInstance);
            }
            if ((this.onChangeDatabaseInstanceCompletedDelegate == null)) {
                this.onChangeDatabaseInstanceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnChangeDatabaseInstanceCompleted);
            }
            base.InvokeAsync(this.onBeginChangeDatabaseInstanceDelegate, new object[] {
                        server,
                        databaseName,
                        username,
                        password,
                        integratedAuth}, this.onEndChangeDatabaseInstanceDelegate, this.onChangeDatabaseInstanceCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginCheckDatabase(string server, string databaseName, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCheckDatabase(server, databaseName, username, password, integratedAuth, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndCheckDatabase(System.IAsyncResult result) {
            return base.Channel.EndCheckDatabase(result);
        }
        
        private System.IAsyncResult OnBeginCheckDatabase(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string server = ((string)(inValues[0]));
            string databaseName = ((string)(inValues[1]));
            string username = ((string)(inValues[2]));
            string password = ((string)(inValues[3]));
            bool integratedAuth = ((bool)(inValues[4]));
            return ((AdministrationService)(this)).BeginCheckDatabase(server, databaseName, username, password, integratedAuth, callback, asyncState);
        }
        
        private object[] OnEndCheckDatabase(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndCheckDatabase(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCheckDatabaseCompleted(object state) {
            if ((this.CheckDatabaseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CheckDatabaseCompleted(this, new CheckDatabaseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CheckDatabaseAsync(string server, string databaseName, string username, string password, bool integratedAuth) {
            this.CheckDatabaseAsync(server, databaseName, username, password, integratedAuth, null);
        }
        
        public void CheckDatabaseAsync(string server, string databaseName, string username, string password, bool integratedAuth, object userState) {
            if ((this.onBeginCheckDatabaseDelegate == null)) {
                this.onBeginCheckDatabaseDelegate = new BeginOperationDelegate(this.OnBeginCheckDatabase);
            }
            if ((this.onEndCheckDatabaseDelegate == null)) {
                this.onEndCheckDatabaseDelegate = new EndOperationDelegate(this.OnEndCheckDatabase);
            }
            if ((this.onCheckDatabaseCompletedDelegate == null)) {
                this.onCheckDatabaseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCheckDatabaseCompleted);
            }
            base.InvokeAsync(this.onBeginCheckDatabaseDelegate, new object[] {
                        server,
                        databaseName,
                        username,
                        password,
                        integratedAuth}, this.onEndCheckDatabaseDelegate, this.onCheckDatabaseCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginGetDefaultServer(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDefaultServer(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndGetDefaultServer(System.IAsyncResult result) {
            return base.Channel.EndGetDefaultServer(result);
        }
        
        private System.IAsyncResult OnBeginGetDefaultServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((AdministrationService)(this)).BeginGetDefaultServer(callback, asyncState);
        }
        
        private object[] OnEndGetDefaultServer(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndGetDefaultServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDefaultServerCompleted(object state) {
            if ((this.GetDefaultServerCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDefaultServerCompleted(this, new GetDefaultServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDefaultServerAsync() {
            this.GetDefaultServerAsync(null);
        }
        
        public void GetDefaultServerAsync(object userState) {
            if ((this.onBeginGetDefaultServerDelegate == null)) {
                this.onBeginGetDefaultServerDelegate = new BeginOperationDelegate(this.OnBeginGetDefaultServer);
            }
            if ((this.onEndGetDefaultServerDelegate == null)) {
                this.onEndGetDefaultServerDelegate = new EndOperationDelegate(this.OnEndGetDefaultServer);
            }
            if ((this.onGetDefaultServerCompletedDelegate == null)) {
                this.onGetDefaultServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDefaultServerCompleted);
            }
            base.InvokeAsync(this.onBeginGetDefaultServerDelegate, null, this.onEndGetDefaultServerDelegate, this.onGetDefaultServerCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginGetDefaultDatabase(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDefaultDatabase(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndGetDefaultDatabase(System.IAsyncResult result) {
            return base.Channel.EndGetDefaultDatabase(result);
        }
        
        private System.IAsyncResult OnBeginGetDefaultDatabase(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((AdministrationService)(this)).BeginGetDefaultDatabase(callback, asyncState);
        }
        
        private object[] OnEndGetDefaultDatabase(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndGetDefaultDatabase(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDefaultDatabaseCompleted(object state) {
            if ((this.GetDefaultDatabaseCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDefaultDatabaseCompleted(this, new GetDefaultDatabaseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDefaultDatabaseAsync() {
            this.GetDefaultDatabaseAsync(null);
        }
        
        public void GetDefaultDatabaseAsync(object userState) {
            if ((this.onBeginGetDefaultDatabaseDelegate == null)) {
                this.onBeginGetDefaultDatabaseDelegate = new BeginOperationDelegate(this.OnBeginGetDefaultDatabase);
            }
            if ((this.onEndGetDefaultDatabaseDelegate == null)) {
                this.onEndGetDefaultDatabaseDelegate = new EndOperationDelegate(this.OnEndGetDefaultDatabase);
            }
            if ((this.onGetDefaultDatabaseCompletedDelegate == null)) {
                this.onGetDefaultDatabaseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDefaultDatabaseCompleted);
            }
            base.InvokeAsync(this.onBeginGetDefaultDatabaseDelegate, null, this.onEndGetDefaultDatabaseDelegate, this.onGetDefaultDatabaseCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginGetDefaultUsername(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDefaultUsername(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndGetDefaultUsername(System.IAsyncResult result) {
            return base.Channel.EndGetDefaultUsername(result);
        }
        
        private System.IAsyncResult OnBeginGetDefaultUsername(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((AdministrationService)(this)).BeginGetDefaultUsername(callback, asyncState);
        }
        
        private object[] OnEndGetDefaultUsername(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndGetDefaultUsername(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDefaultUsernameCompleted(object state) {
            if ((this.GetDefaultUsernameCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDefaultUsernameCompleted(this, new GetDefaultUsernameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDefaultUsernameAsync() {
            this.GetDefaultUsernameAsync(null);
        }
        
        public void GetDefaultUsernameAsync(object userState) {
            if ((this.onBeginGetDefaultUsernameDelegate == null)) {
                this.onBeginGetDefaultUsernameDelegate = new BeginOperationDelegate(this.OnBeginGetDefaultUsername);
            }
            if ((this.onEndGetDefaultUsernameDelegate == null)) {
                this.onEndGetDefaultUsernameDelegate = new EndOperationDelegate(this.OnEndGetDefaultUsername);
            }
            if ((this.onGetDefaultUsernameCompletedDelegate == null)) {
                this.onGetDefaultUsernameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDefaultUsernameCompleted);
            }
            base.InvokeAsync(this.onBeginGetDefaultUsernameDelegate, null, this.onEndGetDefaultUsernameDelegate, this.onGetDefaultUsernameCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginGetDefaultPassword(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDefaultPassword(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndGetDefaultPassword(System.IAsyncResult result) {
            return base.Channel.EndGetDefaultPassword(result);
        }
        
        private System.IAsyncResult OnBeginGetDefaultPassword(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((AdministrationService)(this)).BeginGetDefaultPassword(callback, asyncState);
        }
        
        private object[] OnEndGetDefaultPassword(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndGetDefaultPassword(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDefaultPasswordCompleted(object state) {
            if ((this.GetDefaultPasswordCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDefaultPasswordCompleted(this, new GetDefaultPasswordCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDefaultPasswordAsync() {
            this.GetDefaultPasswordAsync(null);
        }
        
        public void GetDefaultPasswordAsync(object userState) {
            if ((this.onBeginGetDefaultPasswordDelegate == null)) {
                this.onBeginGetDefaultPasswordDelegate = new BeginOperationDelegate(this.OnBeginGetDefaultPassword);
            }
            if ((this.onEndGetDefaultPasswordDelegate == null)) {
                this.onEndGetDefaultPasswordDelegate = new EndOperationDelegate(this.OnEndGetDefaultPassword);
            }
            if ((this.onGetDefaultPasswordCompletedDelegate == null)) {
                this.onGetDefaultPasswordCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDefaultPasswordCompleted);
            }
            base.InvokeAsync(this.onBeginGetDefaultPasswordDelegate, null, this.onEndGetDefaultPasswordDelegate, this.onGetDefaultPasswordCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginGetDefaultUsingIntegratedAuth(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDefaultUsingIntegratedAuth(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool AdministrationService.EndGetDefaultUsingIntegratedAuth(System.IAsyncResult result) {
            return base.Channel.EndGetDefaultUsingIntegratedAuth(result);
        }
        
        private System.IAsyncResult OnBeginGetDefaultUsingIntegratedAuth(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((AdministrationService)(this)).BeginGetDefaultUsingIntegratedAuth(callback, asyncState);
        }
        
        private object[] OnEndGetDefaultUsingIntegratedAuth(System.IAsyncResult result) {
            bool retVal = ((AdministrationService)(this)).EndGetDefaultUsingIntegratedAuth(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDefaultUsingIntegratedAuthCompleted(object state) {
            if ((this.GetDefaultUsingIntegratedAuthCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDefaultUsingIntegratedAuthCompleted(this, new GetDefaultUsingIntegratedAuthCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDefaultUsingIntegratedAuthAsync() {
            this.GetDefaultUsingIntegratedAuthAsync(null);
        }
        
        public void GetDefaultUsingIntegratedAuthAsync(object userState) {
            if ((this.onBeginGetDefaultUsingIntegratedAuthDelegate == null)) {
                this.onBeginGetDefaultUsingIntegratedAuthDelegate = new BeginOperationDelegate(this.OnBeginGetDefaultUsingIntegratedAuth);
            }
            if ((this.onEndGetDefaultUsingIntegratedAuthDelegate == null)) {
                this.onEndGetDefaultUsingIntegratedAuthDelegate = new EndOperationDelegate(this.OnEndGetDefaultUsingIntegratedAuth);
            }
            if ((this.onGetDefaultUsingIntegratedAuthCompletedDelegate == null)) {
                this.onGetDefaultUsingIntegratedAuthCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDefaultUsingIntegratedAuthCompleted);
            }
            base.InvokeAsync(this.onBeginGetDefaultUsingIntegratedAuthDelegate, null, this.onEndGetDefaultUsingIntegratedAuthDelegate, this.onGetDefaultUsingIntegratedAuthCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginPinged(string server, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginPinged(server, username, password, integratedAuth, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string AdministrationService.EndPinged(System.IAsyncResult result) {
            return base.Channel.EndPinged(result);
        }
        
        private System.IAsyncResult OnBeginPinged(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string server = ((string)(inValues[0]));
            string username = ((string)(inValues[1]));
            string password = ((string)(inValues[2]));
            bool integratedAuth = ((bool)(inValues[3]));
            return ((AdministrationService)(this)).BeginPinged(server, username, password, integratedAuth, callback, asyncState);
        }
        
        private object[] OnEndPinged(System.IAsyncResult result) {
            string retVal = ((AdministrationService)(this)).EndPinged(result);
            return new object[] {
                    retVal};
        }
        
        private void OnPingedCompleted(object state) {
            if ((this.PingedCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.PingedCompleted(this, new PingedCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void PingedAsync(string server, string username, string password, bool integratedAuth) {
            this.PingedAsync(server, username, password, integratedAuth, null);
        }
        
        public void PingedAsync(string server, string username, string password, bool integratedAuth, object userState) {
            if ((this.onBeginPingedDelegate == null)) {
                this.onBeginPingedDelegate = new BeginOperationDelegate(this.OnBeginPinged);
            }
            if ((this.onEndPingedDelegate == null)) {
                this.onEndPingedDelegate = new EndOperationDelegate(this.OnEndPinged);
            }
            if ((this.onPingedCompletedDelegate == null)) {
                this.onPingedCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnPingedCompleted);
            }
            base.InvokeAsync(this.onBeginPingedDelegate, new object[] {
                        server,
                        username,
                        password,
                        integratedAuth}, this.onEndPingedDelegate, this.onPingedCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult AdministrationService.BeginCloseAfterConfigure(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCloseAfterConfigure(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool AdministrationService.EndCloseAfterConfigure(System.IAsyncResult result) {
            return base.Channel.EndCloseAfterConfigure(result);
        }
        
        private System.IAsyncResult OnBeginCloseAfterConfigure(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((AdministrationService)(this)).BeginCloseAfterConfigure(callback, asyncState);
        }
        
        private object[] OnEndCloseAfterConfigure(System.IAsyncResult result) {
            bool retVal = ((AdministrationService)(this)).EndCloseAfterConfigure(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCloseAfterConfigureCompleted(object state) {
            if ((this.CloseAfterConfigureCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CloseAfterConfigureCompleted(this, new CloseAfterConfigureCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CloseAfterConfigureAsync() {
            this.CloseAfterConfigureAsync(null);
        }
        
        public void CloseAfterConfigureAsync(object userState) {
            if ((this.onBeginCloseAfterConfigureDelegate == null)) {
                this.onBeginCloseAfterConfigureDelegate = new BeginOperationDelegate(this.OnBeginCloseAfterConfigure);
            }
            if ((this.onEndCloseAfterConfigureDelegate == null)) {
                this.onEndCloseAfterConfigureDelegate = new EndOperationDelegate(this.OnEndCloseAfterConfigure);
            }
            if ((this.onCloseAfterConfigureCompletedDelegate == null)) {
                this.onCloseAfterConfigureCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseAfterConfigureCompleted);
            }
            base.InvokeAsync(this.onBeginCloseAfterConfigureDelegate, null, this.onEndCloseAfterConfigureDelegate, this.onCloseAfterConfigureCompletedDelegate, userState);
        }
        
        private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
        }
        
        private object[] OnEndOpen(System.IAsyncResult result) {
            ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
            return null;
        }
        
        private void OnOpenCompleted(object state) {
            if ((this.OpenCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void OpenAsync() {
            this.OpenAsync(null);
        }
        
        public void OpenAsync(object userState) {
            if ((this.onBeginOpenDelegate == null)) {
                this.onBeginOpenDelegate = new BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new EndOperationDelegate(this.OnEndOpen);
            }
            if ((this.onOpenCompletedDelegate == null)) {
                this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
            }
            base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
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
        
        protected override AdministrationService CreateChannel() {
            return new AdministrationServiceClientChannel(this);
        }
        
        private class AdministrationServiceClientChannel : ChannelBase<AdministrationService>, AdministrationService {
            
            public AdministrationServiceClientChannel(System.ServiceModel.ClientBase<AdministrationService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginChangeDatabaseInstance(string server, string databaseName, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[5];
                _args[0] = server;
                _args[1] = databaseName;
                _args[2] = username;
                _args[3] = password;
                _args[4] = integratedAuth;
                System.IAsyncResult _result = base.BeginInvoke("ChangeDatabaseInstance", _args, callback, asyncState);
                return _result;
            }
            
            public string EndChangeDatabaseInstance(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("ChangeDatabaseInstance", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCheckDatabase(string server, string databaseName, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[5];
                _args[0] = server;
                _args[1] = databaseName;
                _args[2] = username;
                _args[3] = password;
                _args[4] = integratedAuth;
                System.IAsyncResult _result = base.BeginInvoke("CheckDatabase", _args, callback, asyncState);
                return _result;
            }
            
            public string EndCheckDatabase(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("CheckDatabase", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDefaultServer(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetDefaultServer", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetDefaultServer(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetDefaultServer", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDefaultDatabase(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetDefaultDatabase", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetDefaultDatabase(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetDefaultDatabase", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDefaultUsername(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetDefaultUsername", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetDefaultUsername(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetDefaultUsername", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDefaultPassword(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetDefaultPassword", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetDefaultPassword(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetDefaultPassword", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetDefaultUsingIntegratedAuth(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetDefaultUsingIntegratedAuth", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndGetDefaultUsingIntegratedAuth(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("GetDefaultUsingIntegratedAuth", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginPinged(string server, string username, string password, bool integratedAuth, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[4];
                _args[0] = server;
                _args[1] = username;
                _args[2] = password;
                _args[3] = integratedAuth;
                System.IAsyncResult _result = base.BeginInvoke("Pinged", _args, callback, asyncState);
                return _result;
            }
            
            public string EndPinged(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("Pinged", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginCloseAfterConfigure(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("CloseAfterConfigure", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndCloseAfterConfigure(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("CloseAfterConfigure", _args, result)));
                return _result;
            }
        }
    }
}
