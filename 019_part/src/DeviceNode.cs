/*
 * Wraps one member of a SetupAPI device information set. The constructor enumerates the member by
 * index and reads its registry properties. Only when the enumerator name passes a prefix check
 * does it read further properties, build a USBInterfaceInfo from the device ID and look up an
 * alias rule in Program.PrimaryContext. Status, problem code and parent come from Configuration
 * Manager calls keyed by the stored DevInst. RequestEject asks for an eject and records failures
 * in lastError, and GetDiagnosticReport's text is attached to every error trace; the TRACE symbol
 * keeps the Trace calls compiled in.
 */
#define TRACE
#pragma warning disable 1591
using UBSharedLibrary;

public sealed class DeviceNode {
    /// <summary>
    /// Filled by SetupDiEnumDeviceInfo in the constructor and then passed by ref to each later
    /// SetupAPI property call.
    /// </summary>
    private SetupAPI.SP_DEVINFO_DATA devInfoData;
    public readonly int devInst;
    public readonly int parentDevInst;
    public readonly int deviceInfoSet;
    /// <summary>
    /// Result of SetupDiEnumDeviceInfo; only when it is 1 are the other readonly fields assigned,
    /// otherwise they keep their defaults (0, null, false).
    /// </summary>
    public readonly int enumStatus;
    public readonly string enumeratorName;
    public readonly string deviceClass;
    public readonly string deviceDescription;
    public readonly string driverName;
    public readonly string hardwareId;
    public readonly string physicalDeviceName;
    public readonly string locationInfo;
    /// <summary>
    /// Gates the second block of the constructor: descriptions, IDs, driver details, removability
    /// and alias lookup.
    /// </summary>
    public readonly bool isValidEnumerator;
    public readonly bool isValidClass;
    public readonly string classGuid;
    public string friendlyName;
    public bool isRemovable;
    public System.DateTime lastSeen = System.DateTime.MinValue;
    public string busTypeName = string.Empty;
    public string classDescription = string.Empty;
    /// <summary>
    /// An empty Key means no rule matched; MatchesRegistryFilter and GetDiagnosticReport test Key
    /// against string.Empty.
    /// </summary>
    public AliasRule matchedDevice = new AliasRule(string.Empty, string.Empty);
    public bool isEnabled = false;
    public string lastWarning = string.Empty;
    public string lastError = string.Empty;
    /// <summary>
    /// Default built from a fixed string; replaced in the constructor only for nodes whose
    /// enumerator passes the prefix check.
    /// </summary>
    public USBInterfaceInfo driverDetails = new USBInterfaceInfo(EmbeddedStrings.GetString(-1869974624));

    public DeviceNode(int infoSet, int memberIndex) {
        deviceInfoSet = infoSet;
        devInfoData = new SetupAPI.SP_DEVINFO_DATA();
        // SetupAPI expects cbSize to equal the marshalled size of the struct, so it is computed
        // with Marshal.SizeOf before the enumeration call.
        devInfoData.cbSize = System.Runtime.InteropServices.Marshal.SizeOf((object) devInfoData);
        enumStatus = SetupAPI.SetupDiEnumDeviceInfo (infoSet, memberIndex, ref devInfoData);
        if (enumStatus == 1) {
            devInst = devInfoData.DevInst;
            // If CM_Get_Parent fails, the error is traced and whatever is left in the local is
            // returned, which starts at -1.
            parentDevInst = GetParentDevInst();
            friendlyName = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_FRIENDLYNAME);
            classGuid = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_CLASSGUID);
            enumeratorName = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_ENUMERATOR_NAME);
            isValidEnumerator = IsValidEnumeratorName(enumeratorName);
            deviceClass = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_CLASS);
            isValidClass = IsValidClassName(deviceClass);
            // For nodes failing this check the remaining string fields stay null and matchedDevice
            // keeps its empty default.
            if (isValidEnumerator) {
                deviceDescription = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_DEVICEDESC);
                driverName = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_DRIVER);
                hardwareId = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_HARDWAREID);
                physicalDeviceName = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_PHYSICAL_DEVICE_OBJECT_NAME);
                locationInfo = GetDeviceProperty (SetupAPI.RegPropertyType.SPDRP_LOCATION_INFORMATION);
                var deviceId = GetDeviceIdString();
                driverDetails = new USBInterfaceInfo(deviceId);
                // FindMatchingDevice reads enumeratorName, classGuid and deviceClass, so it must
                // run after those are assigned above.
                isRemovable = IsRemovableDevice();
                FindMatchingDevice();
            }
        }
    }

    /// <summary>
    /// Walks AliasRules in order and keeps the first rule whose upper-cased key equals the
    /// upper-cased enumerator name, class GUID or class name, e.g. a key "usb" matches enumerator
    /// "USB". With no match, matchedDevice is left as it was.
    /// </summary>
    public void FindMatchingDevice() {
        using (var enumerator = Program.PrimaryContext.AliasRules.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                var rule = enumerator.Current;
                // Calls ToUpper on enumeratorName, classGuid and deviceClass, so all three must be
                // non-null here.
                var enumeratorUpper = this.enumeratorName.ToUpper();
                var ruleKey = rule.Key.ToUpper();
                var classGuidUpper = classGuid.ToUpper();
                var classUpper = deviceClass.ToUpper();
                if (ruleKey == enumeratorUpper || ruleKey == classGuidUpper || ruleKey == classUpper) {
                    matchedDevice = new AliasRule(rule.Key, rule.Alias);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// True only when a rule was matched and the upper-cased RegistryFilter contains the matched
    /// key followed by a fixed separator string.
    /// </summary>
    public bool MatchesRegistryFilter() {
        var filter = Program.PrimaryContext.RegistryFilter.ToUpper();
        return (matchedDevice.Key != string.Empty) && filter.Contains(matchedDevice.Key + EmbeddedStrings.GetString (-1869971502));
    }

    /// <summary>
    /// Requires at least three characters and an upper-cased prefix match against a fixed string; a
    /// null name throws on Length.
    /// </summary>
    private static bool IsValidEnumeratorName(string name) {
        return (name.Length >= 3) && name.ToUpper().StartsWith(EmbeddedStrings.GetString(-1869974643));
    }

    /// <summary>
    /// Applies the same length and prefix test as IsValidEnumeratorName.
    /// </summary>
    private static bool IsValidClassName(string name) {
        return (name.Length >= 3) && name.ToUpper().StartsWith(EmbeddedStrings.GetString(-1869974643));
    }

    public SetupAPI.SP_DEVINFO_DATA GetDevInfoData() {
        return devInfoData;
    }

    /// <summary>
    /// Reads one property into a fresh DATA_BUFFER with a size argument of 1024; the call's return
    /// value is not examined, and the result is whatever Buffer holds afterwards.
    /// </summary>
    public string GetDeviceProperty(SetupAPI.RegPropertyType property) {
        var requiredSize = 0;
        SetupAPI.DATA_BUFFER buffer = new SetupAPI.DATA_BUFFER();
        SetupAPI.SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref devInfoData, property, null, ref buffer, 1024, ref requiredSize);
        var value = buffer.Buffer;
        return value;
    }

    /// <summary>
    /// Each status helper below makes its own CM_Get_DevNode_Status call with the stored DevInst,
    /// so results reflect the device at call time; this one returns the status flags.
    /// </summary>
    public int GetDeviceStatus() {
        var status = 0;
        var problem = 0;
        SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, devInfoData.DevInst, 0);
        return status;
    }

    /// <summary>
    /// Same query as GetDeviceStatus, returning the problem code instead.
    /// </summary>
    public int GetProblemCode() {
        var status = 0;
        var problem = 0;
        SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, devInfoData.DevInst, 0);
        return problem;
    }

    private bool IsRemovableDevice() {
        var status = 0;
        var problem = 0;
        SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, devInfoData.DevInst, 0);
        // Tests bit 0x4000 (16384) of the status flags; evaluated once in the constructor and
        // stored in isRemovable.
        return (status & 16384) != 0;
    }

    public bool IsAwaitingRemoval() {
        var status = 0;
        var problem = 0;
        SetupAPI.CM_Get_DevNode_Status(ref status, ref problem, devInfoData.DevInst, 0);
        // True when the problem code equals 47; RequestEject returns early in that case without
        // calling the eject API.
        return problem == 47;
    }

    private int GetParentDevInst() {
        var parent = -1;
        try {
            int result;
            // A nonzero result is wrapped in Win32Exception so it reaches the catch, which traces
            // it with the diagnostic report and does not rethrow.
            if ((result = SetupAPI.CM_Get_Parent(ref parent, devInfoData.DevInst, 0)) != 0)
                throw new System.ComponentModel.Win32Exception(result);
        } catch (System.Exception exception) {
            var message = EmbeddedStrings.GetString (-1869974649) + System.Environment.NewLine;
            System.Diagnostics.Trace.TraceError(message + System.Environment.NewLine + GetDiagnosticReport() + System.Environment.NewLine + exception.ToString());
        }
        return parent;
    }

    public string GetDeviceIdString() {
        var buffer = new System.Text.StringBuilder(4096);
        int result;
        // On failure returns a fixed prefix plus the numeric result instead of throwing, so the
        // constructor still builds a USBInterfaceInfo from that text.
        if ((result = SetupAPI.CM_Get_Device_ID(devInfoData.DevInst, buffer, buffer.Capacity, 0)) != 0)
            return EmbeddedStrings.GetString(-1869974552) + result.ToString();
        return buffer.ToString();
    }

    public void Eject() {
        // Discards the message RequestEject returns; failures remain visible only in lastError and
        // the trace.
        RequestEject(false);
    }

    /// <summary>
    /// With skipEject true nothing is done and an empty string is returned. Otherwise the result is
    /// empty on success or when the node is already awaiting removal, and a fixed prefix plus the
    /// exception message on failure, which is also stored in lastError.
    /// </summary>
    public string RequestEject(bool skipEject) {
        var message = string.Empty;
        try {
            if (!skipEject) {
                if (IsAwaitingRemoval())
                    return string.Empty;
                System.Diagnostics.Trace.TraceInformation(EmbeddedStrings.GetString(-1869974537) + classGuid);
                var vetoName = new System.Text.StringBuilder(1024);
                SetupAPI.PNP_VETO_TYPE vetoType;
                int result;
                // A nonzero result and a veto other than Ok both throw into the catch below, so
                // both failure kinds produce the same message format and trace.
                if ((result = SetupAPI.CM_Request_Device_Eject(GetDevInfoData().DevInst, out vetoType, vetoName, vetoName.Capacity, 0)) != 0)
                    throw new System.ComponentModel.Win32Exception(result);
                if (vetoType != SetupAPI.PNP_VETO_TYPE.Ok) {
                    var vetoMessage = EmbeddedStrings.GetString(-1869974995) + vetoType.ToString();
                    throw new System.Exception(vetoMessage);
                }
                // lastError is cleared only after an eject request that returned 0 with an Ok
                // veto.
                lastError = string.Empty;
                message = string.Empty;
                System.Diagnostics.Trace.TraceInformation( EmbeddedStrings.GetString (-1869974977) );
            }
        } catch (System.Exception EX) {
            message = EmbeddedStrings.GetString(-1869975035) + EX.Message;
            lastError = message;
            System.Diagnostics.Trace.TraceError(message + System.Environment.NewLine + EX.StackTrace +
                                                System.Environment.NewLine + GetDiagnosticReport());
        }
        return message;
    }

    /// <summary>
    /// Appends each labelled value after a newline; problem code, status, awaiting-removal and
    /// registry-filter match are queried live rather than read from fields. If any step throws, the
    /// exception is traced and the partial report built so far is returned.
    /// </summary>
    public string GetDiagnosticReport() {
        var report = string.Empty;
        try {
            var alias = string.Empty;
            // The alias line stays blank unless a rule matched; key and alias are then joined by a
            // fixed separator.
            if (matchedDevice.Key != string.Empty)
                alias = matchedDevice.Key + EmbeddedStrings.GetString(-1869971800) + matchedDevice.Alias;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974929);
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869974976) + alias;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869974867) + GetProblemCode();
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869974852) + GetDeviceStatus();
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974862) + driverDetails.number;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974912) + driverDetails.pid;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974885) + driverDetails.VendorId;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974802) + driverDetails.prod;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974814) + driverDetails.VendorName;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974795) + classDescription;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869974820) + busTypeName;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869975254) + lastError;
            report += System.Environment.NewLine + EmbeddedStrings.GetString(-1869975242) + lastWarning;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975294) + lastSeen;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975192) + IsAwaitingRemoval();
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975178) + isEnabled;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975229) + MatchesRegistryFilter();
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975127) + enumeratorName;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975113) + deviceClass;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975161) + classGuid;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975141) + friendlyName;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975065) + deviceDescription;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975050) + locationInfo;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975102) + hardwareId;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975508) + physicalDeviceName;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975496) + driverName;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975538) + devInst;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975523) + parentDevInst;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975446) + isRemovable;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975435) + isValidClass;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975481) + isValidEnumerator;
            report = report + System.Environment.NewLine + EmbeddedStrings.GetString(-1869975472);
        } catch (System.Exception EX) {
            System.Diagnostics.Trace.TraceInformation( EX.ToString() );
        }
        return report;
    }
}
