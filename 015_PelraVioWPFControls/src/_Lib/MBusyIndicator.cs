namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// The progress a busy indicator shows while photos are added or deleted: set as its
    /// DataContext, with BusyContent bound to content and a ProgressBar to value.
    /// </summary>
    public class MBusyIndicator
    {
        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int value { get; set; }

        public string content { get; set; }
    }
}
