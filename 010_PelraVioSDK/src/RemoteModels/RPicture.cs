namespace PelraVio.SDK.RemoteModels
{
    /// <summary>
    /// A picture as the server returns it; no member is read.
    /// </summary>
    public class RPicture
    {
    }
}
