/*
 * Provides the form for creating or editing an art-photo customer. On load it chooses create or
 * edit mode from the passed customer and fills the data context with either a newly generated
 * customer number or the stored customer's fields. It then fetches the shop's music list on a pool
 * thread and binds it back on the UI thread. Saving validates the inputs in a fixed order and
 * builds a new ART-type MCustomer from the controls. That record is then updated or created
 * through the shop data layer, according to the mode set at load.
 */
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.APPBuilder.Customers.Editors
{
    /// <summary>
    /// WPFArtCustomerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFArtCustomerEdit : KWPFUserControl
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
        /// The customer argument is optional; with null, CustomerId stays null. All setup waits for
        /// Loaded, so EditMode is only valid after loading, and save_Click depends on it.
        /// </summary>
        public WPFArtCustomerEdit(MCustomer customer = null)
        {
            this.InitializeComponent();
            mCustomer = customer;
            if (customer != null)
            {
                this.CustomerId = customer._id;
            }
            this.Loaded += WPFArtCustomerEdit_Loaded;
        }

        /// <summary>
        /// 编辑/创建模式
        /// </summary>
        public PopMode EditMode
        {
            get;
            set;
        }

        void WPFArtCustomerEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Edit mode needs both a customer and a non-empty _id, so a customer object without an
            // id is handled as a new customer.
            if (mCustomer == null || string.IsNullOrEmpty(mCustomer._id))
            {
                this.EditMode = PopMode.Create;
                this._InitCreate();
            }
            else
            {
                this.EditMode = PopMode.Edit;
                this._InitEdit();
            }
            // Music loads after the mode setup, so the selection made in _InitEdit happens before
            // any items exist. _initMusicData applies it again once the list arrives.
            _InitMusicData();
            
        }

        private void _InitMusicData()
        {
            busyIndicator.BusyContent = "正在加载音乐数据，请稍后...";
            busyIndicator.IsBusy = true;
            // The remote call runs on a pool thread so the UI stays responsive. This control is
            // passed as state and arrives as ts. Its Dispatcher returns to the UI thread before
            // any control is touched.
            ThreadPoolHelper.QueueUserWorkItem(ts =>
            {
                var request = PelraVioRemote.GetShopClientRestRequest();
                request.AddParameter("offset", 0);
                // Only the first 100 entries, starting at offset 0, are requested.
                request.AddParameter("limit", 100);
                var rst = request.GET<MShopMusic[]>("/music");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    // The busy indicator is cleared on both success and failure, before the result
                    // is examined.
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
        /// A null or empty array hides the combo box and its tooltip and shows the no-music hints
        /// instead. With items, the stored music_id is selected here because ItemsSource has only
        /// just been set.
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
        /// mCustomer is non-null here, because Loaded calls this only in edit mode.
        /// </summary>
        private void _InitEdit()
        {
            this.DataContext = new ACustomer
                                {
                                    customerno = mCustomer.customer_no,
                                    email = mCustomer.email,
                                    mobile = mCustomer.mobile,
                                    name = mCustomer.name,
                                    qq = mCustomer.qq,
                                    app_name = mCustomer.app_name,
                                    app_title = mCustomer.app_title
                                };

            if (mCustomer.music_id != null)
            {
                cbMusic.SelectedValue = mCustomer.music_id;
            }
        }

        private void _InitCreate()
        {
            // The generated number is shown in the form, and save_Click reads it back from
            // tbCustomerNo.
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
            // A non-empty message stops the save: it is logged as a warning and shown, and nothing
            // is sent.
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
                name = this.tbName.Text,
                mobile = this.tbMobile.Text,
                email = this.tbEmail.Text,
                qq = this.tbQQ.Text,

                app_name = this.tbAPPName.Text,
                app_title = this.tbAPPTitle.Text,
                is_builded = false,
            };
            // Everything above comes from the form controls, so file_path, account_id and
            // photoCount are unset unless the branches below fill them.
            customer.ctype = CUSTOMER_TYPE.ART; // 艺术照客户
            customer.shop_id = wpfHelper.Passport._id; // 店铺ID
            if (cbMusic.SelectedItem != null)
            {
                customer.music_id = ((MShopMusic)cbMusic.SelectedItem)._id;
            }
            if (this.EditMode == PopMode.Edit)
            {
                // Editing first fetches the stored customer so its file_path, account_id and
                // photoCount can be carried into the update. If the fetch returns no data, the
                // save is abandoned with a message.
                var preCustomer = wpfHelper.ShopDAL.CustomerGetByID(CustomerId);

                customer._id = CustomerId;
                if (preCustomer.data == null)
                {
                    wpfHelper.ShowMessage("读取客户信息出错,请稍后重试！");
                    return;
                }
                if (preCustomer.data != null)
                {
                    customer.file_path = preCustomer.data.file_path;
                    customer.account_id = preCustomer.data.account_id;
                    customer.photoCount = preCustomer.data.photoCount;
                }

                // The success callback closes the owning form with true, whereas cancel_Click
                // closes it with no argument.
                var update = wpfHelper.ShopDAL.CustomerUpdateByID(this.CustomerId, customer);
                this.wpfHelper.ViewResult<MCustomer>(update, m =>
                {
                    this.wpfHelper.ShowMessage("客户信息修改成功");
                    this.wpfHelper.CloseOwnerForm(true);
                });
            }
            else
            {
                // New customers take the current account passport's id when one exists; otherwise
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
        /// 验证输入的客户信息是否正确
        /// </summary>
        /// <returns>正确返回空，否则返回错误原因</returns>
        private String CheckCustomer()
        {
            // Each step runs only while msg is still empty, so the first failing check's message
            // is returned and every later check is skipped. Example: with a blank name, the
            // required-field message is returned and the mobile, email and app checks never run.
            String msg = "";

            // 姓名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbName.Text, "姓名") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckNameLength(this.tbName.Text, "姓名") : msg;

            // 手机
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbMobile.Text, "手机") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(this.tbMobile.Text, "手机") : msg;

            // 邮箱
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(this.tbEmail.Text, "邮箱") : msg;

      	    // 应用名称
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAPPName(this.tbAPPName.Text, "应用名称") : msg;

            // 应用标题
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAPPTitle(this.tbAPPTitle.Text, "应用标题") : msg;

            return msg;
        }


        /// <summary>
        /// Closes without validating or saving anything.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.wpfHelper.CloseOwnerForm();
        }
    }
}
