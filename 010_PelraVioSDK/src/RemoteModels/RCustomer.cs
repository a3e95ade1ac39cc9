/*
 * Remote customer record: contact fields for the couple, the parent and the baby, plus links to
 * its account, shop, users and shop type. It also inherits the id and stamps from BaseRemoteModel.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RCustomer:BaseRemoteModel
    {
        public string no { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string mobile { get; set; }
        public string status { get; set; }              
        public string email { get; set; }
        public string description { get; set; }
        public string boy_name { get; set; }
        public string boy_email { get; set; }
        public string boy_mobile { get; set; }
        public string boy_qq { get; set; }
        public string girl_name { get; set; }
        public string girl_email { get; set; }
        public string girl_mobile { get; set; }
        public string girl_qq { get; set; }
        public string parent_name { get; set; }
        public string parent_email { get; set; }
        public string parent_mobile { get; set; }
        public string parent_qq { get; set; }
        public string baby_name { get; set; }
        /// <summary>
        /// baby_age is an int, while baby_birthday and baby_sex are kept as strings, so nothing
        /// here parses or checks them against each other.
        /// </summary>
        public int baby_age { get; set; }
        public string app_name { get; set; }
        public string app_title { get; set; }
        public string baby_birthday { get; set; }
        public string baby_sex { get; set; }
        /// <summary>
        /// photo is a count stored as an int, not a picture reference; the avatar string is
        /// separate.
        /// </summary>
        public int photo { get; set; }
        public string avatar { get; set; }
        public RAccount account { get; set; }
        /// <summary>
        /// Each RCUser holds titles as a single string, whereas RCShopType.titles is an array.
        /// </summary>
        public RCUser[] users { get; set; }
        public RCShopType shoptype { get; set; }
        public string source { get; set; }
        public string remark { get; set; }
        public string budget { get; set; }
        public RShop shop { get; set; }
        /// <summary>
        /// Nullable here, unlike the plain bool video on RCustomerAlbum, so an absent value stays
        /// null rather than false.
        /// </summary>
        public bool? video { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// Shop type reference: an id, a name and a list of title strings.
    /// </summary>
    public class RCShopType
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string[] titles { get; set; }
    }

    /// <summary>
    /// Lightweight user entry without id or stamps, carried inline in RCustomer.users.
    /// </summary>
    public class RCUser
    {
        public string name { get; set; }
        public string titles { get; set; }
        public string mobile { get; set; }
    }
}
