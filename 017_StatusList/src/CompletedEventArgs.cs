// The completion arguments of the client proxies' asynchronous calls ("Add Service Reference"
// generates one class per operation; here they share CompletedEventArgs<T>).
namespace StatusList {

    /// <summary>The result of a completed call: Result is its return value, or throws its error.</summary>
    public class CompletedEventArgs<T> : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        public CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public T Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((T)(this.results[0]));
            }
        }
    }
}

namespace StatusList.WebServer {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetElementsCompletedEventArgs : CompletedEventArgs<System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass>> {
        public GetElementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetElementCompletedEventArgs : CompletedEventArgs<LightClasses.GridDataClass> {
        public GetElementCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RefreshElementsCompletedEventArgs : CompletedEventArgs<bool> {
        public RefreshElementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RefreshSingleCompletedEventArgs : CompletedEventArgs<LightClasses.GridDataClass> {
        public RefreshSingleCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AddNewComputersCompletedEventArgs : CompletedEventArgs<bool> {
        public AddNewComputersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RefreshAllCompletedEventArgs : CompletedEventArgs<bool> {
        public RefreshAllCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RowsCountCompletedEventArgs : CompletedEventArgs<int> {
        public RowsCountCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class StatusCountCompletedEventArgs : CompletedEventArgs<LightClasses.Structuries.USBBlocker.StatusCount> {
        public StatusCountCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }
}

namespace StatusList.LicenseService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CurrentLicenseCompletedEventArgs : CompletedEventArgs<LightClasses.Structuries.License> {
        public CurrentLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }
}

namespace StatusList.HeadersData {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetStatusHeaderCompletedEventArgs : CompletedEventArgs<string> {
        public GetStatusHeaderCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetNameHeaderCompletedEventArgs : CompletedEventArgs<string> {
        public GetNameHeaderCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetHasBlockedDeviceHeaderCompletedEventArgs : CompletedEventArgs<string> {
        public GetHasBlockedDeviceHeaderCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetRefreshButtonHeaderCompletedEventArgs : CompletedEventArgs<string> {
        public GetRefreshButtonHeaderCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }
}
