/*
 * Enums that PostToMgr writes and parses by member name on the manager pipe, so renaming a member
 * changes the message text.
 */
namespace FenleRix.IPC.Message
{
    public enum SoftwareUpdateId
    {
        Download,
        Rescan,
        Install,
        InstallPending
    }

    public enum SoftwareUpdateResult
    {
        Complete,
        Canceled,
        Pending,
        Updates_Exist,
        InstallSuccess
    }

    public enum GlobalButtonSwapState
    {
        NormalState,
        SwapState
    }
}
