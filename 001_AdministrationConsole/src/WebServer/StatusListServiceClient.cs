namespace AdministrationConsole.WebServer {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class StatusListServiceClient : System.ServiceModel.ClientBase<StatusListService>, StatusListService {
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginGetElementsDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndGetElementsDelegate;
        
        private System.Threading.SendOrPostCallback onGetElementsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginGetElementDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndGetElementDelegate;
        
        private System.Threading.SendOrPostCallback onGetElementCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginRefreshElementsDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndRefreshElementsDelegate;
        
        private System.Threading.SendOrPostCallback onRefreshElementsCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginRefreshSingleDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndRefreshSingleDelegate;
        
        private System.Threading.SendOrPostCallback onRefreshSingleCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginAddNewComputersDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndAddNewComputersDelegate;
        
        private System.Threading.SendOrPostCallback onAddNewComputersCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginRefreshAllDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndRefreshAllDelegate;
        
        private System.Threading.SendOrPostCallback onRefreshAllCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginRowsCountDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndRowsCountDelegate;
        
        private System.Threading.SendOrPostCallback onRowsCountCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginOpenDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate onBeginCloseDelegate;
        
        private System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;

        public event System.EventHandler<GetElementsCompletedEventArgs> GetElementsCompleted;

        public event System.EventHandler<GetElementCompletedEventArgs> GetElementCompleted;

        public event System.EventHandler<RefreshElementsCompletedEventArgs> RefreshElementsCompleted;

        public event System.EventHandler<RefreshSingleCompletedEventArgs> RefreshSingleCompleted;

        public event System.EventHandler<AddNewComputersCompletedEventArgs> AddNewComputersCompleted;

        public event System.EventHandler<RefreshAllCompletedEventArgs> RefreshAllCompleted;

        public event System.EventHandler<RowsCountCompletedEventArgs> RowsCountCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        public StatusListServiceClient() {
        }
        
        public StatusListServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public StatusListServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public StatusListServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public StatusListServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
                    throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an HttpCo" +
                            "okieContainerBindingElement.");
                }
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginGetElements(int pageNo, int pageCount, System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn> orders, string searchString, LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetElements(pageNo, pageCount, orders, searchString, state, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass> StatusListService.EndGetElements(System.IAsyncResult result) {
            return base.Channel.EndGetElements(result);
        }
        
        private System.IAsyncResult OnBeginGetElements(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int pageNo = ((int)(inValues[0]));
            int pageCount = ((int)(inValues[1]));
            System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn> orders = ((System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn>)(inValues[2]));
            string searchString = ((string)(inValues[3]));
            LightClasses.GridDataClass.State state = ((LightClasses.GridDataClass.State)(inValues[4]));
            return ((StatusListService)(this)).BeginGetElements(pageNo, pageCount, orders, searchString, state, callback, asyncState);
        }
        
        private object[] OnEndGetElements(System.IAsyncResult result) {
            System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass> retVal = ((StatusListService)(this)).EndGetElements(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetElementsCompleted(object state) {
            if ((this.GetElementsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetElementsCompleted(this, new GetElementsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetElementsAsync(int pageNo, int pageCount, System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn> orders, string searchString, LightClasses.GridDataClass.State state) {
            this.GetElementsAsync(pageNo, pageCount, orders, searchString, state, null);
        }
        
        public void GetElementsAsync(int pageNo, int pageCount, System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn> orders, string searchString, LightClasses.GridDataClass.State state, object userState) {
            if ((this.onBeginGetElementsDelegate == null)) {
                this.onBeginGetElementsDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginGetElements);
            }
            if ((this.onEndGetElementsDelegate == null)) {
                this.onEndGetElementsDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndGetElements);
            }
            if ((this.onGetElementsCompletedDelegate == null)) {
                this.onGetElementsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetElementsCompleted);
            }
            base.InvokeAsync(this.onBeginGetElementsDelegate, new object[] {
                        pageNo,
                        pageCount,
                        orders,
                        searchString,
                        state}, this.onEndGetElementsDelegate, this.onGetElementsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginGetElement(int id, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetElement(id, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LightClasses.GridDataClass StatusListService.EndGetElement(System.IAsyncResult result) {
            return base.Channel.EndGetElement(result);
        }
        
        private System.IAsyncResult OnBeginGetElement(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int id = ((int)(inValues[0]));
            return ((StatusListService)(this)).BeginGetElement(id, callback, asyncState);
        }
        
        private object[] OnEndGetElement(System.IAsyncResult result) {
            LightClasses.GridDataClass retVal = ((StatusListService)(this)).EndGetElement(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetElementCompleted(object state) {
            if ((this.GetElementCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetElementCompleted(this, new GetElementCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetElementAsync(int id) {
            this.GetElementAsync(id, null);
        }
        
        public void GetElementAsync(int id, object userState) {
            if ((this.onBeginGetElementDelegate == null)) {
                this.onBeginGetElementDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginGetElement);
            }
            if ((this.onEndGetElementDelegate == null)) {
                this.onEndGetElementDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndGetElement);
            }
            if ((this.onGetElementCompletedDelegate == null)) {
                this.onGetElementCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetElementCompleted);
            }
            base.InvokeAsync(this.onBeginGetElementDelegate, new object[] {
                        id}, this.onEndGetElementDelegate, this.onGetElementCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginRefreshElements(System.Collections.ObjectModel.ObservableCollection<int> ids, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRefreshElements(ids, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool StatusListService.EndRefreshElements(System.IAsyncResult result) {
            return base.Channel.EndRefreshElements(result);
        }
        
        private System.IAsyncResult OnBeginRefreshElements(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.ObjectModel.ObservableCollection<int> ids = ((System.Collections.ObjectModel.ObservableCollection<int>)(inValues[0]));
            return ((StatusListService)(this)).BeginRefreshElements(ids, callback, asyncState);
        }
        
        private object[] OnEndRefreshElements(System.IAsyncResult result) {
            bool retVal = ((StatusListService)(this)).EndRefreshElements(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRefreshElementsCompleted(object state) {
            if ((this.RefreshElementsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RefreshElementsCompleted(this, new RefreshElementsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RefreshElementsAsync(System.Collections.ObjectModel.ObservableCollection<int> ids) {
            this.RefreshElementsAsync(ids, null);
        }
        
        public void RefreshElementsAsync(System.Collections.ObjectModel.ObservableCollection<int> ids, object userState) {
            if ((this.onBeginRefreshElementsDelegate == null)) {
                this.onBeginRefreshElementsDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginRefreshElements);
            }
            if ((this.onEndRefreshElementsDelegate == null)) {
                this.onEndRefreshElementsDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndRefreshElements);
            }
            if ((this.onRefreshElementsCompletedDelegate == null)) {
                this.onRefreshElementsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRefreshElementsCompleted);
            }
            base.InvokeAsync(this.onBeginRefreshElementsDelegate, new object[] {
                        ids}, this.onEndRefreshElementsDelegate, this.onRefreshElementsCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginRefreshSingle(int id, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRefreshSingle(id, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LightClasses.GridDataClass StatusListService.EndRefreshSingle(System.IAsyncResult result) {
            return base.Channel.EndRefreshSingle(result);
        }
        
        private System.IAsyncResult OnBeginRefreshSingle(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int id = ((int)(inValues[0]));
            return ((StatusListService)(this)).BeginRefreshSingle(id, callback, asyncState);
        }
        
        private object[] OnEndRefreshSingle(System.IAsyncResult result) {
            LightClasses.GridDataClass retVal = ((StatusListService)(this)).EndRefreshSingle(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRefreshSingleCompleted(object state) {
            if ((this.RefreshSingleCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RefreshSingleCompleted(this, new RefreshSingleCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RefreshSingleAsync(int id) {
            this.RefreshSingleAsync(id, null);
        }
        
        public void RefreshSingleAsync(int id, object userState) {
            if ((this.onBeginRefreshSingleDelegate == null)) {
                this.onBeginRefreshSingleDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginRefreshSingle);
            }
            if ((this.onEndRefreshSingleDelegate == null)) {
                this.onEndRefreshSingleDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndRefreshSingle);
            }
            if ((this.onRefreshSingleCompletedDelegate == null)) {
                this.onRefreshSingleCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRefreshSingleCompleted);
            }
            base.InvokeAsync(this.onBeginRefreshSingleDelegate, new object[] {
                        id}, this.onEndRefreshSingleDelegate, this.onRefreshSingleCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginAddNewComputers(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddNewComputers(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool StatusListService.EndAddNewComputers(System.IAsyncResult result) {
            return base.Channel.EndAddNewComputers(result);
        }
        
        private System.IAsyncResult OnBeginAddNewComputers(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((StatusListService)(this)).BeginAddNewComputers(callback, asyncState);
        }
        
        private object[] OnEndAddNewComputers(System.IAsyncResult result) {
            bool retVal = ((StatusListService)(this)).EndAddNewComputers(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddNewComputersCompleted(object state) {
            if ((this.AddNewComputersCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AddNewComputersCompleted(this, new AddNewComputersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddNewComputersAsync() {
            this.AddNewComputersAsync(null);
        }
        
        public void AddNewComputersAsync(object userState) {
            if ((this.onBeginAddNewComputersDelegate == null)) {
                this.onBeginAddNewComputersDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginAddNewComputers);
            }
            if ((this.onEndAddNewComputersDelegate == null)) {
                this.onEndAddNewComputersDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndAddNewComputers);
            }
            if ((this.onAddNewComputersCompletedDelegate == null)) {
                this.onAddNewComputersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddNewComputersCompleted);
            }
            base.InvokeAsync(this.onBeginAddNewComputersDelegate, null, this.onEndAddNewComputersDelegate, this.onAddNewComputersCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginRefreshAll(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRefreshAll(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        bool StatusListService.EndRefreshAll(System.IAsyncResult result) {
            return base.Channel.EndRefreshAll(result);
        }
        
        private System.IAsyncResult OnBeginRefreshAll(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return ((StatusListService)(this)).BeginRefreshAll(callback, asyncState);
        }
        
        private object[] OnEndRefreshAll(System.IAsyncResult result) {
            bool retVal = ((StatusListService)(this)).EndRefreshAll(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRefreshAllCompleted(object state) {
            if ((this.RefreshAllCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RefreshAllCompleted(this, new RefreshAllCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RefreshAllAsync() {
            this.RefreshAllAsync(null);
        }
        
        public void RefreshAllAsync(object userState) {
            if ((this.onBeginRefreshAllDelegate == null)) {
                this.onBeginRefreshAllDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginRefreshAll);
            }
            if ((this.onEndRefreshAllDelegate == null)) {
                this.onEndRefreshAllDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndRefreshAll);
            }
            if ((this.onRefreshAllCompletedDelegate == null)) {
                this.onRefreshAllCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRefreshAllCompleted);
            }
            base.InvokeAsync(this.onBeginRefreshAllDelegate, null, this.onEndRefreshAllDelegate, this.onRefreshAllCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult StatusListService.BeginRowsCount(string searchString, LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRowsCount(searchString, state, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        int StatusListService.EndRowsCount(System.IAsyncResult result) {
            return base.Channel.EndRowsCount(result);
        }
        
        private System.IAsyncResult OnBeginRowsCount(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string searchString = ((string)(inValues[0]));
            LightClasses.GridDataClass.State state = ((LightClasses.GridDataClass.State)(inValues[1]));
            return ((StatusListService)(this)).BeginRowsCount(searchString, state, callback, asyncState);
        }
        
        private object[] OnEndRowsCount(System.IAsyncResult result) {
            int retVal = ((StatusListService)(this)).EndRowsCount(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRowsCountCompleted(object state) {
            if ((this.RowsCountCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RowsCountCompleted(this, new RowsCountCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RowsCountAsync(string searchString, LightClasses.GridDataClass.State state) {
            this.RowsCountAsync(searchString, state, null);
        }
        
        public void RowsCountAsync(string searchString, LightClasses.GridDataClass.State state, object userState) {
            if ((this.onBeginRowsCountDelegate == null)) {
                this.onBeginRowsCountDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginRowsCount);
            }
            if ((this.onEndRowsCountDelegate == null)) {
                this.onEndRowsCountDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndRowsCount);
            }
            if ((this.onRowsCountCompletedDelegate == null)) {
                this.onRowsCountCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRowsCountCompleted);
            }
            base.InvokeAsync(this.onBeginRowsCountDelegate, new object[] {
                        searchString,
                        state}, this.onEndRowsCountDelegate, this.onRowsCountCompletedDelegate, userState);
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
                this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginOpen);
            }
            if ((this.onEndOpenDelegate == null)) {
                this.onEndOpenDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndOpen);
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
                this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<StatusListService>.BeginOperationDelegate(this.OnBeginClose);
            }
            if ((this.onEndCloseDelegate == null)) {
                this.onEndCloseDelegate = new System.ServiceModel.ClientBase<StatusListService>.EndOperationDelegate(this.OnEndClose);
            }
            if ((this.onCloseCompletedDelegate == null)) {
                this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
            }
            base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
        }
        
        protected override StatusListService CreateChannel() {
            return new StatusListServiceClientChannel(this);
        }
        
        private class StatusListServiceClientChannel : System.ServiceModel.ClientBase<StatusListService>.ChannelBase<StatusListService>, StatusListService {
            
            public StatusListServiceClientChannel(System.ServiceModel.ClientBase<StatusListService> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetElements(int pageNo, int pageCount, System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn> orders, string searchString, LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[5];
                _args[0] = pageNo;
                _args[1] = pageCount;
                _args[2] = orders;
                _args[3] = searchString;
                _args[4] = state;
                System.IAsyncResult _result = base.BeginInvoke("GetElements", _args, callback, asyncState);
                return _result;
            }
            
            public System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass> EndGetElements(System.IAsyncResult result) {
                object[] _args = new object[0];
                System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass> _result = ((System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass>)(base.EndInvoke("GetElements", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginGetElement(int id, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = id;
                System.IAsyncResult _result = base.BeginInvoke("GetElement", _args, callback, asyncState);
                return _result;
            }
            
            public LightClasses.GridDataClass EndGetElement(System.IAsyncResult result) {
                object[] _args = new object[0];
                LightClasses.GridDataClass _result = ((LightClasses.GridDataClass)(base.EndInvoke("GetElement", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginRefreshElements(System.Collections.ObjectModel.ObservableCollection<int> ids, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = ids;
                System.IAsyncResult _result = base.BeginInvoke("RefreshElements", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndRefreshElements(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("RefreshElements", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginRefreshSingle(int id, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = id;
                System.IAsyncResult _result = base.BeginInvoke("RefreshSingle", _args, callback, asyncState);
                return _result;
            }
            
            public LightClasses.GridDataClass EndRefreshSingle(System.IAsyncResult result) {
                object[] _args = new object[0];
                LightClasses.GridDataClass _result = ((LightClasses.GridDataClass)(base.EndInvoke("RefreshSingle", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginAddNewComputers(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("AddNewComputers", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndAddNewComputers(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("AddNewComputers", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginRefreshAll(System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[0];
                System.IAsyncResult _result = base.BeginInvoke("RefreshAll", _args, callback, asyncState);
                return _result;
            }
            
            public bool EndRefreshAll(System.IAsyncResult result) {
                object[] _args = new object[0];
                bool _result = ((bool)(base.EndInvoke("RefreshAll", _args, result)));
                return _result;
            }
            
            public System.IAsyncResult BeginRowsCount(string searchString, LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[2];
                _args[0] = searchString;
                _args[1] = state;
                System.IAsyncResult _result = base.BeginInvoke("RowsCount", _args, callback, asyncState);
                return _result;
            }
            
            public int EndRowsCount(System.IAsyncResult result) {
                object[] _args = new object[0];
                int _result = ((int)(base.EndInvoke("RowsCount", _args, result)));
                return _result;
            }
        }
    }
}
