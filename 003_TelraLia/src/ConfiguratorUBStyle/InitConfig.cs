/*
 * Holds process-wide configuration as public static fields that other code reads and assigns,
 * including the share name and local folder that CreateDefaultShare uses. The static constructor
 * runs once before first use and settles the GPO display name. It reads the name from the
 * registry; if it is missing or empty, it builds a default from a fixed prefix and the machine
 * name and tries to store it back. Registry failures are swallowed in both directions, so
 * gpoDisplayName always ends up with a value.
 */
using Microsoft.Win32;
using System;
using System.Resources;
using TelraLia;

namespace ConfiguratorUBStyle
{
    /// <summary>
    /// 
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "<pending>")]
    public static class ConfInit
    {
        public static PolFileSettingDelegate PolFileSetValuesCallback = null;
        /// <summary>
        /// These start empty and must be assigned before CreateDefaultShare runs, since it reads
        /// the share name and local folder directly.
        /// </summary>
        public static string nameShareMsiAgentDefault = string.Empty;
        public static string dirUNCShareMsiAgentDefault = string.Empty;
        public static string dirLocalShareMsiAgentDefault = string.Empty;
        public static string nameMsiFile = string.Empty;
        public static string dirUNCShareMsiAgent = string.Empty;
        public static string sRootRegKey=string.Empty;
        public static string sAgentRegKey= string.Empty;
        public static bool m_bFullVersion = false;
        public static AgentProduct agProduct=null;
        public static string productcode = "NetWrix Account Lockout Examiner";
        public static string productname = @"Account_Lockout_Examiner";

        public static string gpoDisplayName;
        public static string OldGpoDisplayName = @"Account_Lockout_Examiner";

        static ConfInit()
        {
            //
            // Determine GPO Display Name
            //
            try
            {
                // GetValue returns null when the key or value is absent, and the cast throws if
                // the value is not a string; either way the default below is used.
                gpoDisplayName = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Netwrix\Account_Lockout_Examiner", @"GpoDisplayName", null);
            }
            catch
            {}
            if (string.IsNullOrEmpty(gpoDisplayName))
            {
                // A new Guid's text is used instead when the machine name is empty.
                string strmachinename = string.IsNullOrEmpty(Environment.MachineName) ? new Guid().ToString() : Environment.MachineName;
                gpoDisplayName = @"NetWrix Account Lockout Examiner " + strmachinename;
                try
                {
                    // If this write fails, e.g. without rights to the key, the computed name stays
                    // in memory only and is rebuilt on the next run.
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Netwrix\Account_Lockout_Examiner", @"GpoDisplayName", gpoDisplayName);
                }
                catch
                {}
            }
        }
    }
    #region ConfiguratorException
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    public sealed class ConfiguratorException : Exception
    {
        /// <summary>
        /// Thrown for configurator failures; it mirrors AgentLocationException but has no Source
        /// values or NetError field.
        /// </summary>
        public ConfiguratorException() { }

        public ConfiguratorException(string message) : base(message) { }
        public ConfiguratorException(string message, Exception innerException) : base(message, innerException) { }

        private ConfiguratorException(
               System.Runtime.Serialization.SerializationInfo info,
               System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
    #endregion
}
