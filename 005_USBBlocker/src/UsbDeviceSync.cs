using System;
using System.Diagnostics;
using System.Text;

using UBSharedLibrary;
using PrivaLio.AgentState;
using AuditEvents;

/// <summary>
/// Auxiliary class which contains utility methods used
/// for USBBlocker functioning.
/// Only for internal use.
/// </summary>
public static class UsbDeviceSync
{
    /// <summary>
    /// Holds the same instance as InterfaceUB.stateUB at type initialization; if that field is
    /// later reassigned, this reference keeps pointing at the earlier object.
    /// </summary>
    public static USBBlockerState BlockerState = InterfaceUB.stateUB;

    /// <summary>
    /// Refreshes the blocker state with the currently connected removable devices
    /// and adds the known devices which were not detected.
    /// </summary>
    /// <param name="usbList"></param>
    public static void RefreshUsbDevices(ListUSBDevices usbList)
    {
        Trace.TraceInformation(StringResources.GetString(787213503));
        USBBlockerState.monitoring mon = BlockerState.Monitoring;

        mon.Time = DateTime.Now.ToUniversalTime().ToString(XSGlobals.sDateFormat);
        USBBlockerState.environ dev = BlockerState.Environ;
        dev.TimeDevices = DateTime.Now.ToUniversalTime().ToString(XSGlobals.sDateFormat);
        // The device list is rebuilt from scratch on each refresh; previously known devices that
        // were not detected are re-added at the end of the method.
        BlockerState.Environ.Devices.Clear();

        foreach (USBDevice usbDev in usbList.lstDevices)
        {
            USBDevice usbParent = usbDev;
            if (usbDev == null)
                continue;
            if (usbDev.devClass == string.Empty)
                continue;
            if (usbDev.supportedType.SystemNames.Contains(StringResources.GetString(787218392)))
                continue;
            // Non-removable entries are attributed to their removable ancestor; when no such
            // ancestor exists the entry is skipped below.
            if (!usbDev.isRemovable)
                usbParent = ListUSBDevices.FindRemovableParent(usbDev, usbList.lstDevices);
            if (usbParent == null)
                continue;

            // Devices marked for blocking, either themselves or through their parent, are never
            // recorded by this method.
            if (usbDev.mustBeBlocked || usbParent.mustBeBlocked)
                continue;

            Device dbi = new Device();
            dbi.Blocked = usbDev.IsReallyBlocked;
            // A device counts as blocked when either it or its parent is blocked by masks only,
            // even if the device itself is not really blocked.
            dbi.Blocked |= usbDev.MasksBlockedOnly || usbParent.MasksBlockedOnly;
            dbi.ConnectingTime = usbDev.connectingTime.ToString(XSGlobals.sDateFormat);
            dbi.DevChild = null;
            dbi.DeviceID = usbDev.vendorInfo.VendorId;
            dbi.DevInst = usbDev.devInst;
            dbi.DevType = usbDev.supportedType.DisplayName;
            dbi.FriendlyName = usbDev.friendlyName;
            if (usbDev.friendlyName.Length == 0 )
            {
                if (!string.IsNullOrEmpty(usbDev.devDesc))
                    dbi.FriendlyName = usbDev.devDesc;
                else
                    dbi.FriendlyName = Resources2.GetText04();
            }
            dbi.HardwareID = usbDev.hardwareID;

            dbi.IsHeldForEject = usbDev.IsHeldForEject() || usbParent.IsHeldForEject();
            dbi.IsRemovable = true;
            dbi.LocationInfo = usbDev.locationInfo;
            dbi.ParentDevInst = usbParent.devInst;
            dbi.PluggedInBy.Name = usbDev.pluggedInByName;
            dbi.PluggedInBy.SID = usbDev.pluggedInBySid;
            dbi.Reason = usbDev.actionReason;
            dbi.Success = true;
            // Success is cleared when the device or its parent has errors.
            if (usbDev.actionErrors.Length > 0 || usbParent.actionErrors.Length > 0)
                dbi.Success = false;

            bool fit = true;
            // Duplicates are detected by DevInst only; the first entry for a given instance wins
            // and later ones are dropped.
            foreach(Device de in BlockerState.Environ.Devices)
            {
                if (de.DevInst == usbDev.devInst)
                {
                    fit = false;
                    break;
                }
            }
            if (fit)
            {
                Trace.WriteLine(StringResources.GetString(787213448));
                BlockerState.Environ.Devices.Add(dbi);
            }
        }

        //Now let's add missing previously known devs.
        //The best way is to simply add them if not detected.
        //Alternatively we can clear state every time but
        //this will not make sense in terms of records in database.  
        //Record in one hour window will be removed and will be counted as two devices.
        foreach (Device knownDev in UsbDeviceMonitor.knownDevices)
        {
            bool fit = true;
            foreach (Device dev2 in BlockerState.Environ.Devices)
            {
                if (dev2.DevInst == knownDev.DevInst)
                {
                    fit = false;
                    break;
                }
            }
            if (fit)
            {
                Trace.WriteLine(StringResources.GetString(787213459));
                BlockerState.Environ.Devices.Add(knownDev);
            }
        }

        // The state is saved before the known list is cleared, so the saved file already contains
        // the re-added devices.
        StateOfAgent.sm.Save(StateOfAgent.pathState);

        // Clearing here means a known device is carried over only once unless something
        // repopulates the list before the next refresh.
        UsbDeviceMonitor.knownDevices.Clear();
    }

    /// <summary>
    /// Creates new Device obj and sets it's child.
    /// </summary>
    /// <param name="dev"></param>
    /// <param name="usb"></param>
    private static Device AddNewChildsChild(Device dev, USBDevice usb)
    {
        string deviceType = usb.supportedType.DisplayName;
        int devInst = usb.devInst;
        int parentDevInst = usb.parentDevInst;

        // Any existing child of dev is replaced, not appended to.
        dev.DevChild = new Device(deviceType, devInst,
                                                parentDevInst);
        Device child = dev.DevChild;
        AssumeDeviceInfo(child, usb);
        // The child takes the parent's Reason, overwriting the reason or errors set by
        // AssumeDeviceInfo.
        child.Reason = dev.Reason;
        return child;
    }

    private static void AssumeDeviceInfo(PrivaLio.AgentState.Device dev, USBDevice usb)
    {
        dev.ConnectingTime = usb.connectingTime.ToString(XSGlobals.sDateFormat);
        dev.PluggedInBy.SID = usb.pluggedInBySid;
        dev.PluggedInBy.Name = usb.pluggedInByName;

        dev.IsHeldForEject = usb.IsHeldForEject();
        dev.Blocked = usb.mustBeBlocked | usb.IsReallyBlocked;
        // For devices that must be blocked, success means the block took effect and the device is
        // held for eject; for all other devices success is always true.
        if (usb.mustBeBlocked) //only then reason only regards blocking
            dev.Success = dev.Blocked && dev.IsHeldForEject;
        else
            dev.Success = true;
        // Error text, when present, takes precedence over the action reason.
        if (usb.actionErrors.Length == 0)
            dev.Reason = usb.actionReason;
        else
            dev.Reason = usb.actionErrors;

        dev.HardwareID = usb.hardwareID;
        dev.FriendlyName = usb.friendlyName;
        dev.LocationInfo = usb.locationInfo;
        // DeviceID is left unchanged when vendor information is missing.
        if (usb.vendorInfo != null)
            dev.DeviceID = usb.vendorInfo.number;

    }

    /// <summary>
    /// Creates new Device from USBDevice.
    /// </summary>
    /// <param name="usb"></param>
    /// <returns></returns>
    private static Device UsbToStateDevice(USBDevice usb)
    {
        string deviceType = usb.supportedType.DisplayName;
        int devInst = usb.devInst;
        int parentDevInst = usb.parentDevInst;

        Device _device = new Device(deviceType, devInst, parentDevInst);
        AssumeDeviceInfo(_device, usb);
        Device __device = _device;
        return __device;
    }
}
