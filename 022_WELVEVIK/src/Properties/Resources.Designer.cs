namespace WELVEVIK.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager GetResourceManager() {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(global::ResourceStrings.GetString(537420918), typeof(Resources).Assembly);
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
        internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
            resourceCulture = value;
        }
        
        internal static string GetString01() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420885), resourceCulture);
        }
        
        internal static string GetString02() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420876), resourceCulture);
        }
        
        internal static string GetString03() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420847), resourceCulture);
        }
        
        internal static string GetString04() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420826), resourceCulture);
        }
        
        internal static string GetString05() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420811), resourceCulture);
        }
        
        internal static string GetString06() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421015), resourceCulture);
        }
        
        internal static string GetString07() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420994), resourceCulture);
        }
        
        internal static string GetString08() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420985), resourceCulture);
        }
        
        internal static string GetString09() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420946), resourceCulture);
        }
        
        internal static string GetString10() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421178), resourceCulture);
        }
        
        internal static string GetString11() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421127), resourceCulture);
        }
        
        internal static string GetString12() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421114), resourceCulture);
        }
        
        internal static string GetString13() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421063), resourceCulture);
        }
        
        internal static string GetString14() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421285), resourceCulture);
        }
        
        internal static string GetString15() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421275), resourceCulture);
        }
        
        internal static string GetString16() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421216), resourceCulture);
        }
        
        internal static string GetString17() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537421211), resourceCulture);
        }
        
        internal static string GetString18() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420414), resourceCulture);
        }
        
        internal static string GetString19() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420380), resourceCulture);
        }
        
        internal static string GetString20() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420339), resourceCulture);
        }
        
        internal static string GetString21() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420319), resourceCulture);
        }
        
        internal static string GetString22() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420534), resourceCulture);
        }
        
        internal static string GetString23() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420498), resourceCulture);
        }
        
        internal static string GetString24() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420477), resourceCulture);
        }
        
        internal static string GetString25() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420440), resourceCulture);
        }
        
        internal static string GetString26() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420656), resourceCulture);
        }
        
        internal static string GetString27() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420653), resourceCulture);
        }
        
        internal static string GetString28() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420597), resourceCulture);
        }
        
        internal static string GetString29() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420586), resourceCulture);
        }
        
        internal static string GetString30() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420557), resourceCulture);
        }
        
        internal static string GetString31() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420774), resourceCulture);
        }
        
        internal static string GetString32() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420767), resourceCulture);
        }
        
        internal static string GetString33() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420706), resourceCulture);
        }
        
        internal static string GetString34() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537419890), resourceCulture);
        }
        
        internal static string GetString35() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537419846), resourceCulture);
        }
        
        internal static string GetString36() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537419818), resourceCulture);
        }
        
        internal static string GetString37() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420021), resourceCulture);
        }
        
        internal static string GetString38() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537419996), resourceCulture);
        }
        
        internal static string GetString39() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537419959), resourceCulture);
        }
        
        internal static string GetString40() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537419927), resourceCulture);
        }
        
        internal static string GetString41() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420144), resourceCulture);
        }
        
        internal static string GetString42() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420102), resourceCulture);
        }
        
        internal static string GetString43() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420067), resourceCulture);
        }
        
        internal static string GetString44() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420287), resourceCulture);
        }
        
        internal static string GetString45() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420229), resourceCulture);
        }
        
        internal static string GetString46() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537420207), resourceCulture);
        }
        
        internal static string GetString47() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423477), resourceCulture);
        }
        
        internal static string GetString48() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423447), resourceCulture);
        }
        
        internal static string GetString49() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423435), resourceCulture);
        }
        
        internal static string GetString50() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423403), resourceCulture);
        }
        
        internal static string GetString51() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423362), resourceCulture);
        }
        
        internal static string GetString52() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423589), resourceCulture);
        }
        
        internal static string GetString53() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423569), resourceCulture);
        }
        
        internal static string GetString54() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423561), resourceCulture);
        }
        
        internal static string GetString55() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423521), resourceCulture);
        }
        
        internal static string GetString56() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423518), resourceCulture);
        }
        
        internal static string GetString57() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423733), resourceCulture);
        }
        
        internal static string GetString58() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423698), resourceCulture);
        }
        
        internal static string GetString59() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423665), resourceCulture);
        }
        
        internal static string GetString60() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423636), resourceCulture);
        }
        
        internal static string GetString61() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423630), resourceCulture);
        }
        
        internal static string GetString62() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423867), resourceCulture);
        }
        
        internal static string GetString63() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423837), resourceCulture);
        }
        
        internal static string GetString64() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423798), resourceCulture);
        }
        
        internal static string GetString65() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423778), resourceCulture);
        }
        
        internal static string GetString66() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537423768), resourceCulture);
        }
        
        internal static string GetString67() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537422960), resourceCulture);
        }
        
        internal static string GetString68() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537422950), resourceCulture);
        }
        
        internal static string GetString69() {
            return GetResourceManager().GetString(global::ResourceStrings.GetString(537422941), resourceCulture);
        }
        
        /// <summary>
        ///   Looks up a localized string: the message shown when the tool can't start.
        /// </summary>
        internal static string strInitFormError {
            get {
                return GetResourceManager().GetString("strInitFormError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string: the address of the download page of new versions.
        /// </summary>
        internal static string UpdateWELVEVIK {
            get {
                return GetResourceManager().GetString("UpdateWELVEVIK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon.
        /// </summary>
        internal static global::System.Drawing.Icon GetIcon() {
            object obj = GetResourceManager().GetObject(global::ResourceStrings.GetString(537425337), resourceCulture);
            return ((global::System.Drawing.Icon)(obj));
        }
    }
}
