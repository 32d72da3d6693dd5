// Client proxy of the LogService service, in the shape "Add Service Reference" generates for the pages.
namespace AdministrationConsole.LogService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class LogServiceClient : System.ServiceModel.ClientBase<LogService>, LogService {
        
        private BeginOperationDelegate onBeginWriteLineDelegate;
        
        private EndOperationDelegate onEndWriteLineDelegate;
        
        private System.Threading.SendOrPostCallback onWriteLineCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> WriteLineCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        public LogServiceClient() {
        }
        
        public LogServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult LogService.BeginWriteLine(string str, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginWriteLine(str, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void LogService.EndWriteLine(System.IAsyncResult result) {
            base.Channel.EndWriteLine(result);
        }
        
        private System.IAsyncResult OnBeginWriteLine(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string str = ((string)(inValues[0]));
            return ((LogService)(this)).BeginWriteLine(str, callback, asyncState);
        }
        
        private object[] OnEndWriteLine(System.IAsyncResult result) {
            ((LogService)(this)).EndWriteLine(result);
            return null;
        }
        
        private void OnWriteLineCompleted(object state) {
            if ((this.WriteLineCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.WriteLineCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void WriteLineAsync(string str) {
            this.WriteLineAsync(str, null);
        }
        
        public void WriteLineAsync(string str, object userState) {
            if ((this.onBeginWriteLineDelegate == null)) {
                this.onBeginWriteLineDelegate = new BeginOperationDelegate(this.OnBeginWriteLine);
            }
            if ((this.onEndWriteLineDelegate == null)) {
                this.onEndWriteLineDelegate = new EndOperationDelegate(this.OnEndWriteLine);
            }
            if ((this.onWriteLineCompletedDelegate == null)) {
                this.onWriteLineCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnWriteLineCompleted);
            }
            base.InvokeAsync(this.onBeginWriteLineDelegate, new object[] {
                        str}, this.onEndWriteLineDelegate, this.onWriteLineCompletedDelegate, userState);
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
        
        protected override LogService CreateChannel() {
            return new LogServiceClientChannel(this);
        }
        
        private class LogServiceClientChannel : ChannelBase<LogService>, LogService {
            
            public LogServiceClientChannel(System.ServiceModel.ClientBase<LogService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginWriteLine(string str, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = str;
                System.IAsyncResult _result = base.BeginInvoke("WriteLine", _args, callback, asyncState);
                return _result;
            }
            
            public void EndWriteLine(System.IAsyncResult result) {
                object[] _args = new object[0];
                base.EndInvoke("WriteLine", _args, result);
            }
            
        }
    }
}
