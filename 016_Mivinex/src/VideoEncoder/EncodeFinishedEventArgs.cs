/*
 * Carries the encoded video details for an encode-finished event.
 */
using System;

namespace Mivinex.VideoEncoder
{
    public class EncodeFinishedEventArgs : EventArgs
    {
        public EncodedVideo EncodedVideoInfo { get; set; }
    }
}
