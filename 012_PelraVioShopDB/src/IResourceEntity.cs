/*
 * Extends the stored-entity contract with remote calls: each entity gives a resource path, runs
 * delete, insert and update through an SRestRequest returning an IResult of BaseRemoteModel, and
 * reads or writes itself as a string.
 */
using Mivinex.Net.Restful;
using Mivinex.Resources;
using PelraVio.SDK.RemoteModels;

namespace PelraVio.Shop.DB
{
    public interface IResourceEntity : IDBEntity
    {
        string GetResourcePath();

        IResult<BaseRemoteModel> RemoteDelete(SRestRequest client);

        IResult<BaseRemoteModel> RemoteInsert(SRestRequest client);

        IResult<BaseRemoteModel> RemoteUpdate(SRestRequest client);

        string ToJsonString();

        void FromJsonString(string p);

        /// <summary>
        /// Each status appears as a string and an enum; implementations must keep the pair
        /// consistent.
        /// </summary>
        string DataStatus { get; set; }
        string SyncStatus { get; set; }
        Mivinex.Resources.DataStatus _DataStatus { get; set; }
        Mivinex.Resources.SyncStatus _SyncStatus { get; set; }

        /// <summary>
        /// 更新时间，用于多设备同步时比较
        /// </summary>
        /// <value>
        /// The update tick.
        /// </value>
        long UpdateTick { get; set; }
    }
}
