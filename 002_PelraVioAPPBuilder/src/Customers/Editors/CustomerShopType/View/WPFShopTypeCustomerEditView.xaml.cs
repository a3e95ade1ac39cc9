using System.Linq;
using System.Windows;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.APPBuilder.Customers.Editors.CustomerShopType.View
{
    /// <summary>
    /// Edits a customer of a shop type ("custom"): the customer's own name and mobile, the named
    /// people of the type (MCustomer.users, one per title) and the app's name and title. The type
    /// itself is kept.
    /// </summary>
    public partial class WPFShopTypeCustomerEditView : KWPFUserControl
    {
        private readonly MCustomer mCustomer;
        private readonly string passportId;
        /// <summary>
        /// Copies of the customer's users, edited in the form, so cancelling leaves the page's
        /// customer as it was.
        /// </summary>
        private readonly MShopTypeCustomerUser[] users;

        public override string Title
        {
            get { return "编辑客户"; }
        }

        /// <param name="passportId">the sub-account logged in, which a customer without an account
        /// is given</param>
        public WPFShopTypeCustomerEditView(MCustomer customer, string passportId)
        {
            InitializeComponent();
            this.mCustomer = customer;
            this.passportId = passportId;
            tbShopType.Text = customer.shoptype != null ? customer.shoptype.name : "";
            tbCustomerNo.Text = customer.customer_no;
            tbName.Text = customer.name;
            tbMobile.Text = customer.mobile;
            tbAPPName.Text = customer.app_name;
            tbAPPTitle.Text = customer.app_title;
            this.users = customer.users == null ? null : customer.users.Select(u => new MShopTypeCustomerUser() { name = u.name, titles = u.titles, mobile = u.mobile }).ToArray();
            icUsers.ItemsSource = this.users;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            var msg = CheckCustomer();
            if (!string.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Debug("客户信息输入验证失败,提示信息：" + msg + ".");
                wpfHelper.ShowMessage(msg);
                return;
            }
            // The stored record is changed in the edited fields only, so the type, the photos and
            // the build state stay as they are.
            var stored = wpfHelper.ShopDAL.CustomerGetByID(mCustomer._id);
            wpfHelper.ViewResult(stored, customer =>
            {
                customer.name = tbName.Text;
                customer.mobile = tbMobile.Text;
                customer.app_name = tbAPPName.Text;
                customer.app_title = tbAPPTitle.Text;
                customer.users = this.users;
                customer.is_builded = false;
                if (string.IsNullOrEmpty(customer.account_id))
                {
                    customer.account_id = passportId;
                }
                var rs = wpfHelper.ShopDAL.CustomerUpdateByID(customer._id, customer);
                wpfHelper.ViewResult(rs, m =>
                {
                    wpfHelper.ShowMessage("客户信息修改成功");
                    wpfHelper.CloseOwnerForm(true);
                });
            });
        }

        private string CheckCustomer()
        {
            string msg = "";
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(tbName.Text, "姓名") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckNameLength(tbName.Text, "姓名") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(tbMobile.Text, "手机") : msg;
            if (this.users != null)
            {
                foreach (var user in this.users)
                {
                    msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckNameLength(user.name, user.titles + "姓名") : msg;
                    msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(user.mobile, user.titles + "手机") : msg;
                }
            }
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAPPName(tbAPPName.Text, "应用名称") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAPPTitle(tbAPPTitle.Text, "应用标题") : msg;
            return msg;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            wpfHelper.CloseOwnerForm();
        }
    }
}
