/*
 * A WPF editor that creates or edits one baby-photo customer record. The constructor only stores
 * the given customer and its id. The Loaded handler then picks create or edit mode from whether
 * that id is empty, and fills the DataContext. Save runs the field checks, builds a new MCustomer
 * from the text boxes, and sends it to ShopDAL as an update or a create; on success the owning
 * form closes with true.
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
    /// WPFBabyCustomerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFBabyCustomerEdit : KWPFUserControl {
        public override string Title {
            get { return "添加客户"; }
        }

        public string CustomerId { get; set; }
        public MCustomer mCustomer { get; set; }

        /// <summary>
        /// Passing null, or a customer whose _id is empty, gives create mode once the control
        /// loads; CustomerId can still be changed through its property before Loaded fires.
        /// </summary>
        public WPFBabyCustomerEdit(MCustomer customer = null) {
            InitializeComponent();
            mCustomer = customer;
            if (customer != null) {
                CustomerId = customer._id;
            }
            this.Loaded += WPFBabyCustomerEdit_Loaded;
        }

        /// <summary>
        /// The mode is decided here rather than in the constructor, so it follows CustomerId as it
        /// stands when the control loads.
        /// </summary>
        private void WPFBabyCustomerEdit_Loaded(object sender, RoutedEventArgs e) {
            if (string.IsNullOrEmpty(CustomerId)) {
                this.EditMode = PopMode.Create;
                _InitCreate();
            } else {
                this.EditMode = PopMode.Edit;
                _InitEdit();
            }
        }

        public PopMode EditMode { get; set; }

        private void _InitEdit() {
            // Copies the stored customer into an ACustomer for display, with a null birthday shown
            // as an empty string; save later reads the text boxes, not this object.
            this.DataContext = new ACustomer() {
                customerno = mCustomer.customer_no,
                parent_email = mCustomer.parent_email,
                parent_mobile = mCustomer.parent_mobile,
                parent_name = mCustomer.parent_name,
                parent_qq = mCustomer.parent_qq,
                baby_name = mCustomer.baby_name,
                baby_age = mCustomer.baby_age,
                baby_birthday = mCustomer.baby_birthday == null ? "" : mCustomer.baby_birthday.ToString(),
                baby_sex = mCustomer.baby_sex,
                app_name = mCustomer.app_name,
                app_title = mCustomer.app_title
            };
            // A missing sex defaults to boy. Any value other than the two handled ones leaves both
            // boxes unchecked, and save would then store the girl value because sex_boy is not
            // checked.
            if (mCustomer.baby_sex == null) {
                sex_boy.IsChecked = true;
            } else {
                sex_boy.IsChecked = mCustomer.baby_sex.Equals("男");
                sex_girl.IsChecked = mCustomer.baby_sex.Equals("女");
            }
        }

        /// <summary>
        /// The new customer number is fetched from ShopDAL when the form loads, before anything is
        /// saved.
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
                PelraVio.SDK.SoftEnv.Logger.Warn("客户信息输入验证失败,提示信息：" + result + ".");
                wpfHelper.ShowMessage(result);
                return;
            }
            // Every save builds a fresh record with is_builded reset to false, and the display
            // name is the baby's name with a prefix, so a baby named X gets 宝贝X.
            MCustomer mcustomer = new MCustomer() {
                customer_no = tbCustomerNo.Text,
                parent_email = tbParentEmail.Text,
                parent_mobile = tbParentMobile.Text,
                parent_name = tbParentName.Text,
                parent_qq = tbParentQQ.Text,
                baby_name = tbBabyName.Text,
                baby_birthday = tbBabyBirthday.Text,
                baby_sex = sex_boy.IsChecked == true ? "男" : "女",
                name = "宝贝" + tbBabyName.Text,
                app_name = tbAPPName.Text,
                app_title = tbAPPTitle.Text,
                is_builded = false,
                ctype = CUSTOMER_TYPE.BABYPHOTO,
                shop_id = wpfHelper.Passport._id
            };
            // Edit mode reads the stored record again so that file_path, account_id and
            // photoCount, which this form never shows, are carried into the update; if the lookup
            // returns no data, the update is still sent without them.
            if (EditMode == PopMode.Edit) {
                var customerResult = wpfHelper.ShopDAL.CustomerGetByID(CustomerId);
                mcustomer._id = CustomerId;
                if (customerResult.data != null) {
                    mcustomer.file_path = customerResult.data.file_path;
                    mcustomer.account_id = customerResult.data.account_id;
                    mcustomer.photoCount = customerResult.data.photoCount;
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
                // A new customer gets an account id only when an account passport exists;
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
        /// Each check runs only while tip is still empty, so the first failing rule's message is
        /// returned and later checks are skipped. For example, an empty parent name yields the
        /// required-field message and nothing after it is tested. An empty result means every check
        /// passed.
        /// </summary>
        private string CheckCustomer() {
            string tip = "";

            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbParentName.Text, "家长姓名") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckNameLength(tbParentName.Text, "家长姓名") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbParentMobile.Text, "家长手机") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckMobile(tbParentMobile.Text, "家长手机") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckEmail(tbParentEmail.Text, "家长邮箱") : tip;

            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckRequire(tbBabyName.Text, "宝贝姓名") : tip;
            // The birthday is optional: the date check runs only when the box has text.
            if (!string.IsNullOrEmpty(tbBabyBirthday.Text)) {
                tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckIsDate(tbBabyBirthday.Text, "宝贝生日") : tip;
            }
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckNameLength(tbBabyName.Text, "宝贝姓名") : tip;

            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckAPPName(tbAPPName.Text, "应用名称") : tip;
            tip = string.IsNullOrEmpty(tip) ? KKWPFControlsValidator.CheckAPPTitle(tbAPPTitle.Text, "应用标题") : tip;

            return tip;
        }

        private void cancel_Click(object sender, RoutedEventArgs e) {
            wpfHelper.CloseOwnerForm();
        }
    }
}
