// The completion arguments of the client proxies' asynchronous calls ("Add Service Reference"
// generates one class per operation; here they share CompletedEventArgs<T>).
namespace AdministrationConsole {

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

namespace AdministrationConsole.AdministrationService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ChangeDatabaseInstanceCompletedEventArgs : CompletedEventArgs<string> {
        public ChangeDatabaseInstanceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CheckDatabaseCompletedEventArgs : CompletedEventArgs<string> {
        public CheckDatabaseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetDefaultServerCompletedEventArgs : CompletedEventArgs<string> {
        public GetDefaultServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetDefaultDatabaseCompletedEventArgs : CompletedEventArgs<string> {
        public GetDefaultDatabaseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetDefaultUsernameCompletedEventArgs : CompletedEventArgs<string> {
        public GetDefaultUsernameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetDefaultPasswordCompletedEventArgs : CompletedEventArgs<string> {
        public GetDefaultPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PingedCompletedEventArgs : CompletedEventArgs<string> {
        public PingedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetDefaultUsingIntegratedAuthCompletedEventArgs : CompletedEventArgs<bool> {
        public GetDefaultUsingIntegratedAuthCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CloseAfterConfigureCompletedEventArgs : CompletedEventArgs<bool> {
        public CloseAfterConfigureCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }
}

namespace AdministrationConsole.WebServer {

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
}

namespace AdministrationConsole.LicenseService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class CurrentLicenseCompletedEventArgs : CompletedEventArgs<LightClasses.Structuries.License> {
        public CurrentLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) {
        }
    }
}
