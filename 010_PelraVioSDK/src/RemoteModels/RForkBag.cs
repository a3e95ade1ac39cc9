/*
 * Bag of resource arrays, holding customers, photos, albums, applications and addresses, with one
 * updated stamp for the whole set. No field starts with a value, so an absent array stays null.
 */
using PelraVio.SDK.RemoteModels.Customers;

namespace PelraVio.SDK.RemoteModels
{
    /// <summary>
    /// 用于保存资源的bag
    /// </summary>
    public class RForkBag
    {
        public long updated { get; set; }

        public RCustomer[] customers { get; set; }
        public RCustomerPhoto[] photos { get; set; }
        public RCustomerAlbum[] albums { get; set; }
        public RCustomerAPP[] applications { get; set; }
        public RCustomerAddress[] addresses { get; set; }

    }
}
