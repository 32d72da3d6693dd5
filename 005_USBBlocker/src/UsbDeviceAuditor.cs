/*
 * Compares a full device snapshot with a device list and writes event-log audit records.
 * ProcessDeviceChanges sorts devices into three groups: snapshot entries with no match in
 * devConnected, snapshot entries matched with the same reason and errors, and devConnected entries
 * whose devInst is missing from the snapshot. Each group is passed to AuditDevice, which picks an
 * event ID from the error, block and held-for-eject state of the device or its removable parent.
 * The first and third groups also get a 1003 or 1004 record first. TraceON is a fixed false, so
 * the trace branches do not run.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Diagnostics;
using System.Windows.Forms;

using UBSharedLibrary;
using AuditEvents;
using TelraLia;

public static class UsbDeviceAuditor
{
    static bool TraceON = false;

    //devConnected - список только новых, подключаемых устройств
    //devList - полный список всех устройств, подключенных к мосту (в сеансе пользователя)
    public static void ProcessDeviceChanges(ListUSBDevices devList, List<USBDevice> devConnected)
    {
        List<USBDevice> listConnecting = new List<USBDevice>();
        List<USBDevice> listConnectNew = new List<USBDevice>();          //новые подключающиеся устройства (не записанные в списке)
        List<USBDevice> listConnectingHeldNew = new List<USBDevice>();

        //получить список новых подключающихся устройств (т.е. подключающихся, отсутствующих в списке)
        for (int i = 0; i < devList.lstDevices.Count; i++)
        {
            if (devList.lstDevices[i] == null)
            {
                if (TraceON) Trace.WriteLine("devList.lstDevices[i] == null");
                continue;
            }
            // Sets supportedType, which the audit loops below read for the GenericDevice check and
            // the record fields.
            devList.lstDevices[i].SetSupportedDevType();

            bool isNotNew = false;
            bool isNotNewButHeld = false;
            foreach (USBDevice item in devConnected)
            {
                if (item == null)
                {
                    if (TraceON) Trace.WriteLine("item == null");
                    continue;
                }
                item.SetSupportedDevType();
                // A match needs both devInst and devClass to agree; the break means only the first
                // matching entry decides the held status.
                if ((item.devInst == devList.lstDevices[i].devInst) &&
                    (item.devClass == devList.lstDevices[i].devClass))
                {
                    if ((item.actionReason == devList.lstDevices[i].actionReason) &&
                       (item.actionErrors == devList.lstDevices[i].actionErrors)) 
                    {
                        isNotNewButHeld = true;
                    }
                    isNotNew = true;
                    break;
                }
            }

            if (isNotNew)
            {
                if (isNotNewButHeld)
                    listConnectingHeldNew.Add(devList.lstDevices[i]);
                // A matched device whose reason or errors changed lands in no group and gets no
                // event in this pass.
                continue;
            }

          
            listConnectNew.Add(devList.lstDevices[i]);
        }

        for (int i = 0; i < devConnected.Count; i++)
        {
            bool found = false;
            if (devConnected[i] == null)
            {
                if (TraceON) Trace.WriteLine("devConnected[i] == null");
                continue;
            }
            for (int j = 0; j < devList.lstDevices.Count; j++)
            {
                if (devList.lstDevices[j] == null)
                {
                    if (TraceON) Trace.WriteLine("devList.lstDevices[j] == null");
                    continue;
                }
                // This reverse check compares devInst alone, so a device whose class changed still
                // counts as present.
                if (devConnected[i].devInst == devList.lstDevices[j].devInst)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                listConnecting.Add(devConnected[i]);
            }
        }

        if (TraceON) Trace.WriteLine("Not connecting yet. Not blocked disconnected:");
        foreach (USBDevice item in listConnectingHeldNew)
        {
            // Devices with an empty class or a type listing "GenericDevice" are skipped here and
            // in the two loops below.
            if (item.devClass != string.Empty)
            {
                if (!(item.supportedType.SystemNames.Contains("GenericDevice")))
                {
                    // AuditDevice returns true only when no removable device is found; both
                    // outcomes continue, so the result only decides whether trace output runs.
                    if (AuditDevice(devList, item))
                        continue;
                    if (TraceON) ShowTraceDevice(item);
                    if (TraceON) ShowTraceDevice(ListUSBDevices.FindRemovableParent(item, devList.lstDevices));
                    continue;
                }
            }
        }
        if (TraceON) Trace.WriteLine("Not connected block:");
        foreach (USBDevice item in listConnectNew)
        {
            if (item.devClass != string.Empty)
            {
                if (!(item.supportedType.SystemNames.Contains("GenericDevice")))
                {
                    // Written for each such device before AuditDevice, whatever its JustConnected
                    // state, with friendly name, type name, user name and SID.
                    AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource, EventLogEntryType.Information,
                        1003, 1,
                        new String[] { item.friendlyName, item.supportedType.DisplayName, 
                                      item.pluggedInByName, item.pluggedInBySid });

                    if (AuditDevice(devList, item))
                        continue;
                    if (TraceON) ShowTraceDevice(item);
                    if (TraceON) ShowTraceDevice(ListUSBDevices.FindRemovableParent(item, devList.lstDevices));
                    continue;
                }
            }
        }

        if (TraceON) Trace.WriteLine("Not connected not blocked:");
        foreach (USBDevice item in listConnecting)
        {
            if (item.devClass != string.Empty)
            {
                if (!(item.supportedType.SystemNames.Contains("GenericDevice")))
                {
                    // Same record layout as 1003, using ID 1004 for devConnected entries missing
                    // from the snapshot.
                    AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource, EventLogEntryType.Information,
                        1004, 1,
                        new String[] { item.friendlyName, item.supportedType.DisplayName,
                                      item.pluggedInByName, item.pluggedInBySid });

                    if (AuditDevice(devList, item))
                        continue;
                    if (TraceON) ShowTraceDevice(item);
                    if (TraceON) ShowTraceDevice(ListUSBDevices.FindRemovableParent(item, devList.lstDevices));
                    continue;
                }
            }
        }

    }

    /// <summary>
    /// Returns true and writes nothing when neither the item nor a parent is removable. Otherwise
    /// it returns false and writes the event only for JustConnected items.
    /// </summary>
    public static bool AuditDevice(ListUSBDevices listServices, USBDevice item)
    {
        EventLogEntryType eventType = EventLogEntryType.Information;
        bool heldForEject = false;
        bool maskOnly = false;
        int openEventID;

        //попробовать определить состояние устройства для не-флэшек.
        USBDevice removableDevice = item;
        // For a non-removable item, state comes from the parent that FindRemovableParent returns;
        // the checks below OR the item's flags with that device's flags.
        if (!item.isRemovable)
            removableDevice = ListUSBDevices.FindRemovableParent(item, listServices.lstDevices);
        if (removableDevice == null)
            return true;

        // Any non-empty actionErrors on either device makes this an error event.
        if (item.actionErrors.Length > 0 || removableDevice.actionErrors.Length > 0)
            eventType = EventLogEntryType.Error;
       
        if (item.IsHeldForEject() || removableDevice.IsHeldForEject())
            heldForEject = true;
 
        if (item.mustBeBlocked || removableDevice.mustBeBlocked)
            maskOnly = true;

        // Error, blocked and held together give 1006; error and blocked but not held gives 1011;
        // information and blocked gives 1005, held or not.
        if (eventType == EventLogEntryType.Error)
        {
            // Example: an item with errors, mustBeBlocked false and held for eject takes the else
            // branch and gets 1010; without the hold it gets 1008.
            if (maskOnly)
                openEventID = heldForEject ? 1006 : 1011;
            else
                openEventID = heldForEject ? 1010 : 1008;
        }
        else
        {
            // Information events without blocking use 1009 when held and 1007 otherwise.
            if (maskOnly)
                openEventID = 1005;
            else
                openEventID = heldForEject ? 1009 : 1007;
        }
        // MasksBlockedOnly overrides every case with 1005, even for errors, while eventType stays
        // Error, so such a record keeps the error layout and type.
        if (item.MasksBlockedOnly)
            openEventID = 1005;


        string curFriendlyName = item.friendlyName;
        // The display name falls back from friendlyName to devDesc, then to
        // Resources2.GetText04().
        if (string.IsNullOrEmpty(curFriendlyName))
        {
            if (!string.IsNullOrEmpty(item.devDesc))
                curFriendlyName = item.devDesc;
            else
                curFriendlyName = Resources2.GetText04();
        }
        // The number from CheckDeviceNumber is preferred; a null or empty result falls back to the
        // raw vendor number.
        string deviceNumber = UBBlackAndWhite.CheckDeviceNumber(item.vendorInfo.number);
        if (string.IsNullOrEmpty(deviceNumber))
            deviceNumber = item.vendorInfo.number;

        string[] lines;
        // Information records carry five strings; error records carry six, with actionErrors
        // inserted fourth, so field positions differ by type.
        if (eventType == EventLogEntryType.Information)

            lines = new String[] { curFriendlyName, item.supportedType.DisplayName,
                                      item.actionReason,
                                      item.pluggedInByName, deviceNumber};
        else
            lines = new String[] {curFriendlyName, item.supportedType.DisplayName,
                                      item.actionReason, item.actionErrors,
                                      item.pluggedInByName, deviceNumber };

        //проверить регистрацию нового устройства и записать в лог
        EventLogEntryType evtType = EventLogEntryType.Information;
        if (eventType == EventLogEntryType.Error)
            evtType = EventLogEntryType.Error;

        // Devices not just connected are only traced by hardwareID, yet the method still returns
        // false.
        if (item.JustConnected)
            AuditInfo.ai.SetAudit(AgentProduct.suiteEventSource, evtType, openEventID, 1, lines);
        else
            Trace.WriteLine("Device not just connected, event " + item.hardwareID);

        return false;
    }

    static void ShowTraceDevice(USBDevice item)
    {
        // A null argument returns quietly, so FindRemovableParent's result can be passed even when
        // no parent was found.
        if (item == null)
        {
            return;
        }
        Trace.WriteLine("Possible error: " + item.actionErrors);
        Trace.WriteLine("Possing reason: " + item.actionReason);
        Trace.WriteLine("Device Class: " + item.devClass);
        Trace.WriteLine("Device friendlyName: " + item.friendlyName);
        Trace.WriteLine("Device DeviceID: " + item.DeviceID());
        Trace.WriteLine("Device devInst: " + item.devInst.ToString());
        Trace.WriteLine("Device IsBlockDevType: " + item.IsBlockDevType().ToString());
        Trace.WriteLine("Device IsHeldForEject: " + item.IsHeldForEject().ToString());
        Trace.WriteLine("Device isRemovable: " + item.isRemovable.ToString());
        Trace.WriteLine("Device isUSBclass: " + item.isUSBclass.ToString());
        Trace.WriteLine("Device isUSBname: " + item.isUSBname.ToString());
        Trace.WriteLine("Device is1394class: " + item.is1394class.ToString());
        Trace.WriteLine("Device is1394name: " + item.is1394name.ToString());
        Trace.WriteLine("Device mustBeBlocked: " + item.mustBeBlocked.ToString());
        Trace.WriteLine("Device parentDevInst: " + item.parentDevInst.ToString());
        Trace.WriteLine("Device pluggedInByName: " + item.pluggedInByName);
        Trace.WriteLine("Device pluggedInBySid: " + item.pluggedInBySid);
        Trace.WriteLine("Device supportedTypeName: " + item.supportedType.DisplayName);
    }
}
