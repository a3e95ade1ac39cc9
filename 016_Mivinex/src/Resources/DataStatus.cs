namespace Mivinex.Resources
{
    /// <summary>
    /// State of a local record against the server. Stored as the member's name and read back with
    /// Enum.Parse. Dirty marking writes the *Normal names and the upload loop reads
    /// Created/Updated/Deleted: each pair is one value, so a marked record is the one uploaded.
    /// </summary>
    public enum DataStatus
    {
        Invalid = 0,
        InsertNormal = 1,
        Created = InsertNormal,
        UpdateNormal = 2,
        Updated = UpdateNormal,
        DeletedNormal = 3,
        Deleted = DeletedNormal,
        Synchronized = 4,
        Loaded = Synchronized,
        Normal = Synchronized
    }
}
