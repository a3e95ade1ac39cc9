/*
 * Adds no members; it carries only the inherited id and stamps.
 */
namespace PelraVio.SDK.RemoteModels.Shops
{
    public class RShopMusic : BaseRemoteModel
    {
    }
}
