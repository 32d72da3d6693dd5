namespace StatusList.WebServer {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Collections.ObjectModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="", ConfigurationName="WebServer.StatusListService")]
    public interface StatusListService {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/GetElements", ReplyAction="urn:StatusListService/GetElementsResponse")]
        System.IAsyncResult BeginGetElements(int pageNo, int pageCount, System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn> orders, string searchString, LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState);
        
        System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass> EndGetElements(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/GetElement", ReplyAction="urn:StatusListService/GetElementResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.UserInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.GridDataClass.State))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<int>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.USBBlocker.UserInfo>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.StatusCount))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.SortColumn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.ColumnID))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.ColumnOrder))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.USBBlockerStateInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.USBBlocker.AttachedDevice>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.AttachedDevice))]
        System.IAsyncResult BeginGetElement(int id, System.AsyncCallback callback, object asyncState);
        
        LightClasses.GridDataClass EndGetElement(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/RefreshElements", ReplyAction="urn:StatusListService/RefreshElementsResponse")]
        System.IAsyncResult BeginRefreshElements(System.Collections.ObjectModel.ObservableCollection<int> ids, System.AsyncCallback callback, object asyncState);
        
        bool EndRefreshElements(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/RefreshSingle", ReplyAction="urn:StatusListService/RefreshSingleResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.UserInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.GridDataClass>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<int>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.SortColumn>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.USBBlocker.UserInfo>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.AttachedDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.StatusCount))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<object>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.GridDataClass.State))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.SortColumn))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.ColumnID))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.ColumnOrder))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(LightClasses.Structuries.USBBlocker.USBBlockerStateInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.ObjectModel.ObservableCollection<LightClasses.Structuries.USBBlocker.AttachedDevice>))]
        System.IAsyncResult BeginRefreshSingle(int id, System.AsyncCallback callback, object asyncState);
        
        LightClasses.GridDataClass EndRefreshSingle(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/AddNewComputers", ReplyAction="urn:StatusListService/AddNewComputersResponse")]
        System.IAsyncResult BeginAddNewComputers(System.AsyncCallback callback, object asyncState);
        
        bool EndAddNewComputers(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/RefreshAll", ReplyAction="urn:StatusListService/RefreshAllResponse")]
        System.IAsyncResult BeginRefreshAll(System.AsyncCallback callback, object asyncState);
        
        bool EndRefreshAll(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/RowsCount", ReplyAction="urn:StatusListService/RowsCountResponse")]
        System.IAsyncResult BeginRowsCount(string searchString, LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState);
        
        int EndRowsCount(System.IAsyncResult result);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="urn:StatusListService/StatusCount", ReplyAction="urn:StatusListService/StatusCountResponse")]
        System.IAsyncResult BeginStatusCount(LightClasses.GridDataClass.State state, System.AsyncCallback callback, object asyncState);
        
        LightClasses.Structuries.USBBlocker.StatusCount EndStatusCount(System.IAsyncResult result);
    }
}
