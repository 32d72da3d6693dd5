using PrivaLio.GPO;

namespace ConfiguratorUBStyle
{
    /// <summary>
    /// Writes the product's settings into a group policy's settings file; true when something changed.
    /// </summary>
    public delegate bool PolFileSettingDelegate(PolFileManager pPolFileManager, PolType pPolType);
}
