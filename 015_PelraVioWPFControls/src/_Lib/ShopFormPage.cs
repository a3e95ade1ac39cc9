namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// The tabs of the WeiShop main control (IWPFUserControl).
    /// </summary>
    public enum ShopFormPage
    {
        Photos,
        Series,
        Activity,
        Advice,
        Link
    }
}
