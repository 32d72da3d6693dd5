// Client proxy of the HeadersData service, in the shape "Add Service Reference" generates for the pages.
namespace StatusList.HeadersData {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class HeadersDataClient : System.ServiceModel.ClientBase<HeadersData>, HeadersData {
        
        private BeginOperationDelegate onBeginGetStatusHeaderDelegate;
        
        private EndOperationDelegate onEndGetStatusHeaderDelegate;
        
        private System.Threading.SendOrPostCallback onGetStatusHeaderCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetNameHeaderDelegate;
        
        private EndOperationDelegate onEndGetNameHeaderDelegate;
        
        private System.Threading.SendOrPostCallback onGetNameHeaderCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetHasBlockedDeviceHeaderDelegate;
        
        private EndOperationDelegate onEndGetHasBlockedDeviceHeaderDelegate;
        
        private System.Threading.SendOrPostCallback onGetHasBlockedDeviceHeaderCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetRefreshButtonHeaderDelegate;
        
        private EndOperationDelegate onEndGetRefreshButtonHeaderDelegate;
        
        private System.Threading.SendOrPostCallback onGetRefreshButtonHeaderCompletedDelegate;
        
        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public event System.EventHandler<GetStatusHeaderCompletedEventArgs> GetStatusHeaderCompleted;
        
        public event System.EventHandler<GetNameHeaderCompletedEventArgs> GetNameHeaderCompleted;
        
        public event System.EventHandler<GetHasBlockedDeviceHeaderCompletedEventArgs> GetHasBlockedDeviceHeaderCompleted;
        
        public event System.EventHandler<GetRefreshButtonHeaderCompletedEventArgs> GetRefreshButtonHeaderCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        public HeadersDataClient() {
        }
        
        public HeadersDataClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult HeadersData.BeginGetStatusHeader(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetStatusHeader(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string HeadersData.EndGetStatusHeader(System.IAsyncResult result) {
            return base.Channel.EndGetStatusHeader(result);
        }
        
        private System.IAsyncResult OnBeginGetStatusHeader(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((HeadersData)(this)).BeginGetStatusHeader(callback, asyncState);
        }
        
        private object[] OnEndGetStatusHeader(System.IAsyncResult result) {
            string retVal = ((HeadersData)(this)).EndGetStatusHeader(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetStatusHeaderCompleted(object state) {
            if ((this.GetStatusHeaderCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetStatusHeaderCompleted(this, new GetStatusHeaderCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetStatusHeaderAsync() {
            this.GetStatusHeaderAsync(null);
        }
        
        public void GetStatusHeaderAsync(object userState) {
            if ((this.onBeginGetStatusHeaderDelegate == null)) {
                this.onBeginGetStatusHeaderDelegate = new BeginOperationDelegate(this.OnBeginGetStatusHeader);
            }
            if ((this.onEndGetStatusHeaderDelegate == null)) {
                this.onEndGetStatusHeaderDelegate = new EndOperationDelegate(this.OnEndGetStatusHeader);
            }
            if ((this.onGetStatusHeaderCompletedDelegate == null)) {
                this.onGetStatusHeaderCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetStatusHeaderCompleted);
            }
            base.InvokeAsync(this.onBeginGetStatusHeaderDelegate, null, this.onEndGetStatusHeaderDelegate, this.onGetStatusHeaderCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult HeadersData.BeginGetNameHeader(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetNameHeader(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string HeadersData.EndGetNameHeader(System.IAsyncResult result) {
            return base.Channel.EndGetNameHeader(result);
        }
        
        private System.IAsyncResult OnBeginGetNameHeader(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((HeadersData)(this)).BeginGetNameHeader(callback, asyncState);
        }
        
        private object[] OnEndGetNameHeader(System.IAsyncResult result) {
            string retVal = ((HeadersData)(this)).EndGetNameHeader(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetNameHeaderCompleted(object state) {
            if ((this.GetNameHeaderCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetNameHeaderCompleted(this, new GetNameHeaderCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetNameHeaderAsync() {
            this.GetNameHeaderAsync(null);
        }
        
        public void GetNameHeaderAsync(object userState) {
            if ((this.onBeginGetNameHeaderDelegate == null)) {
                this.onBeginGetNameHeaderDelegate = new BeginOperationDelegate(this.OnBeginGetNameHeader);
            }
            if ((this.onEndGetNameHeaderDelegate == null)) {
                this.onEndGetNameHeaderDelegate = new EndOperationDelegate(this.OnEndGetNameHeader);
            }
            if ((this.onGetNameHeaderCompletedDelegate == null)) {
                this.onGetNameHeaderCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetNameHeaderCompleted);
            }
            base.InvokeAsync(this.onBeginGetNameHeaderDelegate, null, this.onEndGetNameHeaderDelegate, this.onGetNameHeaderCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult HeadersData.BeginGetHasBlockedDeviceHeader(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetHasBlockedDeviceHeader(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string HeadersData.EndGetHasBlockedDeviceHeader(System.IAsyncResult result) {
            return base.Channel.EndGetHasBlockedDeviceHeader(result);
        }
        
        private System.IAsyncResult OnBeginGetHasBlockedDeviceHeader(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((HeadersData)(this)).BeginGetHasBlockedDeviceHeader(callback, asyncState);
        }
        
        private object[] OnEndGetHasBlockedDeviceHeader(System.IAsyncResult result) {
            string retVal = ((HeadersData)(this)).EndGetHasBlockedDeviceHeader(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetHasBlockedDeviceHeaderCompleted(object state) {
            if ((this.GetHasBlockedDeviceHeaderCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetHasBlockedDeviceHeaderCompleted(this, new GetHasBlockedDeviceHeaderCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetHasBlockedDeviceHeaderAsync() {
            this.GetHasBlockedDeviceHeaderAsync(null);
        }
        
        public void GetHasBlockedDeviceHeaderAsync(object userState) {
            if ((this.onBeginGetHasBlockedDeviceHeaderDelegate == null)) {
                this.onBeginGetHasBlockedDeviceHeaderDelegate = new BeginOperationDelegate(this.OnBeginGetHasBlockedDeviceHeader);
            }
            if ((this.onEndGetHasBlockedDeviceHeaderDelegate == null)) {
                this.onEndGetHasBlockedDeviceHeaderDelegate = new EndOperationDelegate(this.OnEndGetHasBlockedDeviceHeader);
            }
            if ((this.onGetHasBlockedDeviceHeaderCompletedDelegate == null)) {
                this.onGetHasBlockedDeviceHeaderCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetHasBlockedDeviceHeaderCompleted);
            }
            base.InvokeAsync(this.onBeginGetHasBlockedDeviceHeaderDelegate, null, this.onEndGetHasBlockedDeviceHeaderDelegate, this.onGetHasBlockedDeviceHeaderCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult HeadersData.BeginGetRefreshButtonHeader(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetRefreshButtonHeader(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        string HeadersData.EndGetRefreshButtonHeader(System.IAsyncResult result) {
            return base.Channel.EndGetRefreshButtonHeader(result);
        }
        
        private System.IAsyncResult OnBeginGetRefreshButtonHeader(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((HeadersData)(this)).BeginGetRefreshButtonHeader(callback, asyncState);
        }
        
        private object[] OnEndGetRefreshButtonHeader(System.IAsyncResult result) {
            string retVal = ((HeadersData)(this)).EndGetRefreshButtonHeader(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetRefreshButtonHeaderCompleted(object state) {
            if ((this.GetRefreshButtonHeaderCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetRefreshButtonHeaderCompleted(this, new GetRefreshButtonHeaderCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetRefreshButtonHeaderAsync() {
            this.GetRefreshButtonHeaderAsync(null);
        }
        
        public void GetRefreshButtonHeaderAsync(object userState) {
            if ((this.onBeginGetRefreshButtonHeaderDelegate == null)) {
                this.onBeginGetRefreshButtonHeaderDelegate = new BeginOperationDelegate(this.OnBeginGetRefreshButtonHeader);
            }
            if ((this.onEndGetRefreshButtonHeaderDelegate == null)) {
                this.onEndGetRefreshButtonHeaderDelegate = new EndOperationDelegate(this.OnEndGetRefreshButtonHeader);
            }
            if ((this.onGetRefreshButtonHeaderCompletedDelegate == null)) {
                this.onGetRefreshButtonHeaderCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetRefreshButtonHeaderCompleted);
            }
            base.InvokeAsync(this.onBeginGetRefreshButtonHeaderDelegate, null, this.onEndGetRefreshButtonHeaderDelegate, this.onGetRefreshButtonHeaderCompletedDelegate, userState);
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
        
        protected override HeadersData CreateChannel() {
            return new HeadersDataClientChannel(this);
        }
        
        private class HeadersDataClientChannel : ChannelBase<HeadersData>, HeadersData {
            
            public HeadersDataClientChannel(System.ServiceModel.ClientBase<HeadersData> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetStatusHeader(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetStatusHeader", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetStatusHeader(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetStatusHeader", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetNameHeader(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetNameHeader", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetNameHeader(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetNameHeader", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetHasBlockedDeviceHeader(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetHasBlockedDeviceHeader", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetHasBlockedDeviceHeader(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetHasBlockedDeviceHeader", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetRefreshButtonHeader(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("GetRefreshButtonHeader", _args, callback, asyncState);
                return _result;
            }
            
            public string EndGetRefreshButtonHeader(System.IAsyncResult result) {
                object[] _args = new object[0];
                string _result = ((string)(base.EndInvoke("GetRefreshButtonHeader", _args, result)));
                return _result;
            }
            
        }
    }
}
