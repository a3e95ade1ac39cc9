/*
 * Base for remote models: an _id plus updated and created stamps held as long integers.
 */
namespace PelraVio.SDK.RemoteModels
{
    public class BaseRemoteModel
    {
        public string _id { get; set; }
        public long updated { get; set; }
        public long created { get; set; }
    }
}
