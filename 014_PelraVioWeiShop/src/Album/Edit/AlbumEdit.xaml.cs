/*
 * Shows a form that either creates a new album or edits an existing one, and decides which when
 * the control loads, based on whether the constructor got an album. On save, it first checks that
 * the name and description are not blank once trailing whitespace is trimmed. It then sends a PUT
 * to /album/{album_id} in edit mode or a POST to /album with a one-based index in add mode. On
 * success it closes the owning form with a true result; on failure it shows the server message and
 * stays open.
 */
using System;
using Microsoft.Windows.Controls;
using PelraVio.WPFControls;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Controls.Paging;
using Mivinex.Resources;
using PelraVio.WPFControls._Lib.Validate;
using Mivinex.Threading;
using System.Windows.Media.Animation;
using PelraVio.WPFControls._Lib;
using PelraVio.Shop.Remote;

namespace PelraVio.WeiShop.Album.Edit
{
    /// <summary>
    /// AlbumEdit.xaml 的交互逻辑
    /// </summary>
    public partial class AlbumEdit : KWPFUserControl
    {
        /// <summary>
        /// A null value here means add mode; otherwise this object becomes the DataContext and
        /// supplies the id for the PUT.
        /// </summary>
        public MAlbum MAlbum;
        /// <summary>
        /// Zero-based position used only in add mode, where save sends Index + 1 (index 0 is sent
        /// as 1).
        /// </summary>
        public int Index;
        public AlbumEdit(MAlbum mAlbum = null,int index=0)
        {
            InitializeComponent();
            this.Index = index;
            MAlbum = mAlbum;
            this.Loaded += AlbumEdit_Loaded;
        }
       
        /// <summary>
        /// The mode is chosen on Loaded rather than in the constructor, and save_Click relies on
        /// EditMode having been set here.
        /// </summary>
        private void AlbumEdit_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MAlbum == null)
            {
                this.EditMode = PopMode.Add;
                _InitCreate();
            }
            else
            {
                this.EditMode = PopMode.Edit;
                _InitEdit();
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void _InitEdit()
        {
            this.DataContext = MAlbum;
        }

        private void _InitCreate()
        {
            // The save request reads the text boxes directly, so this empty object only gives the
            // bindings something to attach to.
            this.DataContext = new MAlbum();
        }

        public PopMode EditMode { get; set; }

        /// <summary>
        /// Flow: validate, build one request, then choose PUT or POST from EditMode; only the
        /// branch taken adds parameters.
        /// </summary>
        private void save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string msg = CheckInputs();
            // An empty message means every check passed.
            if (!String.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Debug("客户信息输入验证失败,提示信息：" + msg + ".");
                wpfHelper.ShowMessage(msg,"");
                return;
            }
            SRestRequest http = PelraVioRemote.GetWeiShopManageRestRequest();
            if (EditMode == PopMode.Edit)
            {
                // Fills the {album_id} placeholder in the PUT path with the edited album's id.
                http.AddUrlSegment("album_id", MAlbum._id);
                http.AddParameter("name", tbName.Text.TrimEnd());
                http.AddParameter("description", tbDescription.Text.TrimEnd());
                var modifyResult = http.PUT<MAlbum>("/album/{album_id}");
                if (modifyResult.success)
                {  
                    SoftEnv.Logger.Info("修改成功");
                    wpfHelper.ShowMessage("修改完成", "");
                    // Closing with true lets a caller that checks the dialog result reload its
                    // data.
                    wpfHelper.CloseOwnerForm(true);
                }
                else
                {
                    SoftEnv.Logger.Info("修改失败" + modifyResult.msg);
                    wpfHelper.ShowMessage("修改未完成" + modifyResult.msg, "");
                }
            }
            else
            {
                http.AddParameter("index", Convert.ToInt32(Index + 1));
                http.AddParameter("name", tbName.Text.TrimEnd());
                http.AddParameter("description", tbDescription.Text.TrimEnd());
                var result = http.POST<MAlbum>("/album");
                if (result.success)
                {
                    SoftEnv.Logger.Info("保存成功");
                    wpfHelper.ShowMessage("保存成功","");
                    wpfHelper.CloseOwnerForm(true);
                }
                else
                {
                    SoftEnv.Logger.Info("保存失败" + result.msg);
                    wpfHelper.ShowMessage("保存失败" + result.msg, "");
                }
            }
        }
        /// <summary>
        /// 输入检查合格性
        /// </summary>
        /// <returns></returns>
        private string CheckInputs()
        {
            string msg = "";
            // Each check runs only while msg is still empty, so only the first failure is
            // reported, and the name is checked before the description.
            msg = String.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(tbName.Text.TrimEnd(), "相册名称") : msg;
            msg = String.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(tbDescription.Text.TrimEnd(), "相册简介") : msg;
            return msg;
        }

        private void cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.wpfHelper.CloseOwnerForm();
        }
    }
}
