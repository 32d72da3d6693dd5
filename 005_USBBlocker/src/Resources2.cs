/*
 * Supplies localized text and an icon from resources embedded in the assembly. One ResourceManager
 * is built on the first request, using a base name returned by StringResources.GetString, and
 * every accessor then reuses it. Each GetTextNN accessor gets a resource key from
 * StringResources.GetString and looks that key up through the shared manager, using the culture
 * held in resourceCulture. Calling SetCulture before the accessors changes the language of all
 * later lookups; if it is never set, the manager's default culture choice applies.
 */
#pragma warning disable 1591

[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2 {
    
    /// <summary>
    /// Cached manager. It stays null until GetResourceManager first runs, then is kept for the life
    /// of the process.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Culture passed to every lookup. It is null by default, and ResourceManager then falls back
    /// to the current thread's UI culture.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resources2() {
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        // The manager is built on the first call only, and later calls return the same instance
        // instead of building a new one.
        if ((object.ReferenceEquals(resourceMan, null))) {
            // The manager reads resources embedded in the assembly that contains this class, under
            // the base name returned for this integer. A wrong base name only shows up at lookup
            // time, as a MissingManifestResourceException.
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringResources.GetString(787212759), typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        // The field is static, so this setting applies to every later GetTextNN and GetIcon call
        // from any caller, not only to the code that set it.
        resourceCulture = value;
    }
    
    internal static string GetText01() {
        // GetText01 through GetText28 all follow this pattern: the integer selects a key through
        // StringResources.GetString, and ResourceManager.GetString returns null when neither the
        // chosen culture nor its fallbacks have an entry for that key.
        return GetResourceManager().GetString(StringResources.GetString(787212303), resourceCulture);
    }
    
    internal static string GetText02() {
        return GetResourceManager().GetString(StringResources.GetString(787212313), resourceCulture);
    }
    
    internal static string GetText03() {
        return GetResourceManager().GetString(StringResources.GetString(787212415), resourceCulture);
    }
    
    internal static string GetText04() {
        return GetResourceManager().GetString(StringResources.GetString(787212360), resourceCulture);
    }
    
    internal static string GetText05() {
        return GetResourceManager().GetString(StringResources.GetString(787212462), resourceCulture);
    }
    
    internal static string GetText06() {
        return GetResourceManager().GetString(StringResources.GetString(787212428), resourceCulture);
    }
    
    internal static string GetText07() {
        return GetResourceManager().GetString(StringResources.GetString(787212434), resourceCulture);
    }
    
    internal static string GetText08() {
        return GetResourceManager().GetString(StringResources.GetString(787212528), resourceCulture);
    }
    
    internal static string GetText09() {
        return GetResourceManager().GetString(StringResources.GetString(787213098), resourceCulture);
    }
    
    internal static string GetText10() {
        return GetResourceManager().GetString(StringResources.GetString(787213065), resourceCulture);
    }
    
    internal static string GetText11() {
        return GetResourceManager().GetString(StringResources.GetString(787213158), resourceCulture);
    }
    
    internal static string GetText12() {
        return GetResourceManager().GetString(StringResources.GetString(787213121), resourceCulture);
    }
    
    internal static string GetText13() {
        return GetResourceManager().GetString(StringResources.GetString(787213217), resourceCulture);
    }
    
    internal static string GetText14() {
        return GetResourceManager().GetString(StringResources.GetString(787213191), resourceCulture);
    }
    
    internal static string GetText15() {
        return GetResourceManager().GetString(StringResources.GetString(787213284), resourceCulture);
    }
    
    internal static string GetText16() {
        return GetResourceManager().GetString(StringResources.GetString(787213277), resourceCulture);
    }
    
    internal static string GetText17() {
        return GetResourceManager().GetString(StringResources.GetString(787212863), resourceCulture);
    }
    
    internal static string GetText18() {
        return GetResourceManager().GetString(StringResources.GetString(787212826), resourceCulture);
    }
    
    internal static string GetText19() {
        return GetResourceManager().GetString(StringResources.GetString(787212920), resourceCulture);
    }
    
    internal static string GetText20() {
        return GetResourceManager().GetString(StringResources.GetString(787212890), resourceCulture);
    }
    
    internal static string GetText21() {
        return GetResourceManager().GetString(StringResources.GetString(787212976), resourceCulture);
    }
    
    internal static string GetText22() {
        return GetResourceManager().GetString(StringResources.GetString(787213036), resourceCulture);
    }
    
    internal static string GetText23() {
        return GetResourceManager().GetString(StringResources.GetString(787212998), resourceCulture);
    }
    
    internal static string GetText24() {
        return GetResourceManager().GetString(StringResources.GetString(787191072), resourceCulture);
    }
    
    internal static string GetText25() {
        return GetResourceManager().GetString(StringResources.GetString(787191066), resourceCulture);
    }
    
    internal static string GetText26() {
        return GetResourceManager().GetString(StringResources.GetString(787191165), resourceCulture);
    }
    
    internal static string GetText27() {
        return GetResourceManager().GetString(StringResources.GetString(787191132), resourceCulture);
    }
    
    internal static string GetText28() {
        return GetResourceManager().GetString(StringResources.GetString(787191222), resourceCulture);
    }
    
    internal static global::System.Drawing.Icon GetIcon() {
        // GetObject returns the stored object for this key, or null when there is no entry, in
        // which case the cast below also yields null.
        object obj = GetResourceManager().GetObject(StringResources.GetString(787191189), resourceCulture);
        // The cast throws InvalidCastException when the entry under this key exists but is not an
        // Icon, for example when it holds a string.
        return ((global::System.Drawing.Icon)(obj));
    }
}
#pragma warning restore 1591
