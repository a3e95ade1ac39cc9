namespace Mivinex.Resources
{
    /// <summary>
    /// Upload state of a local record. Stored as the member's name and read back with Enum.Parse.
    /// Names that the data layer and the screens use for the same state share one value, so a
    /// record marked UnSync is the one the upload loop takes as Remote_Waitting.
    /// </summary>
    public enum SyncStatus
    {
        NotExist = 0,
        Default = NotExist,
        UnSync = 1,
        Remote_Waitting = UnSync,
        NotSync = UnSync,
        Remote_Processing = 2,
        Doing = Remote_Processing,
        Syncing = Remote_Processing,
        Remote_Success = 3,
        Synchronized = Remote_Success,
        SyncOk = Remote_Success,
        upload_completed = Remote_Success,
        Remote_Error = 4,
        SyncError = Remote_Error,
        ServerBusy = 5
    }
}
