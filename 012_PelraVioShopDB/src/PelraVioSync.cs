/*
 * Keeps a local shop database in step with a remote server in both directions, doing all of its
 * work on thread-pool threads. StartRemoteFork pulls customers, albums and photo metadata changed
 * since a tick kept in SysConfig. For each record it creates, updates or deletes the local row by
 * comparing update ticks, then stores the server's new tick. GetRemoteNewFork repeats every five
 * minutes and only inserts customers not yet present. On the upload side, StartUploadDirtyData
 * starts a loop that handles one DbSysDirtyData entry per pass and then queues the next pass,
 * while StopUploadDirtyData ends the loop at the next pass through a shared static flag.
 */
using System;
using System.Linq;
using System.Threading;
using Mivinex.Resources;
using DbLinq.Data.Linq;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using Mivinex.Serializable;
using PelraVio.SDK.RemoteModels;
using Mivinex.Net;
using PelraVio.SDK.RemoteModels.Customers;
using PelraVio.SDK.Models;
using Mivinex.Drawing;
using Mivinex.Linq;
namespace PelraVio.Shop.DB
{
    public class PelraVioSync
    {

        /// <summary>
        /// 远程获取新记录的键，从SysConfig中获取最后获取的时间
        /// </summary>
        private static String _LastForkServerTickKey = "LAST_FORK_SERVER_TICK";

        /// <summary>
        /// 开始远程获取新的数据,数据在另外一线程中处理,当前线程会立刻返回
        /// </summary>
        public static void StartRemoteFork()
        {
            // The whole pull runs on a pool thread, so the caller returns before any data is
            // fetched or saved.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                SoftEnv.Logger.Debug(String.Format("开始远程获取新数据>>"));

                long time = Convert.ToInt64(PelraVioData.GetConfigValue<long>(_LastForkServerTickKey));

                SRestRequest req = PelraVioRemote.GetShopClientRestRequest();
                // The stored tick is sent as "time" so the server returns only records changed
                // after it.
                req.AddParameter("time", time);
                // Photo files are left out, but photo metadata still arrives in body.photos and is
                // applied below.
                req.AddParameter("nophoto", "true");

                //向远程获取新的数据（除了照片）
                var fork = req.GET<RForkBag>("fork");
                if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                {
                    if (fork != null && fork.content != null)
                    {
                        SoftEnv.Logger.Debug(fork.content);
                    }
                    if (fork.msg != null)
                    {
                        SoftEnv.Logger.Debug(fork.msg);
                    }


                }

                // Holds the shop id of the last customer updated in this batch and stays empty if
                // none was. Albums without a shop take this value: if customer A in shop S1 and
                // then customer B in shop S2 are updated, a shopless album gets S2.
                String boy_shop_id = "";
                //判断远程调用是否成功，是否有返回值
                if (fork.success && fork.data != null)
                {
                    using (PelraVioData db = PelraVioData.CreateDB())
                    {
                        var body = fork.data;
                        //开始保存客户数据
                        SoftEnv.Logger.Debug(String.Format("----获取客户----"));
                        // The whole table is loaded once and matched in memory for each remote
                        // record. SingleOrDefault throws if two local rows share an id.
                        var cus = db.DbCustomer.ToArray();
                        foreach (RCustomer remoteModel in body.customers)
                        {

                            // A "destroy" record with no local row is skipped. With a local row it
                            // is deleted. Any other status creates the row if needed and copies
                            // fields only when the local UpdateTick is older than the server's
                            // updated value.
                            var dbObj = cus.Where(p => p.ID == remoteModel._id).SingleOrDefault();
                            //获取或新建客户
                            if (dbObj == null && remoteModel.status != "destroy")
                            {
                                dbObj = new DbCustomer();
                                db.DbCustomer.InsertOnSubmit(dbObj);
                            }
                            if (dbObj != null)
                            {
                                if (remoteModel.status == "destroy")
                                {
                                    //删除动作,直接清除掉
                                    db.DeleteOnSubmit(dbObj);
                                }
                                else
                                {

                                    // 比较本地最后更新时间和服务器最后时间
                                    // 小于就进入更新
                                    if (dbObj.UpdateTick < remoteModel.updated)
                                    {
                                        //开始更新客户信息
                                        dbObj.ID = remoteModel._id;
                                        dbObj.Mobile = remoteModel.mobile;
                                        dbObj.BoyName = remoteModel.boy_name;
                                        dbObj.BoyEmail = remoteModel.boy_email;
                                        dbObj.BoyMobile = remoteModel.boy_mobile;
                                        dbObj.GirlEmail = remoteModel.girl_email;
                                        dbObj.GirlMobile = remoteModel.girl_mobile;
                                        dbObj.GirlName = remoteModel.girl_name;
                                        dbObj.BoyQQ = remoteModel.boy_qq;
                                        dbObj.GirlQQ = remoteModel.girl_qq;
                                        dbObj.ParentEmail = remoteModel.parent_email;
                                        dbObj.ParentMobile = remoteModel.parent_mobile;
                                        dbObj.ParentName = remoteModel.parent_name;
                                        dbObj.ParentQQ = remoteModel.parent_qq;
                                        dbObj.BabyName = remoteModel.baby_name;
                                        dbObj.BabyAge = remoteModel.baby_age;
                                        dbObj.Name = remoteModel.name;
                                        dbObj.No = remoteModel.no;
                                        dbObj.Email = remoteModel.email;
                                        dbObj.UpdateTick = remoteModel.updated;
                                        dbObj.BabyBirthday = remoteModel.baby_birthday;
                                        dbObj.BabySex = remoteModel.baby_sex;

                                        dbObj.Avatar = remoteModel.avatar;
                                        dbObj.AppName = remoteModel.app_name;
                                        dbObj.AppTitle = remoteModel.app_title;
                                        dbObj.Source = remoteModel.source;
                                        dbObj.Remark = remoteModel.remark;
                                        dbObj.Budget = remoteModel.budget;
                                        dbObj.Type = remoteModel.type;
                                        dbObj.ShopID = remoteModel.shop._id;
                                        boy_shop_id = remoteModel.shop._id;
                                        if (remoteModel.shoptype != null)
                                        {
                                            dbObj.ShopType = JsonHelper.Serialize(remoteModel.shoptype);
                                        }
                                        if (remoteModel.users != null)
                                        {
                                            dbObj.Users = JsonHelper.Serialize(remoteModel.users);
                                        }

                                        if (remoteModel.account != null)
                                        {

                                            dbObj.AccountID = remoteModel.account._id;

                                        }
                                        // The icon path is assigned only once, when an avatar
                                        // exists and no path is set yet, so later updates keep
                                        // pointing at the same local file.
                                        if (remoteModel.avatar != null && String.IsNullOrEmpty(dbObj.FilePath))
                                        {
                                            dbObj.FilePath = SoftEnv.GetIconPathByCID(remoteModel._id, PelraVioData.GenerateNewId());
                                        }
                                        //客户照片数量
                                        if (dbObj.PhotoCount == 0 || dbObj.PhotoCount == null)
                                        {
                                            dbObj.PhotoCount = remoteModel.photo;
                                        }


                                        dbObj._DataStatus = DataStatus.Synchronized;
                                        dbObj._SyncStatus = SyncStatus.Remote_Success;
                                    }
                                }

                            }


                        }

                        // Customers are committed before albums are read, so albums are processed
                        // against saved customer rows. A failure further on does not undo this
                        // batch.
                        db.SubmitChanges(false);
                        SoftEnv.Logger.Debug(String.Format(">>完成远程获客户数据"));
                        //客户相册数据保存
                        SoftEnv.Logger.Debug(String.Format("----开始获取相册----"));
                        var remoteAlbums = body.albums.ToArray();
                        var dbAlbums = db.DbAlbum.ToArray();
                        foreach (RCustomerAlbum remoteModel in body.albums)
                        {

                            var dbObj = dbAlbums.Where(p => p.ID == remoteModel._id).SingleOrDefault();
                            //获取或新建相册
                            if (dbObj == null && remoteModel.status != "destroy")
                            {
                                dbObj = new DbAlbum();
                                db.DbAlbum.InsertOnSubmit(dbObj);
                            }
                            if (dbObj != null)
                            {
                                if (remoteModel.status == "destroy")
                                {
                                    //删除动作,直接清除掉
                                    db.DeleteOnSubmit(dbObj);
                                }
                                else
                                {

                                    // 比较本地最后更新时间和服务器最后时间
                                    // 小于就进入更新
                                    if (dbObj.UpdateTick < remoteModel.updated)
                                    {
                                        //开始更新客户相册
                                        dbObj.ID = remoteModel._id;
                                        dbObj.Name = remoteModel.name;
                                        dbObj.Description = remoteModel.description;
                                        dbObj.Video = remoteModel.video;
                                        dbObj.Total = remoteModel.total;
                                        dbObj.Avatar = remoteModel.avatar;
                                        dbObj.UpdateTick = remoteModel.updated;
                                        // Uses the fallback shop id from the customer pass when
                                        // the remote album carries no shop.
                                        dbObj.ShopID = remoteModel.shop == null ? boy_shop_id : remoteModel.shop._id;
                                        dbObj.CustomerID = remoteModel.customer._id;
                                        dbObj.Avatar = remoteModel.avatar;
                                        if (remoteModel.avatar != null && String.IsNullOrEmpty(dbObj.FilePath))
                                        {
                                            dbObj.FilePath = SoftEnv.GetIconPathByCID(remoteModel._id, PelraVioData.GenerateNewId());
                                        }
                                        dbObj._DataStatus = DataStatus.Synchronized;
                                        dbObj._SyncStatus = SyncStatus.Remote_Success;
                                    }
                                }

                            }


                        }
                        db.SubmitChanges(false);
                        SoftEnv.Logger.Debug(String.Format(">>完成远程获相册数据"));


                        //远程保存照片数据
                        SoftEnv.Logger.Debug(String.Format("----开始获取照片----"));
                        // Only the photo pass is guarded. If it throws, the error is logged and
                        // the code still saves the new tick and submits, together with any photo
                        // changes queued before the failure.
                        try
                        {
                            var dbPhotos = db.DbPhoto.ToArray();
                            if (body.photos != null)
                            {
                                foreach (RCustomerPhoto remoteModel in body.photos)
                                {
                                    var dbObj = dbPhotos.Where(p => p.ID == remoteModel._id).SingleOrDefault();
                                    //获取或新建照片
                                    if (dbObj == null && remoteModel.status != "destroy")
                                    {
                                        dbObj = new DbPhoto();
                                        dbObj.ID = remoteModel._id;
                                        dbObj.ClientCreateDate = DateTime.Now;
                                        dbObj.FilePath = SoftEnv.GetPictureOriginalPath(dbObj.ID, dbObj.ClientCreateDate, dbObj.Extension);
                                        db.DbPhoto.InsertOnSubmit(dbObj);
                                    }
                                    if (dbObj != null)
                                    {
                                        if (remoteModel.status == "destroy")
                                        {
                                            //删除动作,直接清除掉
                                            db.DeleteOnSubmit(dbObj);
                                        }
                                        else
                                        {

                                            // 比较本地最后更新时间和服务器最后时间
                                            // 小于就进入更新
                                            if (dbObj.UpdateTick < remoteModel.updated)
                                            {


                                                dbObj.CustomerID = remoteModel.customer._id;
                                                dbObj.Extension = remoteModel.extension;
                                                dbObj.Height = remoteModel.height;
                                                dbObj.Length = remoteModel.length;
                                                dbObj.Width = remoteModel.width;

                                                dbObj.MD5 = remoteModel.md5;
                                                dbObj.URLPath = remoteModel.path;
                                                dbObj.UpdateTick = remoteModel.updated;
                                                dbObj.PhotoIndex = remoteModel.index;
                                                dbObj.Video = remoteModel.video;
                                                // The album reference is stored as a JSON string;
                                                // AutoBuildCustomerWeiMovie matches albums by
                                                // searching this text for the album id.
                                                dbObj.Album = JsonHelper.Serialize(remoteModel.album);
                                                dbObj._DataStatus = DataStatus.Synchronized;
                                                dbObj._SyncStatus = SyncStatus.Remote_Success;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            SoftEnv.Logger.Fatal("同步照片出错,at PelraVioSync.cs Action StartRemoteFork", ex);
                        }


                        //保存整个事务
                        PelraVioData.SaveConfig(_LastForkServerTickKey, body.updated, db);
                        db.SubmitChanges(false);

                        SoftEnv.Logger.Debug(String.Format(">>完成远程获取照片数据"));

                    }
                }
            });

        }

        /// <summary>
        /// 获取远程的最新动态，具体新内容为远程更新时间大于客户端的记录时间 [异步线程]
        /// </summary>
        public static void GetRemoteNewFork()
        {
            // Each pass sleeps five minutes on its pool thread and then calls itself, which queues
            // the next pass and returns. Only one pass is queued at a time.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                SoftEnv.Logger.Debug(String.Format("开始远程获取新数据>>"));
                // This pass reads the stored tick but never writes it, so it keeps asking from the
                // point the last StartRemoteFork reached.
                long time = Convert.ToInt64(PelraVioData.GetConfigValue<long>(_LastForkServerTickKey));

                SRestRequest req = PelraVioRemote.GetShopClientRestRequest();
                req.AddParameter("time", time);

                //向远程获取新的数据
                var fork = req.GET<RForkBag>("fork");
                if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                {
                    if (fork != null && fork.content != null)
                    {
                        SoftEnv.Logger.Debug(fork.content);
                    }
                }
                //判断远程调用是否成功，是否有返回值
                if (fork.success && fork.data != null)
                {
                    using (PelraVioData db = PelraVioData.CreateDB())
                    {
                        var body = fork.data;
                        //开始保存客户数据
                        SoftEnv.Logger.Debug(String.Format("----获取客户----"));
                        var cus = db.DbCustomer.ToArray();
                        bool hasChange = false;
                        foreach (RCustomer remoteModel in body.customers)
                        {

                            var dbObj = cus.Where(p => p.ID == remoteModel._id).SingleOrDefault();
                            //获取或新建客户
                            if (dbObj == null && remoteModel.status != "destroy")
                            {
                                // Only new customer rows with their id and basic fields are
                                // inserted here; no existing records are changed or deleted.
                                dbObj = new DbCustomer();
                                dbObj.ID = remoteModel._id;
                                dbObj.Name = remoteModel.name;
                                dbObj.Mobile = remoteModel.mobile;
                                dbObj._DataStatus = DataStatus.Synchronized;
                                dbObj._SyncStatus = SyncStatus.Remote_Success;
                                db.DbCustomer.InsertOnSubmit(dbObj);
                                hasChange = true;
                            }

                        }

                        // A submit happens only when at least one customer was inserted.
                        if (hasChange)
                        {
                            db.SubmitChanges(false);
                        }

                    }
                }
                //五分钟循环一次

                Thread.Sleep(1000 * 60 * 5);
                GetRemoteNewFork();
            });
        }

        /// <summary>
        /// Checked at the start of each upload pass. Once it is true, the pass clears the started
        /// flag and returns without queueing another.
        /// </summary>
        public static bool _UploadDirtyDataRequiringStop = false;

        /// <summary>
        /// 重置脏数据，使之可以重新被上传
        /// </summary>
        public static void ResetDirtyData()
        {
            using (PelraVioData db = PelraVioData.CreateDB())
            {
                // Table and column names come from the entity's mapping rather than literals, with
                // {1} the table and {0} the TryCount column.
                LinqHelper<DbSysDirtyData> helper = new LinqHelper<DbSysDirtyData>();
                var tableName = helper.GetEntityName();
                var columnName = helper.GetEntityPropertyName(p => p.TryCount);
                // Setting TryCount to 0 on every row makes all entries match the TryCount < 2
                // filter of the upload loop again.
                db.ExecuteCommand(String.Format("UPDATE {1} SET {0} = 0", columnName, tableName));
                SoftEnv.Logger.Debug("重置所有脏数据,使其能被重新同步");

            }
        }

        /// <summary>
        /// One pass of the upload loop: picks at most one dirty record, pushes it, then requeues
        /// itself through QueueUploadDirtyData, so only one record is handled per pass and passes
        /// never overlap while each pass ends by queueing the next.
        /// </summary>
        private static void UploadDirtyDataCallback(object stat)
        {
            if (_UploadDirtyDataRequiringStop)
            {
                _uploadDirtyDataStarted = 0;
                return;
            }
            // The half-second pause paces the loop, which otherwise requeues at once even when
            // there is nothing to upload.
            Thread.Sleep(500);
            using (PelraVioData db = PelraVioData.CreateDB())
            {
                // The auto-build checks run on every pass, before and independent of whether a
                // dirty entry exists.
                AutoBuildCustomerApp(db);
                AutoBuildCustomerWeiMovie(db);

                DbSysDirtyData dirtyData = null;
                try
                {
                    // Only entries with TryCount 0 or 1 are picked, so each gets at most two
                    // attempts. After a second failure TryCount is 2 and the entry waits until
                    // ResetDirtyData clears it.
                    dirtyData = db.DbSysDirtyData
                              .Where(p => p.TryCount < 2)
                              .FirstOrDefault();
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error("数据库访问错误", ex);
                    // On a query error the next pass is queued and this one ends; the using block
                    // still disposes the context.
                    QueueUploadDirtyData();
                    return;
                }


                if (dirtyData == null)
                {

                    QueueUploadDirtyData();
                    return;
                }
                // Resolves the row that the dirty entry points to; its status decides what is done
                // below.
                var resEntity = PelraVioData.GetEntity(db, dirtyData);
                //状态为待同步的都进入远程处理
                if (resEntity._SyncStatus == SyncStatus.Remote_Waitting || resEntity._SyncStatus == SyncStatus.Remote_Error)
                {

                    // The row is marked as processing and listeners are notified before the
                    // network call, so the in-progress state is visible while the request runs.
                    resEntity._SyncStatus = SyncStatus.Remote_Processing;
                    PelraVioData.RaiseDataChanged(resEntity, dirtyData);
                    SoftEnv.Logger.Debug(String.Format("开始远程同步,位于表：{0},ID:{1},操作:{2}", dirtyData.Table, dirtyData.DataID, resEntity.DataStatus));
                    IResult<BaseRemoteModel> res = null;
                    var req = PelraVioRemote.GetShopClientRestRequest();
                    // The data status picks the remote call. A status other than Deleted, Created
                    // or Updated leaves res null and is handled as a failed request.
                    if (resEntity._DataStatus == DataStatus.Deleted)
                    {
                        res = resEntity.RemoteDelete(req);
                    }
                    else if (resEntity._DataStatus == DataStatus.Created)
                    {
                        res = resEntity.RemoteInsert(req);
                    }
                    else if (resEntity._DataStatus == DataStatus.Updated)
                    {
                        res = resEntity.RemoteUpdate(req);
                    }
                    if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                    {
                        if (res != null && res.content != null)
                        {
                            SoftEnv.Logger.Debug(res.content);
                        }
                    }
                    if (res != null && res.success)
                    {
                        // The queue entry is removed only after the server confirms. Deleted rows
                        // keep DataStatus Deleted; only Created and Updated become Synchronized.
                        db.DbSysDirtyData.DeleteOnSubmit(dirtyData);

                        if (resEntity._DataStatus == DataStatus.Updated || resEntity._DataStatus == DataStatus.Created)
                        {
                            resEntity._DataStatus = DataStatus.Synchronized;
                        }
                        resEntity._SyncStatus = SyncStatus.Remote_Success;
                        if (res.data != null)
                        {
                            // Taking the server's updated tick makes the local UpdateTick equal to
                            // it, so the next pull's "local older than remote" check does not
                            // overwrite the row with its own change.
                            resEntity.UpdateTick = res.data.updated;
                            SoftEnv.Logger.Debug(String.Format("同步成功,数据更新时间：{0}", res.data.updated));
                        }
                        PelraVioData.RaiseDataChanged(resEntity, dirtyData);
                    }
                    else
                    {
                        if (res != null)
                        {
                            SoftEnv.Logger.Error(String.Format("同步失败,次数：{0},原因：{1},{2}",
                                dirtyData.TryCount,
                                res.msg,
                                res.data != null ? res.data.ToString() : "无data信息"));
                        }
                        else
                        {
                            SoftEnv.Logger.Error(String.Format("远程请求失败,次数：{0},原因：服务器访问失败",
                                dirtyData.TryCount));
                        }
                        resEntity._SyncStatus = SyncStatus.Remote_Error;
                        // The failed attempt is counted; it is submitted below with the error
                        // status, which lets the row be retried while TryCount stays under 2.
                        dirtyData.TryCount += 1;
                        PelraVioData.RaiseDataChanged(resEntity, dirtyData);

                    }
                    // One submit stores the entity status, the TryCount change or the entry
                    // deletion together.
                    db.SubmitChanges(false);
                }
                //如果服务器成功的，那么此时清空数据
                else if (resEntity._SyncStatus == SyncStatus.Remote_Success)
                {
                    try
                    {
                        db.DbSysDirtyData.DeleteOnSubmit(dirtyData);
                        db.SubmitChanges(false);
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Fatal("删除数据失败", ex);
                    }

                }
            }
            // The next pass is queued after every branch that reaches here, whether or not an
            // entry was processed.
            QueueUploadDirtyData();
        }
        /// <summary>
        /// Created on first use and reused for every queued pass.
        /// </summary>
        private static WaitCallback _uploadDirtyDataCallback;
        /// <summary>
        /// Set to 1 when the loop starts and back to 0 when a pass sees the stop flag, so a later
        /// StartUploadDirtyData can queue the loop again.
        /// </summary>
        private static int _uploadDirtyDataStarted;

        /// <summary>
        /// 开始远程更新数据
        /// </summary>
        public static void StartUploadDirtyData()
        {
            // Every login calls this; only the first starts the loop, which then requeues itself.
            if (Interlocked.Exchange(ref _uploadDirtyDataStarted, 1) == 0)
            {
                // Starts the first pass; every later pass is queued by the pass before it.
                QueueUploadDirtyData();
            }
        }

        private static void QueueUploadDirtyData()
        {
            if (_uploadDirtyDataCallback == null)
            {
                _uploadDirtyDataCallback = new WaitCallback(UploadDirtyDataCallback);
            }
            ThreadPool.QueueUserWorkItem(_uploadDirtyDataCallback);
            


        }

        /// <summary>
        /// 设置开始终止远程更新数据指令
        /// </summary>
        public static void StopUploadDirtyData()
        {
            // A pass already running finishes its work, and the next pass sees the flag and stops
            // without requeueing.
            _UploadDirtyDataRequiringStop = true;
        }

        public static void CancelUploadDirtyData(IResourceEntity entity)
        {
            throw new NotImplementedException("数据正在同步中,请稍后再操作");
        }


        /// <summary>
        /// 自动生成客户,主要检查照片数已经达到了客户的生成值(一张不带视频计数)
        /// </summary>
        /// <param name="db"></param>
        private static void AutoBuildCustomerApp(PelraVioData db)
        {
            DbCustomer[] customers;

            try
            {


                // Customers flagged for auto build and not deleted; if the query fails, the whole
                // check is skipped for this pass.
                customers = db.DbCustomer.Where(p => p.IsAutoBuild == true && p.Deleted == false).ToArray();

            }
            catch (Exception)
            {
                return;
            }
            for (int i = 0; i < customers.Length; i++)
            {

                // Only non-deleted, non-video photos of this customer are counted, with one query
                // per customer.
                DbPhoto[] photos = db.DbPhoto.Where(p => p.CustomerID == customers[i].ID && p.Deleted == false && p.Video.Value == false).ToArray();
                var setPhotos = photos.Where(p => p.SyncStatus == SyncStatus.Remote_Success.ToString());
                // A build starts only when at least one photo exists and every one of them has
                // SyncStatus Remote_Success, which is stored as the enum's text. Example: 5 photos
                // with 5 synced builds, 5 photos with 4 synced waits, and 0 photos is skipped.
                if (photos.Count() - setPhotos.Count() == 0 && photos.Count() > 0)
                {
                    var photoids = photos.Select(p => p.ID).ToArray();
                    var customer = customers[i];
                    // Describes the album sent for the build: the customer's name and id, the
                    // photo count and the customer's music id.
                    RCustomerAlbum album = new RCustomerAlbum()
                    {
                        name = customers[i].Name,
                        customer_id = customers[i].ID,
                        total = photoids.Length,
                        music_id = customer.MusicID,
                    };

                    var res = PelraVioData.BuildAppAndSendToMobile(db, album, photoids, true);
                    SoftEnv.Logger.Debug(String.Format("生成应用{0},提示信息{1},用户：{2},appId:{3}", res.success, res.msg, customer.Name, res.data != null ? res.data._id : "未生成APP"));

                }
            }
        }

        /// <summary>
        /// 微动像
        /// </summary>
        /// <param name="db"></param>
        private static void AutoBuildCustomerWeiMovie(PelraVioData db)
        {
            DbAlbum[] albums;

            try
            {


                // Albums flagged for auto build that are video albums and not deleted.
                albums = db.DbAlbum.Where(p => p.IsAutoBuild.Value && p.Video.Value && p.Deleted == false).ToArray();

            }
            catch (Exception)
            {

                return;
            }
            for (int i = 0; i < albums.Length; i++)
            {

                // Photos belong to the album if the album id appears anywhere in their serialized
                // album text or equals their AlbumID, and only non-deleted video photos count.
                DbPhoto[] photos = db.DbPhoto.Where(p => (p.Album.Contains(albums[i].ID) || p.AlbumID == albums[i].ID) && p.Deleted == false && p.Video.Value).ToArray();
                var setPhotos = photos.Where(p => p.SyncStatus == SyncStatus.Remote_Success.ToString());
                // The same rule as for customer apps applies: at least one photo, and all of them
                // synced.
                if (photos.Count() - setPhotos.Count() == 0 && photos.Count() > 0)
                {
                    var dbAlbum = albums[i];
                    // The album's photo status text is set to the synced marker before the build
                    // request.
                    dbAlbum.PhotoStatus = "已同步";
                    // SubmitChanges(true) here, unlike the false used elsewhere in this class. A
                    // marked submit throws when it fails; that is logged and the build goes on.
                    try
                    {
                        db.SubmitChanges(true);
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Error("保存相册同步状态失败", ex);
                    }
                    var album = new RCustomerAlbum()
                    {
                        _id = dbAlbum.ID,
                        name = dbAlbum.Name,
                        customer_id = dbAlbum.CustomerID,

                    };
                    // The request carries only the album's id, name and customer id.
                    var res = PelraVioData.BuildVMovie(db, album, true);
                    SoftEnv.Logger.Debug(String.Format("生成微动像{0},提示信息{1},用户：{2},相册:{3}", res.success, res.msg, dbAlbum.Name, dbAlbum.ID));
                }
            }
        }
    }
}
