/*
 * Shows a form for creating or editing a wedding customer. The constructor stores the optional
 * customer and its id. On Loaded, the id picks create or edit mode and fills the data context with
 * an ACustomer. It then fetches up to 100 shop music entries on a pool thread and hands them back
 * to the UI thread to fill the music combo box. Saving validates the text boxes, builds an
 * MCustomer from them, and then either updates the existing record or creates a new one. The owner
 * form is closed through the success callback.
 */
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.Shop.Remote;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Mivinex.Net.Restful;

namespace PelraVio.APPBuilder.Customers.Editors
{
    /// <summary>
    /// WPFCustomerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFCustomerEdit : KWPFUserControl
    {
       
        /// <summary>
        /// Returns the same text in create and edit mode; it does not read EditMode.
        /// </summary>
        public override string Title
        {
            get
            {
                return "添加客户";
            }
        }
       
        /// <summary>
        /// Holds the customer being edited, or null when creating. _InitEdit reads its fields
        /// without a null check, so edit mode depends on it being set.
        /// </summary>
        public MCustomer mCustomer { get; set; }
        
        public WPFCustomerEdit(MCustomer customer=null)
        {
            InitializeComponent();
            mCustomer = customer;
            if (customer!=null) {
                CustomerId = customer._id;
            }
          
            // Mode choice and loading wait for Loaded, so CustomerId or mCustomer assigned through
            // their public setters after construction are still used.
            this.Loaded += WPFCustomerEdit_Loaded;
          
        }

        private void WPFCustomerEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or empty id means create. Calling the constructor with no argument leaves
            // CustomerId null, which gives PopMode.Create.
            if (string.IsNullOrEmpty(CustomerId))
            {
                EditMode = PopMode.Create;
                _InitCreate();
            }
            else
            {
                EditMode = PopMode.Edit;
                _InitEdit();
            }
            // Runs in both modes and after the data context is set. A selection made in _InitEdit
            // may come before the combo has items, so _initMusicData applies it again.
            _InitMusicData();
        }

        private void _InitMusicData()
        {
            busyIndicator.BusyContent = "正在加载音乐数据，请稍后...";
            busyIndicator.IsBusy = true;
            // The request runs off the UI thread. ts is used as this control: its Dispatcher
            // carries the UI work back, since WPF controls may only be touched on their own
            // thread.
            ThreadPoolHelper.QueueUserWorkItem((ts) =>
            {
                SRestRequest client = PelraVioRemote.GetShopClientRestRequest();
                // Offset 0 and limit 100 ask only for the first page. Music beyond the hundredth
                // entry is not listed.
                client.AddParameter("offset", 0);
                client.AddParameter("limit", 100);
                var result = client.GET<MShopMusic[]>("/music");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    // The busy indicator is cleared before the outcome is checked, so it goes away
                    // on both success and failure.
                    busyIndicator.IsBusy = false;
                    // A failed call and a successful call with null data are both treated as
                    // errors. result.msg is logged and the user is asked to retry.
                    if (result.success&&result.data!=null)
                    {
                        _initMusicData(result.data);
                    }
                    else
                    {
                      
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询音乐数据出错,请稍后重试！");
                    }
                }));
            }, this);
        }

        private void _initMusicData(MShopMusic[] mShopMusic)
        {
            // An empty array is handled like null: the combo and its tooltip are hidden and the
            // no-music label and tooltip are shown. Hidden keeps the layout space, unlike
            // Collapsed.
            if (mShopMusic!=null&&mShopMusic.Length>0)
            {
                cbMusic.Visibility = System.Windows.Visibility.Visible;
                music_tooltip.Visibility = System.Windows.Visibility.Visible;
                noMusic.Visibility = System.Windows.Visibility.Hidden;
                noMusicToolTip.Visibility = System.Windows.Visibility.Hidden;
                cbMusic.ItemsSource = mShopMusic;
                // Applies the stored music again now that ItemsSource exists, so the earlier
                // selection in _InitEdit is not lost.
                if (mCustomer!=null&&mCustomer.music_id!=null)
                {
                    cbMusic.SelectedValue = mCustomer.music_id;
                }
            }
            else
            {
                cbMusic.Visibility = System.Windows.Visibility.Hidden;
                music_tooltip.Visibility = System.Windows.Visibility.Hidden;
                noMusic.Visibility = System.Windows.Visibility.Visible;
                noMusicToolTip.Visibility = System.Windows.Visibility.Visible;
            }
          
        }

        public String CustomerId { get; set; }
        public PopMode EditMode { get; set; }
        
         private void _InitEdit()
        {
            // Copies the stored customer's text fields into a new ACustomer for binding. The music
            // choice is not part of it and is set on the combo directly.
            base.DataContext = new ACustomer()
            {
                customerno=mCustomer.customer_no,
                boy_email=mCustomer.boy_email,
                boy_mobile=mCustomer.boy_mobile,
                boy_name=mCustomer.boy_name,
                boy_qq=mCustomer.boy_qq,
                girl_email=mCustomer.girl_email,
                girl_mobile=mCustomer.girl_mobile,
                girl_name=mCustomer.girl_name,
                girl_qq=mCustomer.girl_qq,
                app_name=mCustomer.app_name,
                app_title=mCustomer.app_title
            };
            if (mCustomer.music_id!=null)
            {
                cbMusic.SelectedValue = mCustomer.music_id;
            }
        }

        private void _InitCreate()
        {
            // A new customer starts with only a number from ShopDAL.CustomerGenerateNo. All other
            // fields are empty.
            base.DataContext = new ACustomer()
            {
                customerno=wpfHelper.ShopDAL.CustomerGenerateNo(),
            };
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // CheckCustomer returns the first validation message, or an empty string when every
            // check passes. Only the empty case lets the save go on.
            var i = CheckCustomer();
            if (!string.IsNullOrEmpty(i))
            {
                SoftEnv.Logger.Debug("客户信息输入验证失败,提示信息：" + i + ".");
                wpfHelper.ShowMessage(i);
                return;
            }
            // Values come from the text boxes, not from the DataContext object. The display name
            // joins both names with 和, so "A" and "B" become "A和B".
            MCustomer p = new MCustomer()
            {
                customer_no = tbCustomerNo.Text,
                boy_name = tbBoyName.Text,
                boy_email = tbBoyEmail.Text,
                boy_mobile = tbBoyMobile.Text,
                boy_qq = tbBoyQQ.Text,
                girl_name = tbGirlName.Text,
                girl_email = tbGirlEmail.Text,
                girl_mobile = tbGirlMobile.Text,
                girl_qq = tbGirlQQ.Text,
                name = tbBoyName.Text+"和"+tbGirlName.Text,
                app_name = tbAPPName.Text,
                app_title = tbAPPTitle.Text,
                is_builded=false
                
            };
            // Every customer saved here is typed WEDDING and belongs to the shop of the logged-in
            // passport.
            p.ctype = CUSTOMER_TYPE.WEDDING;
            p.shop_id=wpfHelper.Passport._id;
            if (cbMusic.SelectedItem!=null)
            {
               p.music_id= (cbMusic.SelectedItem as MShopMusic)._id;
            }
            
            if (EditMode == PopMode.Edit)
            {
              
                // Reloads the stored record because file_path, account_id and photoCount are not
                // on the form. Copying them keeps the update from sending them empty.
                var RS=wpfHelper.ShopDAL.CustomerGetByID(CustomerId);
                p._id = CustomerId;
                if (RS.data!=null)
                {
                    p.file_path = RS.data.file_path;
                    p.account_id = RS.data.account_id;
                    p.photoCount = RS.data.photoCount;
                }
                else
                {
                    // If the record is missing, the message is shown and the update is not run.
                    SoftEnv.Logger.Error("修改该客户信息失败,客户信息未找到。");
                    wpfHelper.ShowMessage("未找到要修改的客户信息,可能已被删除,请确认后操作！");
                    return;
                }
                // The update is sent by CustomerId. The lambda given to ViewResult shows the
                // success message and closes the owner with true.
                var rs = wpfHelper.ShopDAL.CustomerUpdateByID(CustomerId,p);
                wpfHelper.ViewResult(rs, (m) => {
                    wpfHelper.ShowMessage("客户信息修改成功");
                    wpfHelper.CloseOwnerForm(true);
                });

            }
            else
            {
                // The account id is set only when an account passport exists; otherwise it stays
                // unset on the new record.
                if (wpfHelper.AccountPassport!=null)
                {
                    p.account_id = wpfHelper.AccountPassport._id;
                }
                var r = wpfHelper.ShopDAL.CustomerCreate(p);
                wpfHelper.ViewResult(r, (m) =>
                {
                    wpfHelper.ShowMessage("客户信息创建成功");
                    wpfHelper.CloseOwnerForm(true);
                });
                   
            }
            

        }
       /// <summary>
       /// Each check runs only while emessage is still empty, so the first failure wins and the
       /// later checks are skipped. Emails are checked for format but are never required. The
       /// mobile comparison trims trailing spaces only, so "123 " and "123" count as the same.
       /// </summary>
       private string CheckCustomer()
        {
            string emessage = "";
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckRequire(tbBoyName.Text, "男方姓名") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckNameLength(tbBoyName.Text, "男方姓名") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckRequire(tbBoyMobile.Text, "男方手机") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckMobile(tbBoyMobile.Text, "男方手机") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckEmail(tbBoyEmail.Text, "男方邮箱") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckRequire(tbGirlName.Text, "女方姓名") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckNameLength(tbGirlName.Text, "女方姓名") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckRequire(tbGirlMobile.Text, "女方手机") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckMobile(tbGirlMobile.Text, "女方手机") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckEmail(tbGirlEmail.Text, "女方邮箱") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckAPPName(tbAPPName.Text, "应用名称") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckAPPTitle(tbAPPTitle.Text, "应用标题") : emessage;
            emessage = string.IsNullOrEmpty(emessage) ? KKWPFControlsValidator.CheckNotSame(tbBoyMobile.Text.TrimEnd(), tbGirlMobile.Text.TrimEnd(), "男方手机","女方手机") : emessage;
            return emessage;
        }

        /// <summary>
        /// Closes without the true argument that the save paths pass after success.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.wpfHelper.CloseOwnerForm();
        }
    }
}
