/*
 * A serializable pairing of an IM relation with a last-read time.
 */
using System;
using PelraVio.SDK.Models.IM;

namespace PelraVio.Chat.HelperClass
{
    [Serializable]
    public class LastReadMessageHelper
    {
        public MIMRelation relation { get; set; }
        public DateTime laseReadTime { get; set; }
    }
}
