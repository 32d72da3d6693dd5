namespace PrivaLio.GPO
{
    /// <summary>
    /// The registry settings file (Registry.pol) of a group policy; ConfiguratorUBStyle's
    /// settings callback receives it. Its members come with their callers.
    /// </summary>
    public class PolFileManager
    {
    }

    /// <summary>
    /// Which half of a group policy a settings file belongs to.
    /// </summary>
    public enum PolType
    {
    }
}
