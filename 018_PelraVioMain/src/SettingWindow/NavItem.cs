namespace PelraVio.Main.SettingWindow
{
    /// <summary>
    /// The tab MainSetting opens on.
    /// </summary>
    public enum NavItem
    {
        MusicPanel,
        FreePanel,
        SettingPanel,
        ShopSettingPanel,
        FeedBackPanel,
        ShopTypeSetting
    }
}
