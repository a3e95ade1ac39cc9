/*
 * Response wrapper that pairs a status string with an MAddressResult.
 */
namespace PelraVio.SDK.Models.Shop.Address
{
    public class MAddress
    {
        public string status { get; set; }
        public MAddressResult result { get; set; }
    }
}
