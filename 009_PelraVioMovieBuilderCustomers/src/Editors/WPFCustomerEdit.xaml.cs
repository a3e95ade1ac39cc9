/*
 * A WPF editor that creates or edits one wedding customer, holding boy and girl contact fields.
 * The constructor stores the given customer and its id, and the Loaded handler picks create or
 * edit mode from whether that id is empty, then fills the DataContext. Save validates the text
 * boxes, builds a new MCustomer, and sends it to ShopDAL as an update or a create; on success the
 * owning form closes with true.
 */
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.MovieBuilder.Customers.Editors {
    /// <summary>
    /// WPFCustomerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFCustomerEdit : KWPFUserControl {
        public override string Title {
            get { return "添加客户"; }
        }

        public MCustomer mCustomer { get; set; }

        /// <summary>
        /// Passing null, or a customer whose _id is empty, gives create mode once the control
        /// loads; CustomerId can still be set through its property before then.
        /// </summary>
        public WPFCustomerEdit(MCustomer customer = null) {
            InitializeComponent();
            mCustomer = customer;
            if (customer != null) {
                CustomerId = customer._id;
            }
            this.Loaded += WPFCustomerEdit_Loaded;
        }

        /// <summary>
        /// The mode is decided at load time rather than in the constructor, so it reflects
        /// CustomerId as it stands when the control appears.
        /// </summary>
        private void WPFCustomerEdit_Loaded(object sender, RoutedEventArgs e) {
            if (string.IsNullOrEmpty(CustomerId)) {
                this.EditMode = PopMode.Create;
                _InitCreate();
            } else {
                this.EditMode = PopMode.Edit;
                _InitEdit();
            }
        }

        public string CustomerId { get; set; }

        public PopMode EditMode { get; set; }

        private void _InitEdit() {
            // Copies the stored customer into an ACustomer for display; save later reads the text
            // boxes, not this object.
            this.DataContext = new ACustomer() {
                customerno = mCustomer.customer_no,
                boy_email = mCustomer.boy_email,
                boy_mobile = mCustomer.boy_mobile,
                boy_name = mCustomer.boy_name,
                boy_qq = mCustomer.boy_qq,
                girl_email = mCustomer.girl_email,
                girl_mobile = mCustomer.girl_mobile,
                girl_name = mCustomer.girl_name,
                girl_qq = mCustomer.girl_qq,
                app_name = mCustomer.app_name,
                app_title = mCustomer.app_title
            };
        }

        /// <summary>
        /// The new customer number is requested from ShopDAL when the form loads, before anything
        /// is saved.
        /// </summary>
        private void _InitCreate() {
            this.DataContext =
                new ACustomer() {
                    customerno = wpfHelper.ShopDAL.CustomerGenerateNo()
                };
        }

        private void save_Click(object sender, RoutedEventArgs e) {
            String result = CheckCustomer();
            if (!string.IsNullOrEmpty(result)) {
                // A validation failure is logged at debug level and shown to the user, and nothing
                // is saved.
                PelraVio.SDK.SoftEnv.Logger.Debug("客户信息输入验证失败,提示信息：" + result + ".");
                wpfHelper.ShowMessage(result);
                return;
            }
            // The display name joins the two names, so boy A and girl B give A和B; is_builded is
            // reset to false on every save, edits included.
            MCustomer mcustomer = new MCustomer() {
                customer_no = tbCustomerNo.Text,
                boy_name = tbBoyName.Text,
                boy_email = tbBoyEmail.Text,
                boy_mobile = tbBoyMobile.Text,
                boy_qq = tbBoyQQ.Text,
                girl_name = tbGirlName.Text,
                girl_email = tbGirlEmail.Text,
                girl_mobile = tbGirlMobile.Text,
                girl_qq = tbGirlQQ.Text,
                name = tbBoyName.Text + "和" + tbGirlName.Text,
                app_name = tbAPPName.Text,
                app_title = tbAPPTitle.Text,
                is_builded = false,
                ctype = CUSTOMER_TYPE.WEDDING,
                shop_id = wpfHelper.Passport._id
            };
            // Edit mode re-reads the stored record so that file_path, account_id and photoCount,
            // which the form does not expose, are kept in the update.
            if (EditMode == PopMode.Edit) {
                var customerResult = wpfHelper.ShopDAL.CustomerGetByID(CustomerId);
                mcustomer._id = CustomerId;
                if (customerResult.data != null) {
                    mcustomer.file_path = customerResult.data.file_path;
                    mcustomer.account_id = customerResult.data.account_id;
                    mcustomer.photoCount = customerResult.data.photoCount;
                } else {
                    PelraVio.SDK.SoftEnv.Logger.Error("修改该客户信息失败,客户信息未找到。");
                    wpfHelper.ShowMessage("未找到要修改的客户信息,可能已被删除,请确认后操作！");
                    return;
                }
                var _updCustResult = wpfHelper.ShopDAL.CustomerUpdateByID(CustomerId, mcustomer);
                // On success the callback shows a message and closes the owner form with true;
                // cancel closes it without that argument.
                wpfHelper.ViewResult(_updCustResult, (updatedCustomer) => {
                    wpfHelper.ShowMessage("客户信息修改成功");
                    wpfHelper.CloseOwnerForm(true);
                    return;
                });
            } else {
                // A new customer takes the account id only when an account passport exists;
                // otherwise account_id stays unset.
                if (wpfHelper.AccountPassport != null) {
                    mcustomer.account_id = wpfHelper.AccountPassport._id;
                }
                var _createCustResult = wpfHelper.ShopDAL.CustomerCreate(mcustomer);
                wpfHelper.ViewResult(_createCustResult, (registeredResult) => {
                    wpfHelper.ShowMessage("客户信息创建成功");
                    wpfHelper.CloseOwnerForm(true);
                    return;
                });
            }
        }

        /// <summary>
        /// Each check runs only while tip is empty, so the first failure's message is returned and
        /// the rest are skipped. An empty boy name, for example, stops at the required-field
        /// message. An empty result means every check passed.
        /// </summary>
        private string CheckCustomer() {
            string tip = "";

            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbBoyName.Text, "男方姓名") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckNameLength(tbBoyName.Text, "男方姓名") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbBoyMobile.Text, "男方手机") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckMobile(tbBoyMobile.Text, "男方手机") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckEmail(tbBoyEmail.Text, "男方邮箱") : tip;

            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbGirlName.Text, "女方姓名") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckNameLength(tbGirlName.Text, "女方姓名") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbGirlMobile.Text, "女方手机") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckMobile(tbGirlMobile.Text, "女方手机") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckEmail(tbGirlEmail.Text, "女方邮箱") : tip;

            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckAPPName(tbAPPName.Text, "应用名称") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckAPPTitle(tbAPPTitle.Text, "应用标题") : tip;
            // This check runs last, so it is reached only after both mobiles pass their own
            // checks. Both values are compared after TrimEnd, so a trailing space cannot make two
            // equal numbers look different.
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckNotSame(tbBoyMobile.Text.TrimEnd(), tbGirlMobile.Text.TrimEnd(), "男方手机", "女方手机") : tip;
            return tip;
        }

        private void cancel_Click(object sender, RoutedEventArgs e) {
            wpfHelper.CloseOwnerForm();
        }
    }
}
