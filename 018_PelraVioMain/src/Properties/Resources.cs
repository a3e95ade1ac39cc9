namespace PelraVio.Main.Properties
{
    /// <summary>
    /// The program's own resources: the window and tray icon, embedded from Resources/ico.ico (a
    /// blank placeholder; the original was not in the repository).
    /// </summary>
    internal static class Resources
    {
        internal static System.Drawing.Icon ico
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("PelraVio.Main.Resources.ico.ico"))
                {
                    return new System.Drawing.Icon(stream);
                }
            }
        }
    }
}
