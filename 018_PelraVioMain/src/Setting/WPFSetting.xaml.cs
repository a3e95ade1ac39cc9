using System.Windows;
using PelraVio.SDK;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main.Setting
{
    /// <summary>
    /// 系统设置: whether the login of this shop remembers the password and logs in by itself at
    /// start, kept on the shop's record in the local database that the login reads.
    /// </summary>
    public partial class WPFSetting : KWPFUserControl
    {
        public WPFSetting()
        {
            InitializeComponent();
            this.Loaded += WPFSetting_Loaded;
        }

        private void WPFSetting_Loaded(object sender, RoutedEventArgs e)
        {
            var result = wpfHelper.ShopDAL.ShopGetByID(wpfHelper.Passport._id);
            if (result.success)
            {
                cbRemeberMe.IsChecked = result.data.remember;
                cbAutoLogin.IsChecked = result.data.autoLogin;
            }
            else
            {
                wpfHelper.ShowMessage(result.msg);
            }
        }

        /// <summary>
        /// Logging in by itself needs the remembered password, as on the login page.
        /// </summary>
        private void cbAutoLogin_Checked(object sender, RoutedEventArgs e)
        {
            cbRemeberMe.IsChecked = true;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            var result = wpfHelper.ShopDAL.ShopGetByID(wpfHelper.Passport._id);
            if (!result.success)
            {
                wpfHelper.ShowMessage(result.msg);
                return;
            }
            result.data.remember = cbRemeberMe.IsChecked == true;
            result.data.autoLogin = cbAutoLogin.IsChecked == true;
            var saved = wpfHelper.ShopDAL.UpdateShop(result.data);
            if (saved.success)
            {
                SoftEnv.Shop.remember = result.data.remember;
                SoftEnv.Shop.autoLogin = result.data.autoLogin;
                wpfHelper.ShowMessage("保存成功");
            }
            else
            {
                wpfHelper.ShowMessage(saved.msg);
            }
        }
    }
}
