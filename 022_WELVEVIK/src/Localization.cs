namespace WELVEVIK
{
    /// <summary>
    /// Names of the folders and files the tool keeps its data in.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// The maker's folder under the common application data folder.
        /// </summary>
        internal static class RegisterEllaVanOrg
        {
            internal const string code = "EllaVan";
        }

        internal static class WELVEVIK
        {
            /// <summary>
            /// The power-saving sessions (EnergySaved), in the product's folder under the maker's.
            /// </summary>
            internal const string energySavedDataFilename = "EnergySaved.xml";
        }
    }
}
