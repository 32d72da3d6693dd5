using System.Collections.Generic;
using UBSharedLibrary;

/// <summary>
/// A snapshot of the computer's present devices (setupapi, through 020's SetupAPI): a DeviceNode
/// for each device whose enumerator name the wizard accepts (DeviceNode.isValidEnumerator). It
/// plays ListUSBDevices' part for the wizard, whose nodes match its own alias rules.
/// </summary>
public sealed class EntrySet
{
    public readonly List<DeviceNode> Devices = new List<DeviceNode>();

    public unsafe EntrySet()
    {
        int infoSet = SetupAPI.SetupDiGetClassDevs(null, null, null, SetupAPI.ClassDevsFlags.AllClasses | SetupAPI.ClassDevsFlags.Present);
        for (int index = 0; ; index++)
        {
            DeviceNode device = new DeviceNode(infoSet, index);
            if (device.enumStatus == SetupAPI.EnumDeviceInfoResult.DeviceFound)
            {
                if (device.isValidEnumerator)
                    Devices.Add(device);
            }
            else if (device.enumStatus == SetupAPI.EnumDeviceInfoResult.EmptyInfoList)
                break;
        }
        // Each node reads from the set while it is built, so the set is freed only now.
        SetupAPI.SetupDiDestroyDeviceInfoList(infoSet);
    }

    /// <summary>
    /// The nearest removable ancestor of the device among the devices, or null.
    /// </summary>
    public static DeviceNode FindRemovableDevice(DeviceNode device, List<DeviceNode> devices)
    {
        foreach (DeviceNode candidate in devices)
        {
            if (candidate.devInst == device.parentDevInst)
                return candidate.isRemovable ? candidate : FindRemovableDevice(candidate, devices);
        }
        return null;
    }
}
