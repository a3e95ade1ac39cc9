/*
 * Lets the user pick one local file and uploads it as the multipart field "logoFile" to the shop's
 * file endpoint, with the signed-in passport id as the shop id. The upload runs on a pool thread
 * while the busy indicator is shown, and the result message comes back on the UI thread.
 */
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace PelraVio.Main.Shop.Logo
{
	/// <summary>
	/// UCWPFLogoManager.xaml 的交互逻辑
	/// </summary>
	public partial class UCWPFLogoManager : KWPFUserControl
	{

		public UCWPFLogoManager()
		{
			InitializeComponent();
		}

		private void btAdd_Click(object sender, RoutedEventArgs e)
		{
			// The WinForms dialog is disposable, so the using block releases it after the pick.
			using (OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Title = "选择Logo文件，建议PSD文件";
				openFileDialog.Multiselect = false;
				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					UploadFile(openFileDialog.FileName);
				}
			}
		}

		private void UploadFile(string p)
		{
			// Stops before the busy state is set when the path is empty or the file no longer
			// exists.
			if (string.IsNullOrEmpty(p) || !System.IO.File.Exists(p))
			{
				wpfHelper.ShowMessage("未选择文件或者选择的文件不存在");
				return;
			}
			busyIndicator.IsBusy = true;
			busyIndicator.BusyContent = "正在上传Logo文件，请稍后。";
			ThreadPoolHelper.QueueUserWorkItem(
			   (ts, fn) =>
			   {
				   SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
				   request.AddUrlSegment("shop_id", wpfHelper.Passport._id);
				   request.AddFile("logoFile", p);
				   IResult result = request.POST("/shop/{shop_id}/file");
				   ts.Dispatcher.Invoke(new Action(() =>
				   {
					   ts.busyIndicator.IsBusy = false;
					   // Counts as success only when both the flag is set and data is non-null;
					   // any other result shows a generic failure without the server message.
					   if (result.success && result.data != null)
					   {
						   wpfHelper.ShowMessage("上传成功，我们将会在1个工作日内为你处理，完成后该Logo将会显示在手机app入场引导图位置。");
					   }
					   else
					   {
						   wpfHelper.ShowMessage("上传失败");
					   }
				   }));
			   }, this, p);
		}
	}
}
