using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// The WeiShop main control: one stack of controls for each tab. It registers itself with
    /// WPFHelper.RegisterWeiShopMainUserControl so that the pages inside it can navigate.
    /// </summary>
    public interface IWPFUserControl
    {
        void AddPageControl(ShopFormPage shopFormPage, KWPFUserControl t);

        /// <summary>
        /// Removes the top control of the page's stack. Called without a page, it goes back on
        /// Photos, the tab of the album and photo pages that call it so.
        /// </summary>
        void BackPageControl(ShopFormPage formPage = ShopFormPage.Photos);

        void ShowPage(ShopFormPage shopFormPage);

        bool AdviceIsSeleted();

        void ShowIMItem();
    }
}
