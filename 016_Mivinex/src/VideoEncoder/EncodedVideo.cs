namespace Mivinex.VideoEncoder
{
    /// <summary>
    /// The outcome of an encoding, carried by EncodeFinishedEventArgs; no caller reads a member.
    /// </summary>
    public class EncodedVideo
    {
    }
}
