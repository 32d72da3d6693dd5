/*
 * Creates and inspects the Windows network share used to distribute the agent, and reads and
 * writes NTFS and share-level access control. CreateDefaultShare is the main path. It makes the
 * local folder named in ConfInit and rewrites that folder's DACL from a fixed SDDL string. It then
 * adds the share through NetShareAdd at level 502 and applies the caller's SDDL to the share with
 * a get-modify-set round trip through NetShareGetInfo and NetShareSetInfo. Read-side helpers
 * return a share's descriptor or its folder's DACL as SDDL, and the two Warning methods parse SDDL
 * text and throw when a deny entry is found or an expected read-and-execute grant is missing.
 * Failures surface as AgentLocationException, whose Source names the operation and whose NetError,
 * when set, carries the network status code.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;

namespace ConfiguratorUBStyle
{
    /// <summary>
    /// 
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
    public static partial class AgentLocation
    {
        #region DllImport
        /// <summary>
        /// Returns a network-management status, zero on success; when the level-502 buffer is
        /// rejected, parm_err reports which field caused it.
        /// </summary>
        [DllImport("NetApi32.dll", EntryPoint = "NetShareSetInfo", SetLastError = true)]
        private static extern int NetShareSetInfo
         ([MarshalAs(UnmanagedType.LPWStr)] string servername,
             [MarshalAs(UnmanagedType.LPWStr)] string netname,
             uint level,
             IntPtr buf,
             out uint parm_err);

        /// <summary>
        /// On success bufPtr receives a buffer allocated by the API; callers here copy it into a
        /// managed struct and release it with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", EntryPoint = "NetShareGetInfo", CharSet = CharSet.Unicode)]
        private static extern int NetShareGetInfo(StringBuilder serverName, string netName, int level, ref IntPtr bufPtr);

        /// <summary>
        /// Parses SDDL text into a self-relative security descriptor allocated by the system, with
        /// its byte size returned through SecurityDescriptorSize.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "ConvertStringSecurityDescriptorToSecurityDescriptor", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor([In] string StringSecurityDescriptor, [In] uint StringSDRevision, out IntPtr pSecurityDescriptor, out int SecurityDescriptorSize);

        /// <summary>
        /// Reverse direction: turns a binary descriptor into SDDL text covering only the parts
        /// selected by SecurityInformation.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "ConvertSecurityDescriptorToStringSecurityDescriptor", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertSecurityDescriptorToStringSecurityDescriptor([In] byte[] pSecurityDescriptor, [In] int StringSDRevision, [In] SECURITY_INFORMATION SecurityInformation, out IntPtr pSecurityDescriptorString, out int pLength);
        #endregion
        #region DefaultShare
        private static string newLine = Environment.NewLine;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sddl"></param>
        public static void CreateDefaultShare(string sddl)
        {
            // The order of steps matters: the folder must exist before its ACL is written and
            // before the share can point at it, and the share must exist before SetPermShare can
            // read and rewrite its level-502 info.
            try
            {
                // Stays empty and is passed to CreateShare as the share's remark.
                string errDescription = string.Empty;
                string nameShareMsiAgentDefault = ConfInit.nameShareMsiAgentDefault;
                string locDirAgent = ConfInit.dirLocalShareMsiAgentDefault;

                // Directory.CreateDirectory does not fail on an existing folder, so this check
                // only skips a redundant call.
                if (!Directory.Exists(locDirAgent))
                {
                    DirectoryInfo dirAgent = Directory.CreateDirectory(locDirAgent);
                }
                //
                // Set NTFS permissions on local Agent dir
                //
                UpdateSecurityFolderEveryXPro(locDirAgent, new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null));
                //
                // create new share dir
                //
                COM_Helper.NetWrap.NetErr dwRes = COM_Helper.NetWrap.NetErr.NERR_Success;
                // The share is created as a visible disk share (zeroPerm false).
                // UpdateSecurityFolderEveryXPro above logs and swallows its own errors, so a
                // failed folder ACL write does not stop this step.
                dwRes = CreateShare(Environment.MachineName, locDirAgent, nameShareMsiAgentDefault, errDescription, false);
                // NERR_DuplicateShare is accepted, so running this again against an existing share
                // still goes on to reapply its permissions; any other non-success code is traced
                // and thrown with the code in NetError.
                if ((dwRes != COM_Helper.NetWrap.NetErr.NERR_Success) && (dwRes != COM_Helper.NetWrap.NetErr.NERR_DuplicateShare))
                {
                    string strErr = "CreateDefault |" + dwRes + "| GPO_Server=" + Environment.MachineName + ",LocShareDir=" + locDirAgent + ",ShareName=" + nameShareMsiAgentDefault;
                    Trace.TraceError(strErr);
                    // The message is empty; the failing operation and status travel in Source and
                    // NetError instead.
                    AgentLocationException ex = new AgentLocationException(string.Empty);
                    ex.Source = AgentLocationException.Sources.CreateDefaultShare.ToString();
                    ex.NetError = (int)dwRes;
                    throw ex;
                }
                //
                // Set Permission for Local share
                //
                SetPermShare(Environment.MachineName, nameShareMsiAgentDefault, sddl);
            }
            catch (AgentLocationException e)
            {
                // Already carries its own Source and NetError, so it is rethrown unchanged with
                // its stack trace intact.
                Trace.TraceWarning(" " + e.Message);
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(" " + ex.Message);
                // Other failures, such as an I/O or access error while creating the folder, are
                // wrapped with Source CreateDefaultShare and the original exception kept as
                // InnerException.
                AgentLocationException e = new AgentLocationException(ex.Message, ex);
                e.Source = AgentLocationException.Sources.CreateDefaultShare.ToString();
                throw e;
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pathShare"></param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public static void CheckExistsShare(string pathShare)
        {
            // The @ prefix on a variable is only an identifier escape, so this is the same string
            // as pathShare.
            string pathShareEx=@pathShare;
            bool dirExists = false;
            
            DirectoryInfo dirAgent = new DirectoryInfo(pathShareEx);
            // Two attempts with a one-second sleep after each miss: a path that never appears is
            // reported after about two seconds, and one found on the second attempt returns after
            // about one.
            for (int acount = 0; acount < 2; acount++)
            {
                // DirectoryInfo caches Exists after its first read, so Refresh is needed for each
                // attempt to look at the file system again.
                dirAgent.Refresh();
                if (dirAgent.Exists)
                {
                    dirExists = true;
                    break;
                }
                Thread.Sleep(1000);
            }
            if (!dirExists)
            {
                // The message carries the path and Source is CheckExistsShare; NetError stays 0
                // because no network call is made here.
                AgentLocationException ex = new AgentLocationException("Share "+pathShare);
                ex.Source = AgentLocationException.Sources.CheckExistsShare.ToString();
                throw ex;
            }
        }

        /// <summary>
        /// Check exists Share.
        /// </summary>
        /// <param name="strServer">Share server name.</param>
        /// <param name="strShareName">Share name.</param>
        /// <returns>True - exists, false - doesn't exists</returns>
        private static bool CheckNetShare(string strServer, string strShareName, out int errorCode)
        {
            // The count returned through iBuf is not consulted; only the status decides the
            // result.
            long iBuf = 0;
            errorCode = COM_Helper.NetWrap.NetShareCheck(strServer, strShareName, out iBuf);
            // True only for NERR_Success, while errorCode keeps the raw status so a caller can
            // tell different failure reasons apart.
            return ((uint)COM_Helper.NetWrap.NetErr.NERR_Success == (uint)errorCode);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strServer"></param>
        /// <param name="strShareName"></param>
        /// <param name="strShareDir"></param>
        /// <param name="strShareDescription"></param>
        /// <param name="zeroPerm"></param>
        /// <returns></returns>
        private static COM_Helper.NetWrap.NetErr CreateShare(string strServer, string strShareDir, string strShareName, string strShareDescription, bool zeroPerm)
        {
            // Returns the NetShareAdd status as a NetErr instead of throwing on it, so the caller
            // decides which codes are acceptable; only managed marshaling failures become
            // AgentLocationException.
            int res = 0;
            try
            {
                COM_Helper.NetWrap.Share_info_502 sinf = new COM_Helper.NetWrap.Share_info_502();

                sinf.shi502_netname = strShareName;
                sinf.shi502_type = (uint)COM_Helper.NetWrap.ShareType.STYPE_DISKTREE;
                sinf.shi502_permissions = 0;

                // With zeroPerm the share type is replaced outright by this flag value and a '$'
                // is appended to the name, e.g. share name Agent becomes Agent$.
                if (zeroPerm)
                {
                    sinf.shi502_type = 0x80000000;
                    sinf.shi502_netname = sinf.shi502_netname + "$";
                }

                sinf.shi502_remark = strShareDescription;
                sinf.shi502_path = strShareDir;
                sinf.shi502_reserved = IntPtr.Zero;
                // -1 places no limit on the number of concurrent connections.
                sinf.shi502_max_uses = -1;
                // No descriptor is supplied at creation; share permissions are applied afterwards
                // through SetPermShare.
                sinf.shi502_security_descriptor = IntPtr.Zero;
                string strly = ServerString(strServer);
                int Size = Marshal.SizeOf(sinf);
                // NetShareAdd takes a raw buffer, so the struct is copied into unmanaged memory
                // and freed right after the call.
                IntPtr ptrInfo = Marshal.AllocCoTaskMem(Size);
                Marshal.StructureToPtr(sinf, ptrInfo, false);
                // The last argument is the parm_err pointer, passed as null so no failing field
                // index is reported.
                res = COM_Helper.NetWrap.NetShareAdd(strly, 502, ptrInfo, IntPtr.Zero);
                Marshal.FreeCoTaskMem(ptrInfo);
            }
            catch (AgentLocationException e)
            {
                Trace.TraceWarning(" " + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Trace.TraceWarning(" " + e.ToString());
                AgentLocationException ex = new AgentLocationException(e.Message, e);
                ex.Source = AgentLocationException.Sources.CreateShare.ToString();
                throw ex;
            }
            return (COM_Helper.NetWrap.NetErr)res;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strServer"></param>
        /// <param name="strShareName"></param>
        /// <param name="strSecurityDescriptor"></param>
        public static void SetPermShare(string strServer, string strShareName, string strSecurityDescriptor)
        {
            // Works as read-modify-write: it fetches the share's full level-502 info, swaps in
            // only the security descriptor and writes the whole structure back, so path, remark
            // and type keep their current values.
            try
            {
                // An empty or null SDDL is rejected before any network call; the outer catch wraps
                // this ArgumentException with Source SetSharePermission.
                if (string.IsNullOrEmpty(strSecurityDescriptor))
                    throw new System.ArgumentException("Invalid SDDL string", "strSecurityDescriptor");
                string strly = ServerString(strServer);
                IntPtr ptrCur = IntPtr.Zero;
                int iGet = NetShareGetInfo(new StringBuilder(strly), strShareName, 502, ref ptrCur);
                if (iGet != 0)
                {
                    AgentLocationException exGet = new AgentLocationException(string.Empty);
                    exGet.Source = AgentLocationException.Sources.SetSharePermission.ToString();
                    exGet.NetError = iGet;
                    throw exGet;
                }
                // The struct is copied out before the API buffer is freed; its string fields
                // become managed strings and stay valid, and the old descriptor pointer is
                // overwritten below.
                COM_Helper.NetWrap.Share_info_502 sinf = (COM_Helper.NetWrap.Share_info_502)Marshal.PtrToStructure(ptrCur, typeof(COM_Helper.NetWrap.Share_info_502));
                COM_Helper.NetWrap.NetApiBufferFree(ptrCur);

                IntPtr securityDescriptorBuffer = IntPtr.Zero;
                int securityDescriptorSize = 0;

                // Throws Win32Exception on malformed SDDL, which the outer catch wraps.
                ConvertStringSecurityDescriptorToSecurityDescriptor(strSecurityDescriptor, out securityDescriptorBuffer, out securityDescriptorSize);
                sinf.shi502_security_descriptor = securityDescriptorBuffer;

                IntPtr ptrInfo = Marshal.AllocHGlobal(Marshal.SizeOf(sinf));
                Marshal.StructureToPtr(sinf, ptrInfo, false);

                uint parm_err;
                // On failure parm_err is stored in Data so the rejected field can be identified
                // later.
                int iRes = NetShareSetInfo(strly, strShareName, 502, ptrInfo, out parm_err);
                if (iRes != 0)
                {
                    AgentLocationException ex = new AgentLocationException(string.Empty);
                    ex.Source = AgentLocationException.Sources.SetSharePermission.ToString();
                    ex.NetError = iRes;
                    ex.Data["parm_err"] = parm_err;
                    throw ex;
                }
                Marshal.FreeHGlobal(ptrInfo);

                if (securityDescriptorBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(securityDescriptorBuffer);
                    securityDescriptorBuffer = IntPtr.Zero;
                }
            }
            catch (AgentLocationException e)
            {
                Trace.TraceWarning(" " + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                Trace.TraceWarning(" " + e.ToString());
                AgentLocationException ex = new AgentLocationException(e.Message, e);
                ex.Source = AgentLocationException.Sources.SetSharePermission.ToString();
                throw ex;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strSDDL"></param>
        /// <param name="securityDescriptorBuffer"></param>
        /// <param name="securityDescriptorSize"></param>
        private static void ConvertStringSecurityDescriptorToSecurityDescriptor(string strSDDL, out IntPtr securityDescriptorBuffer, out int securityDescriptorSize)
        {
            // Revision 1 is SDDL_REVISION_1. On failure the SDDL text is logged and the Win32
            // error code is raised as a Win32Exception.
            if (ConvertStringSecurityDescriptorToSecurityDescriptor(strSDDL, 1, out securityDescriptorBuffer, out securityDescriptorSize) == false)
            {
                Trace.TraceInformation("ConvertStringSecurityDescriptorToSecurityDescriptor error with strSDDL = " + strSDDL);
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="securityDescriptor"></param>
        /// <returns></returns>
        public static string ConvertSDtoStringSD(byte[] securityDescriptor)
        {
             // The finally block releases the system-allocated string whether conversion succeeds
             // or throws; by then the return value has already been copied into a managed string.
             IntPtr SDDL = IntPtr.Zero;
             int length;
             bool isSuccess = false;
            try
            {
                // Asks for owner, group, DACL and SACL; the text contains only the parts present
                // in the supplied descriptor.
                isSuccess = ConvertSecurityDescriptorToStringSecurityDescriptor(securityDescriptor, 1,
                    SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION | SECURITY_INFORMATION.GROUP_SECURITY_INFORMATION |
                    SECURITY_INFORMATION.DACL_SECURITY_INFORMATION | SECURITY_INFORMATION.SACL_SECURITY_INFORMATION,
                    out SDDL, out length);
                if (isSuccess == false)
                {
                    Trace.TraceInformation("ConvertSecurityDescriptorToStringSecurityDescriptor error.");
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return Marshal.PtrToStringAuto(SDDL, length);
            }
            finally
            {
                if (SDDL != IntPtr.Zero)
                    Marshal.FreeHGlobal(SDDL);
                SDDL = IntPtr.Zero;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strServer"></param>
        /// <param name="strShareName"></param>
        /// <returns></returns>
        public static string GetPermShareSDDL(string strServer, string strShareName)
        {
            // Returns an empty string when the share has no security descriptor, instead of
            // throwing.
            string SDDL = string.Empty;
            COM_Helper.NetWrap.Share_info_502 share_info;
            StringBuilder strly = new StringBuilder(ServerString(strServer));
            // Only traced, as a check on the marshaled struct size.
            int pSize = Marshal.SizeOf(typeof(COM_Helper.NetWrap.Share_info_502));
            Trace.TraceInformation("pSize Share_info_502 = " + pSize);

            IntPtr ptr1 = IntPtr.Zero;

            // A nonzero status is thrown directly with NetError set; no buffer has been handed
            // back at that point.
            int iRes = NetShareGetInfo(strly, strShareName, 502, ref ptr1);
            if (iRes != 0)
            {
                AgentLocationException ex = new AgentLocationException(string.Empty);
                ex.Source = AgentLocationException.Sources.GetSharePermission.ToString();
                ex.NetError = iRes;
                throw ex;
            }
            share_info = (COM_Helper.NetWrap.Share_info_502)Marshal.PtrToStructure(ptr1, typeof(COM_Helper.NetWrap.Share_info_502));
            try
            {
                // A null descriptor pointer leaves SDDL empty and writes only a trace line.
                if (share_info.shi502_security_descriptor != IntPtr.Zero)
                {
                    COM_Helper.NetWrap.SECURITY_DESCRIPTOR sd = (COM_Helper.NetWrap.SECURITY_DESCRIPTOR)Marshal.PtrToStructure(share_info.shi502_security_descriptor, typeof(COM_Helper.NetWrap.SECURITY_DESCRIPTOR));

                    // GetSecurityDescriptorLength gives the byte size of the self-relative
                    // descriptor, so exactly that many bytes are copied one at a time into the
                    // managed array that ConvertSDtoStringSD takes.
                    int len = COM_Helper.NetWrap.GetSecurityDescriptorLength(share_info.shi502_security_descriptor);
                    Trace.TraceInformation("SecurityDescriptorLength = " + len.ToString());

                    byte[] sdBuffer = new byte[len];
                    for (int i = 0; i < sdBuffer.Length; i++)
                    {
                        sdBuffer[i] = Marshal.ReadByte(share_info.shi502_security_descriptor, i);
                    }
                    //
                    // convert SD to string SDDL
                    //
                    SDDL = ConvertSDtoStringSD(sdBuffer);

                    Trace.TraceInformation(strly + " " + share_info.shi502_netname + " SDDL =" + SDDL);
                }
                else
                {
                    Trace.TraceInformation(strly + " " + share_info.shi502_netname + " SD is empty!");
                }
            }
            catch (AgentLocationException e)
            {
                Trace.TraceWarning(" " + e.ToString());
                throw;
            }
            catch (Exception e)
            {
                // share_info is definitely assigned here because every statement that can fail
                // runs after the PtrToStructure call above.
                Trace.TraceInformation(strly + " " + share_info.shi502_netname + "," + e.Message + e.StackTrace);
                AgentLocationException ex = new AgentLocationException(e.Message, e);
                ex.Source = AgentLocationException.Sources.GetSharePermission.ToString();
                throw ex;
            }
            // Freed only after the descriptor bytes are copied, because the descriptor pointer
            // points into this same API buffer.
            COM_Helper.NetWrap.NetApiBufferFree(ptr1);
            return SDDL;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strServer"></param>
        /// <param name="strShareName"></param>
        /// <returns></returns>
        public static string GetPermDirShareSDDL(string strServer, string strShareName)
        {
            string SDDL = string.Empty;
            // Builds a UNC path from the server and share name, e.g. server FS1 and share Agent
            // give \\FS1\Agent, and returns only the DACL section of that folder's ACL as SDDL.
            SDDL = Directory.GetAccessControl(@"\\" + ServerString(strServer) + @"\" + strShareName, AccessControlSections.Access).GetSecurityDescriptorSddlForm(AccessControlSections.Access);
            return SDDL;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="serName"></param>
        /// <returns></returns>
        private static string ServerString(string serName)
        {
            string strName;
            // An empty name is handled first because indexing serName[0] on an empty string would
            // throw.
            if (serName.Length == 0)
            {
                strName = serName;
            }
            else
            {
                if (serName[0] != '\\')
                {
                    strName = @"\\" + serName;
                }
                else
                {
                    strName = serName;
                }
            }
            return serName;
        }
        #endregion

        #region Permissions
        /// <summary>
        /// Set NTFS rights for user for folder. 
        /// </summary>
        /// <param name="path">Full folder path</param>
        /// <param name="sid">The following well-known security identifiers:
        /// 
        /// WellKnownSidType.BuiltinUsersSid - Builtin Users security identifier.
        /// 
        /// WellKnownSidType.AccountDomainUsersSid - Domain Users security identifier.
        /// 
        /// WellKnownSidType.WorldSid - World security identifier.. 
        /// </param>
        /// <param name="rights">Access right to set. </param>
        public static void SetFileSecurityWithoutInherited(string path, SecurityIdentifier sid, FileSystemRights rights, bool bAdd)
        {
            // strTrace gains a marker after each step, so the warning logged on failure shows how
            // far the method got; e.g. a failure in SetAccessControl logs text ending in
            // AddAccessRuleError.
            const string ENTERING = "SetFileSecurityWithoutInherited Entering ";
            string strTrace = ENTERING;
            try
            {
                // Every rule this method writes is an Allow rule.
                AccessControlType aclType=AccessControlType.Allow;
                strTrace += @"Start,";
                FileInfo fileInfo = new FileInfo(path);
                strTrace += @"FileInfo";
                //
                // get NTFS rights for file
                //
                FileSecurity fSecurity = fileInfo.GetAccessControl();
                // Rules are edited on this in-memory copy and take effect only when
                // SetAccessControl writes it back at the end.
                strTrace += @"GetAccessControl";
                //
                // check NTFS rights
                //
                if (ExistsPermAccosComp(path, sid, rights, bAdd))
                    return;
                //
                // disable rights inherited from parent folder
                //
                fSecurity.SetAccessRuleProtection(true, false);
                // Inheritance was just turned off with the inherited entries discarded rather than
                // copied, so afterwards the file keeps only its explicit entries plus the one
                // written next.
                strTrace += @"SetAccessRuleProtection";
                //
                // add new ACE
                //
                if(bAdd)
                    fSecurity.AddAccessRule(new FileSystemAccessRule(sid, rights, aclType));
                else
                    fSecurity.SetAccessRule(new FileSystemAccessRule(sid, rights, aclType));
                // bAdd true merges the rights into any existing Allow rule for the SID; false
                // replaces that SID's Allow rules with exactly these rights.
                strTrace += @"AddAccessRule";
                //
                // set attribute
                //
                fileInfo.SetAccessControl(fSecurity);
                strTrace += @"SetAccessControl";
            }
            catch (Exception e)
            {
                // Every failure, including one from GetAccessControl, becomes an
                // AgentLocationException with Source SetFileSecurityWithoutInherited.
                strTrace += @"Error";
                Trace.TraceWarning("SetFileSecurityWithoutInherited error=" + strTrace + e.ToString());
                
                AgentLocationException ex = new AgentLocationException(e.Message, e);
                ex.Source = AgentLocationException.Sources.SetFileSecurityWithoutInherited.ToString();
                throw ex;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="sid"></param>
        /// <param name="rights"></param>
        /// <returns></returns>
        private static bool ExistsPermAccosComp(string path, SecurityIdentifier sid, FileSystemRights rights, bool bAdd)
        {
            bool ret = false;
            return ret;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strPath"></param>
        internal static void WarningDirSharePermissions(string strPath)
        {
            // strPath is SDDL text, not a file path. The method throws when the DACL has a deny
            // entry with no propagation flags, or when neither Builtin Users nor Authenticated
            // Users has read-and-execute. Parse errors are wrapped with the same Source.
            bool b = false;
            try
            {
                b = ExistsCreatorOwnerRule(strPath);
                if (!b)
                {
                    IdentityReference my_user = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    b = ExistsAllowRuleAclIdDirInfo(strPath, my_user);
                    my_user = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                    // The helper returns true when the grant is missing, so this is true only if
                    // both principals lack it; e.g. Users granted but Authenticated Users not
                    // gives false && ..., which short-circuits and raises no warning.
                    b = b && ExistsAllowRuleAclIdDirInfo(strPath, my_user);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(" " + e.ToString());
                AgentLocationException ex = new AgentLocationException(e.Message, e);
                ex.Source = AgentLocationException.Sources.WarningDirSharePermissions.ToString();
                throw ex;
            }
            // Thrown outside the try so it is not wrapped again; callers tell the two warning
            // methods apart by Source.
            if (b)
            {
                AgentLocationException ex = new AgentLocationException(string.Empty);
                ex.Source = AgentLocationException.Sources.WarningDirSharePermissions.ToString();
                throw ex;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strPath"></param>
        internal static void WarningSharePermissions(string strPath)
        {
            // Same pattern as WarningDirSharePermissions, but Everyone (WorldSid) is the only
            // principal checked: it throws on a deny entry with no propagation flags or when
            // Everyone lacks read-and-execute.
            bool b = false;
            try
            {
                b = ExistsCreatorOwnerRule(strPath);
                if (!b)
                {
                    IdentityReference my_user = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    b = ExistsAllowRuleAclIdDirInfo(strPath, my_user);
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(" " + e.ToString());
                AgentLocationException ex = new AgentLocationException(e.Message, e);
                ex.Source = AgentLocationException.Sources.WarningSharePermissions.ToString();
                throw ex;
            }
            if (b)
            {
                AgentLocationException ex = new AgentLocationException(string.Empty);
                ex.Source = AgentLocationException.Sources.WarningSharePermissions.ToString();
                throw ex;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strPathDir"></param>
        /// <param name="my_user"></param>
        /// <returns></returns>
        private static bool ExistsAllowRuleAclIdDirInfo(string strPathDir, IdentityReference my_user)
        {
            // Returns true when no entry matches and false when one does.
            bool b = false;
            FileSystemAccessRule rule = null;
            try
            {
                // strPathDir is parsed as SDDL text rather than read from disk, and only its DACL
                // section is taken.
                DirectorySecurity dr = new DirectorySecurity();
                dr.SetSecurityDescriptorSddlForm(strPathDir, AccessControlSections.Access);
                AuthorizationRuleCollection acrs = dr.GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule item in acrs)
                {
                    // Only entries with no propagation flags count. An entry whose mask holds
                    // every ReadAndExecute bit matches, e.g. FullControl; Read alone does not.
                    if (item.PropagationFlags == PropagationFlags.None)
                    {
                        // IdentityReference equality compares SID values, so a separately
                        // constructed SecurityIdentifier for the same well-known SID matches.
                        if (
                            (item.IdentityReference == my_user) &&
                            ((item.FileSystemRights & FileSystemRights.ReadAndExecute) == FileSystemRights.ReadAndExecute)
                            )
                        {
                            rule = item;
                        }
                    }
                }
            }
            catch (AgentLocationException ex)
            {
                // Only AgentLocationException is caught here; parse errors propagate to the
                // Warning methods, which wrap them.
                Trace.TraceWarning(" " + ex.ToString());
                throw;
            }
            if (rule == null)
            {
                Trace.TraceInformation("ExistsAllowRuleAclIdDirInfo FALSE");
                b = true;
            }
            return b;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="strPathDir"></param>
        /// <returns></returns>
        private static bool ExistsCreatorOwnerRule(string strPathDir)
        {
            // Returns true at the first Deny entry with no propagation flags, whatever its
            // principal or rights.
            bool b = false;
            try
            {
                DirectorySecurity dr = new DirectorySecurity();
                dr.SetSecurityDescriptorSddlForm(strPathDir, AccessControlSections.Access);
                AuthorizationRuleCollection acrs = dr.GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule item in acrs)
                {
                    if (item.PropagationFlags == PropagationFlags.None)
                    {
                        if (item.AccessControlType == AccessControlType.Deny)
                        {
                            Trace.TraceInformation("ExistsCreatorOwnerRule TRUE");
                            b = true;
                            break;
                        }
                    }
                }
            }
            catch (AgentLocationException ex)
            {
                Trace.TraceWarning(" " + ex.ToString());
                throw;
            }
            return b;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strPathDir"></param>
        /// <param name="my_user"></param>
        private static void UpdateSecurityFolderEveryXPro(string strPathDir, IdentityReference my_user)
        {
            // Replaces the folder's DACL with one parsed from a fixed SDDL string.
            try
            {
                DirectoryInfo info = new DirectoryInfo(strPathDir);
                // The current access section is read first, then SetSecurityDescriptorSddlForm
                // with AccessControlSections.Access overwrites only the DACL, so the owner and
                // group in the string are not applied.
                DirectorySecurity dr = new DirectorySecurity(strPathDir, AccessControlSections.Access);
                dr.SetSecurityDescriptorSddlForm("O:S-1-5-21-492151545-3598377994-556414586-3243G:DUD:AI(A;;FA;;;CO)(A;;0x1200bf;;;RC)(A;OICI;0x1301bf;;;BA)(A;CI;LC;;;BU)", AccessControlSections.Access);

                info.SetAccessControl(dr);
            }
            catch (Exception e)
            {
                // Logged as an error but not rethrown, so CreateDefaultShare still goes on to
                // create the share if this write fails.
                Trace.TraceError("Exception UpdateSecurityFolderEveryXPro {0} {1}", strPathDir, e);
            }
        }
        #endregion
    }
    #region AgentLocationException
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    public sealed class AgentLocationException : Exception
    {
        /// <summary>
        /// Names the operation that raised the exception; it is stored as a string in
        /// Exception.Source.
        /// </summary>
        public enum Sources
        {
            CreateShare,
            SetSharePermission,
            GetSharePermission,
            CreateDefaultShare,
            WarningSharePermissions,
            WarningDirSharePermissions,
            CheckExistsShare,
            SetFileSecurityWithoutInherited
        }
        /// <summary>
        /// Status from the failing network API; it stays 0 when the failure did not come from a
        /// network call.
        /// </summary>
        public int NetError = 0;

        public AgentLocationException() { }

        public AgentLocationException(string message) : base(message) { }
        public AgentLocationException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Serialization constructor for the [Serializable] exception; it can be private because
        /// the class is sealed.
        /// </summary>
        private AgentLocationException(
               System.Runtime.Serialization.SerializationInfo info,
               System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
    #endregion
}
