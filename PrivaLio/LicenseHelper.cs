namespace PrivaLio
{
    /// <summary>
    /// Licence check of a product. A licence can't be validated here (no licence key or
    /// licence data ships with the suite, and none is made), so this check always answers
    /// "not licensed": CheckLicense is false, the licence is neither commercial nor an
    /// evaluation, and no days are left. Nothing sets it otherwise. Without a licence no computer
    /// is licensed (licenseCount "0"), the licence counts as expired and its type is Unknown.
    /// </summary>
    public class LicenseHelper
    {
        public enum LicenseType
        {
            Unknown,
            Trial,
            Full,
            Enterprise
        }

        public readonly bool isCommercial = false;

        public readonly string licenseCount = "0";

        public LicenseHelper(string productCode, string productName, string[] productShortCodes, bool showGui, bool fullVersion, int versionMajor, int versionMinor)
        {
        }

        public LicenseHelper(string productCode, string productName, string[] productShortCodes, bool showGui, bool fullVersion)
            : this(productCode, productName, productShortCodes, showGui, fullVersion, 0, 0)
        {
        }

        public bool IsLicenseExpired
        {
            get { return true; }
        }

        public int GetDaysLicenseLeft()
        {
            return 0;
        }

        public LicenseType CheckAndGetLicenseType(out bool isCertified)
        {
            isCertified = false;
            return LicenseType.Unknown;
        }

        public bool CheckLicense()
        {
            return false;
        }

        public bool IsEval()
        {
            return false;
        }

        public int GetDaysLeft()
        {
            return 0;
        }
    }
}
