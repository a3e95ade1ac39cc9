/*
 * On load, fetches the first page of news from the news REST service on a pool thread and passes
 * the result back to the UI thread. There it becomes the list source, or on failure is logged as
 * an error. The ItemsSource setter hides the list for a null or empty result. Clicking a news
 * title opens a fixed web address with the shell, and shows the address in a message if that
 * fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PelraVio.SDK.Models;
using Microsoft.Windows.Controls;
using Mivinex.Resources;
using Mivinex.Threading;

namespace PelraVio.Main.News {
    public partial class WPFNewsList {
        public WPFNewsList() {
            InitializeComponent();
            this.Loaded += WPFNewsList_Loaded;
        }

        /// <summary>
        /// Loads the first page of the news from the news server.
        /// </summary>
        private void WPFNewsList_Loaded(object sender, RoutedEventArgs e) {
            ThreadPoolHelper.QueueUserWorkItem<WPFNewsList>((ts) => {
                var request = PelraVio.Shop.Remote.PelraVioRemote.GetShopNewsRestRequest();
                // Offset 0 with the configured page size as limit requests only the first page;
                // with a page size of 20 that is items 0 to 19.
                request.AddParameter("offset", 0);
                request.AddParameter("limit", PelraVio.SDK.SoftEnv.PageSize);
                IResult<MNews[]> result = request.GET<MNews[]>("/news");
                ts.Dispatcher.Invoke(new Action(() => {
                    if (result.success) {
                        ts.ItemsSource = result.data;
                    }
                    else {
                        PelraVio.SDK.SoftEnv.Logger.Error("获取资讯失败,错误信息：" + result.msg);
                    }
                }));
            }, this);
        }
        public MNews[] ItemsSource {
            get {
                return (MNews[])this.lsDataList.ItemsSource;
            }
            set {
				// For null or empty input the list is only collapsed; the previous ItemsSource is
				// left bound, though hidden.
				if (value == null || value.Length == 0) {	
					this.lsDataList.Visibility = Visibility.Collapsed;
					return;
				}
                this.lsDataList.ItemsSource = value;
                this.lsDataList.Visibility = Visibility.Visible;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e) {
            var rootElement = sender as Grid;
            var itemSource = (MNews)rootElement.Tag;
			// The clicked title is expected to be a content element rather than a
			// FrameworkElement, so the cast differs from controls' click handlers.
			var target = e.Source as FrameworkContentElement;
			var strElementName = target.Name;
			switch (strElementName) {
				case "tbNewTitleName":
					string url = "http://www.photo-portal.example/";
					try {
						// Starting a process with a URL relies on the shell to open the default
						// browser; any exception is shown along with the address so the user can
						// open it by hand.
						System.Diagnostics.Process.Start(url);
					}
					catch (System.Exception exx) {
						this.wpfHelper.ShowMessage(exx.Message + "\r\n请打开浏览器访问" + url, "错误提示");
					}
					break;
			}
        }
    }
}
