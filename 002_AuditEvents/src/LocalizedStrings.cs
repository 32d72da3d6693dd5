using System.Resources;

namespace AuditEvents
{
    /// <summary>
    /// The audit texts (LocalizedStrings.resx): key event_NNNN holds the message template of
    /// event NNNN. The texts are not in the suite, so the file ships with no entries.
    /// </summary>
    internal static class LocalizedStrings
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager GetResourceManager()
        {
            if (resourceMan == null)
                resourceMan = new ResourceManager("AuditEvents.LocalizedStrings", typeof(LocalizedStrings).Assembly);
            return resourceMan;
        }
    }
}
