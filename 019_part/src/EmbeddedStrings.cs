/// <summary>
/// Hidden-strings decoder of the wizard. Its encrypted resource is not in the tree, so this
/// declaration decodes nothing: every call fails as a decoder without its resource does.
/// </summary>
internal static class EmbeddedStrings
{
    internal static string GetString(int id)
    {
        throw new System.Resources.MissingManifestResourceException("Hidden string " + id + ": resource absent.");
    }
}
