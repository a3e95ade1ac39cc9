namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// Whether an editor opens for a new record or an existing one. The editors name it in three
    /// spellings, each its own value: Create/Edit, Add/Modify and CREATE/EDIT.
    /// </summary>
    public enum PopMode
    {
        Create,
        Edit,
        Add,
        Modify,
        CREATE,
        EDIT
    }
}
