/*
 * Style record with two counts, an owner id and a description. The constructor starts photos as an
 * empty list, so a new instance can take photos without a null check.
 */
using System.Collections.Generic;

namespace PelraVio.SDK.Models
{
    public class MStyle
    {
        public MStyle()
        {
            this.photos = new List<MPhoto>();
        }
        public string _id { get; set; }
        public string name { get; set; }
        public int total { get; set; }
        public int size { get; set; }
        public string customerid { get; set; }
        public string description { get; set; }
        public List<MPhoto> photos { get; set; }
    }
}
