/// <summary>
/// Keystream half of the hidden-strings decoder. Its key material is not in the tree, so this
/// declaration decodes nothing: every call fails as a decoder without its resource does.
/// </summary>
internal static class Scrambler
{
    internal static byte[] ApplyKeystream(byte[] key, byte[] data)
    {
        throw new System.Resources.MissingManifestResourceException("Hidden string keystream: resource absent.");
    }
}
