/// <summary>
/// Lookup half of the hidden-strings decoder. Its encrypted resource is not in the tree, so this
/// declaration decodes nothing: every call fails as a decoder without its resource does.
/// </summary>
internal static partial class StringLookup
{
	internal static string ae(int id)
	{
		throw new System.Resources.MissingManifestResourceException("Hidden string " + id + ": resource absent.");
	}
}
