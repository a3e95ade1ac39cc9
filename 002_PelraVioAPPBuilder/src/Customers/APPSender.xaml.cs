using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mivinex.Threading;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// The panel UcCustomerSingle opens over its photos once the app is built: it shows the
    /// numbers the app goes to and sends it by SMS (ShopDAL.SendMessage), then shows KKSendSuccess.
    /// </summary>
    public partial class APPSender : KWPFUserControl
    {
        private MCustomer _Customer;

        public APPSender(MCustomer customer, MAPP app)
        {
            InitializeComponent();
            App = app;
            Customer = customer;
        }

        public MAPP App { get; private set; }

        /// <summary>
        /// Raised when the panel closes, after sending or on 取消.
        /// </summary>
        public event Action Cancel;

        /// <summary>
        /// The customer the app goes to; set again after the phones were edited.
        /// </summary>
        public MCustomer Customer
        {
            get { return _Customer; }
            set
            {
                _Customer = value;
                tbAppName.Text = "应用：" + App.name;
                tbMobiles.Text = "发送到：" + string.Join("、", _GetMobiles(value).Where(m => !string.IsNullOrEmpty(m)));
            }
        }

        /// <summary>
        /// The link the SMS carries (as ShopDAL.SendMessage builds it).
        /// </summary>
        public string DownloadUrl
        {
            get
            {
                return URLHelper.GetShortUrl(App.album != null && App.album.application != null
                    ? SoftEnv.APPDownloadURL + App.album.application.@private
                    : SoftEnv.APPResourceURL + "app/" + App._id);
            }
        }

        /// <summary>
        /// The numbers SendMessage texts for the customer's type: the couple of a wedding, the
        /// parent of a baby, otherwise the customer's own mobile.
        /// </summary>
        private static string[] _GetMobiles(MCustomer customer)
        {
            switch (customer.ctype)
            {
                case CUSTOMER_TYPE.WEDDING:
                    return new[] { customer.boy_mobile, customer.girl_mobile };
                case CUSTOMER_TYPE.BABY:
                    return new[] { customer.parent_mobile };
                default:
                    return new[] { customer.mobile };
            }
        }

        private void btSend_Click(object sender, RoutedEventArgs e)
        {
            busyIndicator.BusyContent = "正在发送，请稍后...";
            busyIndicator.IsBusy = true;
            ThreadPoolHelper.QueueUserWorkItem((ts, customer) =>
            {
                // The app's album on the server gives the download link, the same one the QR code
                // and the copied link show.
                var request = PelraVioRemote.GetShopClientRestRequest();
                request.AddParameter("offset", 0);
                request.AddParameter("limit", 1);
                request.AddParameter("query", "{\"video\":{\"$ne\":true}}");
                request.AddUrlSegment("customer_id", customer._id);
                var albums = request.GET<MAlbum[]>("/customer/{customer_id}/album");
                if (albums.success && albums.data != null && albums.data.Length > 0 && albums.data[0].application != null)
                {
                    ts.App.album = albums.data[0];
                }
                var result = ts.wpfHelper.ShopDAL.SendMessage(ts.App, customer);
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    ts.wpfHelper.ViewResult(result, ok =>
                    {
                        ts.wpfHelper.ShowDModalWindow("发送成功", new KKSendSuccess(ts.DownloadUrl));
                        ts.Close();
                    });
                }));
            }, this, Customer);
            e.Handled = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            e.Handled = true;
        }

        private void Close()
        {
            Height = 0;
            Panel panel = Parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(this);
            }
            if (Cancel != null)
            {
                Cancel();
            }
        }
    }
}
