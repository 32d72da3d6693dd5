// The GPO wizard (019) checks share and folder rights with AgentLocation's internal
// WarningSharePermissions and WarningDirSharePermissions (019 ShareHelper).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("019_part")]
