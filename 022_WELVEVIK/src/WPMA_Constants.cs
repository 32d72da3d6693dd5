namespace WELVEVIK
{
    /// <summary>
    /// Names of the agent's settings: each is the registry value under the product's key and
    /// the value of the same name that the group policy hands to the agents.
    /// </summary>
    public static class WPMA_Constants
    {
        // Legal notice shown before logon
        public const string LegalNoticeCaptionRegValueName = "LegalNoticeCaption";
        public const string LegalNoticeTextRegValueName = "LegalNoticeText";

        // Policy messaging
        public const string PolicyMssgInfo = "PolicyMssgInfo";
        public const string PolicyMssgErrorStart = "PolicyMssgErrorStart";
        public const string PolicyMssgErrorTail = "PolicyMssgErrorTail";
        public const string UserNotificationIntervalRegValueName = "UserNotificationInterval";
        public const string ClearEventLogsRegValueName = "ClearEventLogs";
        public const string AllowLocalAdminsRegValueName = "AllowLocalAdmins";
        public const string AltLSPasswordRegValueName = "AltLSPassword";

        // User selection
        public const string DisableUserSelectionRegValueName = "DisableUserSelection";
        public const string UserOU = "UserOU";
        public const string UserGroup = "UserGroup";

        // Computer selection
        public const string DisableCompSelectionRegValueName = "DisableCompSelection";
        public const string ExclCompOU = "ExclCompOU";
        public const string ExclCompList = "ExclCompList";

        // Comments
        public const string EnableCommentsRegValueName = "EnableComments";
        public const string CommentPrompt = "CommentPrompt";

        // Idle time and session lock
        public const string IdleTimeoutRegValueName = "IdleTimeout";
        public const string SessionLockRegValueName = "SessionLock";
    }
}
