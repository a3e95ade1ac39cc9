/*
 * Provides the create/edit form for a baby-photo customer, whose data is split into parent fields
 * and baby fields. On load, the mode is chosen from whether CustomerId is empty. The data context
 * is filled with either a generated number or the stored customer's values, and the music list is
 * fetched off the UI thread and bound when it returns. Saving validates inputs in order, then
 * builds a BABY-type MCustomer that includes a derived display name and sex string. That record is
 * updated or created through the shop data layer, according to the mode chosen at load.
 */
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;


namespace PelraVio.APPBuilder.Customers.Editors
{
    /// <summary>
    /// WPFBabyCustomerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFBabyCustomerEdit : KWPFUserControl
    {

        public override string Title
        {
            get
            {
                return "添加客户";
            }
        }

        /// <summary>
        /// 客户ID
        /// </summary>
        public String CustomerId
        {
            get;
            set;
        }

        /// <summary>
        /// 客户信息
        /// </summary>
        public MCustomer mCustomer
        {
            get;
            set;
        }

        /// <summary>
        /// CustomerId is copied from the passed customer; the Loaded handler uses it alone to
        /// choose the mode.
        /// </summary>
        public WPFBabyCustomerEdit(MCustomer customer = null)
        {
            this.InitializeComponent();
            mCustomer = customer;
            if (customer != null)
            {
                this.CustomerId = customer._id;
            }
            this.Loaded += WPFBabyCustomerEdit_Loaded;
        }

        void WPFBabyCustomerEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // The mode depends only on CustomerId, so both a null customer and one with an empty
            // _id lead to create mode.
            if (string.IsNullOrEmpty(CustomerId))
            {
                this.EditMode = PopMode.Create;
                this._InitCreate();
            }
            else
            {
                this.EditMode = PopMode.Edit;
                this._InitEdit();
            }

            // Runs after the mode setup. The stored music is selected only in _initMusicData,
            // after items are bound, because _InitEdit here sets no music selection.
            _InitMusicData();
        }

        private void _InitMusicData()
        {
            busyIndicator.BusyContent = "正在加载音乐数据，请稍后...";
            busyIndicator.IsBusy = true;
            // The remote call runs on a pool thread. This control is passed as state and comes
            // back as ts, and its Dispatcher is used to return to the UI thread before the busy
            // indicator or combo box is touched.
            ThreadPoolHelper.QueueUserWorkItem(ts =>
            {
                var request = PelraVioRemote.GetShopClientRestRequest();
                request.AddParameter("offset", 0);
                // Only the first 100 music entries from offset 0 are requested.
                request.AddParameter("limit", 100);
                var rst = request.GET<MShopMusic[]>("/music");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    // The indicator is cleared whether the request succeeded or failed. A failure
                    // is logged with the response message and reported to the user.
                    ts.busyIndicator.IsBusy = false;
                    if (rst.success && rst.data != null)
                    {
                        _initMusicData(rst.data);
                        return;
                    }
                    else
                    {
                        SoftEnv.Logger.Error(rst.msg);
                        ts.wpfHelper.ShowMessage("查询音乐数据出错,请稍后重试！");

                    }
                }));
            }, this);
        }

        /// <summary>
        /// With a null or empty array, the combo box and its tooltip are collapsed and the no-music
        /// hints are shown. Otherwise the list is bound and the customer's stored music_id is
        /// selected.
        /// </summary>
        private void _initMusicData(MShopMusic[] mShopMusic)
        {
            if (mShopMusic != null && mShopMusic.Length > 0)
            {
                cbMusic.Visibility = Visibility.Visible;
                music_tooltip.Visibility = Visibility.Visible;

                noMusic.Visibility = Visibility.Collapsed;
                noMusicToolTip.Visibility = Visibility.Collapsed;

                cbMusic.ItemsSource = mShopMusic;

                if (mCustomer != null && mCustomer.music_id != null)
                {
                    cbMusic.SelectedValue = mCustomer.music_id;
                }
            }
            else
            {
                cbMusic.Visibility = Visibility.Collapsed;
                music_tooltip.Visibility = Visibility.Collapsed;

                noMusic.Visibility = Visibility.Visible;
                noMusicToolTip.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 编辑/创建模式
        /// </summary>
        public PopMode EditMode
        {
            get;
            set;
        }

        private void _InitEdit()
        {
            // baby_birthday is converted to text only when present; a missing birthday binds as an
            // empty string.
            this.DataContext = new ACustomer
            {
                customerno = mCustomer.customer_no,
                parent_email = mCustomer.parent_email,
                parent_mobile = mCustomer.parent_mobile,
                parent_name = mCustomer.parent_name,
                parent_qq = mCustomer.parent_qq,

                baby_name = mCustomer.baby_name,
                baby_age = mCustomer.baby_age,
                baby_birthday = mCustomer.baby_birthday != null ? mCustomer.baby_birthday.ToString():"",
                baby_sex = mCustomer.baby_sex,
                app_name = mCustomer.app_name,
                app_title = mCustomer.app_title
            };

            // A null stored sex defaults the boy option to checked. Otherwise each option is
            // checked only when the stored value equals its own string exactly.
            if (mCustomer.baby_sex == null)
            {
                this.sex_boy.IsChecked = true;
            }
            else
            {
                this.sex_boy.IsChecked = mCustomer.baby_sex.Equals("男");
                this.sex_girl.IsChecked = mCustomer.baby_sex.Equals("女");
            }
            
        }

        private void _InitCreate()
        {
            // The generated number fills the form, and save_Click reads it back from tbCustomerNo.
            String newCustomerNo = wpfHelper.ShopDAL.CustomerGenerateNo();
            this.DataContext = new ACustomer
                                {
                                    customerno = newCustomerNo
                                };
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // 验证用户输入
            String msg = this.CheckCustomer();
            // A non-empty validation message is logged as a warning and shown, and the save stops
            // before any data call.
            if (!string.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Warn(string.Concat("客户信息输入验证失败,提示信息：" + msg, "."));
                wpfHelper.ShowMessage(msg);
                return;
            }

            // 数据绑定
            var customer = new MCustomer()
            {
                customer_no = this.tbCustomerNo.Text,
                parent_email = this.tbParentEmail.Text,
                parent_mobile = this.tbParentMobile.Text,
                parent_name = this.tbParentName.Text,
                parent_qq = this.tbParentQQ.Text,

                baby_name = this.tbBabyName.Text,
                baby_birthday = this.tbBabyBirthday.Text,
                baby_sex = this.sex_boy.IsChecked.GetValueOrDefault()&&this.sex_boy.IsChecked.HasValue?"男":"女",

                name = "宝贝" + tbBabyName.Text,

                app_name = this.tbAPPName.Text,
                app_title = this.tbAPPTitle.Text,
                is_builded = false,
            };
            // In the object above, sex comes only from the boy option: checked gives 男, while
            // unchecked or null gives 女. The name is the baby name prefixed with 宝贝, so a baby
            // name X yields 宝贝X.
            customer.ctype = CUSTOMER_TYPE.BABY; // 婴儿客户
            customer.shop_id = wpfHelper.Passport._id; // 店铺ID
             // With no music selected, music_id stays unset.
             if (cbMusic.SelectedItem != null)
            {
                customer.music_id = ((MShopMusic)cbMusic.SelectedItem)._id;
            }
            if (this.EditMode == PopMode.Edit)
            {
                // Editing fetches the stored customer first. If no data comes back, its message is
                // logged, an error is shown and the save is abandoned.
                var preCustomer = wpfHelper.ShopDAL.CustomerGetByID(CustomerId);
                if (preCustomer.data == null)
                {
                    SoftEnv.Logger.Error(preCustomer.msg);
                    wpfHelper.ShowMessage("查询客户信息出错,请稍后重试！");
                    return;
                }

                // file_path, account_id and photoCount are not on the form, so they are copied
                // from the stored record; without this the update would carry them unset.
                customer._id = CustomerId;
                if (preCustomer.data != null)
                {
                    customer.file_path = preCustomer.data.file_path;
                    customer.account_id = preCustomer.data.account_id;
                    customer.photoCount = preCustomer.data.photoCount;
                }

                // On success the callback confirms and closes the owning form with true;
                // cancel_Click closes it with no argument.
                var update = wpfHelper.ShopDAL.CustomerUpdateByID(this.CustomerId, customer);
                this.wpfHelper.ViewResult<MCustomer>(update, m =>
                {
                    this.wpfHelper.ShowMessage("客户信息修改成功");
                    this.wpfHelper.CloseOwnerForm(true);
                });
            }
            else
            {
                // New customers take the account passport's id when one exists; otherwise
                // account_id stays unset.
                if (wpfHelper.AccountPassport != null)
                {
                    customer.account_id = wpfHelper.AccountPassport._id;   //账户ID
                }

                var create = this.wpfHelper.ShopDAL.CustomerCreate(customer);
                this.wpfHelper.ViewResult<MCustomer>(create, r =>
                {
                    this.wpfHelper.ShowMessage("客户信息创建成功");
                    this.wpfHelper.CloseOwnerForm(true);
                });
            }
        }

        /// <summary>
        /// 验证输入的母婴信息是否正确
        /// </summary>
        /// <returns>正确返回空，否则返回错误原因</returns>
        private String CheckCustomer()
        {
            // Each check runs only while msg is empty, so the first failure wins and later checks
            // are skipped. The order is: parent name required and length, parent mobile required
            // and format, email, baby name required, birthday, baby name length, app name, app
            // title.
            String msg = "";

            // 家长姓名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbParentName.Text, "家长姓名") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckNameLength(this.tbParentName.Text, "家长姓名") : msg;

            // 家长手机
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbParentMobile.Text, "家长手机") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(this.tbParentMobile.Text, "家长手机") : msg;

            // 家长邮箱
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(this.tbParentEmail.Text, "家长邮箱") : msg;

            // 宝贝姓名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbBabyName.Text, "宝贝姓名") : msg;
            // The date check runs only for non-empty text, so a blank birthday passes validation
            // and is saved as an empty string.
            if (!string.IsNullOrEmpty( this.tbBabyBirthday.Text ))
            {
                msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckIsDate(this.tbBabyBirthday.Text, "宝贝生日") : msg;
            }
            
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckNameLength(this.tbBabyName.Text, "宝贝姓名") : msg;

            // 应用名称
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAPPName(this.tbAPPName.Text, "应用名称") : msg;

            // 应用标题
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAPPTitle(this.tbAPPTitle.Text, "应用标题") : msg;

            return msg;
        }

        /// <summary>
        /// Closes the owning form without validating or saving.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.wpfHelper.CloseOwnerForm();
        }
    }
}
