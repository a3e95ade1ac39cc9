/*
 * Holds one postal address split from country down to street, tied to a customer through
 * customer_id.
 */
namespace PelraVio.SDK.Models
{
    public class MCustomerAddress
    {
        public string _id { get; set; }
        public string country { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string district { get; set; }
        public string street { get; set; }
        public string customer_id { get; set; }

    }
}
