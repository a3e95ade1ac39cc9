/*
 * Serves a desktop shop client's local database and its calls to a remote shop service. Each kind
 * of record (shop, music, photo, album, customer, app, shop photo, style) has a pair of mappers
 * that copy fields between a Db entity and an M or R model, and the public CRUD methods pass those
 * mappers to the generic helpers _GetById, _GetAll, _Create and _UpdateByID near the end. The
 * login methods call the server, set global SoftEnv flags, cache the shop row locally and start
 * the sync and upload workers in a fixed order. When the server can't be reached at all, they
 * check the password against the cached row's stored MD5 hash instead. Photo import validates,
 * hashes, de-duplicates, converts and stores files, then adjusts the customer's photo count.
 * Change handlers are kept in one static dictionary shared by all instances, so they can be
 * detached again later.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using Mivinex.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivinex.Serializable;
using System.Drawing;
using Mivinex.Security;
using DbLinq.Data.Linq;
using System.Linq.Expressions;
using PelraVio.Shop.DB;
using System.IO;
using PelraVio.SDK.RemoteModels.Customers;
using PelraVio.Shop.Remote;
using Mivinex.Threading;
using Mivinex.Net.Restful;
using PelraVio.SDK.Delegates;
using PelraVio.SDK.Models.Shop;
using DataStatus = Mivinex.Resources.DataStatus;
using SyncStatus = Mivinex.Resources.SyncStatus;
using Mivinex.Models.GeneralArguments;
using PelraVio.SDK.Arguments;
using System.ComponentModel;
using Mivinex.Drawing;
using Mivinex.Video;

namespace PelraVio.Shop.DAL
{
    public class ShopDAL : BaseDAL
    {
        #region 音乐

        /// <summary>
        /// 设置音乐
        /// </summary>
        /// <param name="shop"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public IResult<MShopMusic> SetMusic(MShop shop, string fileName)
        {
            // The file is uploaded to the remote music endpoint first. The local music row is only
            // touched when the server accepts it, so a failed upload leaves local data as it was.
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddFile("music", fileName);
            IResult<BaseRemoteModel> relt = request.POST<BaseRemoteModel>("music");
            if (relt.success)
            {
                // The display name is the file name without folder or extension, e.g.
                // C:\m\song.mp3 gives song.
                string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                // ShopMusicGetByShopID returns null rather than a failed result when the shop has
                // no music. Both the null check and success are therefore needed before choosing
                // update over create.
                var r = ShopMusicGetByShopID(shop._id);
                if (r != null && r.success)
                {
                    // The update model carries no shop_id. ShopMusicLoadEntity skips a null
                    // shop_id, so the row keeps its existing shop link.
                    MShopMusic modle = new MShopMusic
                    {
                        name = name,
                        path = fileName,
                    };
                    // Updates the existing row under its own ID, so the shop keeps a single music
                    // row instead of gaining a second one.
                    return ShopMusicUpdateByID(r.data._id, modle);
                }
                else
                    return ShopMusicCreate(new MShopMusic { _id = PelraVioData.GenerateNewId(), name = name, path = fileName, shop_id = shop._id });
            }
            // Reached only when the upload failed. A server message containing the timeout marker
            // gets advice to retry with a smaller file; any other message is passed on after a
            // fixed prefix.
            if (relt.msg.Contains("超时"))
            {
                return Result<MShopMusic>.CreateFailedResult("可能由于网络原因导致上传超时,建议使用娇小的音乐文件重试。");
            }
            else
            {
                return Result<MShopMusic>.CreateFailedResult("请求服务器设置音乐出错" + relt.msg);
            }
        }

        /// <summary>
        /// Checks run in order: extension first, then size. A wrong type is therefore reported even
        /// for a file that is also too large, and nothing is copied or uploaded until both pass.
        /// </summary>
        public IResult<MShopMusic> MusicAddWithSaveFile(MShop shop, string fileName)
        {
            FileInfo finfo = new FileInfo(fileName);
            if (!_CheckMusicType(System.IO.Path.GetExtension(fileName)))
            {
                return Result<MShopMusic>.CreateFailedResult("音乐文件格式错误,请添加mp3的音频文件");
            }
            // The limit is 5 × 1024 × 1024 = 5,242,880 bytes. A file of exactly that size passes,
            // since the test is strictly greater than.
            if (finfo.Length > 1024 * 1024 * 5)
            {
                return Result<MShopMusic>.CreateFailedResult("文件大小不能超过5mb");
            }

            //更换音乐
            string newPath = SoftEnv.BaseDirectory + SoftEnv.MusicDirectory + finfo.Name;

            // The copy lands in BaseDirectory + MusicDirectory under the same file name,
            // overwriting an earlier copy with that name. A failed copy is only logged and does
            // not stop the upload below.
            try
            {
                File.Copy(fileName, newPath, true);
            }
            catch (Exception e)
            {
                SoftEnv.Logger.Error("音乐文件保存失败,错误信息：" + e.Message);
            }

            // SetMusic receives the caller's original path, so the path saved in the music row is
            // fileName, not the copy made above.
            return SetMusic(shop, fileName);



        }

        /// <summary>
        /// 检查是否支持的音乐格式
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        private bool _CheckMusicType(string ext)
        {
            // Leading and trailing dots are stripped and the text is lower-cased before matching,
            // so ".MP3" and "mp3" both pass. mp3 is the only accepted type.
            return new[] { "mp3" }.Contains(ext.Trim(new char[] { '.' }).ToLower());
        }

        /// <summary>
        /// 通过ID获取对应的音乐
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IResult<MShopMusic> ShopMusicGetByID(string id)
        {
            // Maps through ShopMusicGetModel on success. Any lookup failure is replaced by the
            // fixed error text, so the data layer's own message is not passed on.
            return this._GetById<MShopMusic, DbShopMusic>(id, this.ShopMusicGetModel, "获取音乐失败");
        }

        /// <summary>
        /// 获取音乐列表
        /// </summary>
        /// <param name="pager"></param>
        /// <returns></returns>
        public IResult<MShopMusic[]> ShopMusicGetAll(APager pager = null)
        {
            return this._GetAll<MShopMusic, DbShopMusic>(pager, this.ShopMusicGetModel, "获取音乐列表失败");
        }

        /// <summary>
        /// 通过ID删除音乐
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IResult<bool> ShopMusicDeleteByID(string id)
        {
            // Goes straight to PelraVioData.DeleteByID with no model mapping, so its result is
            // returned unchanged.
            return PelraVioData.DeleteByID<DbShopMusic>(id);
        }



        /// <summary>
        /// 创建音乐
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public IResult<MShopMusic> ShopMusicCreate(MShopMusic model)
        {
            return this._Create<MShopMusic, DbShopMusic>(model, this.ShopMusicGetModel, this.ShopMusicLoadEntity, "创建音乐失败");
        }

        /// <summary>
        /// 通过ID修改音乐
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public IResult<MShopMusic> ShopMusicUpdateByID(string id, MShopMusic model)
        {
            return this._UpdateByID<MShopMusic, DbShopMusic>(id, model, this.ShopMusicGetModel, this.ShopMusicLoadEntity, "修改音乐失败");
        }

        /// <summary>
        /// 获取音乐
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IResult<MShopMusic> ShopMusicGetByShopID(string id)
        {
            using (PelraVioData lpd = PelraVioData.CreateDB())
            {
                // SingleOrDefault expects at most one music row per shop. SetMusic keeps it that
                // way by updating an existing row, and CacheShop by inserting only when none
                // exists.
                var r = lpd.DbShopMusic.Where(p => p.ShopID == id).SingleOrDefault();
                if (r != null)
                {
                    return Result<MShopMusic>.CreateSuccessResult(ShopMusicGetModel(r));
                }
                else
                {
                    // Returns null instead of a failed result when no row matches, so callers must
                    // check for null before reading success.
                    return null;
                }
            }
        }



        /// <summary>
        /// 将实体对象转换为数据交换对象
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        internal MShopMusic ShopMusicGetModel(DbShopMusic entity, MShopMusic model)
        {
            // Fills the passed model in place and returns it, so the one-argument overload below
            // can hand in a fresh instance.
            model._id = entity.ID;
            model.name = entity.Name;
            model.path = entity.Path;
            model.shop_id = entity.ShopID;
            return model;
        }

        internal MShopMusic ShopMusicGetModel(DbShopMusic entity)
        {
            return ShopMusicGetModel(entity, new MShopMusic());
        }

        private void ShopMusicLoadEntity(DbShopMusic entity, MShopMusic model)
        {
            // SetEntityID receives the model's ID as given. The shop link below is only
            // overwritten when the model carries one.
            entity.SetEntityID(model._id);
            entity.Name = model.name;
            entity.Path = model.path;
            if (model.shop_id != null)
            {
                entity.ShopID = model.shop_id;
            }


        }

        #endregion

        #region 短信
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="msms"></param>
        /// <returns></returns>
        public IResult<MSMS> SendMessageServices(MSMS msms)
        {
            // Passes straight through to PelraVioData; no checks are added here.
            return PelraVioData.SendMessageServices(msms);
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="app"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        public IResult<bool> SendMessage(MAPP app, MCustomer customer)
        {
            return PelraVioData.SendMessage(app, customer);
        }

        #endregion


        #region 微商城的
        /// <summary>
        /// 将实体对象转换为数据交换对象
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        internal MShopSeries ShopSeriesGetModel(DbShopSeries entity, MShopSeries model)
        {
            // files is read from the entity here, but ShopSeriesLoadEntity does not write Files
            // back. Changing model.files therefore does not change the stored value.
            model._id = entity.ID;
            model.shop_id = entity.ShopID;
            model.shop_photo_id = entity.ShopPhotoID;
            model.name = entity.Name;
            model.detail = entity.Detail;
            model.price = entity.Price;
            model.files = entity.Files;
            model.onsale = entity.OnSale;
            return model;
        }

        internal MShopSeries ShopSeriesGetModel(DbShopSeries entity)
        {
            return ShopSeriesGetModel(entity, new MShopSeries());
        }

        private void ShopSeriesLoadEntity(DbShopSeries entity, MShopSeries model)
        {
            entity.SetEntityID(model._id);
            entity.ShopID = model.shop_id;
            entity.ShopPhotoID = model.shop_photo_id;
            entity.Name = model.name;
            entity.Detail = model.detail;
            entity.Price = model.price;
            entity.OnSale = model.onsale;
        }

        /// <summary>
        /// 将实体对象转换为数据交换对象
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        internal MShopActivity ShopActivityGetModel(DbShopActivity entity, MShopActivity model)
        {
            // Copies ten fields one to one, and ShopActivityLoadEntity below writes the same ten
            // back, so a round trip keeps all of them.
            model._id = entity.ID;
            model.shop_id = entity.ShopID;
            model.shop_photo_id = entity.ShopPhotoID;
            model.name = entity.Name;
            model.detail = entity.Detail;
            model.begin_date = entity.BeginDate;
            model.end_date = entity.EndDate;
            model.customer_limit = entity.CustomerLimit;
            model.current_amount = entity.CurrentAmount;
            model.onsale = entity.OnSale;
            return model;
        }

        internal MShopActivity ShopActivityGetModel(DbShopActivity entity)
        {
            return ShopActivityGetModel(entity, new MShopActivity());
        }

        private void ShopActivityLoadEntity(DbShopActivity entity, MShopActivity model)
        {
            entity.SetEntityID(model._id);
            entity.ShopID = model.shop_id;
            entity.ShopPhotoID = model.shop_photo_id;
            entity.Name = model.name;
            entity.Detail = model.detail;
            entity.BeginDate = model.begin_date;
            entity.EndDate = model.end_date;
            entity.CustomerLimit = model.customer_limit;
            entity.CurrentAmount = model.current_amount;
            entity.OnSale = model.onsale;
        }
        #endregion


        #region 登录
        /// <summary>
        /// 二维码登陆后 其他处理工作,或外部登陆
        /// </summary>
        /// <param name="codeLogin"></param>
        /// <returns></returns>
        public Result<MShop> SetLoginedConfig(MCodeLogin codeLogin)
        {
            // A channel on the shop becomes the global agent. Otherwise, an agent the client
            // already holds is pushed to the server for this shop through SetAgent.
            if (codeLogin.shop.channel != null)
            {
                SoftEnv.ShopAgent = codeLogin.shop.channel;
            }
            else if (SoftEnv.ShopAgent != null)
            {
                SetAgent(codeLogin.shop._id);
            }
            // The level flags and the login log are set before the package check below, so they
            // stay in effect even when that check rejects the login.
            SetSoftEnvLevel(codeLogin.shop.level);
            ShopLoginLog(codeLogin.shop);

            // Package names are compared case-insensitively via ToUpper on both sides, e.g. "pro"
            // matches a package that prints as "Pro". A null package skips the check.
            if (codeLogin.shop != null && codeLogin.shop.package != null && !codeLogin.shop.package.ToUpper().Equals(SoftEnv.Package.ToString().ToUpper()))
            {
                return Result<MShop>.CreateFailedResult("该帐号套餐不符合该客户端,请联系客服。");//因为套餐不一致而登录失败，应是NG
            }

            SoftEnv.HasAllAccess();
            // IsAccountLogin is cleared before CacheShop runs, which makes CacheShop store the MD5
            // of the password for later offline logins.
            SoftEnv.IsAccountLogin = false;
            // The sync fork is started and dirty data reset before the upload worker starts, the
            // same order Login uses.
            StartRemoteFork();

            ShareCookie();

            // Stamped with DateTime.Now.Ticks. ShopLoadEntity copies it to LoginTime, which
            // ShopGetAll sorts by, newest first.
            codeLogin.shop.login_time = DateTime.Now.Ticks;
            // Caches using the password carried on codeLogin.shop, not one typed by the user.
            this.CacheShop(codeLogin.shop.password, codeLogin.shop);


            ResetDirtyData();
            StartUploadDirtyData();
            //检查相关权限
            if (SoftEnv.OpenBespeak)
            {
                // Unlike Login, this path only checks the bespeak flag, and no coupon upgrade is
                // queued.
                UpgradeBespeak(codeLogin.shop);
            }
            return Result<MShop>.CreateSuccessResult(codeLogin.shop);
        }
        /// <summary>
        /// Logs in online and sets up the session. Only when the server cannot be reached at all
        /// does it check the password against the cached local shop; any other failed response is
        /// returned as is.
        /// </summary>
        public IResult<MShop> Login(ALoginShop aLogin)
        {
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddObject(aLogin);
            // The raw response is kept in rlt. Its connect_error flag, not success alone, decides
            // whether the offline path below may run.
            var rlt = request.POST<PelraVio.SDK.Models.MShop>("login");

            if (rlt.success && rlt.data != null)
            {
                if (rlt.data.channel != null)//设置渠道号
                {
                    SoftEnv.ShopAgent = rlt.data.channel;
                }
                else if (SoftEnv.ShopAgent != null)//强制绑定到正式登录的商家上
                {
                    SetAgent(rlt.data._id);
                }

                SoftEnv.Logger.Info(rlt.data.level);
                // Runs synchronously and may call the server up to six times (see
                // SetSoftEnvLevel), so login waits for it to finish.
                SetSoftEnvLevel(rlt.data.level);

                ShopLoginLog(rlt.data);

                if (rlt.data != null && rlt.data.package != null && !rlt.data.package.ToUpper().Equals(SoftEnv.Package.ToString().ToUpper()))
                {
                    return Result<MShop>.CreateFailedResult("该帐号套餐不符合该客户端,请联系客服。");//因为套餐不一致而登录失败，应是NG
                }

                // From here on the same steps as SetLoginedConfig run, in the same order.
                SoftEnv.HasAllAccess();
                SoftEnv.IsAccountLogin = false;
                StartRemoteFork();

                ShareCookie();
                rlt.data.login_time = DateTime.Now.Ticks;
                // The MD5 of the typed password becomes the hash the offline fallback below
                // compares against.
                this.CacheShop(aLogin.password, rlt.data);

                ResetDirtyData();
                StartUploadDirtyData();

                //检查相关权限
                if (SoftEnv.OpenBespeak)
                {
                    UpgradeBespeak(rlt.data);
                }
                // Coupon access is queued only here and in AccountLogin, not in SetLoginedConfig.
                if (SoftEnv.OpenCoupon)
                {
                    UpgradeCoupon(rlt.data);
                }

                return Result<MShop>.CreateSuccessResult(rlt.data);
            }

            //——————————————————————————远程数据库连接失败，检查本地帐户------------------------------
            if (rlt.connect_error)
            {
                using (PelraVioData lpd = PelraVioData.CreateDB())
                {
                    // Matches the cached row by email. SingleOrDefault assumes at most one row per
                    // email, which CacheShop's email-keyed upsert maintains.
                    var model = lpd.DbShop.SingleOrDefault(p => p.Email == aLogin.email);
                    // A missing row or a hash mismatch fails. For example, typing the right
                    // password gives an MD5 equal to the hash CacheShop saved at the last online
                    // shop login. A successful offline login returns the cached shop without any
                    // of the online setup steps above.
                    if (model == null || model.Password != Mivinex.SecureHelper.MD5(aLogin.password))
                    {
                        SoftEnv.Logger.Error("用户名或密码错误");
                        return Result<MShop>.CreateFailedResult("用户名或密码错误");
                    }

                    //设置登录开关
                    return Result<MShop>.CreateSuccessResult(ShopGetModel(model));
                }
            }
            else
                return rlt;
        }

        /// <summary>
        /// 设置帐号渠道
        /// </summary>
        private static void SetAgent(string shopID)
        {
            // Sends the current global agent, serialized, in a PUT to the shop's record. The
            // response is discarded, so a failed bind leaves no trace here, and the request runs
            // on the calling thread.
            var request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddUrlSegment("shop_id", shopID);
            request.AddParameter("channel", PelraVio.SDK.SoftEnv.ShopAgent.Serialize());
            request.PUT("/shop/{shop_id}");
        }

        /// <summary>
        /// 通过帐户登陆
        /// </summary>
        /// <param name="aLogin"></param>
        /// <returns></returns>
        public IResult<MAccount> AccountLogin(ALoginShop aLogin)
        {
            // Account login posts to a separate route and receives an account with roles and its
            // shop, instead of a bare shop.
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddObject(aLogin);
            var rlt = request.POST<MAccount>("/account/login");

            // InitSoftAccountConfig runs first and sets IsAccountLogin. As a result, CacheShop
            // keeps the stored password hash instead of writing a new one.
            if (rlt.success)
            {
                InitSoftAccountConfig(rlt.data);
                ShareCookie();
                rlt.data.shop.login_time = DateTime.Now.Ticks;
                this.CacheShop(aLogin.password, rlt.data.shop);

                ShopLoginLog(rlt.data.shop);

                // The sync and upload workers start only for accounts that hold the application
                // role.
                if (SoftEnv.HasApplicationAccess)
                {
                    StartRemoteFork();
                    ResetDirtyData();
                    StartUploadDirtyData();
                }
                // OpenBespeak and OpenCoupon read here still hold their values from before this
                // call, because SetSoftEnvLevel runs only at the end of this branch.
                if (SoftEnv.HasBespeakAccess && SoftEnv.OpenBespeak)
                {
                    UpgradeBespeak(rlt.data.shop);
                }

                if (SoftEnv.HasCuoponAccess && SoftEnv.OpenCoupon)
                {
                    UpgradeCoupon(rlt.data.shop);
                }
                SetSoftEnvLevel(rlt.data.shop.level);
                return Result<MAccount>.CreateSuccessResult(rlt.data);
            }
            else //一些已经登录的客户端设置
            {
                // Offline fallback using the same hash check as Login, but with its own error
                // text.
                if (rlt.connect_error)
                {
                    using (PelraVioData lpd = PelraVioData.CreateDB())
                    {
                        var model = lpd.DbShop.SingleOrDefault(p => p.Email == aLogin.email);
                        if (model == null || model.Password != Mivinex.SecureHelper.MD5(aLogin.password))
                        {
                            SoftEnv.Logger.Error("输入的用户有误或密码错误");
                            return Result<MAccount>.CreateFailedResult("输入的用户有误或密码错误");
                        }
                        else
                        {
                            // Offline the account's rights are unknown, so it logs in with none.
                            var account = new MAccount { name = aLogin.name, role = new string[0], shop = ShopGetModel(model) };
                            // This also sets IsAccountLogin and clears all Has flags, so a
                            // CacheShop call later in this session will not write a password hash.
                            InitSoftAccountConfig(account);
                            return Result<MAccount>.CreateSuccessResult(account);
                        }
                    }
                }

                else
                    return rlt;
            }
        }
        /// <summary>
        /// 升级预约权限
        /// </summary>
        /// <param name="mShop"></param>
        private void UpgradeBespeak(MShop mShop)
        {
            // Queued on the thread pool and not awaited. The reply is stored in a local variable
            // and never read, so the caller neither waits nor sees failures.
            ThreadPoolHelper.QueueUserWorkItem(delegate
            {
                var request = PelraVioRemote.GetWeiShopManageRestRequest();
                request.AddUrlSegment("shop_id", mShop._id);
                var rlt = request.GET<SDK.Models.MAccount>("/shop/upgrade/bespeak/{shop_id}");
            });
        }

        private void UpgradeCoupon(MShop mShop)
        {
            // The same fire-and-forget pattern as UpgradeBespeak, against the coupon route.
            ThreadPoolHelper.QueueUserWorkItem(delegate
            {
                var request = PelraVioRemote.GetWeiShopManageRestRequest();
                request.AddUrlSegment("shop_id", mShop._id);
                var rlt = request.GET<SDK.Models.MAccount>("/shop/upgrade/coupon/{shop_id}");
            });
        }

        /// <summary>
        /// 设置软件权限
        /// </summary>
        /// <param name="key">权限码</param>
        private static void SetSoftEnvLevel(string key, int i = 0)
        {
            // A null or empty level key falls back to the default key string before the request.
            if (string.IsNullOrEmpty(key))
            {
                key = "v2_default";
            }
            var request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddUrlSegment("key", key);
            var result = request.GET<SDK.Models.MLevelRules>("/level/key/{key}");

            // The flags change only when at least one rule comes back. Otherwise each flag keeps
            // its earlier value and the request is retried.
            if (result.success && result.data != null && result.data.rules.Count() > 0)
            {
                // Each flag is true exactly when its rule string is in the list. A rule dropped
                // from a level therefore turns its flag off on the next successful call.
                SoftEnv.OpenWeiXiangBen = result.data.rules.Contains("pc_weixiangben");
                SoftEnv.OpenWeiShop = result.data.rules.Contains("pc_weishop");
                SoftEnv.OpenWeiMovie = result.data.rules.Contains("pc_weimovie");
                SoftEnv.OpenWeiManager = result.data.rules.Contains("pc_weimanager");
                SoftEnv.OpenWeiLink = result.data.rules.Contains("pc_weilink");
                SoftEnv.OpenWeiInvitation = result.data.rules.Contains("pc_weiinvitation");
                SoftEnv.OpenTag = result.data.rules.Contains("pc_tag");
                SoftEnv.OpenNews = result.data.rules.Contains("pc_news");
                SoftEnv.OpenGift = result.data.rules.Contains("pc_gift");
                SoftEnv.OpenCustomCType = result.data.rules.Contains("pc_customrctype");
                SoftEnv.OpenCoupon = result.data.rules.Contains("pc_coupon");
                SoftEnv.OpenBespeak = result.data.rules.Contains("pc_bespeak");
                SoftEnv.OpenAboutAgent = result.data.rules.Contains("pc_aboutagent");
                // OpenInvitation and OpenWeiInvitation are both taken from the same rule string,
                // so they always end up equal.
                SoftEnv.OpenInvitation = result.data.rules.Contains("pc_weiinvitation");
            }
            else
            {
                // Retry counter: the first call has i = 0, and each failure recurses with i + 1.
                // The call with i = 5 only logs, so at most six requests are made, one after
                // another with no pause.
                if (i < 5)
                {
                    i++;
                    SetSoftEnvLevel(key, i);
                }
                else
                {
                    SoftEnv.Logger.Error("获取权限错误，请重新登录！");
                }
            }
        }
        /// <summary>
        /// 微商城登录日志
        /// </summary>
        /// <param name="mShop"></param>
        private void ShopLoginLog(MShop mShop)
        {
            // Null shops are skipped. Any exception from building or sending the log is logged as
            // fatal and swallowed, so logging never aborts a login.
            if (mShop != null)
            {
                try
                {
                    SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    // Both parameters are JSON objects built by string concatenation: one from the
                    // shop ID and name, the other from the client version name and code.
                    request.AddParameter("shop", "{\"_id\":\"" + mShop._id + "\", \"name\":\"" + mShop.name + "\"}");
                    request.AddParameter("client", "{\"name\":\"" + SoftEnv.Version.name + "\",\"version\":\"" + SoftEnv.Version.code + "\"}");
                    IResult<MAccount> result = request.POST<MAccount>("/shop_login");
                }
                catch (Exception e)
                {
                    SoftEnv.Logger.Fatal(e);
                }
            }
        }




        /// <summary>
        /// 登陆后设置默认值
        /// </summary>
        /// <param name="account"></param>
        private void InitSoftAccountConfig(MAccount account)
        {
            // A null account leaves every flag untouched. Each flag is an exact match on a role
            // string; e.g. roles ["shop", "movie"] set HasShopAccess and HasMovieAccess and clear
            // the other eight.
            if (account != null)
            {
                SoftEnv.IsAccountLogin = true;
                SoftEnv.HasCuoponAccess = account.role.Contains("coupon");
                SoftEnv.HasBespeakAccess = account.role.Contains("bespeak");
                SoftEnv.HasApplicationAccess = account.role.Contains("application");
                SoftEnv.HasMovieAccess = account.role.Contains("movie");
                SoftEnv.HasShopAccess = account.role.Contains("shop");
                SoftEnv.HasMarketingAccess = account.role.Contains("marketing");
                SoftEnv.HasWeiShopAccess = account.role.Contains("weishop");
                SoftEnv.HasWeiAnalysisAccess = account.role.Contains("weianalysis");
                SoftEnv.HasAdviceAccess = account.role.Contains("advice");
                SoftEnv.HasInvitationAccess = account.role.Contains("invitation");
            }
        }

        private void ShareCookie()
        {
        }



        #endregion
        #region Shop的数据交换
        /// <summary>
        /// 注册商户信息
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public IResult<MShop> Register(ARegisterShop shop)
        {
            // Registration posts the shop to the server; nothing is written locally unless the
            // server accepts it.
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddObject(shop);
            var rlt = request.POST<MShop>("shop");
            // On success the new shop is cached locally right away. If that save fails, the
            // cache's failure is returned even though the server has already created the shop.
            if (rlt.success)
            {
                rlt.data.login_time = DateTime.Now.Ticks;
                // Whether CacheShop stores the password hash depends on IsAccountLogin as left by
                // the last login in this process.
                var cache = CacheShop(shop.password, rlt.data);
                if (cache.success)
                {
                    return Result<MShop>.CreateSuccessResult(rlt.data);
                }
                else
                {
                    return cache;
                }
            }
            else
            {
                return rlt;
            }
        }
        /// <summary>
        /// 缓存商户信息
        /// </summary>
        public IResult<MShop> CacheShop(string password, MShop model)
        {
            // Upserts the local shop row keyed by email. A new DbShop is queued for insert only
            // when no row has that email, then ShopLoadEntity overwrites its fields from the
            // model.
            using (PelraVioData lpd = PelraVioData.CreateDB())
            {
                var entity = lpd.DbShop.SingleOrDefault(p => p.Email == model.email);
                if (entity == null)
                {
                    entity = new DbShop();
                    lpd.DbShop.InsertOnSubmit(entity);
                }
                this.ShopLoadEntity(entity, model);
                // Account logins skip this step, so the hash written at the last shop login stays.
                // With no earlier shop login, the column is left as it was.
                if (!SoftEnv.IsAccountLogin)
                {
                    entity.Password = Mivinex.SecureHelper.MD5(password);
                }
                // Applies the same channel rule as the login methods. During a login this runs a
                // second time, so SetAgent can be sent twice.
                if (model.channel != null)//设置渠道号
                {
                    SoftEnv.ShopAgent = model.channel;
                }
                else if (SoftEnv.ShopAgent != null)//强制绑定到正式登录的商家上
                {
                    SetAgent(model._id);
                }

                // Music is inserted only when the shop has none locally and the model brings one.
                // An existing music row is never updated from here.
                var musicEntity = lpd.DbShopMusic.SingleOrDefault(p => p.ShopID == model._id);
                if (musicEntity == null && model.music != null)
                {
                    // The new row gets a fresh ID and the shop link directly. ShopMusicLoadEntity
                    // then calls SetEntityID with the music model's _id and keeps ShopID unless
                    // the model supplies its own.
                    musicEntity = new DbShopMusic { ID = PelraVioData.GenerateNewId(), ShopID = model._id };
                    this.ShopMusicLoadEntity(musicEntity, model.music);
                    lpd.DbShopMusic.InsertOnSubmit(musicEntity);
                }

                // All queued inserts and field changes are saved in one SubmitChanges. An
                // exception is logged and turned into a failed result.
                try
                {
                    lpd.SubmitChanges(false);
                    return Result<MShop>.CreateSuccessResult(model);
                }
                catch (Exception e)
                {
                    SoftEnv.Error(e);
                    return Result<MShop>.CreateFailedResult("保存商户信息失败");
                }
            }
        }



        /// <summary>
        /// 更新商户信息
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public IResult<MShop> UpdateShop(MShop model)
        {
            // Uses the same email-keyed upsert as CacheShop, but without the password hash,
            // channel handling or music row.
            using (PelraVioData lpd = PelraVioData.CreateDB())
            {
                var entity = lpd.DbShop.SingleOrDefault(p => p.Email == model.email);
                if (entity == null)
                {
                    entity = new DbShop();
                    lpd.DbShop.InsertOnSubmit(entity);
                }
                this.ShopLoadEntity(entity, model);

                try
                {
                    lpd.SubmitChanges(false);
                    return Result<MShop>.CreateSuccessResult(model);
                }
                catch (Exception e)
                {
                    SoftEnv.Error(e);
                    return Result<MShop>.CreateFailedResult("保存商户信息失败");
                }
            }
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldPwd"></param>
        /// <param name="newPwd"></param>
        /// <param name="ShopID"></param>
        /// <returns></returns>
        public IResult<bool> ChangePassword(string oldPwd, string newPwd, string ShopID)
        {
            // The server is asked first. The local hash changes only after the server accepts the
            // new password, keeping offline login in step with the server.
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            request.AddParameter("password_old", oldPwd);
            request.AddParameter("password", newPwd);
            IResult<bool> rlt = request.POST<bool>("/password");
            if (rlt.success)
            {
                using (PelraVioData lpd = PelraVioData.CreateDB())
                {
                    // Looked up by ID here, not by email as in CacheShop. A missing row returns a
                    // failure even though the server change has already gone through.
                    DbShop model = lpd.DbShop.SingleOrDefault(p => p.ID == ShopID);
                    if (model == null)
                    {
                        return new Result<bool>() { total = 0, data = false, errmsg = "根据商铺ID未查询到查询商铺信息,异常发生方法:修改密码(ChangePassword)", success = false, msg = "商铺信息不存在" };
                    }
                    // Stores the MD5 of the new password in Password, the column that offline
                    // login checks.
                    model.Password = Mivinex.SecureHelper.MD5(newPwd);
                    // Not marked, as CacheShop: the local hash must not be uploaded as the password.
                    lpd.SubmitChanges(false);
                }
                rlt = Result<bool>.CreateSuccessResult(true);

            }
            else
            {
                // A failure with no server message gets a generic text. Otherwise the server's
                // message is kept, but the original reply's other fields are dropped.
                if (string.IsNullOrEmpty(rlt.msg))
                {
                    rlt = Result<bool>.CreateFailedResult("修改密码失败");
                }
                else
                {
                    rlt = Result<bool>.CreateFailedResult(rlt.msg);
                }
            }

            return rlt;
        }
        #endregion
        #region CURD

        public IResult<MPhoto> PhotoGetByID(string id)
        {
            return this._GetById<MPhoto, DbPhoto>(id, this.PhotoGetModel, "获取照片失败");
        }
        public IResult<MPhoto[]> PhotoGetAll(APager pager = null)
        {
            return this._GetAll<MPhoto, DbPhoto>(pager, this.PhotoGetModel, "获取照片列表失败");
        }
        public IResult<bool> PhotoDeleteByID(string id)
        {
            return PelraVioData.DeleteByID<DbPhoto>(id);
        }
        public IResult<MPhoto> PhotoCreate(MPhoto model)
        {
            return this._Create<MPhoto, DbPhoto>(model, this.PhotoGetModel, this.PhotoLoadEntity, "创建照片失败");
        }
        public IResult<MPhoto> PhotoUpdateByID(string id, MPhoto model)
        {
            return this._UpdateByID<MPhoto, DbPhoto>(id, model, this.PhotoGetModel, this.PhotoLoadEntity, "修改照片失败");
        }

        /// <summary>
        /// 根据客户查询照片
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        public IResult<MPhoto[]> PhotoGetAllByCustomerID(string customerID, bool video, APager pager = null)
        {
            // Filters to one customer and to either photos or videos, sorted by PhotoIndex. Paging
            // applies after the filter, and the total counts all matches.
            return this._GetAll<MPhoto, DbPhoto>(entity =>
                entity.Where(p => p.CustomerID == customerID && p.Video.Value == video).OrderBy(p => p.PhotoIndex), pager, this.PhotoGetModel, "获取照片列表失败");
        }
        /// <summary>
        /// 保存服务器传过来的影片至数据库或本地
        /// </summary>
        /// <param name="mPhotos"></param>
        public IResult<bool> SaveServerPhoto(string customerID, RCustomerPhoto[] mPhotos)
        {
            // Adds server photos that are missing locally. Rows whose ID already exists are left
            // untouched, so their local values are not overwritten.
            using (var lpo = PelraVioData.CreateDB())
            {
                // Loads every local photo row into memory once and matches by ID in that array,
                // rather than querying once per server photo.
                var newPhotos = lpo.DbPhoto.ToArray();
                foreach (var photo in mPhotos)
                {
                    DbPhoto dbphoto = null;
                    dbphoto = newPhotos.Where(p => p.ID == photo._id).SingleOrDefault();
                    
                    if (dbphoto == null)
                    {
                        // A server photo marked destroy that was never stored locally is skipped
                        // instead of inserted.
                        if (photo.status == "destroy")
                            continue;
                        dbphoto = new DbPhoto();
                        dbphoto.ID = photo._id;
                        dbphoto.CustomerID = photo.customer._id;
                        dbphoto.Extension = photo.extension;
                        dbphoto.Height = photo.height;
                        dbphoto.Length = photo.length;
                        dbphoto.Width = photo.width;
                        dbphoto.MD5 = photo.md5;
                        dbphoto.URLPath = photo.path;
                        dbphoto.UpdateTick = photo.updated;
                        dbphoto.PhotoIndex = photo.index;
                        dbphoto.Video = photo.video;
                        dbphoto.Album = photo.album.Serialize();
                        // Marked as loaded and synchronized, so the row counts as already matching
                        // the server.
                        dbphoto._DataStatus = DataStatus.Loaded;
                        dbphoto._SyncStatus = SyncStatus.Synchronized;
                        dbphoto.ClientCreateDate = System.DateTime.Now;//客户端创建时间
                        // The local file path comes from the new ID and the client creation time.
                        // A dot is prepended to the extension here, while PhotoAddWithFile passes
                        // FileInfo.Extension, which already starts with one.
                        dbphoto.FilePath = SDK.SoftEnv.GetPictureOriginalPath(dbphoto.ID, dbphoto.ClientCreateDate, "." + dbphoto.Extension);
                        lpo.DbPhoto.InsertOnSubmit(dbphoto);
                    }
                }
                // All inserts are saved together. The method then reports success; exceptions from
                // the submit are not caught here and reach the caller.
                lpo.SubmitChanges(false);
            }

            return Result<bool>.CreateSuccessResult(true);
        }

        internal MPhoto PhotoGetModel(DbPhoto entity, MPhoto model)
        {
            model._id = entity.ID;
            model.width = entity.Width;
            model.height = entity.Height;
            model.length = entity.Length;
            model.video = entity.Video.Value;
            model.album_id = entity.AlbumID;
            model.customer_id = entity.CustomerID;
            model.extension = entity.Extension;
            model.date = entity.Date;
            model.photoIndex = entity.PhotoIndex;
            model.MD5 = entity.MD5;
            model.URLPath = entity.URLPath;
            model.FilePath = entity.FilePath;
            model.ClientCreateDate = entity.ClientCreateDate;
            model.SyncStatus = entity._SyncStatus;
            return model;
        }

        internal MPhoto PhotoGetModel(DbPhoto entity)
        {
            return PhotoGetModel(entity, new MPhoto());
        }

        /// <summary>
        /// Writes back the fields PhotoGetModel reads, except sync status. UpdateTick and Album,
        /// set by SaveServerPhoto, are not touched.
        /// </summary>
        private void PhotoLoadEntity(DbPhoto entity, MPhoto model)
        {
            entity.SetEntityID(model._id);
            entity.Width = model.width;
            entity.Height = model.height;
            entity.Length = model.length;
            entity.Video = model.video;
            entity.CustomerID = model.customer_id;
            entity.AlbumID = model.album_id;
            entity.Extension = model.extension;
            entity.Date = model.date;
            entity.PhotoIndex = model.photoIndex;
            entity.MD5 = model.MD5;
            entity.FilePath = model.FilePath;
            entity.ClientCreateDate = model.ClientCreateDate;
            entity.URLPath = model.URLPath;
        }





        /// <summary>
        /// Wraps one path in an array; every single-file variant ends in PhotoAddWithFile.
        /// </summary>
        public IResult<MPhoto[]> PhotoAddWithFileByAlbumID(string originalPath, string customerID, string albumID = "", int startIndex = 0, bool video = false)
        {
            return this.PhotosAddWithFileByAlbumID(new[] { originalPath }, customerID, albumID, startIndex, video);
        }



        public IResult<MPhoto[]> PhotosAddWithFileByAlbumID(string[] originalPaths, string customerID, string albumID = "", int startIndex = 0, bool video = false)
        {
            // Named arguments leave invitaionID at its default; the invitation variants below do
            // the reverse and leave albumID empty.
            return this.PhotoAddWithFile(originalPaths, customerID, albumID: albumID, startIndex: startIndex, video: video);
        }

        public IResult<MPhoto[]> PhotoAddWithFileByInvitationID(string originalPath, string customerID, string invitaionID = "", int startIndex = 0, bool video = false)
        {
            return this.PhotosAddWithFileByInvitationID(new[] { originalPath }, customerID, invitaionID, startIndex, video);
        }
        public IResult<MPhoto[]> PhotosAddWithFileByInvitationID(string[] originalPaths, string customerID, string invitaionID = "", int startIndex = 0, bool video = false)
        {
            return this.PhotoAddWithFile(originalPaths, customerID, invitaionID: invitaionID, startIndex: startIndex, video: video);
        }
        /// <summary>
        /// 添加图片资料
        /// </summary>
        /// <param name="originalPaths">图片文件路径</param>
        /// <param name="customerID">客户ID</param>
        /// <param name="albumID">相册ID</param>
        /// <param name="invitaionID">邀请函ID</param>
        /// <param name="startIndex">开始编号</param>
        /// <param name="video">是否为视频</param>
        /// <returns></returns>
        public IResult<MPhoto[]> PhotoAddWithFile(string[] originalPaths, string customerID, string albumID = "", string invitaionID = "", int startIndex = 0, bool video = false)
        {

            // Works in three passes: validate and hash each file; drop files already stored for
            // the customer (images only); then give each file an ID and convert it into its stored
            // copy. Rejected files are skipped with a message instead of failing the whole call.
            StringBuilder exceptionStr = new StringBuilder();
            List<MPhoto> mPhotos = new List<MPhoto>();
            for (int i = 0; i < originalPaths.Length; i++)
            {
                var originalPath = originalPaths[i];
                var mPhoto = new MPhoto();
                mPhoto.video = video;
                if (!string.IsNullOrEmpty(albumID))
                {
                    mPhoto.album_id = albumID;
                }
                // The index comes from the file's position in originalPaths, so rejected files
                // leave gaps. For example, startIndex 10 with the second of three files rejected
                // gives indices 10 and 12.
                mPhoto.photoIndex = i + startIndex;
                mPhoto.OriginalPath = originalPath;
                var file = new System.IO.FileInfo(originalPath);
                // FileInfo.Extension includes the leading dot, e.g. .JPG; _CheckImgType strips it
                // before comparing.
                mPhoto.extension = file.Extension;
                #region 验证文件格式是否合法

                // Images and videos have separate limits. A file that is neither an accepted image
                // type nor recognised as a video by VideoHelper is rejected.
                if (_CheckImgType(mPhoto.extension))
                {
                    // The limit in bytes is PhotoFileMaxSize × 1024 × 1024; e.g. 10 gives
                    // 10,485,760.
                    if (file.Length > SoftEnv.PhotoFileMaxSize * 1024 * 1024)
                    {
                        exceptionStr.AppendLine("照片大小不能大于" + SoftEnv.PhotoFileMaxSize + "MB");
                        continue;
                    }
                }
                else if (VideoHelper.CheckVideoFile(originalPath))
                {
                    if (file.Length > SoftEnv.VideoFileMaxSize * 1024 * 1024)
                    {
                        exceptionStr.AppendLine("动态影像大小不能大于" + SoftEnv.VideoFileMaxSize + "MB");
                        continue;
                    }

                    // Videos also need readable info and a duration within VideoFileMaxMinute.
                    // TotalMinutes is fractional, so 3 minutes 30 seconds counts as 3.5.
                    Mivinex.VideoEncoder.VideoFile vf = VideoHelper.GetVideoFileInfo(originalPath);
                    if (vf != null)
                    {
                        if (vf.Duration.TotalMinutes > SoftEnv.VideoFileMaxMinute)
                        {
                            exceptionStr.AppendLine("动态影像长度大于" + SoftEnv.VideoFileMaxMinute + "分钟，请处理后重新上传。");
                            continue;
                        }
                    }
                    else
                    {
                        exceptionStr.AppendLine("获取该动态影像信息失败，请检查该动态影像文件是否已损坏");
                        continue;
                    }
                }
                else
                {
                    exceptionStr.AppendLine("文件格式有误,请添加的照片或者动态影像文件");
                    continue;
                }
                #endregion
                // Convert.ToInt32 throws OverflowException above int.MaxValue bytes (about 2 GB),
                // so the size limits above must stay below that.
                mPhoto.size = Convert.ToInt32(file.Length);


                using (var fileStream = System.IO.File.OpenRead(originalPath))
                {
                    // MD5 of the file content. It is lower-cased before being compared with stored
                    // MD5 values in the duplicate check.
                    mPhoto.MD5 = Mivinex.SecureHelper.MD5(fileStream);
                    if (mPhoto.MD5 != null)
                    {
                        mPhoto.MD5 = mPhoto.MD5.ToLower();
                    }
                }
                mPhotos.Add(mPhoto);
            }
            // All rejection messages are logged together, one per line.
            if (exceptionStr != null && !string.IsNullOrEmpty(exceptionStr.ToString()))
            {
                SDK.SoftEnv.Logger.Error(exceptionStr.ToString());
            }
            // Fails here only when every file was rejected; the collected reasons are appended to
            // the failure.
            if (mPhotos.Count <= 0)
            {
                return Result<MPhoto[]>.CreateFailedResult("新增信息失败：" + exceptionStr.ToString());
            }
            // 非视频文件时：根据md5值判断是否数据都已经存在，剔除已经存在的数据。
            if (!video)
            {
                // Images only: the customer's stored non-video MD5s are fetched once, and any file
                // whose MD5 is among them is dropped. Importing the same picture in a later call
                // therefore adds nothing.
                using (var lpo = PelraVioData.CreateDB())
                {
                    var DBmd5Arr = lpo.GetQuery<DbPhoto>().Where(p => p.CustomerID == customerID && p.Video != true).Select(p => p.MD5).ToArray();
                    mPhotos = mPhotos.Where(p => !DBmd5Arr.Contains(p.MD5)).ToList();
                }
                if (mPhotos.Count <= 0)
                {
                    SDK.SoftEnv.Logger.Error("新增信息失败,图片或动态影像已经存在");
                    return Result<MPhoto[]>.CreateFailedResult("新增信息失败,图片或动态影像已经存在");
                }
            }
            var errorMsg = "";
            List<MPhoto> mphotoRList = new List<MPhoto>();
            for (int i = 0; i < mPhotos.Count; i++)
            {
                mPhotos[i].customer_id = customerID;
                // Each kept file gets a new ID and the current time, and the two together decide
                // FilePath.
                mPhotos[i]._id = PelraVioData.GenerateNewId();
                mPhotos[i].date = DateTime.Now;
                mPhotos[i].ClientCreateDate = System.DateTime.Now;//客户端创建时间
                // The type is decided again from the extension. The video argument only sets the
                // stored video flag, not which conversion runs.
                if (_CheckImgType(mPhotos[i].extension))
                {
                    mPhotos[i].FilePath = SDK.SoftEnv.GetPictureOriginalPath(mPhotos[i]._id, mPhotos[i].ClientCreateDate, mPhotos[i].extension);
                    try
                    {
                        // The original is passed to ImageHelper.ThumbnailAndRotateImage with 2048
                        // by 2048 and FilePath as the target. Width and height are read from the
                        // image it returns, which is disposed right after.
                        using (Image img = Mivinex.Drawing.ImageHelper.ThumbnailAndRotateImage(mPhotos[i].OriginalPath, 2048, 2048, mPhotos[i].FilePath))
                        {
                            mPhotos[i].width = img.Width;
                            mPhotos[i].height = img.Height;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed image is skipped, and errorMsg keeps only the latest failure
                        // text.
                        SDK.SoftEnv.Logger.Fatal("旋转图片发生错误", e);
                        errorMsg = "旋转图片发生错误";
                        continue;
                    }
                }
                else if (VideoHelper.CheckVideoFile(mPhotos[i].OriginalPath))
                {
                    // Videos always get a .mp4 target path, whatever the source extension.
                    mPhotos[i].FilePath = SDK.SoftEnv.GetPictureOriginalPath(mPhotos[i]._id, mPhotos[i].ClientCreateDate, ".mp4");
                    try
                    {
                        Mivinex.VideoEncoder.VideoFile v = VideoHelper.HandleVideoFile(mPhotos[i].OriginalPath, mPhotos[i].FilePath);
                        // Only a result with gathered info counts. A null result, or one without
                        // info, is skipped like an exception.
                        if (v != null && v.infoGathered)
                        {
                            mPhotos[i].width = v.Width;
                            mPhotos[i].height = v.Height;
                        }
                        else
                        {
                            errorMsg = "处理动态影像失败，请验证动态影像文件未损坏";
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        SDK.SoftEnv.Logger.Fatal("处理动态影像失败", e);
                        errorMsg = "处理动态影像失败，请验证动态影像文件未损坏";
                        continue;
                    }
                }
                mphotoRList.Add(mPhotos[i]);
            }
            // If every file failed conversion, the last failure message is returned.
            if (mphotoRList.Count <= 0)
            {
                return Result<MPhoto[]>.CreateFailedResult(errorMsg);
            }
            // Deferred projection: PhotoLoadEntity runs when InsertAllOnSubmit enumerates it,
            // inside the using block below.
            var list = mphotoRList.Select(m =>
            {
                var p = new DbPhoto();
                this.PhotoLoadEntity(p, m);
                return p;
            });
            try
            {
                using (PelraVioData lpd = PelraVioData.CreateDB())
                {
                    lpd.DbPhoto.InsertAllOnSubmit(list);
                    // All rows are saved in one SubmitChanges. If it throws, the exception text is
                    // added to the failure message and the photo count is not changed.
                    lpd.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                SDK.SoftEnv.Logger.Fatal("保存图片至数据库失败", e);
                return Result<MPhoto[]>.CreateFailedResult("保存照片失败" + e.Message);
            }

            // Videos do not change the customer's photo count. A failed count update is logged,
            // but the import still succeeds.
            if (!video)
            {
                try
                {
                    UpdatePhotoCount(customerID, mphotoRList.Count(), true);
                }
                catch (Exception e)
                {
                    SDK.SoftEnv.Logger.Fatal("修改客户对应照片数量失败", e);
                }
            }
            return Result<MPhoto[]>.CreateSuccessResult(mphotoRList.ToArray());

        }
        /**
         * 修改客户对应照片数量
         * @param customerID
         * @param photoCount
         * @param isPlus
         * @return
         */
        public void UpdatePhotoCount(string customerID, int photoCount, bool isPlus = true)
        {
            // Reads the customer, adjusts photoCount and writes the whole model back with
            // CustomerUpdateByID. An unknown customer is ignored without error.
            IResult<MCustomer> r = this.CustomerGetByID(customerID);
            if (r.success && r.data != null)
            {
                if (isPlus)
                {
                    // When adding, a negative count is first reset to 0, e.g. -2 plus 3 gives 3.
                    // Adding 0 resets the count to 0 instead of leaving it unchanged.
                    if (r.data.photoCount < 0)
                    {
                        r.data.photoCount = 0;
                    }
                    if (photoCount != 0)
                    {
                        r.data.photoCount = r.data.photoCount + photoCount;
                    }
                    else
                    {
                        r.data.photoCount = 0;
                    }
                }
                else
                {
                    // Without isPlus, photoCount is taken as the new absolute value.
                    r.data.photoCount = photoCount;
                }
                this.CustomerUpdateByID(customerID, r.data);
            }
        }
        /// <summary>
        /// 检查是否支持的图片格式
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        private bool _CheckImgType(string ext)
        {
            // Case-insensitive, with dots stripped: .JPG, jpeg and .png pass, while .gif does not.
            return new[] { "jpg", "jpeg", "png" }.Contains(ext.Trim(new char[] { '.' }).ToLower());
        }

        /// <summary>
        /// 设置页面
        /// </summary>
        /// <param name="customerID"></param>
        /// <param name="dragPhotos"></param>
        /// <param name="dragTargetIndex"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public IResult<bool> PhotoUpdateStyleAndIndexByCustomerID(string customerID, MPhoto[] dragPhotos, int dragTargetIndex, MStyle style)
        {
            try
            {
                // The selection is limited to the given customer, so IDs of other customers'
                // photos are ignored. Any exception becomes a failed result.
                var dragPhotosIDs = dragPhotos.Select(p => p._id).ToArray();
                using (var lpo = PelraVioData.CreateDB())
                {
                    PelraVioData.SelectAll<DbPhoto>(lpo, null, entity => entity.Where(p => p.CustomerID == customerID && dragPhotosIDs.Contains(p.ID)));

                    lpo.SubmitChanges();
                }
                return Result<bool>.CreateSuccessResult(true);
            }
            catch
            {
                return Result<bool>.CreateFailedResult("移动分组失败");
            }
        }

        public void RegisterPhotoChangedHandler(Action<Mivinex.Resources.DataStatus, Mivinex.Resources.SyncStatus, MPhoto> PhotoChanged)
        {
            // Uses the generic overload near the end. Registering the same delegate twice keeps
            // one wrapper, because _RegisteredEvents is keyed by that delegate.
            RegisterChangedHandler<DbPhoto, MPhoto>(PhotoChanged, PhotoGetModel);
        }
        public void UnRegisterPhotoChangedHandler(Action<Mivinex.Resources.DataStatus, Mivinex.Resources.SyncStatus, MPhoto> PhotoChanged)
        {
            // Removal needs the delegate that was registered, or an equal one with the same target
            // and method.
            UnRegisterChangedHandler<DbPhoto, MPhoto>(PhotoChanged);
        }




        #region 微商城的
        public IResult<MShopPhoto> ShopPhotoGetByID(string id)
        {
            return this._GetById<MShopPhoto, DbShopPhoto>(id, this.ShopPhotoGetModel, "获取套系信息失败");
        }
        public IResult<MShopPhoto[]> ShopPhotoGetAll(APager pager = null)
        {
            return this._GetAll<MShopPhoto, DbShopPhoto>(pager, this.ShopPhotoGetModel, "获取套系列表失败");
        }
        public IResult<bool> ShopPhotoDeleteByID(string id)
        {
            return PelraVioData.DeleteByID<DbShopPhoto>(id);
        }
        public IResult<MShopPhoto> ShopPhotoCreate(MShopPhoto model)
        {
            return this._Create<MShopPhoto, DbShopPhoto>(model, this.ShopPhotoGetModel, this.ShopPhotoLoadEntity, "创建客户失败");
        }
        public IResult<MShopPhoto> ShopPhotoUpdateByID(string id, MShopPhoto model)
        {
            return this._UpdateByID<MShopPhoto, DbShopPhoto>(id, model, this.ShopPhotoGetModel, this.ShopPhotoLoadEntity, "修改客户失败");
        }
        #endregion


        #endregion
        public IResult<MShopPhoto[]> ShopPhotoFilter(string keyWord, string type, APager pager = null)
        {
            return this._GetAll<MShopPhoto, DbShopPhoto>(entity =>
            {
                // An empty or blank keyword or type skips that filter. With both set, a title
                // substring match and an exact type match are combined with AND.
                if (!string.IsNullOrEmpty(keyWord.Trim()))
                {
                    entity = entity.Where(p => p.Title.Contains(keyWord));
                }
                if (!string.IsNullOrEmpty(type.Trim()))
                {
                    entity = entity.Where(p => p.Type == type);
                }
                return entity;
            }, pager, this.ShopPhotoGetModel, "获取套系列表失败");
        }

        #region CURD

        internal MShopPhoto ShopPhotoGetModel(DbShopPhoto entity, MShopPhoto model)
        {
            model._id = entity.ID;
            model.title = entity.Title;
            model.tags = entity.Tags;
            model.description = entity.Description;
            model.file_path = entity.FilePath;
            model.sort_index = entity.SortIndex;
            model.create_date = entity.CreateDate;
            model.type = entity.Type;
            model.locked = entity.Locked;
            return model;
        }

        internal MShopPhoto ShopPhotoGetModel(DbShopPhoto entity)
        {
            return ShopPhotoGetModel(entity, new MShopPhoto());
        }

        private void ShopPhotoLoadEntity(DbShopPhoto entity, MShopPhoto model)
        {
            entity.SetEntityID(model._id);
            entity.Title = model.title;
            entity.Tags = model.tags;
            entity.Description = model.description;
            entity.FilePath = model.file_path;
            entity.SortIndex = model.sort_index;
            entity.CreateDate = model.create_date;
            entity.Type = model.type;
            entity.Locked = model.locked;
        }

        #endregion

        #region 远程连接
        /// <summary>
        /// 开始远程连接守护
        /// </summary>
        public void RemoteConnect()
        {
            // Each call subscribes another forwarder to PelraVioRemote.ConnectedChanged, so it
            // should run once. A second call would raise this class's ConnectedChanged twice per
            // change.
            PelraVioRemote.StartConnect();
            PelraVioRemote.ConnectedChanged += delegate (bool connected)
            {
                // The event field is read when the change arrives, so a change with no listener
                // attached is dropped.
                if (this.ConnectedChanged != null)
                {
                    this.ConnectedChanged(connected);
                }
            };
        }

        /// <summary>
        /// 同步守护
        /// </summary>
        public void StartRemoteFork()
        {
            PelraVioSync.StartRemoteFork();
        }

        /// <summary>
        /// 断开远程连接
        /// </summary>
        public void StopRemoteConnect()
        {
            PelraVioRemote.StopConnect();
        }

        public bool IsRemoteConnected
        {
            get { return PelraVioRemote.IsConnected; }
        }

        /// <summary>
        /// Raised with the new connection state by the forwarder that RemoteConnect sets up.
        /// </summary>
        public event ConnectedChangedHandler ConnectedChanged;

        #endregion

        #region 软件工具
        public void SoftBeginListenRemotePush()
        {
        }

        public void SoftEnsureDatabase()
        {
            // Any exception is discarded, so a failure to prepare the database is not reported to
            // the caller.
            try
            {
                PelraVioData lpd = PelraVioData.CreateDB();
                lpd.EnsureDatabase();
            }
            catch (Exception)
            {
            }

        }

        public void SoftCheckUpgrade()
        {
        }
        #endregion
        #region 启动任务
        /// <summary>
        /// 启动数据上传的线程
        /// </summary>
        public void StartUploadDirtyData()
        {
            // The login methods call this after ResetDirtyData, so leftover dirty rows are reset
            // before uploading starts.
            PelraVioSync.StartUploadDirtyData();
        }
        /// <summary>
        /// 检查并重置数据库中的未计算脏数据
        /// </summary>
        public void ResetDirtyData()
        {
            PelraVioSync.ResetDirtyData();
        }
        /// <summary>
        /// 停止同步线程工作
        /// </summary>
        public void SoftStopRemoteSync()
        {
            PelraVioSync.StopUploadDirtyData();
        }

        #endregion

        #region APP

        public IResult<MAPP[]> APPFilter(string keyWord, APager pager = null)
        {
            return this._GetAll<MAPP, DbApp>(entity =>
            {
                // The trimmed text is assigned back to the captured keyWord, so the filter below
                // uses it.
                keyWord = keyWord.Trim();
                if (!string.IsNullOrEmpty(keyWord))
                {
                    // Matches the customer's number or name, or the app name, by substring.
                    entity = entity.Where(p => p.DbCustomer.No.Contains(keyWord)
                        || p.DbCustomer.Name.Contains(keyWord)
                        || p.Name.Contains(keyWord));
                }
                return entity;
            }, pager, this.APPGetModel, "获取应用列表失败");
        }
        public IResult<MAPP> APPBulid(RCustomerAlbum model, string[] photoIDArr, bool isAutoSend)
        {
            // The context is disposed when the build call returns, so BuildAppAndSendToMobile must
            // finish its database work before then.
            using (PelraVioData lpd = PelraVioData.CreateDB())
            {
                return PelraVioData.BuildAppAndSendToMobile(lpd, model, photoIDArr, isAutoSend);
            }
        }

        public IResult<bool> MovieBulid(RCustomerAlbum model, bool isAutoSend)
        {
            using (PelraVioData lpd = PelraVioData.CreateDB())
            {
                return PelraVioData.BuildVMovie(lpd, model, isAutoSend);
            }
        }

        public IResult<MAPP> APPGetByID(string id)
        {
            return this._GetById<MAPP, DbApp>(id, this.APPGetModel, "获取应用失败");
        }
        public IResult<MAPP[]> APPGetAll(APager pager = null)
        {
            return this._GetAll<MAPP, DbApp>(pager, this.APPGetModel, "获取应用列表失败");
        }

        public IResult<bool> APPDeleteByID(string id)
        {
            return PelraVioData.DeleteByID<DbApp>(id);
        }
        public IResult<MAPP> APPCreate(MAPP model)
        {
            return this._Create<MAPP, DbApp>(model, this.APPGetModel, this.APPLoadEntity, "创建应用失败");
        }
        public IResult<MAPP> APPUpdateByID(string id, MAPP model)
        {
            return this._UpdateByID<MAPP, DbApp>(id, model, this.APPGetModel, this.APPLoadEntity, "修改应用失败");
        }

        public IResult<MAPP> APPGetSingleByCustomerID(string customerID)
        {
            // Takes the app with the smallest ID for the customer: sorted by ID ascending, with
            // limit 1 and skip 0.
            IResult<MAPP[]> rlt = this._GetAll<MAPP, DbApp>(entity => entity.Where(p => p.CustomerID == customerID).OrderBy(p => p.ID), new Mivinex.Models.GeneralArguments.APager { limit = 1, skip = 0 }, this.APPGetModel, "获取应用列表失败");
            if (rlt.success)
            {
                // A customer with no app is still a success, with null data.
                MAPP max = rlt.data != null && rlt.data.Length > 0 ? rlt.data[0] : null;
                return Result<MAPP>.CreateSuccessResult(max);
            }
            else
            {
                return Result<MAPP>.CreateFailedResult(rlt.msg);
            }

        }


        internal MAPP APPGetModel(DbApp entity, MAPP model)
        {
            model._id = entity.ID;
            model.name = entity.Name;
            model.download_sum = entity.DownloadSum;
            model.download_not = entity.DownloadNot;
            model.customer_id = entity.CustomerID;
            return model;
        }

        internal MAPP APPGetModel(DbApp entity)
        {
            return APPGetModel(entity, new MAPP());
        }

        private void APPLoadEntity(DbApp entity, MAPP model)
        {
            entity.SetEntityID(model._id);
            entity.Name = model.name;
            entity.DownloadSum = model.download_sum;
            entity.DownloadNot = model.download_not;
            entity.CustomerID = model.customer_id;
        }
        #endregion

        #region 配置
        public void SaveConfig(string key, object value)
        {
            PelraVioData.SaveConfig(key, value);
        }
        public T GetConfigValue<T>(string key)
        {
            return PelraVioData.GetConfigValue<T>(key);
        }

        public void LoadConfig()
        {
            // Fixed values. ShopNo is the prefix CustomerGenerateNo puts before customer numbers,
            // and LogoPath and AppIconPath are where ShopChangeLogo and ShopChangeAPPIcon write.
            SoftEnv.ShopNo = "10";
            SoftEnv.LogoPath = "logo.png";
            SoftEnv.AppIconPath = "icon.png";
        }

        #endregion
        #region 相册CURD


        public IResult<RCustomerAlbum> AlbumGetByID(string id)
        {
            return this._GetById<RCustomerAlbum, DbAlbum>(id, this.AlbumGetModel, "获取相册失败");
        }
        public IResult<RCustomerAlbum[]> AlbumGetAll(APager pager = null)
        {
            return this._GetAll<RCustomerAlbum, DbAlbum>(pager, this.AlbumGetModel, "获取相册列表失败");
        }
        public IResult<bool> AlbumDeleteByID(string id)
        {
            return PelraVioData.DeleteByID<DbAlbum>(id);
        }
        public IResult<RCustomerAlbum> AlbumCreate(RCustomerAlbum model)
        {
            return this._Create<RCustomerAlbum, DbAlbum>(model, this.AlbumGetModel, this.AlbumLoadEntity, "创建相册失败");
        }
        public IResult<RCustomerAlbum> AlbumUpdateByID(string id, RCustomerAlbum model)
        {
            return this._UpdateByID<RCustomerAlbum, DbAlbum>(id, model, this.AlbumGetModel, this.AlbumLoadEntity, "修改相册失败");
        }

        /// <summary>
        /// 按是否自动生成获取所有相册
        /// </summary>
        public IResult<RCustomerAlbum[]> AlbumGetAllByIsAutoBuild(bool isAutoBuild, APager pager = null)
        {
            // Exact match on the auto-build flag, paged through _GetAll.
            return this._GetAll<RCustomerAlbum, DbAlbum>(entity => entity.Where(p => p.IsAutoBuild == isAutoBuild), pager, this.AlbumGetModel, "获取相册列表失败");
        }

        public IResult<RCustomerAlbum[]> AlbumGetAllByCustomerID(string customerID, APager pager = null)
        {
            return this._GetAll<RCustomerAlbum, DbAlbum>(entity =>
            {
                entity = entity.Where(p => p.CustomerID == customerID);
                return entity;
            }, pager, this.AlbumGetModel, "获取相册列表失败");
        }




        public IResult<RCustomerAlbum[]> AlbumGetAllByCustomerID(string customerID, bool vedio, APager pager = null)
        {
            return this._GetAll<RCustomerAlbum, DbAlbum>(entity =>
            {
                entity = entity.Where(p => p.CustomerID == customerID && p.Video.Value == vedio);
                return entity;
            }, pager, this.AlbumGetModel, "获取相册列表失败");
        }

        /// <summary>
        /// 创建带封面的相册
        /// </summary>
        /// <param name="model">要创建的模型</param>
        /// <param name="avator">相册封面</param>
        /// <returns></returns>
        public IResult<RCustomerAlbum> AlbumCreateWithAvator(RCustomerAlbum model, System.Drawing.Image avator)
        {
            // The callback runs inside _Create before AlbumLoadEntity. That mapper never sets
            // FilePath, so the icon path written here survives.
            return this._Create<RCustomerAlbum, DbAlbum>(model, this.AlbumGetModel, this.AlbumLoadEntity, "创建相册失败", (entity) =>
            {
                // The using disposes the image after saving, so the caller must not use it
                // afterwards. using accepts null, which falls to the else branch.
                using (avator)
                {
                    if (avator != null)
                    {
                        // The album ID is passed for both arguments. An existing file at the
                        // resulting path is deleted before saving; failures in either step are
                        // only logged, and FilePath is set regardless.
                        string iconPath = SoftEnv.GetIconPathByCID(entity.ID, entity.ID);

                        if (File.Exists(iconPath))
                        {
                            try
                            {
                                File.Delete(iconPath);
                            }
                            catch (Exception e1)
                            {
                                SoftEnv.Logger.Error("删除原始图标文件错误：" + e1.Message);
                            }
                        }
                        try
                        {
                            avator.Save(iconPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        catch (Exception e2)
                        {
                            SoftEnv.Logger.Error("图标文件保存错误：" + e2.Message);
                        }
                        entity.FilePath = iconPath;




                    }
                    else { SoftEnv.Logger.Error("应用图标为空！"); }
                }

            });
        }


        #region 相册相关


        internal RCustomerAlbum AlbumGetModel(DbAlbum entity, RCustomerAlbum model)
        {
            model._id = entity.ID;
            model.name = entity.Name;
            model.description = entity.Description;
            model.size = entity.Size;
            model.total = entity.Total;
            model.customer_id = entity.CustomerID;
            model.video = entity.Video.Value;
            model.avatar = entity.Avatar;
            model.is_auto_build = entity.IsAutoBuild;
            // Template is deserialized only when non-empty; otherwise the model keeps its default
            // template.
            if (!string.IsNullOrEmpty(entity.Template))
            {
                model.template = entity.Template.Deserialize<MJsonModel>();
            }

            // Sync and photo status go one way only: AlbumLoadEntity does not write them back.
            model.SyncStatus = entity._SyncStatus;
            model.PhotoStatus = entity.PhotoStatus;
            return model;
        }

        internal RCustomerAlbum AlbumGetModel(DbAlbum entity)
        {
            return AlbumGetModel(entity, new RCustomerAlbum());
        }

        private void AlbumLoadEntity(DbAlbum entity, RCustomerAlbum model)
        {
            entity.SetEntityID(model._id);
            entity.Name = model.name;
            entity.Description = model.description;
            entity.Size = model.size;
            entity.Total = model.total;
            entity.CustomerID = model.customer_id;
            entity.Video = model.video;
            entity.IsAutoBuild = model.is_auto_build;
            entity.Template = model.template.Serialize();


        }

        public void RegisterAlbumChangedHandler(Action<string, RCustomerAlbum> AlbumChanged)
        {
            // Uses the album-specific overload, which reports PhotoStatus instead of data and sync
            // status.
            RegisterChangedHandler<DbAlbum, RCustomerAlbum>(AlbumChanged, AlbumGetModel);
        }
        public void UnRegisterAlbumChangedHandler(Action<string, RCustomerAlbum> AlbumChanged)
        {
            // The DbPhoto type argument plays no part; removal is looked up by the delegate alone.
            UnRegisterChangedHandler<DbPhoto, RCustomerAlbum>(AlbumChanged);
        }




        /// <summary>
        /// In this album overload, TEntity and TModel are not used. The handler casts to DbAlbum
        /// itself and ignores changes to other entity types.
        /// </summary>
        private static void RegisterChangedHandler<TEntity, TModel>(Action<string, RCustomerAlbum> modelChanged, Func<DbAlbum, RCustomerAlbum> getModel)
     where TEntity : class, IResourceEntity
        {
            PelraVioData.DataChangedHandler entityHandler;
            if (!_RegisteredEvents.TryGetValue(modelChanged, out entityHandler))
            {
                // The wrapper is stored under the caller's delegate, so the unregister method can
                // find and detach this exact wrapper later.
                entityHandler = (entity, dirtyData) =>
                {
                    DbAlbum e = entity as DbAlbum;
                    if (modelChanged != null && e != null)
                    {
                        modelChanged(e.PhotoStatus, getModel(e));
                    }
                };

                _RegisteredEvents.Add(modelChanged, entityHandler);
                PelraVioData.DataChanged += entityHandler;
            }
        }

        private static void UnRegisterChangedHandler<TEntity, TModel>(Action<string, TModel> modelChanged)
        {
            PelraVioData.DataChangedHandler entityHandler;
            if (_RegisteredEvents.TryGetValue(modelChanged, out entityHandler))
            {
                PelraVioData.DataChanged -= entityHandler;
                _RegisteredEvents.Remove(modelChanged);
            }
        }
        #endregion

        #region 微商城
        public IResult<MShopStyle> ShopStyleCreate(MShopStyle model)
        {
            return this._Create<MShopStyle, DbShopAlbum>(model, this.ShopStyleGetModel, this.ShopStyleLoadEntity, "创建客户失败");
        }

        internal MShopStyle ShopStyleGetModel(DbShopAlbum entity, MShopStyle model)
        {
            model._id = entity.ID;
            model.shop_id = entity.ShopID;
            model.name = entity.Name;
            model.description = entity.Description;
            model.file_path = entity.FilePath;
            model.style_index = entity.StyleIndex;
            model.create_date = entity.CreateDate;
            return model;
        }

        internal MShopStyle ShopStyleGetModel(DbShopAlbum entity)
        {
            return ShopStyleGetModel(entity, new MShopStyle());
        }

        private void ShopStyleLoadEntity(DbShopAlbum entity, MShopStyle model)
        {
            entity.SetEntityID(model._id);
            entity.ShopID = model.shop_id;
            entity.Name = model.name;
            entity.Description = model.description;
            entity.FilePath = model.file_path;
            entity.StyleIndex = model.style_index;
            entity.CreateDate = model.create_date;
        }

        #endregion

        #endregion

        /// <summary>
        /// 通过ID获取对应的资源
        /// </summary>
        /// <typeparam name="TModel">要返回的模型</typeparam>
        /// <typeparam name="TEntity">数据实体</typeparam>
        /// <param name="id">要获取的ID</param>
        /// <param name="getModel">获取函数</param>
        /// <param name="errorMessage">异常消息</param>
        /// <returns>成功则返回数据模型</returns>
        private IResult<TModel> _GetById<TModel, TEntity>(string id, Func<TEntity, TModel> getModel, string errorMessage) where TEntity : class, IDBEntity
        {
            // Maps only on success. A failed lookup returns errorMessage and drops whatever
            // message PelraVioData gave.
            IResult<TEntity> result = PelraVioData.SelectByID<TEntity>(id);
            if (result.success)
            {
                return Result<TModel>.CreateSuccessResult(getModel(result.data));
            }
            else
            {
                return Result<TModel>.CreateFailedResult(errorMessage);
            }
        }
        /// <summary>
        /// 查询数据列表，如果传入的pager为null 则返回所有列表
        /// </summary>
        /// <typeparam name="TModel">要返回的模型</typeparam>
        /// <typeparam name="TEntity">数据实体</typeparam>
        /// <param name="pager">分页模型</param>
        /// <param name="getModel">获取函数</param>
        /// <param name="errorMessage">异常消息</param>
        /// <returns>成功则返回数据模型</returns>
        private IResult<TModel[]> _GetAll<TModel, TEntity>(APager pager, Func<TEntity, TModel> getModel, string errorMessage) where TEntity : class, IDBEntity
        {
            return this._GetAll<TModel, TEntity>(null, pager, getModel, errorMessage);
        }

        private IResult<TModel[]> _GetAll<TModel, TEntity>(Func<IQueryable<TEntity>, IQueryable<TEntity>> func, APager pager, Func<TEntity, TModel> getModel, string errorMessage) where TEntity : class, IDBEntity
        {
            try
            {
                // The total is counted over the filtered query without paging, then the page is
                // fetched with a second query. For example, 57 matches with limit 20 give 20
                // models and total 57.
                int total = PelraVioData.SelectAll<TEntity>(null, func == null ? null : func).Count();
                var entity = func == null ? PelraVioData.SelectAll<TEntity>(pager) : PelraVioData.SelectAll<TEntity>(pager, func);
                // ToArray runs the query before mapping, so the mappers work on loaded entities.
                TEntity[] entities = entity.ToArray();
                IResult<TModel[]> result = Result<TModel[]>.CreateSuccessResult(entities.Select(p => getModel(p)).ToArray());
                result.total = total;
                return result;
            }
            catch
            {
                // Any exception, from the queries or a mapper, becomes the fixed error message.
                // The exception itself is not logged here.
                return Result<TModel[]>.CreateFailedResult(errorMessage);
            }
        }


        /// <summary>
        /// 创建一个数据
        /// </summary>
        /// <typeparam name="TModel">要返回定义模型</typeparam>
        /// <typeparam name="TEntity">数据实体定义</typeparam>
        /// <param name="model">数据模型</param>
        /// <param name="getModel">将数据实体获取为数据模型的方法</param>
        /// <param name="loadEntityFunc">将数据模型加载至数据实体的方法</param>
        /// <param name="errorMessage">异常消息</param>
        /// <param name="func"></param>
        /// <returns>成功则返回数据模型</returns>
        private IResult<TModel> _Create<TModel, TEntity>(TModel model, Func<TEntity, TModel> getModel, Action<TEntity, TModel> loadEntityFunc, string errorMessage, Action<TEntity> func = null) where TEntity : class, IDBEntity, new()
        {
            // Inside Insert's callback, the optional func runs first and loadEntityFunc second. A
            // field set by func is kept only if the mapper leaves it alone.
            IResult<TEntity> result = PelraVioData.Insert<TEntity>(entity =>
            {

                if (func != null)
                    func(entity);
                loadEntityFunc(entity, model);
            });
            if (result.success)
            {
                // The returned model is read back from the entity PelraVioData returns, not from
                // the model passed in.
                return Result<TModel>.CreateSuccessResult(getModel(result.data));
            }
            else
            {
                return Result<TModel>.CreateFailedResult(errorMessage);
            }
        }
        /// <summary>
        /// 通过ID修改对应的数据
        /// </summary>
        /// <typeparam name="TModel">要返回的模型</typeparam>
        /// <typeparam name="TEntity">数据实体</typeparam>
        /// <param name="id">要修改的ID</param>
        /// <param name="model">数据模型</param>
        /// <param name="getModel">将数据实体获取为数据模型的方法</param>
        /// <param name="loadEntityFunc">将数据模型加载至数据实体的方法</param>
        /// <param name="errorMessage">异常消息</param>
        /// <returns>成功则返回数据模型</returns>
        private IResult<TModel> _UpdateByID<TModel, TEntity>(string id, TModel model, Func<TEntity, TModel> getModel, Action<TEntity, TModel> loadEntityFunc, string errorMessage) where TEntity : class, IDBEntity, new()
        {
            // The mapper fills the entity that PelraVioData.Update supplies for the ID. On failure
            // only errorMessage is returned.
            IResult<TEntity> result = PelraVioData.Update<TEntity>(id, entity =>
            {

                loadEntityFunc(entity, model);

            });
            if (result.success)
            {
                return Result<TModel>.CreateSuccessResult(getModel(result.data));
            }
            else
            {
                return Result<TModel>.CreateFailedResult(errorMessage);
            }
        }

        /// <summary>
        /// Static, so registrations are shared by every ShopDAL instance. Keys are the callers'
        /// delegates; values are the wrappers attached to PelraVioData.DataChanged.
        /// </summary>
        private static Dictionary<Delegate, PelraVioData.DataChangedHandler> _RegisteredEvents = new Dictionary<Delegate, PelraVioData.DataChangedHandler>();

        private static void RegisterChangedHandler<TEntity, TModel>(Action<Mivinex.Resources.DataStatus, Mivinex.Resources.SyncStatus, TModel> modelChanged, Func<TEntity, TModel> getModel)
             where TEntity : class, IResourceEntity
        {
            PelraVioData.DataChangedHandler entityHandler;
            // A delegate already present is not wrapped again, so repeated registration cannot
            // attach two wrappers.
            if (!_RegisteredEvents.TryGetValue(modelChanged, out entityHandler))
            {
                entityHandler = (entity, dirtyData) =>
                {
                    // Changes to other entity types are filtered out by the as cast, which gives
                    // null for them.
                    TEntity e = entity as TEntity;
                    if (modelChanged != null && e != null)
                    {
                        modelChanged(e._DataStatus, e._SyncStatus, getModel(e));
                    }
                };

                _RegisteredEvents.Add(modelChanged, entityHandler);
                PelraVioData.DataChanged += entityHandler;
            }
        }

        private static void UnRegisterChangedHandler<TEntity, TModel>(Action<Mivinex.Resources.DataStatus, Mivinex.Resources.SyncStatus, TModel> modelChanged)
        {
            PelraVioData.DataChangedHandler entityHandler;
            if (_RegisteredEvents.TryGetValue(modelChanged, out entityHandler))
            {
                // Detaches with the stored wrapper instance, the same one that was added, then
                // drops the key.
                PelraVioData.DataChanged -= entityHandler;
                _RegisteredEvents.Remove(modelChanged);
            }
        }

        #region CURD

        public IResult<MShop> ShopGetByID(string id)
        {
            return this._GetById<MShop, DbShop>(id, this.ShopGetModel, "获取商户失败");
        }
        public IResult<MShop[]> ShopGetAll(APager pager = null)
        {
            return _GetAll<MShop, DbShop>(p =>
            {
                // Most recent login first, using the Ticks stamp the login methods set.
                return p.OrderByDescending(e => e.LoginTime);
            }, pager, this.ShopGetModel, "获取商户列表失败");
        }
        public IResult<bool> ShopDeleteByID(string id)
        {
            return PelraVioData.DeleteByID<DbShop>(id);
        }
        public IResult<MShop> ShopCreate(MShop model)
        {
            return this._Create<MShop, DbShop>(model, this.ShopGetModel, this.ShopLoadEntity, "创建商户失败");
        }
        public IResult<MShop> ShopUpdateByID(string id, MShop model)
        {
            return this._UpdateByID<MShop, DbShop>(id, model, this.ShopGetModel, this.ShopLoadEntity, "修改商户失败");
        }

        private MShop ShopGetModel(DbShop entity, MShop model)
        {
            model._id = entity.ID;
            model.name = entity.Name;
            model.email = entity.Email;
            model.web_site = entity.WebSite;
            model.contact = entity.ContactPerson;//联系人
            model.area = entity.Area;
            model.phone = entity.Phone;
            model.mobile = entity.Mobile;
            model.logo = entity.Logo;
            model.description = entity.Description;
            model.type = entity.Type;
            model.login_time = entity.LoginTime;
            // model.password maps to the Pass column, which is separate from the Password column
            // holding the MD5 that offline login checks.
            model.password = entity.Pass;
            model.autoLogin = entity.AutoLogin.Value;
            model.remember = entity.Remember.Value;
            return model;
        }

        private MShop ShopGetModel(DbShop entity)
        {
            return ShopGetModel(entity, new MShop());
        }

        private void ShopLoadEntity(DbShop entity, MShop model)
        {
            entity.SetEntityID(model._id);
            entity.Name = model.name;
            entity.Email = model.email;
            entity.WebSite = model.web_site;
            entity.ContactPerson = model.contact;
            entity.Area = model.area;
            entity.Phone = model.phone;
            entity.Mobile = model.mobile;
            entity.Logo = model.logo;
            entity.Description = model.description;
            entity.Type = model.type;
            entity.LoginTime = model.login_time;
            // Pass gets model.password as given; CacheShop writes the Password hash separately.
            entity.Pass = model.password;
            entity.AutoLogin = model.autoLogin;
            entity.Remember = model.remember;
        }

        public IResult<bool> ShopChangeLogo(string fileName)
        {
            // Both logo and app icon are saved as 60 by 60 PNG files under BaseDirectory, at the
            // paths LoadConfig set.
            return GetThumbnailImage(SoftEnv.LogoPath, fileName, 60, 60);

        }
        public IResult<bool> ShopChangeAPPIcon(string fileName)
        {
            return GetThumbnailImage(SoftEnv.AppIconPath, fileName, 60, 60);
        }

        private IResult<bool> GetThumbnailImage(string filePath, string fileName, int width, int height)
        {
            // The save path is BaseDirectory plus the relative path by plain concatenation, e.g.
            // C:\app\ and logo.png give C:\app\logo.png.
            var savePath = string.Format("{0}{1}", SoftEnv.BaseDirectory, filePath);

            try
            {
                using (Image image = Image.FromFile(fileName))
                {
                    // Both images are disposed by the nested usings. Any exception, such as an
                    // unreadable file, is logged and returns success false.
                    using (Image tumnail = Mivinex.Drawing.ImageHelper.GetThumbnailImage(image, width, height, false))
                    {
                        tumnail.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);

                        return new Result<bool>() { success = true, data = true };
                    }
                }
            }
            catch (Exception e)
            {
                SoftEnv.Error(e);
                return new Result<bool>() { success = false, data = false };
            }
        }

        #endregion


        #region 客户
        /// <summary>
        /// 通过ID获取对应的客户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IResult<MCustomer> CustomerGetByID(string id)
        {
            return this._GetById<MCustomer, DbCustomer>(id, this.CustomerGetModel, "获取客户失败");
        }

        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <param name="pager"></param>
        /// <returns></returns>
        public IResult<MCustomer[]> CustomerGetAll(APager pager = null)
        {
            return this._GetAll<MCustomer, DbCustomer>(pager, this.CustomerGetModel, "获取客户列表失败");
        }

        /// <summary>
        /// 通过ID删除客户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IResult<bool> CustomerDeleteByID(string id)
        {
            return PelraVioData.DeleteByID<DbCustomer>(id);
        }

        /// <summary>
        /// 创建客户
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public IResult<MCustomer> CustomerCreate(MCustomer model)
        {
            return this._Create<MCustomer, DbCustomer>(model, this.CustomerGetModel, this.CustomerLoadEntity, "创建客户失败");
        }

        /// <summary>
        /// 创建客户
        /// </summary>
        /// <param name="model">要创建的模型</param>
        /// <param name="avator">客户封面</param>
        /// <returns></returns>
        public IResult<MCustomer> CustomerCreateWithAvator(MCustomer model, System.Drawing.Image avator)
        {
            return this._Create<MCustomer, DbCustomer>(model, this.CustomerGetModel, this.CustomerLoadEntity, "创建客户失败", (entity) =>
            {
                // Same disposal and ordering as AlbumCreateWithAvator. However, CustomerLoadEntity
                // runs after this and overwrites FilePath when model.file_path is not null.
                using (avator)
                {
                    if (avator != null)
                    {
                        // A freshly generated ID is the second argument, unlike the album variant,
                        // which reuses the entity ID.
                        string iconPath = SoftEnv.GetIconPathByCID(entity.ID, PelraVioData.GenerateNewId());

                        if (File.Exists(iconPath))
                        {
                            try
                            {
                                File.Delete(iconPath);
                            }
                            catch (Exception e1)
                            {
                                SoftEnv.Logger.Error("删除原始图标文件错误：" + e1.Message);
                            }
                        }
                        try
                        {
                            avator.Save(iconPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        catch (Exception e2)
                        {
                            SoftEnv.Logger.Error("图标文件保存错误：" + e2.Message);
                        }
                        entity.FilePath = iconPath;
                    }
                    else { SoftEnv.Logger.Error("应用图标为空！"); }
                }

            });
        }
        /// <summary>
        /// 修改客户
        /// </summary>
        /// <param name="model">要修改的模型</param>
        /// <param name="avator">客户封面</param>
        /// <returns></returns>
        public IResult<MCustomer> CustomerUpdateWithAvator(MCustomer model, System.Drawing.Image avator)
        {

            // Unlike the create variant, the image is not disposed here; the caller keeps
            // ownership. A new avatar also clears is_builded.
            if (avator != null)
            {
                string iconPath = SoftEnv.GetIconPathByCID(model._id, PelraVioData.GenerateNewId());

                if (File.Exists(iconPath))
                {
                    try
                    {
                        File.Delete(iconPath);
                    }
                    catch (Exception e1)
                    {
                        SoftEnv.Logger.Fatal("删除原始图标文件错误：" + e1.Message);
                    }
                }
                try
                {
                    avator.Save(iconPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                catch (Exception e2)
                {
                    SoftEnv.Logger.Fatal("图标文件保存错误：" + e2.Message);
                }
                // Setting file_path on the model makes CustomerLoadEntity copy it to the entity.
                model.file_path = iconPath;
                model.is_builded = false;

            }
            else { SoftEnv.Logger.Error("应用图标为空！"); }
            // Runs even without an avatar, so the other model fields are saved in either case.
            return CustomerUpdateByID(model._id, model);
        }

        /// <summary>
        /// 通过ID修改客户
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public IResult<MCustomer> CustomerUpdateByID(string id, MCustomer model)
        {
            return this._UpdateByID<MCustomer, DbCustomer>(id, model, this.CustomerGetModel, this.CustomerLoadEntity, "修改客户失败");
        }





        public IResult<MCustomer[]> CustomerFilter(string customerID, string shop_id, string name, APager pager = null, string account_id = "")
        {
            return this._GetAll<MCustomer, DbCustomer>(entity =>
            {
                // A blank ID or name skips that filter. The shop ID is always matched exactly, and
                // results are sorted by ID descending.
                if (!string.IsNullOrEmpty(customerID.Trim()))
                {
                    entity = entity.Where(p => p.ID.Contains(customerID));
                }
                if (!string.IsNullOrEmpty(name.Trim()))
                {
                    entity = entity.Where(p => p.Name.Contains(name));
                }

                // account_id is not trimmed, unlike the other inputs, so a value made only of
                // spaces still filters on those spaces.
                if (!string.IsNullOrEmpty(account_id))
                {
                    entity = entity.Where(p => p.AccountID == account_id);
                }

                entity = entity.Where(p => p.ShopID == shop_id);
                entity = entity.OrderByDescending(p => p.ID);
                return entity;
            }, pager, this.CustomerGetModel, "获取客户列表失败");
        }

        public IResult<MCustomer[]> CustomerFilter(string key, string shop_id, APager pager = null, string account_id = "")
        {
            return this._GetAll<MCustomer, DbCustomer>(entity =>
            {
                if (!string.IsNullOrEmpty(key.Trim()))
                {

                    // One key is searched in both ID and name by substring.
                    entity = entity.Where(p => p.ID.Contains(key) || p.Name.Contains(key));
                }

                if (!string.IsNullOrEmpty(account_id))
                {
                    entity = entity.Where(p => p.AccountID == account_id);
                }

                entity = entity.Where(p => p.ShopID == shop_id);
                entity = entity.OrderByDescending(p => p.ID);
                return entity;
            }, pager, this.CustomerGetModel, "获取客户列表失败");
        }


        public IResult<MCustomer[]> CustomerFilter(string key, string shop_id, CUSTOMER_TYPE ct, APager pager = null, string account_id = "")
        {
            return this._GetAll<MCustomer, DbCustomer>(entity =>
            {
                if (!string.IsNullOrEmpty(key.Trim()))
                {
                    entity = entity.Where(p => p.ID.Contains(key) || p.Name.Contains(key));
                }

                var typeString = "";
                // Maps the enum to the stored lowercase type string; any other value is treated as
                // wedding.
                switch (ct)
                {
                    case CUSTOMER_TYPE.WEDDING:
                        typeString = "wedding";
                        break;
                    case CUSTOMER_TYPE.BABY:
                        typeString = "baby";
                        break;
                    case CUSTOMER_TYPE.ART:
                        typeString = "art";
                        break;
                    case CUSTOMER_TYPE.CUSTOM:
                        typeString = "custom";
                        break;
                    default:
                        typeString = "wedding";
                        break;
                }

                if (!string.IsNullOrEmpty(account_id))
                {
                    entity = entity.Where(p => p.AccountID == account_id);
                }

                // Type and shop are both matched exactly.
                entity = entity.Where(p => p.Type == typeString && p.ShopID == shop_id);
                entity = entity.OrderByDescending(p => p.ID);
                return entity;
            }, pager, this.CustomerGetModel, "获取客户列表失败");
        }


        public IResult<MCustomer[]> GetCustomersByMobile(string mobile, string shop_id, APager pager = null, string account_id = "")
        {
            return this._GetAll<MCustomer, DbCustomer>(entity =>
            {
                if (!string.IsNullOrEmpty(mobile.Trim()))
                {
                    // Exact match against any of the four mobile fields.
                    entity = entity.Where(p => p.Mobile == mobile || p.BoyMobile == mobile || p.GirlMobile == mobile || p.ParentMobile == mobile);
                }

                if (!string.IsNullOrEmpty(account_id))
                {
                    entity = entity.Where(p => p.AccountID == account_id);
                }

                entity = entity.Where(p => p.ShopID == shop_id);
                entity = entity.OrderByDescending(p => p.ID);
                return entity;
            }, pager, this.CustomerGetModel, "获取客户列表失败");
        }


        public IResult<MCustomer[]> GetWeiShopCustomer(string account_id = "", APager pager = null)
        {
            return this._GetAll<MCustomer, DbCustomer>(entity =>
            {
                if (!string.IsNullOrEmpty(account_id))
                {
                    entity = entity.Where(p => p.AccountID == account_id);
                }

                // Keeps only customers from the weishop source that have no photos yet and no
                // customer number. This query does not filter by shop.
                entity = entity.Where(p => p.Source == "weishop" && p.PhotoCount == 0 && (p.No == null || p.No.Length == 0));
                entity = entity.OrderByDescending(p => p.ID);
                return entity;
            }, pager, this.CustomerGetModel, "获取客户列表失败");
        }



        internal MCustomer CustomerGetModel(DbCustomer entity, MCustomer model)
        {
            model._id = entity.ID;
            model.name = entity.Name;
            model.boy_name = entity.BoyName;
            model.boy_mobile = entity.BoyMobile;
            model.boy_qq = entity.BoyQQ;
            model.boy_email = entity.BoyEmail;
            model.girl_name = entity.GirlName;
            model.girl_qq = entity.GirlQQ;
            model.girl_mobile = entity.GirlMobile;
            model.girl_email = entity.GirlEmail;
            model.parent_name = entity.ParentName;
            model.parent_qq = entity.ParentQQ;
            model.parent_mobile = entity.ParentMobile;
            model.parent_email = entity.ParentEmail;
            model.baby_name = entity.BabyName;
            // Convert.ToInt32 turns a null value into 0 for baby age here and for photo count
            // below.
            model.baby_age = Convert.ToInt32(entity.BabyAge);
            model.customer_no = entity.No;
            model.mobile = entity.Mobile;
            model.email = entity.Email;
            model.qq = entity.QQ;
            model.type = entity.Type;
            model.photoCount = Convert.ToInt32(entity.PhotoCount);
            model.is_auto_build = entity.IsAutoBuild;
            model.is_builded = entity.IsBuildEd;
            model.baby_sex = entity.BabySex;
            model.baby_birthday = entity.BabyBirthday;
            model.avatar = entity.Avatar;
            model.file_path = entity.FilePath;
            model.app_name = entity.AppName;
            model.app_title = entity.AppTitle;
            model.account_id = entity.AccountID;
            model.music_id = entity.MusicID;
            model.source = entity.Source;
            model.budget = entity.Budget;
            model.remark = entity.Remark;
            model.shop_id = entity.ShopID;
            // Shop type and users are JSON columns, deserialized only when non-empty.
            if (!string.IsNullOrEmpty(entity.ShopType))
            {
                model.shoptype = entity.ShopType.Deserialize<MShopType>();
            }
            if (!string.IsNullOrEmpty(entity.Users))
            {
                model.users = entity.Users.Deserialize<MShopTypeCustomerUser[]>();
            }
            return model;
        }

        internal MCustomer CustomerGetModel(DbCustomer entity)
        {
            return CustomerGetModel(entity, new MCustomer());
        }

        private void CustomerLoadEntity(DbCustomer entity, MCustomer model)
        {
            entity.SetEntityID(model._id);
            entity.Name = model.name;
            entity.BoyName = model.boy_name;
            entity.BoyMobile = model.boy_mobile;
            entity.BoyEmail = model.boy_email;
            entity.BoyQQ = model.boy_qq;
            entity.GirlName = model.girl_name;
            entity.GirlMobile = model.girl_mobile;
            entity.GirlEmail = model.girl_email;
            entity.GirlQQ = model.girl_qq;
            entity.ParentEmail = model.parent_email;
            entity.ParentMobile = model.parent_mobile;
            entity.ParentName = model.parent_name;
            entity.ParentQQ = model.parent_qq;
            entity.BabyAge = model.baby_age;
            entity.BabyName = model.baby_name;
            entity.No = model.customer_no;
            entity.Mobile = model.mobile;
            entity.Email = model.email;
            entity.QQ = model.qq;
            entity.Type = model.type;
            entity.PhotoCount = model.photoCount;
            entity.IsBuildEd = model.is_builded;
            entity.IsAutoBuild = model.is_auto_build;
            entity.BabyBirthday = model.baby_birthday;
            entity.BabySex = model.baby_sex;
            entity.AppName = model.app_name;
            entity.AppTitle = model.app_title;
            entity.AccountID = model.account_id;
            entity.MusicID = model.music_id;
            entity.ShopID = model.shop_id;
            // Users and shop type are written only when present. Passing null, or an empty users
            // array, keeps the stored JSON rather than clearing it.
            if (model.users != null && model.users.Length > 0)
            {
                entity.Users = model.users.Serialize();
            }
            if (model.shoptype != null)
            {
                entity.ShopType = model.shoptype.Serialize();
            }

            entity.Source = model.source;
            entity.Budget = model.budget;
            entity.Remark = model.remark;
            // A null file_path keeps the stored path. CustomerCreateWithAvator depends on this to
            // keep the icon path it set.
            if (model.file_path != null)
            {
                entity.FilePath = model.file_path;
            }
        }

        /// <summary>
        /// 生成客户编号
        /// </summary>
        /// <returns></returns>
        public string CustomerGenerateNo()
        {
            // Reads the counter, adds one and saves it before building the number; e.g. a stored
            // 41 gives 42, and 42 is saved.
            var index = this.GetConfigValue<int>("CustomerIndex") + 1;
            SaveConfig("CustomerIndex", index);
            // The number is the shop number, today's date as yyyyMMdd and the counter, with each
            // of the two numbers passed through EnsureLength with 3.
            return EnsureLength(SoftEnv.ShopNo, 3) + DateTime.Now.ToString("yyyyMMdd") + EnsureLength(index, 3);
        }
        #endregion
    }
}
