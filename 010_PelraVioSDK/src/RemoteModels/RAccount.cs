/*
 * Redeclares _id, hiding the one inherited from BaseRemoteModel, and adds name.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class RAccount:BaseRemoteModel
    {
        public string _id { get; set; }
        public string name { get; set; }
    }
}
