namespace PrivaLio
{
    /// <summary>
    /// Licence check of a product. A licence can't be validated here (no licence key or
    /// licence data ships with the suite, and none is made), so this check always answers
    /// "not licensed": CheckLicense is false, the licence is neither commercial nor an
    /// evaluation, and no days are left. Nothing sets it otherwise.
    /// </summary>
    public class LicenseHelper
    {
        public readonly bool isCommercial = false;

        public LicenseHelper(string productCode, string productName, string[] productShortCodes, bool showGui, bool fullVersion, int versionMajor, int versionMinor)
        {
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
