using System;
using System.Linq;
using System.Windows;
using Mivinex.Net.Restful;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main.ShopType.View
{
    /// <summary>
    /// 自定义分类: the shop's own customer types (MShopType, a name and the titles of the people
    /// of such a customer), listed, added and deleted on the shop server.
    /// </summary>
    public partial class CustomerShopTypeListView : KWPFUserControl
    {
        public CustomerShopTypeListView()
        {
            InitializeComponent();
            this.Loaded += (sender, e) => _initData();
        }

        private void _initData()
        {
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            var result = request.GET<MShopType[]>("/shoptype");
            if (result.success)
            {
                lsShopType.ItemsSource = result.data;
            }
            else
            {
                SoftEnv.Logger.Error("获取自定义分类失败,错误信息：" + result.msg);
                wpfHelper.ShowMessage(result.msg);
            }
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            string msg = KKWPFControlsValidator.CheckRequire(tbName.Text.Trim(), "分类");
            if (!string.IsNullOrEmpty(msg))
            {
                wpfHelper.ShowMessage(msg);
                return;
            }
            string[] titles = tbTitles.Text.Split(new[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddParameter("name", tbName.Text.Trim());
            request.AddArray("titles", titles);
            var result = request.POST<MShopType>("/shoptype");
            if (result.success)
            {
                tbName.Text = "";
                tbTitles.Text = "";
                _initData();
            }
            else
            {
                wpfHelper.ShowMessage(result.msg);
            }
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            MShopType shopType = lsShopType.SelectedItem as MShopType;
            if (shopType == null)
            {
                wpfHelper.ShowMessage("请选择一项后进行操作");
                return;
            }
            if (wpfHelper.ShowConfirm("是否删除该分类？"))
            {
                SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                request.AddUrlSegment("shoptype_id", shopType._id);
                var result = request.DELETE("/shoptype/{shoptype_id}");
                if (result.success)
                {
                    _initData();
                }
                else
                {
                    wpfHelper.ShowMessage(result.msg);
                }
            }
        }
    }
}
