/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class LocalizedStrings {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    internal LocalizedStrings() {
    }
    
    /// <summary>
    ///   Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringDecoder.DecodeString(-1459642725), typeof(LocalizedStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Returns the culture used for resource lookups.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    ///   Overrides the current thread's CurrentUICulture property for all
    ///   resource lookups using this strongly typed resource class.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    
    internal static string GetMessage01() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642683), resourceCulture);
    }
    
    internal static string GetMessage02() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642654), resourceCulture);
    }
    
    internal static string GetMessage03() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642637), resourceCulture);
    }
    
    internal static string GetMessage04() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642615), resourceCulture);
    }
    
    internal static string GetMessage05() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642589), resourceCulture);
    }
    
    internal static string GetMessage06() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642567), resourceCulture);
    }
    
    internal static string GetMessage07() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642544), resourceCulture);
    }
    
    internal static string GetMessage08() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642515), resourceCulture);
    }
    
    internal static string GetMessage09() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642482), resourceCulture);
    }
    
    internal static string GetMessage10() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642458), resourceCulture);
    }
    
    internal static string GetMessage11() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642433), resourceCulture);
    }
    
    internal static string GetMessage12() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642408), resourceCulture);
    }
    
    internal static string GetMessage13() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459642382), resourceCulture);
    }
    
    internal static string GetMessage14() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459643377), resourceCulture);
    }
    
    internal static string GetMessage15() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459643348), resourceCulture);
    }
    
    internal static string GetMessage16() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1459643335), resourceCulture);
    }
    
    internal static System.Drawing.Icon GetAppIcon() {
        object obj = GetResourceManager().GetObject(StringDecoder.DecodeString(-1459643317), resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
}
