/*
 * Connects the shop client to two stores: a REST service reached through PelraVioRemote, used for
 * login, registration and password changes, and a local database reached through PelraVioData,
 * used for members, photos and albums. Each successful login path ends the same way: it stamps the
 * login time, upserts the member locally by email, then resets and restarts the PelraVioSync
 * dirty-data upload. Photo import validates files, hashes them and asks the server whether it
 * already has each MD5. It then writes local image or .mp4 files and inserts every file that got
 * through in one submit. Local CRUD goes through generic helpers that take one pair of mappers per
 * type (entity to model, model to entity). A static dictionary links callers' change callbacks to
 * the wrappers subscribed on PelraVioData.DataChanged.
 */
using DbLinq.Data.Linq;
using DbLinq.Vendor;
using PelraVio.OpenPlantForm;
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Delegates;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using PelraVio.Shop.DB;
using PelraVio.Shop.Remote;
using Mivinex;
using Mivinex.Drawing;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Mivinex.Models.GeneralArguments;
using Mivinex.VideoEncoder;
using Mivinex.Video;
using Mivinex.Serializable;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Generic;

namespace PelraVio.DAL
{
	/// <summary>
	/// Many methods catch failures, log them through SoftEnv and return a failed IResult carrying a
	/// fixed message instead of throwing.
	/// </summary>
	public class ShopDAL : BaseDAL
	{
		#region"ApI方法"
		#region 用户

		/// <summary>
		/// 登录
		/// </summary>
		/// <param name="aLogin">登录信息</param>
		public IResult<MMember> Login(ALoginShop aLogin)
		{
			// Posts the whole login object as the body to the login endpoint; the member record
			// comes back as the result data.
			var rr = PelraVioRemote.GetPelraVioManageRestRequest();
			rr.AddObject(aLogin);
			var result = rr.POST<MMember>("login");
			if (result.success && result.data != null)
			{
				// Login time is stored as DateTime ticks (100-nanosecond units), the column
				// MemberGetAll sorts on in descending order, so the latest login lists first.
				result.data.login_time = DateTime.Now.Ticks;
				// The member is cached before the sync service is reset and restarted;
				// LoginCallback and the social logins repeat this same order.
				CacheMember(aLogin.password, result.data);
				ResetDirtyData();

				StartUploadDirtyData();
				return Result<MMember>.CreateSuccessResult(result.data);
			}
			// On failure the server's message is both logged and passed back; a success flag with
			// null data also ends here.
			SoftEnv.Logger.Error(result.msg);
			return Result<MMember>.CreateFailedResult(result.msg);

		}

		/// <summary>
		/// Runs the same post-login steps as Login, in the same order, for a member obtained
		/// elsewhere; the member object gets the new login time in place.
		/// </summary>
		public void LoginCallback(ALoginShop aLogin, MMember member)
		{
			member.login_time = DateTime.Now.Ticks;
			CacheMember(aLogin.password, member);
			ResetDirtyData();
			StartUploadDirtyData();
		}
		/// <summary>
		/// 新浪登录
		/// </summary>
		/// <param name="client">新浪客户端</param>
		public IResult<MMember> Login(SinaClient client)
		{
			// Two calls: the Weibo login maps the social account to a member id, then the member
			// record is fetched with it, reusing the same request object.
			var rr = PelraVioRemote.GetPelraVioManageRestRequest();
			rr.AddUrlSegment("uid", client.uid);
			rr.AddParameter("access_token", client.AccessToken);
			var result = rr.POST<MSinaUser>("/social/weibo/{uid}/login");
			if (result.success)
			{
				rr.AddUrlSegment("member_id", result.data.member._id);
				var result2 = rr.GET<MMember>("/member/{member_id}");
				// A failed or empty member lookup gives a fixed message instead of the server's
				// text.
				if (!result2.success || result2.data == null)
				{
					return Result<MMember>.CreateFailedResult("未找到会员信息");
				}
				result2.data.login_time = DateTime.Now.Ticks;
				// The password argument here is taken from the fetched member record.
				CacheMember(result2.data.password, result2.data);
				ResetDirtyData();

				StartUploadDirtyData();
				return Result<MMember>.CreateSuccessResult(result2.data);
			}
			else
			{
				// The server message is only logged; the caller gets a generic retry message.
				SoftEnv.Logger.Error("失败,错误信息：" + result.msg);
				return Result<MMember>.CreateFailedResult("登录失败,请稍后重试");
			}
		}

		/// <summary>
		/// 腾讯登录
		/// </summary>
		/// <param name="client">腾讯客户端</param>
		public IResult<MMember> Login(TencentClient client)
		{
			// Same two-step flow as the Weibo login, against the QQ endpoint keyed by openid.
			var rr = PelraVioRemote.GetPelraVioManageRestRequest();
			rr.AddUrlSegment("openid", client.OpenID);
			rr.AddParameter("access_token", client.AccessToken);
			var result = rr.POST<MQQUser>("/social/qq/{openid}/login");
			if (result.success)
			{
				rr.AddUrlSegment("member_id", result.data.member._id);
				var r = rr.GET<MMember>("/member/{member_id}");
				if (r.success)
				{
					r.data.login_time = DateTime.Now.Ticks;
					CacheMember(r.data.password, r.data);
					ResetDirtyData();

					StartUploadDirtyData();
					return Result<MMember>.CreateSuccessResult(r.data);
				}
				return Result<MMember>.CreateFailedResult("未找到会员信息");
			}
			else
			{
				SoftEnv.Logger.Error("失败,错误信息：" + result.msg);
				return Result<MMember>.CreateFailedResult("登录失败,请稍后重试");
			}
		}

		/// <summary>
		/// 共享cookie信息,共享会员登录信息
		/// </summary>
		private void ShareCookie()
		{
		}
		public IResult<MMember> Register(MMember member)
		{
			// Creates the member on the server under the current client id and, on success, caches
			// the returned record locally; a failed local cache result is returned in place of the
			// server's success.
			var rr = PelraVioRemote.GetPelraVioManageRestRequest();
			rr.AddObject(member);
			rr.AddUrlSegment("client_id", SoftEnv.ClientID);
			var result = rr.POST<MMember>("/client/{client_id}/member");
			if (result.success)
			{
				//此处保存本地
				var result1 = CacheMember(member.password, result.data);
				if (result1.success)
				{
					return Result<MMember>.CreateSuccessResult(result.data);
				}
				return result1;
			}
			return result;
		}

		/// <summary>
		/// Upserts the member row matched by email: an unknown email inserts a new row, a known one
		/// is overwritten through MemberLoadEntity. SingleOrDefault expects at most one row per
		/// email.
		/// </summary>
		public IResult<MMember> CacheMember(string password, MMember model)
		{
			using (var shopData = PelraVioData.CreateDB())
			{
				var member = shopData.DbMember.Where(p => p.Email == model.email).SingleOrDefault();
				if (member == null)
				{
					member = new DbMember();
					shopData.DbMember.InsertOnSubmit(member);
				}
				MemberLoadEntity(member, model);
				try
				{
					// A save failure is logged and reported as a failed result; on success the
					// caller's model is returned as the data.
					shopData.SubmitChanges(false);
					return Result<MMember>.CreateSuccessResult(model);
				}
				catch (Exception e)
				{
					SoftEnv.Error(e);
					return Result<MMember>.CreateFailedResult("保存用户信息失败");
				}
			}
		}
		/// <summary>
		/// Same email-keyed upsert as CacheMember, for a member already in hand.
		/// </summary>
		public IResult<MMember> UpdateMember(MMember model)
		{
			using (var shopData = PelraVioData.CreateDB())
			{
				var member = shopData.DbMember.Where(p => p.Email == model.email).SingleOrDefault();
				if (member == null)
				{
					member = new DbMember();
					shopData.DbMember.InsertOnSubmit(member);
				}
				MemberLoadEntity(member, model);
				try
				{
					shopData.SubmitChanges(false);
					return Result<MMember>.CreateSuccessResult(model);
				}
				catch (Exception e)
				{
					SoftEnv.Error(e);
					return Result<MMember>.CreateFailedResult("保存用户信息失败");
				}
			}
		}
		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="oldPwd">旧密码</param>
		/// <param name="newPwd">新密码</param>
		/// <param name="mid">会员id</param>
		/// <returns>操作是否成功</returns>
		public IResult<bool> ChangePassword(string oldPwd, string newPwd, string mid)
		{
			// Sends the old and new passwords as parameters in a PUT to the member resource; the
			// outcome comes from the response's success flag.
			var rr = PelraVioRemote.GetPelraVioManageRestRequest();
			rr.AddParameter("password_old", oldPwd);
			rr.AddParameter("password", newPwd);
			rr.AddUrlSegment("member_id", mid);
			var result = rr.PUT<bool>("/member/{member_id}");
			// Success is normalised to data = true whatever the response body held; a failure with
			// an empty message gets a default text, otherwise the server text is kept.
			if (result.success)
			{
				result = Result<bool>.CreateSuccessResult(true);
			}
			else
			{
				if (string.IsNullOrEmpty(result.msg))
				{
					result = Result<bool>.CreateFailedResult("修改密码失败");
				}
				else
				{
					result = Result<bool>.CreateFailedResult(result.msg);
				}
			}
			return result;
		}
		#endregion

		#region 照片

		/// <summary>
		/// 根据id获取照片信息
		/// </summary>
		/// <param name="id">照片id</param>
		/// <returns>照片信息的远程模型</returns>
		public IResult<MPhoto> PhotoGetByID(string id)
		{
			// Photo CRUD below delegates to the generic helpers, passing PhotoGetModel and
			// PhotoLoadEntity as the mappers along with a fixed failure message.
			return _GetById<MPhoto, DbPhoto>(id, PhotoGetModel, "获取照片失败");
		}

		/// <summary>
		/// 获取所有照片
		/// </summary>
		/// <param name="pager">分页信息类</param>
		/// <returns>所有照片数据</returns>
		public IResult<MPhoto[]> PhotoGetAll(APager pager = null)
		{
			return _GetAll<MPhoto, DbPhoto>(pager, PhotoGetModel, "获取照片列表失败");
		}

		/// <summary>
		/// 删除照片
		/// </summary>
		/// <param name="id">照片id</param>
		/// <returns>操作是否成功</returns>
		public IResult<bool> PhotoDeleteByID(string id)
		{
			// Deletion goes straight to PelraVioData with no model mapping.
			return PelraVioData.DeleteByID<DbPhoto>(id);
		}

		/// <summary>
		/// 创建新照片
		/// </summary>
		/// <param name="model">照片信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MPhoto> PhotoCreate(MPhoto model)
		{
			return _Create<MPhoto, DbPhoto>(model, PhotoGetModel, PhotoLoadEntity, "创建照片失败");
		}

		/// <summary>
		/// 更新照片信息
		/// </summary>
		/// <param name="id">照片id</param>
		/// <param name="model">照片信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MPhoto> PhotoUpdateByID(string id, MPhoto model)
		{
			return _UpdateByID<MPhoto, DbPhoto>(id, model, PhotoGetModel, PhotoLoadEntity, "修改照片失败");
		}
		/// <summary>
		/// Copies the five stored columns onto a model. PhotoLoadEntity writes back only these same
		/// five, so fields such as video, extension, width and height are not carried through the
		/// table.
		/// </summary>
		internal MPhoto PhotoGetModel(DbPhoto entity, MPhoto model)
		{
			model._id = entity.ID;
			model.md5 = entity.MD5;
			model.member_id = entity.MemberID;
			model.album_id = entity.AlbumID;
			model.file_path = entity.FilePath;
			return model;
		}
		internal MPhoto PhotoGetModel(DbPhoto entity)
		{
			return PhotoGetModel(entity, new MPhoto());
		}
		private void PhotoLoadEntity(DbPhoto entity, MPhoto model)
		{
			// SetEntityID receives the model id; for new photos PhotoAddWithFile has already set
			// _id from GenerateNewId.
			entity.SetEntityID(model._id);
			entity.MD5 = model.md5;
			entity.AlbumID = model.album_id;
			entity.MemberID = model.member_id;
			entity.FilePath = model.file_path;
		}

		#region 增加照片至相册

		/// <summary>
		/// 照片模块---->添加图片文件进相册
		/// </summary>
		/// <param name="originalPath">路径</param>
		/// <param name="memberID">会员id</param>
		/// <param name="albumID">相册id</param>
		public IResult<MPhoto[]> PhotoAddWithFileByAlbumID(string originalPath, string memberID, string albumID = "", bool video = false)
		{
			// Wraps the single path in a one-element array; all four add methods end in
			// PhotoAddWithFile.
			return PhotosAddWithFileByAlbumID(new string[] { originalPath }, memberID, albumID, video);
		}

		/// <summary>
		/// 照片模块---->添加多个照片文件进相册
		/// </summary>
		/// <param name="originalPaths">路径</param>
		/// <param name="memberID">会员id</param>
		/// <param name="albumID">相册id</param>
		public IResult<MPhoto[]> PhotosAddWithFileByAlbumID(string[] originalPaths, string memberID, string albumID = "", bool video = false)
		{
			return PhotoAddWithFile(originalPaths, memberID, albumID, video);
		}

		/// <summary>
		/// 照片模块---->添加图片文件进婚礼
		/// </summary>
		/// <param name="originalPath">路径</param>
		/// <param name="memberID">会员id</param>
		public IResult<MPhoto[]> PhotoAddWithFileByInvitationID(string originalPath, string memberID, bool video = false)
		{
			return PhotosAddWithFileByInvitationID(new string[] { originalPath }, memberID, video);
		}

		/// <summary>
		/// 照片模块---->添加多个照片文件进婚礼
		/// </summary>
		/// <param name="originalPaths">路径</param>
		/// <param name="memberID">会员id</param>
		public IResult<MPhoto[]> PhotosAddWithFileByInvitationID(string[] originalPaths, string memberID, bool video = false)
		{
			// An empty album id means album_id is left unset on each new photo.
			return PhotoAddWithFile(originalPaths, memberID, "", video);
		}

		/// <summary>
		/// 添加照片或动态影像文件
		/// </summary>
		/// <param name="originalPaths">路径</param>
		/// <param name="memberID">会员id</param>
		/// <param name="albumID">相册id</param>
		/// <param name="video">指定是否为视频</param>
		public IResult<MPhoto[]> PhotoAddWithFile(string[] originalPaths, string memberID, string albumID = "", bool video = false)
		{
			// Works in four passes: validate and hash each file, assign ids and dates, produce
			// local files unless the server already has the MD5, then insert the rest in one
			// submit. A problem with one file skips that file rather than failing the call.
			StringBuilder sbResult = new StringBuilder();
			List<MPhoto> mphotos = new List<MPhoto>();
			string originalPath;

			for (int i = 0; i < originalPaths.Length; i++)
			{
				// Null or empty paths are skipped without a message.
				if (!string.IsNullOrEmpty(originalPaths[i]))
				{
					MPhoto mphoto = new MPhoto();
					mphoto.video = video;
					if (!string.IsNullOrEmpty(albumID))
					{
						mphoto.album_id = albumID;
					}
					mphoto.member_id = memberID;

					originalPath = originalPaths[i];

					mphoto.OriginalPath = originalPath;
					// FileInfo.Length needs the file to exist; for a missing file it throws, and
					// this method does not catch that.
					FileInfo fileInfo = new FileInfo(originalPath);
					mphoto.extension = fileInfo.Extension;
					// Images are recognised by extension only and videos by VideoHelper; anything
					// else is rejected with a message.
					if (_CheckImgType(mphoto.extension))
					{
						// The limit is in megabytes and is converted to bytes. With a limit of 10
						// that is 10 * 1024 * 1024 = 10,485,760 bytes: a file of exactly that size
						// passes, and one byte more is rejected.
						if (fileInfo.Length <= (SoftEnv.PhotoFileMaxSize * 1024 * 1024))
						{
						}
						else
						{
							sbResult.AppendLine("照片大小不能大于" + SoftEnv.PhotoFileMaxSize + "MB");
							continue;
						}
					}
					else if (VideoHelper.CheckVideoFile(originalPath))
					{
						if (fileInfo.Length <= (SoftEnv.VideoFileMaxSize * 1024 * 1024))
						{
						}
						else
						{
							sbResult.AppendLine("动态影像大小不能大于" + SoftEnv.VideoFileMaxSize + "MB");
							continue;
						}
						// After the size check the video is probed; if no info comes back, the
						// file is treated as damaged and skipped.
						VideoFile videoFileInfo = VideoHelper.GetVideoFileInfo(originalPath);
						if (videoFileInfo != null)
						{
							// A duration above the limit rejects the file; a duration exactly
							// equal to VideoFileMaxMinute still passes.
							if (!(videoFileInfo.Duration.TotalMinutes > SoftEnv.VideoFileMaxMinute))
							{
							}
							else
							{
								sbResult.AppendLine("动态影像长度大于" + SoftEnv.VideoFileMaxMinute + "分钟，请处理后重新上传。");
								continue;
							}
						}
						else
						{
							sbResult.AppendLine("获取该动态影像信息失败，请检查该动态影像文件是否已损坏");
							continue;
						}
					}
					else
					{
						sbResult.AppendLine("文件格式有误,请添加的照片或者动态影像文件");
						continue;
					}
					// 构建照片MD5
					using (var fileS = File.OpenRead(originalPath))
					{
						// The hash covers the original file's bytes and is used below to ask the
						// server whether it already holds the file.
						mphoto.md5 = SecureHelper.MD5(fileS);
					}
					mphotos.Add(mphoto);
				}
			}
			// All rejection messages are logged together, one per line.
			if (sbResult != null && !string.IsNullOrEmpty(sbResult.ToString()))
			{
				SoftEnv.Logger.Error(sbResult.ToString());
			}

			// If every path was rejected or empty, the collected messages become the failure text.
			if (mphotos.Count <= 0)
			{
				return Result<MPhoto[]>.CreateFailedResult("新增信息失败：" + sbResult.ToString());
			}//生成照片信息
			else
			{
				for (int i = 0; i < mphotos.Count; i++)
				{
					// Ids and timestamps go only to files that passed validation; date and
					// ClientCreateDate come from two separate DateTime.Now reads, so they can
					// differ slightly.
					mphotos[i]._id = PelraVioData.GenerateNewId();
					mphotos[i].date = DateTime.Now;
					mphotos[i].ClientCreateDate = DateTime.Now;
				}
			}

			//生成缩略图
			string errInfo = "";

			List<MPhoto> mphotosT = new List<MPhoto>();

			for (int i = 0; i < mphotos.Count; i++)
			{
				var rr = PelraVioRemote.GetPelraVioManageRestRequest();
				// The query is a JSON filter on md5 built by string concatenation.
				rr.AddParameter("query", "{\"md5\":\"" + mphotos[i].md5 + "\"}");
				var ff = rr.GET<MFile[]>("/file");
				// A file the server already holds is kept without producing a local image or
				// video, so file_path is not assigned for it here.
				if (ff.success && ff.data != null && ff.data.Length > 0)
				{
					mphotosT.Add(mphotos[i]);
					continue;
				}
				if (_CheckImgType(mphotos[i].extension))
				{
					// The image output path is built from the original file name, the creation
					// time and the extension.
					mphotos[i].file_path = SoftEnv.GetPicturePath(Path.GetFileNameWithoutExtension(mphotos[i].OriginalPath), "", mphotos[i].ClientCreateDate, mphotos[i].extension);
					try
					{
						// Called with a 2048 by 2048 bound and the target path; the returned image
						// is only disposed.
						using (var image = ImageHelper.ThumbnailAndRotateImage(mphotos[i].OriginalPath, 2048, 2048, mphotos[i].file_path))
						{ }
					}
					catch (Exception ex)
					{
						SoftEnv.Logger.Fatal("旋转图片发生错误", ex);
						// errInfo keeps only the latest failure message, so after several failures
						// only the last is reported.
						errInfo = "旋转图片发生错误";
						continue;
					}
				}
				else if (VideoHelper.CheckVideoFile(mphotos[i].OriginalPath))
				{
					// Video output is always an .mp4 whose path is derived from the new photo id.
					mphotos[i].file_path = SoftEnv.GetPictureOriginalPath(mphotos[i]._id, mphotos[i].ClientCreateDate, ".mp4");
					try
					{
						var f = VideoHelper.HandleVideoFile(mphotos[i].OriginalPath, mphotos[i].file_path);
						// Width and height are taken from the processed video only when its info
						// was gathered; otherwise the file is skipped.
						if (f != null && f.infoGathered)
						{
							mphotos[i].width = f.Width;
							mphotos[i].height = f.Height;
						}
						else
						{
							errInfo = "处理动态影像失败，请验证动态影像文件未损坏";
							continue;
						}
					}
					catch (Exception ex)
					{
						SoftEnv.Logger.Fatal("处理动态影像失败", ex);
						errInfo = "处理动态影像失败，请验证动态影像文件未损坏";
						continue;
					}
				}
				mphotosT.Add(mphotos[i]);
			}
			// The list is empty here only when every validated file failed processing, so errInfo
			// holds the last error.
			if (mphotosT.Count <= 0)
			{
				return Result<MPhoto[]>.CreateFailedResult(errInfo);
			}
			// The Select is lazy: the entities are built when InsertAllOnSubmit enumerates it.
			var insert = mphotosT.Select(m =>
			{
				var entity = new DbPhoto();
				PhotoLoadEntity(entity, m);
				return entity;
			});

			try
			{
				// All rows go in one submit, so a database failure stores none of them and the
				// whole call fails, although image and video files may already have been written.
				using (var dbTransaction = CreateDB())
				{
					dbTransaction.DbPhoto.InsertAllOnSubmit(insert);
					dbTransaction.SubmitChanges();
				}
			}
			catch (Exception e)
			{
				SoftEnv.Logger.Fatal("保存图片至数据库失败", e);
				return Result<MPhoto[]>.CreateFailedResult("保存照片失败" + e.Message);
			}

			return Result<MPhoto[]>.CreateSuccessResult(mphotosT.ToArray());
		}
		/// <summary>
		/// Stores a server photo locally only if no row has its id; an existing row is left
		/// untouched. A new row is marked Normal and upload_completed, so it is recorded as already
		/// uploaded.
		/// </summary>
		public IResult<bool> SaveServerAlbum(string memberID, string albumID, MPhoto photo)
		{

			using (var shopDb = PelraVioData.CreateDB())
			{
				// Loads the whole photo table into memory and searches it there.
				DbPhoto[] albumArr = shopDb.DbPhoto.ToArray<DbPhoto>();
				DbPhoto lpT = albumArr.Where(p => p.ID == photo._id).SingleOrDefault();
				if (lpT == null)
				{
					lpT = new DbPhoto();
					lpT.ID = photo._id;
					lpT.AlbumID = photo.album_id;
					lpT.MemberID = photo.member_id;
					lpT.FilePath = photo.file_path;
					lpT.MD5 = photo.md5;
					lpT._DataStatus = DataStatus.Normal;
					lpT._SyncStatus = SyncStatus.upload_completed;
					shopDb.DbPhoto.InsertOnSubmit(lpT);
				}
				shopDb.SubmitChanges(false);
			}
			return Result<bool>.CreateSuccessResult(true);
		}
		/// <summary>
		/// 检查上传的文件是否图片
		/// </summary>
		/// <param name="ext">文件扩展名</param>
		private bool _CheckImgType(string ext)
		{
			// Accepts jpg, jpeg and png in any case, with leading dots trimmed: ".JPG" becomes
			// "jpg" and matches, while "" or ".gif" do not.
			var imageExts = new string[] { "jpg", "jpeg", "png" };
			return imageExts.Contains(ext.Trim('.').ToLower());
		}
		#endregion

		#region 照片数据监听
		/// <summary>
		/// Wraps the caller's callback so that each PelraVioData change to a DbPhoto is converted
		/// by PhotoGetModel before the callback runs.
		/// </summary>
		public void RegisterPhotoChangedHandler(Action<DataStatus, SyncStatus, MPhoto> PhotoChanged)
		{
			RegisterChangedHandler<DbPhoto, MPhoto>(PhotoChanged, PhotoGetModel);
		}

		public void UnRegisterPhotoChangedHandler(Action<DataStatus, SyncStatus, MPhoto> PhotoChanged)
		{
			UnRegisterChangedHandler<DbPhoto, MPhoto>(PhotoChanged);
		}
		#endregion

		#endregion


		#region 软件控制

		public event ConnectedChangedHandler ConnectedChanged;

		/// <summary>
		/// 监听远程推送
		/// </summary>
		public void SoftBeginListenRemotePush()
		{
		}

		/// <summary>
		/// 检查数据库
		/// </summary>
		public void SoftEnsureDatabase()
		{
			try
			{
				PelraVioData dbTransaction = CreateDB();
				dbTransaction.EnsureDatabase();
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// 检查更新
		/// </summary>
		public void SoftCheckUpgrade()
		{
		}

		/// <summary>
		/// 初始化结束后，启动上传服务
		/// </summary>
		public void StartUploadDirtyData()
		{
			// These three are pass-throughs to PelraVioSync; the login paths call ResetDirtyData
			// before StartUploadDirtyData.
			PelraVioSync.StartUploadDirtyData();
		}
		/// <summary>
		/// 初始化
		/// </summary>
		public void ResetDirtyData()
		{
			PelraVioSync.ResetDirtyData();
		}
		/// <summary>
		/// 关闭数据上传远程服务
		/// </summary>
		public void SoftStopRemoteSync()
		{
			PelraVioSync.StopUploadDirtyData();
		}
		/// <summary>
		/// 保存配置信息
		/// </summary>
		/// <param name="key">配置信息的KEY值</param>
		/// <param name="value">配置信息VALUE值</param>
		public void SaveConfig(string key, object value)
		{
			PelraVioData.SaveConfig(key, value);
		}

		/// <summary>
		/// 获取配置值
		/// </summary>
		/// <typeparam name="T">配置信息的类型</typeparam>
		/// <param name="key">配置信息的KEY值</param>
		/// <returns>配置信息的值</returns>
		public T GetConfigValue<T>(string key)
		{
			return PelraVioData.GetConfigValue<T>(key);
		}

		/// <summary>
		/// 加载配置
		/// </summary>
		public void LoadConfig()
		{
			// Fixed values. LogoPath and AppIconPath are the files MemberChangeLogo and
			// MemberChangeAPPIcon write to, relative to SoftEnv.BaseDirectory.
			SoftEnv.ShopNo = "10";
			SoftEnv.LogoPath = "logo.png";
			SoftEnv.AppIconPath = "icon.png";
		}
		#endregion

		#region 相册

		/// <summary>
		/// 根据id获取相册信息
		/// </summary>
		/// <param name="id">相册id</param>
		/// <returns>相册信息的远程模型</returns>
		public IResult<MAlbum> AlbumGetByID(string id)
		{
			return _GetById<MAlbum, DbAlbum>(id, AlbumGetModel, "获取相册失败");
		}

		/// <summary>
		/// 获取所有相册
		/// </summary>
		/// <param name="pager">分页信息类</param>
		/// <returns>所有相册数据</returns>
		public IResult<MAlbum[]> AlbumGetAll(APager pager = null)
		{
			return _GetAll<MAlbum, DbAlbum>(pager, AlbumGetModel, "获取相册列表失败");
		}

		/// <summary>
		/// 删除相册
		/// </summary>
		/// <param name="id">相册id</param>
		/// <returns>操作是否成功</returns>
		public IResult<bool> AlbumDeleteByID(string id)
		{
			return PelraVioData.DeleteByID<DbAlbum>(id);
		}

		/// <summary>
		/// 创建新相册
		/// </summary>
		/// <param name="model">相册信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MAlbum> AlbumCreate(MAlbum model)
		{
			return _Create<MAlbum, DbAlbum>(model, AlbumGetModel, AlbumLoadEntity, "创建相册失败");
		}

		/// <summary>
		/// 更新相册信息
		/// </summary>
		/// <param name="id">相册id</param>
		/// <param name="model">相册信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MAlbum> AlbumUpdateByID(string id, MAlbum model)
		{
			return _UpdateByID<MAlbum, DbAlbum>(id, model, AlbumGetModel, AlbumLoadEntity, "修改相册失败");
		}

		/// <summary>
		/// 获取会员的所有相册
		/// </summary>
		/// <param name="memberID">会员id</param>
		/// <param name="pager">分页信息类</param>
		public IResult<MAlbum[]> AlbumGetAllByMemberID(string memberID, APager pager = null)
		{
			// The filter applies both to the total count and to the paged rows, so total counts
			// only this member's albums.
			return _GetAll<MAlbum, DbAlbum>(entity =>
				entity.Where(p => p.MemberID == memberID), pager, AlbumGetModel, "获取相册列表失败");
		}

		/// <summary>
		/// 按是否自动生成获取所有相册
		/// </summary>
		/// <param name="IsAutoBuild">是否自动生成</param>
		/// <param name="pager">分页信息类</param>
		public IResult<MAlbum[]> AlbumGetAllByIsAutoBuild(bool IsAutoBuild, APager pager = null)
		{
			// Filters on the stored flag before paging, so total reflects the filtered set.
			return _GetAll<MAlbum, DbAlbum>(entity =>
				entity.Where(p => p.IsAutoBuild == IsAutoBuild), pager, AlbumGetModel, "获取相册列表失败");
		}

		/// <summary>
		/// Inserts server albums that have no local row and are not marked "destroy"; rows already
		/// present are left as they are, whatever the incoming status. Only the first member's id
		/// is stored as MemberID, and logo and music are kept as JSON text.
		/// </summary>
		public IResult<bool> SaveServerAlbum(string memberID, MAlbum[] mAlbums)
		{
			using (var shopDb = PelraVioData.CreateDB())
			{
				// As with photos, the whole album table is read once and each incoming album is
				// looked up in memory.
				DbAlbum[] albumArr = shopDb.DbAlbum.ToArray<DbAlbum>();
				foreach (MAlbum album in mAlbums)
				{
					DbAlbum lpT = albumArr.Where(p => p.ID == album._id).SingleOrDefault();
					if (lpT == null && album.status != "destroy")
					{
						lpT = new DbAlbum();
						lpT.ID = album._id;
						lpT.Title = album.title;
						lpT.Description = album.description;
						lpT.FilePath = album.file_path;
						if (album.logo != null)
						{
							lpT.Logo = JsonHelper.Serialize(album.logo);
						}
						if (album.member != null && album.member.Length > 0)
						{
							lpT.MemberID = album.member[0]._id;
						}
						if (album.music != null)
						{
							lpT.Music = JsonHelper.Serialize(album.music);
						}
						lpT.IsAutoBuild = album.IsAutoBuild;
						lpT._DataStatus = DataStatus.Normal;
						lpT._SyncStatus = SyncStatus.upload_completed;
						shopDb.DbAlbum.InsertOnSubmit(lpT);
					}
				}
				// One submit covers every insert from the loop.
				shopDb.SubmitChanges(false);
			}
			return Result<bool>.CreateSuccessResult(true);
		}


		/// <summary>
		/// 创建新相册
		/// </summary>
		/// <param name="avator">相册icon图标文件</param>
		/// <param name="model">相册信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MAlbum> AlbumCreateWithAvator(MAlbum model, Image avator)
		{
			// Uses the post-load hook of _Create, so entity.ID is final when the icon path is
			// built from it.
			return _Create<MAlbum, DbAlbum>(model, AlbumGetModel, AlbumLoadEntity, "创建相册失败", entity =>
			{
				// The image is disposed when the hook ends, so callers must not use it afterwards;
				// using accepts null, which the branch below handles.
				using (avator)
				{
					if (avator != null)
					{
						// Any existing file at the target is deleted first. Delete or save
						// failures are logged and the insert goes on, with FilePath set to this
						// path either way.
						string filePath = SoftEnv.GetIconPathByCID(entity.ID, entity.ID);

						if (System.IO.File.Exists(filePath))
						{
							try
							{
								System.IO.File.Delete(filePath);
							}
							catch (Exception ex)
							{
								SoftEnv.Logger.Error("删除原始图标文件错误：" + ex.Message);
							}
						}
						try
						{
							avator.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);
						}
						catch (Exception ex)
						{
							SoftEnv.Logger.Error("图标文件保存错误：" + ex.Message);
						}
						entity.FilePath = filePath;
					}
					else
					{
						SoftEnv.Logger.Error("相册图标为空！");
					}
				}
			});
		}
		internal MAlbum AlbumGetModel(DbAlbum entity, MAlbum model)
		{
			model._id = entity.ID;
			// JSON columns are parsed only when non-empty, so a missing logo, music or member list
			// leaves that field as new MAlbum() left it.
			if (!string.IsNullOrEmpty(entity.Logo))
			{
				model.logo = JsonHelper.Deserialize<MJsonModel>(entity.Logo);
			}
			if (!string.IsNullOrEmpty(entity.Music))
			{
				model.music = JsonHelper.Deserialize<MJsonModel>(entity.Music);
			}
			if (!string.IsNullOrEmpty(entity.Member))
			{
				model.member = JsonHelper.Deserialize<MJsonModel[]>(entity.Member);
			}
			model.file_path = entity.FilePath;
			model.title = entity.Title;
			model.description = entity.Description;
			model.PhotoStatus = entity.PhotoStatus;
			model.SyncStatus = entity._SyncStatus;
			// A null IsAutoBuild column reads as false.
			model.IsAutoBuild = entity.IsAutoBuild.HasValue && entity.IsAutoBuild.Value;
			return model;
		}
		internal MAlbum AlbumGetModel(DbAlbum entity)
		{
			return AlbumGetModel(entity, new MAlbum());
		}
		private void AlbumLoadEntity(DbAlbum entity, MAlbum model)
		{
			entity.SetEntityID(model._id);
			// Logo, music and member JSON are written only when the model has them, so an update
			// that leaves these null keeps the stored values. The other fields are always
			// overwritten, even with null.
			if (model.logo != null)
			{
				entity.Logo = JsonHelper.Serialize(model.logo);
			}
			if (model.music != null)
			{
				entity.Music = JsonHelper.Serialize(model.music);
			}
			if (model.member != null && model.member.Length > 0)
			{
				entity.Member = JsonHelper.Serialize(model.member);
			}
			entity.FilePath = model.file_path;
			entity.Title = model.title;
			entity.Description = model.description;
			entity.IsAutoBuild = model.IsAutoBuild;
		}
		#endregion
		#region 相册数据监听相关
		/// <summary>
		/// This overload passes the album's PhotoStatus string as the first argument, not its data
		/// and sync status.
		/// </summary>
		public void RegisterAlbumChangedHandler(Action<String, MAlbum> AlbumChanged)
		{
			RegisterChangedHandler<DbAlbum, MAlbum>(AlbumChanged, AlbumGetModel);
		}

		public void UnRegisterAlbumChangedHandler(Action<string, MAlbum> AlbumChanged)
		{
			UnRegisterChangedHandler<DbPhoto, MAlbum>(AlbumChanged);
		}
		#endregion



		#region Private
		/// <summary>
		/// Maps each caller's callback to the wrapper actually subscribed on
		/// PelraVioData.DataChanged, so unregistering removes that same wrapper instance. The map
		/// is static and shared by all ShopDAL instances. Delegates compare by target and method,
		/// so a new delegate for the same method finds the existing entry.
		/// </summary>
		private static Dictionary<Delegate, PelraVioData.DataChangedHandler> _RegisteredEvents = new Dictionary<Delegate, PelraVioData.DataChangedHandler>();

		private static void RegisterChangedHandler<TEntity, TModel>(Action<String, MAlbum> modelChanged, Func<DbAlbum, MAlbum> getModel)
			where TEntity : class, IResourceEntity
		{
			PelraVioData.DataChangedHandler eventHandler;
			// A callback already in the map reuses its wrapper, and that wrapper is still added to
			// DataChanged again; one unregister then removes a single subscription together with
			// the map entry.
			if (!_RegisteredEvents.TryGetValue(modelChanged, out eventHandler))
			{
				eventHandler = (entity, dirtyData) =>
				{
					// Changes to anything other than a DbAlbum are ignored by this wrapper.
					var model = entity as DbAlbum;
					if (modelChanged != null && model != null)
					{
						modelChanged(model.PhotoStatus, getModel(model));
					}
				};
				_RegisteredEvents.Add(modelChanged, eventHandler);
			}
			PelraVioData.DataChanged += eventHandler;
		}

		private static void UnRegisterChangedHandler<TEntity, TModel>(Action<String, TModel> modelChanged)
		{
			PelraVioData.DataChangedHandler eventHandler;
			// Callbacks that were never registered are ignored.
			if (_RegisteredEvents.TryGetValue(modelChanged, out eventHandler))
			{
				PelraVioData.DataChanged -= eventHandler;
				_RegisteredEvents.Remove(modelChanged);
			}
		}

		private static void RegisterChangedHandler<TEntity, TModel>(Action<DataStatus, SyncStatus, TModel> modelChanged, Func<TEntity, TModel> getModel)
			where TEntity : class, IResourceEntity
		{
			PelraVioData.DataChangedHandler eventHandler;
			if (!_RegisteredEvents.TryGetValue(modelChanged, out eventHandler))
			{
				eventHandler = (entity, dirtyData) =>
				{
					// The cast filters events: changes to entities of other types give null, and
					// the callback does not run.
					var model = entity as TEntity;
					if (modelChanged != null && model != null)
					{
						modelChanged(model._DataStatus, model._SyncStatus, getModel(model));
					}
				};
				_RegisteredEvents.Add(modelChanged, eventHandler);
			}
			PelraVioData.DataChanged += eventHandler;
		}

		private static void UnRegisterChangedHandler<TEntity, TModel>(Action<DataStatus, SyncStatus, TModel> modelChanged)
		{
			PelraVioData.DataChangedHandler eventHandler;
			if (_RegisteredEvents.TryGetValue(modelChanged, out eventHandler))
			{
				PelraVioData.DataChanged -= eventHandler;
				_RegisteredEvents.Remove(modelChanged);
			}
		}

		private IResult<TModel> _GetById<TModel, TEntity>(string id, Func<TEntity, TModel> getModel, string errorMessage)
			where TEntity : class, IDBEntity
		{
			// Any failure from SelectByID is replaced by the caller's fixed message.
			var result = PelraVioData.SelectByID<TEntity>(id);
			if (result.success)
			{
				return Result<TModel>.CreateSuccessResult(getModel(result.data));
			}
			return Result<TModel>.CreateFailedResult(errorMessage);
		}

		private IResult<TModel[]> _GetAll<TModel, TEntity>(APager pager, Func<TEntity, TModel> getModel, string errorMessage)
			where TEntity : class, IDBEntity
		{
			// No filter; the same as the overload below with func null.
			return _GetAll<TModel, TEntity>(null, pager, getModel, errorMessage);
		}

		private IResult<TModel[]> _GetAll<TModel, TEntity>(Func<IQueryable<TEntity>, IQueryable<TEntity>> func, APager pager, Func<TEntity, TModel> getModel, string errorMessage)
			where TEntity : class, IDBEntity
		{
			try
			{
				// Counts the filtered set without the pager, then fetches the paged rows, so total
				// is the full count. For example, with 45 matching rows and a pager taking 20,
				// data holds those 20 and total is 45.
				int total = PelraVioData.SelectAll<TEntity>(null, func).Count();
				var entities = PelraVioData.SelectAll<TEntity>(pager, func).ToArray();
				var result = Result<TModel[]>.CreateSuccessResult(entities.Select(p => getModel(p)).ToArray());
				result.total = total;
				return result;
			}
			catch
			{
				// Any exception, including one thrown by a mapper, becomes the fixed failure
				// message.
				return Result<TModel[]>.CreateFailedResult(errorMessage);
			}
		}

		/// <summary>
		/// Inserts through PelraVioData.Insert, whose callback fills the new entity from the model
		/// and then runs the optional hook; the inserted entity returned in result.data is mapped
		/// back to a model.
		/// </summary>
		private IResult<TModel> _Create<TModel, TEntity>(TModel model, Func<TEntity, TModel> getModel, Action<TEntity, TModel> loadEntityFunc, string errorMessage, Action<TEntity> func = null)
			where TEntity : class, IDBEntity, new()
		{
			var result = PelraVioData.Insert<TEntity>(entity =>
			{
				// The model is loaded first, so func sees the entity's final ID and what it sets is kept.
				loadEntityFunc(entity, model);
				if (func != null)
				{
					func(entity);
				}
			});
			if (result.success)
			{
				return Result<TModel>.CreateSuccessResult(getModel(result.data));
			}
			return Result<TModel>.CreateFailedResult(errorMessage);
		}

		/// <summary>
		/// Same shape as _Create, but for the existing row found by id; the model fills the entity
		/// and the stored result is mapped back.
		/// </summary>
		private IResult<TModel> _UpdateByID<TModel, TEntity>(string id, TModel model, Func<TEntity, TModel> getModel, Action<TEntity, TModel> loadEntityFunc, string errorMessage)
			where TEntity : class, IDBEntity, new()
		{
			var result = PelraVioData.Update<TEntity>(id, entity =>
			{
				loadEntityFunc(entity, model);
			});
			if (result.success)
			{
				return Result<TModel>.CreateSuccessResult(getModel(result.data));
			}
			return Result<TModel>.CreateFailedResult(errorMessage);
		}
		#endregion
		#endregion

		#region 会员

		/// <summary>
		/// 根据id获取会员信息
		/// </summary>
		/// <param name="id">会员id</param>
		/// <returns>会员信息的远程模型</returns>
		public IResult<MMember> MemberGetByID(string id)
		{
			return _GetById<MMember, DbMember>(id, MemberGetModel, "获取用户失败");
		}

		/// <summary>
		/// 获取所有会员
		/// </summary>
		/// <param name="pager">分页信息类</param>
		/// <returns>所有会员数据</returns>
		public IResult<MMember[]> MemberGetAll(APager pager = null)
		{

			// The ordering is part of the query passed to _GetAll, so paging applies to the sorted
			// list.
			return _GetAll<MMember, DbMember>(entity =>
					  entity.OrderByDescending(p => p.LoginTime), pager, MemberGetModel, "获取用户列表失败");
		}

		/// <summary>
		/// 删除会员
		/// </summary>
		/// <param name="id">会员id</param>
		/// <returns>操作是否成功</returns>
		public IResult<bool> MemberDeleteByID(string id)
		{
			return PelraVioData.DeleteByID<DbMember>(id);
		}

		/// <summary>
		/// 创建会员
		/// </summary>
		/// <param name="model">会员信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MMember> MemberCreate(MMember model)
		{
			return _Create<MMember, DbMember>(model, MemberGetModel, MemberLoadEntity, "创建用户失败");
		}

		/// <summary>
		/// 更新会员信息
		/// </summary>
		/// <param name="id">会员id</param>
		/// <param name="model">会员信息的远程模型</param>
		/// <returns>操作是否成功</returns>
		public IResult<MMember> MemberUpdateByID(string id, MMember model)
		{
			return _UpdateByID<MMember, DbMember>(id, model, MemberGetModel, MemberLoadEntity, "修改用户失败");


		}
		private MMember MemberGetModel(DbMember entity, MMember model)
		{
			model._id = entity.ID;
			model.nickname = entity.Nickname;
			model.username = entity.UserName;
			model.email = entity.Email;
			model.mobile = entity.Mobile;
			model.login_time = entity.LoginTime;
			model.password = entity.Pass;
			// AutoLogin and Remember are nullable in the table. A null in either makes .Value
			// throw InvalidOperationException, which _GetAll turns into its failed result and
			// _GetById lets propagate.
			model.autoLogin = entity.AutoLogin.Value;
			model.remember = entity.Remember.Value;

			return model;
		}
		private MMember MemberGetModel(DbMember entity)
		{
			return MemberGetModel(entity, new MMember());
		}
		/// <summary>
		/// Writes every member field, the password included, so the stored row mirrors the model.
		/// </summary>
		private void MemberLoadEntity(DbMember entity, MMember model)
		{
			entity.SetEntityID(model._id);
			entity.Nickname = model.nickname;
			entity.Email = model.email;
			entity.Mobile = model.mobile;
			entity.UserName = model.username;
			entity.LoginTime = model.login_time;
			entity.Pass = model.password;
			entity.AutoLogin = model.autoLogin;
			entity.Remember = model.remember;

		}

		#region change login image
		/// <summary>
		/// Resizes the chosen image to 60 by 60 and saves it as PNG over the logo file.
		/// </summary>
		public IResult<bool> MemberChangeLogo(string fileName)
		{
			return GetThumbnailImage(SoftEnv.LogoPath, fileName, 60, 60);
		}

		public IResult<bool> MemberChangeAPPIcon(string fileName)
		{
			return GetThumbnailImage(SoftEnv.AppIconPath, fileName, 60, 60);
		}


		/// <summary>
		/// Builds the target as SoftEnv.BaseDirectory followed directly by filePath with no
		/// separator, so BaseDirectory must end with one. The source is scaled to width by height
		/// and saved as PNG, replacing any file already there.
		/// </summary>
		private IResult<Boolean> GetThumbnailImage(string filePath, string fileName, int width, int height)
		{
			//客户端app存储目录
			string savePath = string.Format(@"{0}{1}", SoftEnv.BaseDirectory, filePath);
			try
			{
				using (var tImage = Image.FromFile(fileName))
				{
					using (var result = Mivinex.Drawing.ImageHelper.GetThumbnailImage(tImage, width, height, false))
					{
						result.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);
						// Both images are disposed by the using blocks once the save completes.
						return new Result<bool>() { success = true, data = true };
					}
				}
			}
			catch (Exception ex)
			{
				SoftEnv.Error(ex);
				// The failure result carries no message; the exception is only logged.
				return new Result<bool>() { success = false, data = false };
			}
		}
		#endregion
		#endregion


	}

}
