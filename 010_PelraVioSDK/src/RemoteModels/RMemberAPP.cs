/*
 * Extends BaseRemoteModel with name, status and application strings and nested customer and album
 * records.
 */
using System;

namespace PelraVio.SDK.RemoteModels
{
    public class RMemberAPP : BaseRemoteModel
    {
        public String name { get; set; }
        public RCustomer customer { get; set; }
        public String status { get; set; }
        public String application { get; set; }
        public RAlbum album { get; set; }
    }
}
