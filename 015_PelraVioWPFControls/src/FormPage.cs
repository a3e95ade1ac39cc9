namespace PelraVio.WPFControls
{
    /// <summary>
    /// The pages of the main window that WPFHelper._RegisteredMainWindow shows, adds controls to
    /// and goes back on.
    /// </summary>
    public enum FormPage
    {
        NULL,
        PreviousPage,
        StartPage,
        StudioPage,
        MoblePage,
        SettingPage,
        Main,
        FormMovie,
        PHOTOALBUM_LIST,
        CustomerInfo,
        _EntityInfoPageA,
        UCCustomerList,
        PageCustomerSingle,
        PhotoGroupSingle,
        InvitationList
    }
}
