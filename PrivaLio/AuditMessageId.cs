namespace PrivaLio
{
    /// <summary>
    /// Audit event ids of the temporary device-access dialog (the access-by-passcode and error
    /// events of AuditEvents.EventTypes).
    /// </summary>
    public static class AuditMessageId
    {
        public const int ERR_ACCESS_APPROVED = 1045;
        public const int ERR_ACCESS_NO_APPROVED = 1046;
        public const int ERR_NO_FULL_VERSION = 1047;
        public const int ERR_AGENT_NOT_CONNECTED = 1049;
        public const int ERR_OTHER_AGENT = 1051;
    }

    /// <summary>
    /// Categories of audit events.
    /// </summary>
    public static class AuditTaskCategory
    {
        public const short CATEGORY_NULL = 0;
    }
}
