/*
 * Response wrapper that pairs a status string with an MGEOResult.
 */
namespace PelraVio.SDK.Models.Shop.Address
{
    public class MGEO
    {
        public string status { get; set; }
        public MGEOResult result { get; set; }
    }
}
