namespace PelraVio.SDK.Models.Shop.Address
{
    /// <summary>
    /// The result of a reverse geocoding reply.
    /// </summary>
    public class MAddressResult
    {
        public AddressComponent addressComponent { get; set; }

        public class AddressComponent
        {
            public string province { get; set; }
            public string city { get; set; }
            public string district { get; set; }
            public string street { get; set; }
        }
    }

    /// <summary>
    /// The result of a geocoding reply.
    /// </summary>
    public class MGEOResult
    {
        public Location location { get; set; }
    }
}
