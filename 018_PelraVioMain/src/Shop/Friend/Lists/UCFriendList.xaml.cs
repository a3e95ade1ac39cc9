/*
 * Shows an array of MShopFriend records in a list, or shows an empty-message block instead when
 * the array is null or empty, and handles the edit and delete buttons on each item. Editing opens
 * a modal editor. Deleting asks for confirmation, then sends an HTTP DELETE on a pool thread and
 * goes back to the UI thread through the Dispatcher to clear the busy indicator and report the
 * outcome. Both paths raise RefreshAction on success so that the owner can reload the data and
 * assign ItemSource again.
 */
using PelraVio.SDK.Models.Shop;
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Windows;
using System.Windows.Controls;
using PelraVio.Shop.Remote;
using System.Linq;
using PelraVio.Main.Shop.Friend.Editors;
using PelraVio.SDK;
using Mivinex.Threading;
using Mivinex.Net.Restful;
using Mivinex.Resources;
namespace PelraVio.Main.Shop.Friend.Lists
{
	/// <summary>
	///UCFriendList.xaml 的交互逻辑
	/// </summary>
	public partial class UCFriendList : KWPFUserControl
	{
		/// <summary>
		/// Raised after a successful edit or delete; this control never reloads data itself, so a
		/// subscriber has to reset ItemSource.
		/// </summary>
		public event Action RefreshAction;
		public UCFriendList()
		{
			InitializeComponent();
		}
		public MShopFriend[] ItemSource
		{
			get
			{

				lsDataList.Visibility = Visibility.Visible;
				return (MShopFriend[])lsDataList.ItemsSource;
			}
			set
			{

				lsDataList.Visibility = Visibility.Visible;
				lsDataList.ItemsSource = value;
				// Example: null or a zero-length array collapses the list and shows tbEmptyMsg,
				// while a one-record array shows the list and hides the message.
				if (lsDataList.ItemsSource != null && ((MShopFriend[])lsDataList.ItemsSource).Count() > 0)
				{
					lsDataList.Visibility = Visibility.Visible;
					tbEmptyMsg.Visibility = Visibility.Collapsed;
				}
				else
				{
					lsDataList.Visibility = Visibility.Collapsed;
					tbEmptyMsg.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// One handler for clicks that bubble up: sender is the item Grid whose Tag holds the
		/// record, and the Name of e.Source picks the action; any other name does nothing, but the
		/// event is still marked handled.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Grid g = sender as Grid;
			FrameworkElement source = e.Source as FrameworkElement;
			MShopFriend mShopFriend = (MShopFriend)g.Tag;
			switch (source.Name)
			{
				case "btEdit":
					_EditInfo(mShopFriend, g);
					break;
				case "btDelete":
					_DeleteInfo(mShopFriend);
					break;
			}
			e.Handled = true;
		}

		private void _EditInfo(MShopFriend mShopFriend, Grid grid)
		{
			UCFriendEditor ucEditor = new UCFriendEditor(mShopFriend);
			var o = wpfHelper.ShowDModalWindow("编辑地址信息", ucEditor, App.Current.Windows[0]);
			// The dialog result is a nullable bool, so only true triggers the refresh; false or
			// null (cancelled) leaves the list as it is.
			if (o == true)
			{
				if (RefreshAction != null)
				{
					RefreshAction();
				}
			}
		}

		private void _DeleteInfo(MShopFriend mShopFriend)
		{
			if (wpfHelper.ShowConfirm("是否删除该地址？"))
			{
				busyIndicator.BusyContent = "正在删除，请稍后。";
				busyIndicator.IsBusy = true;

				// The control is passed in as ts, so UI members are reached through it while the
				// HTTP call runs off the UI thread.
				ThreadPoolHelper.QueueUserWorkItem(
				   (ts, a) =>
				   {
					   if (mShopFriend != null)
					   {
						   SRestRequest sRestRequest = PelraVioRemote.GetWeiShopManageRestRequest();
						   sRestRequest.AddUrlSegment("friend_id", mShopFriend._id);
						   IResult result = sRestRequest.DELETE("/friend/{friend_id}");
						   // Busy indicator and message box must be touched on the dispatcher
						   // thread, so the result is marshalled back with Invoke.
						   ts.Dispatcher.Invoke(new Action(() =>
					   {
						   ts.busyIndicator.IsBusy = false;
						   if (result.success)
						   {
							   SoftEnv.Logger.Info("地址删除成功！");
							   if (ts.RefreshAction != null)
							   {
								   ts.RefreshAction();
							   }
						   }
						   else
						   {
							   SoftEnv.Logger.Info("地址删除失败，错误信息：" + result.msg);
							   ts.wpfHelper.ShowMessage(result.msg);
						   }
					   }));
						   return;
					   }
					   // Reached only when the record is null; the busy indicator is still cleared
					   // so the control does not stay blocked.
					   ts.Dispatcher.Invoke(new Action(() =>
					   {
						   ts.busyIndicator.IsBusy = false;
						   ts.wpfHelper.ShowMessage("你要删除的音乐不存在，或者已被删除，请刷新后重试！");
					   }));
				   }, this, mShopFriend);
			}
		}
	}
}
