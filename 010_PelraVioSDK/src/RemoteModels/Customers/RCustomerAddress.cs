/*
 * Adds no members; it carries only the id and stamps from BaseRemoteModel.
 */
namespace PelraVio.SDK.RemoteModels.Customers
{
    public class RCustomerAddress : BaseRemoteModel
    {
    }
}
