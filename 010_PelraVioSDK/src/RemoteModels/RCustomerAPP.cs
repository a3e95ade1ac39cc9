/*
 * Remote application record that links a customer and an album. Per its note, application holds
 * the private or public choice as text.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RCustomerAPP:BaseRemoteModel
    {
        public string name { get; set; }
        public RCustomer customer { get; set; }
        public string status { get; set; }
        /// <summary>
        /// private / public
        /// </summary>
        public string application { get; set; }
        public RAlbum album { get; set; }
    }
}
