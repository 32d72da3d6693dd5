using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Text;

namespace PrivaLio.GPO
{
    /// <summary>
    /// Software installation through a group policy: the Windows Installer packages of the
    /// policy's class store in the directory (CN=Packages,CN=Class Store,CN=Machine or CN=User
    /// under the policy's entry), one packageRegistration entry per package, named by a new GUID
    /// (the package id). A package here is the one named packageName; msiPathSrc is the path
    /// (on a share) the clients install it from. The MSI helpers read and write a package's
    /// Property table (msi.dll).
    /// </summary>
    public class GPOSoftwareInstallation
    {
        public string msiPathSrc = string.Empty;

        private readonly GPOManager gpoManager;
        private readonly string packageName;
        private readonly string subCategory;
        private readonly GPOConfiguration configuration;

        public GPOSoftwareInstallation(GPOManager gpoManager, string packageName, string subCategory, GPOConfiguration configuration)
        {
            this.gpoManager = gpoManager;
            this.packageName = packageName;
            this.subCategory = subCategory;
            this.configuration = configuration;
        }

        /// <summary>
        /// The product's own folder in the domain's SYSVOL share, ending with '\'.
        /// </summary>
        public static string GetEllaVanSysvolDir(string domain, string domainController)
        {
            return @"\\" + domainController + @"\sysvol\" + domain + @"\EllaVan\";
        }

        /// <summary>
        /// True unless the policy holds exactly one package of this name, installed from msiPathSrc.
        /// </summary>
        public bool SingleNeedsUpdate()
        {
            List<DirectoryEntry> packages = Packages();
            bool single = packages.Count == 1
                && string.Equals((string)packages[0].Properties["msiFileList"].Value, "0:" + msiPathSrc, StringComparison.OrdinalIgnoreCase);
            packages.ForEach(package => package.Dispose());
            return !single;
        }

        /// <summary>
        /// Takes every package of this name out of the policy.
        /// </summary>
        public void UninstallPackages()
        {
            foreach (DirectoryEntry package in Packages())
            {
                Trace.TraceInformation("Removing package " + package.Name + " (" + packageName + ") from the policy");
                package.DeleteTree();
                package.Dispose();
            }
        }

        /// <summary>
        /// Adds the package, assigned or published, and gives its id.
        /// </summary>
        public string InstallPackage(InstallDeploymentMethod method)
        {
            string id = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            using (DirectoryEntry store = ClassStore(true))
            using (DirectoryEntry package = store.Children.Add("CN=" + id, "packageRegistration"))
            {
                package.Properties["displayName"].Value = packageName;
                package.Properties["msiFileList"].Value = "0:" + msiPathSrc;
                package.Properties["packageType"].Value = 5;
                package.Properties["packageFlags"].Value = (int)(method == InstallDeploymentMethod.Assigned ? PackageFlags.PF_ASSIGNED : PackageFlags.PF_PUBLISHED);
                if (!string.IsNullOrEmpty(subCategory))
                    package.Properties["categories"].Value = subCategory;
                package.CommitChanges();
            }
            Trace.TraceInformation("Package " + packageName + " (" + msiPathSrc + ") added to the policy as " + id + ", " + method);
            return id;
        }

        /// <summary>
        /// The package is removed from computers that leave the policy's scope.
        /// </summary>
        public void SetFlags_UninstallWhenOutScope(string id)
        {
            ChangeFlags(id, PackageFlags.PR_UNINSTALL_ON_REMOVE, 0);
        }

        /// <summary>
        /// The package is installed at once, not only advertised.
        /// </summary>
        public void SetFlags_InstallApplicationOnLogon(string id)
        {
            ChangeFlags(id, PackageFlags.PF_AUTO_INSTALL, 0);
        }

        public void ResetFlags(string id, PackageFlags flags)
        {
            ChangeFlags(id, 0, flags);
        }

        /// <summary>
        /// Counts the policy's version up for the software installation change.
        /// </summary>
        public void IncrementGPVer()
        {
            GPOClass.IncrementGPVer(gpoManager.domain, gpoManager.domainController, gpoManager.gpo.ID,
                configuration == GPOConfiguration.User ? Configuration.egUSER : Configuration.egMACHINE,
                ExtensionNames.egABSTRACT_VERSION | ExtensionNames.egSOFTWARE_INSTALLATION);
        }

        private void ChangeFlags(string id, PackageFlags set, PackageFlags clear)
        {
            using (DirectoryEntry store = ClassStore(false))
            using (DirectoryEntry package = store.Children.Find("CN=" + id, "packageRegistration"))
            {
                int flags = Convert.ToInt32(package.Properties["packageFlags"].Value ?? 0);
                package.Properties["packageFlags"].Value = (flags | (int)set) & ~(int)clear;
                package.CommitChanges();
            }
        }

        private List<DirectoryEntry> Packages()
        {
            List<DirectoryEntry> packages = new List<DirectoryEntry>();
            using (DirectoryEntry store = ClassStore(true))
            {
                foreach (DirectoryEntry package in store.Children)
                {
                    if (string.Equals((string)package.Properties["displayName"].Value, packageName, StringComparison.OrdinalIgnoreCase))
                        packages.Add(package);
                    else
                        package.Dispose();
                }
            }
            return packages;
        }

        /// <summary>
        /// The policy's class store, made when create is set and it is missing.
        /// </summary>
        private DirectoryEntry ClassStore(bool create)
        {
            string half = configuration == GPOConfiguration.User ? "CN=User" : "CN=Machine";
            DirectoryEntry entry = new DirectoryEntry("LDAP://" + gpoManager.domainController + "/" + gpoManager.gpo.Path);
            foreach (string child in new[] { half, "CN=Class Store", "CN=Packages" })
            {
                DirectoryEntry next;
                try
                {
                    next = entry.Children.Find(child);
                }
                catch (DirectoryServicesCOMException)
                {
                    if (!create)
                        throw;
                    next = entry.Children.Add(child, child == "CN=Class Store" ? "classStore" : "container");
                    next.CommitChanges();
                }
                entry.Dispose();
                entry = next;
            }
            return entry;
        }

        [DllImport("msi", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenDatabase(string path, IntPtr persist, out IntPtr database);

        [DllImport("msi", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseApplyTransform(IntPtr database, string transform, int errorConditions);

        [DllImport("msi", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);

        [DllImport("msi")]
        private static extern uint MsiViewExecute(IntPtr view, IntPtr record);

        [DllImport("msi")]
        private static extern uint MsiViewFetch(IntPtr view, out IntPtr record);

        [DllImport("msi")]
        private static extern IntPtr MsiCreateRecord(uint fields);

        [DllImport("msi", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordSetString(IntPtr record, uint field, string value);

        [DllImport("msi", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordGetString(IntPtr record, uint field, StringBuilder value, ref uint length);

        [DllImport("msi")]
        private static extern uint MsiDatabaseCommit(IntPtr database);

        [DllImport("msi")]
        private static extern uint MsiCloseHandle(IntPtr handle);

        /// <summary>
        /// Reads a property of the package (with the transform applied, when one is named). Returns
        /// 0 when found, 259 (no more items) when the package has no such property, else the
        /// Windows Installer error.
        /// </summary>
        public static uint ReadMSIProperty(string msiPath, string transform, string property, out string value)
        {
            value = string.Empty;
            IntPtr database, view = IntPtr.Zero, record = IntPtr.Zero, found = IntPtr.Zero;
            uint result = MsiOpenDatabase(msiPath, IntPtr.Zero, out database);
            if (result != 0)
                return result;
            try
            {
                if (!string.IsNullOrEmpty(transform) && (result = MsiDatabaseApplyTransform(database, transform, 0)) != 0)
                    return result;
                if ((result = MsiDatabaseOpenView(database, "SELECT `Value` FROM `Property` WHERE `Property` = ?", out view)) != 0)
                    return result;
                record = MsiCreateRecord(1);
                MsiRecordSetString(record, 1, property);
                if ((result = MsiViewExecute(view, record)) != 0 || (result = MsiViewFetch(view, out found)) != 0)
                    return result;
                uint length = 1024;
                StringBuilder text = new StringBuilder((int)length);
                if ((result = MsiRecordGetString(found, 1, text, ref length)) == 0)
                    value = text.ToString();
                return result;
            }
            finally
            {
                foreach (IntPtr handle in new[] { found, record, view, database })
                    if (handle != IntPtr.Zero)
                        MsiCloseHandle(handle);
            }
        }

        /// <summary>
        /// Sets a property of the package (replacing its value or adding it) and saves the package.
        /// Returns 0 or the Windows Installer error.
        /// </summary>
        public static uint WriteMSIProperty(string msiPath, string property, string value)
        {
            IntPtr database;
            uint result = MsiOpenDatabase(msiPath, new IntPtr(1), out database);
            if (result != 0)
                return result;
            try
            {
                string[] queries = { "DELETE FROM `Property` WHERE `Property` = ?", "INSERT INTO `Property` (`Property`, `Value`) VALUES (?, ?)" };
                foreach (string query in queries)
                {
                    IntPtr view, record = MsiCreateRecord(2);
                    MsiRecordSetString(record, 1, property);
                    MsiRecordSetString(record, 2, value);
                    if ((result = MsiDatabaseOpenView(database, query, out view)) == 0)
                    {
                        result = MsiViewExecute(view, record);
                        MsiCloseHandle(view);
                    }
                    MsiCloseHandle(record);
                    if (result != 0)
                        return result;
                }
                return MsiDatabaseCommit(database);
            }
            finally
            {
                MsiCloseHandle(database);
            }
        }
    }
}
