/// <summary>
/// The status texts that StatusListService shows for an agent's state.
/// </summary>
internal static class ResourceStrings
{
    /// <summary>The agent reports that it is waiting for updates to be applied.</summary>
    internal static string GetStringOne()
    {
        return "The agent is waiting for updates to be applied.";
    }

    /// <summary>The agent's state report is more than 40 minutes old.</summary>
    internal static string GetStringTwo()
    {
        return "The agent's state has not been updated for more than 40 minutes.";
    }
}
