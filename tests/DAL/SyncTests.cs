/*
 * Tests how the data layer exchanges records with the server. Local changes are pushed by the
 * background loop that login starts, and the fork pulls records made on the server into the local
 * database. The tests also build an app for a customer, text its link, and store the shop's music.
 * Uploads and forks run asynchronously, so the tests wait with DalServer.Poll and then assert on
 * the value it returns. Each test registers and logs in a new shop through NewShop, so its records
 * carry their own shop id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Mivinex.Resources;
using Mivinex.Serializable;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using PelraVio.SDK.RemoteModels.Customers;
using Xunit;

namespace PelraVio.Tests.DAL
{
    /// <summary>The upload of dirty rows, the fork, building the app and its SMS, and the shop music.</summary>
    [Collection("DAL")]
    public class SyncTests
    {
        private readonly DalServer S;
        public SyncTests(DalServer s) { S = s; }

        [Fact]
        public void DirtyRows_AreUploadedByTheLoopLoginStarts()
        {
            var shop = S.NewShop();
            var c = S.Dal.CustomerCreate(new MCustomer { name = "Upload Me", type = "wedding", shop_id = shop._id }).data;
            // CustomerCreate only writes locally; the customer reaches the server through the
            // upload loop, hence the polling.
            var remote = DalServer.Poll(() => DalServer.ServerGet<RCustomer>("customer/" + c._id), r => r.success);
            Assert.True(remote.success, remote.msg);
            Assert.Equal("Upload Me", remote.data.name);
            // A record still being uploaded refuses a new change ("数据正在同步中"): wait for the loop to finish it.
            DalServer.Poll(() => { using (var db = PelraVio.Shop.DB.PelraVioData.CreateDB()) return db.DbCustomer.Single(p => p.ID == c._id)._SyncStatus; },
                st => st == SyncStatus.Remote_Success);

            c.name = "Uploaded";
            // The update's own result is not asserted; the poll below shows the server received
            // the new name.
            S.Dal.CustomerUpdateByID(c._id, c);
            Assert.Equal("Uploaded", DalServer.Poll(() => DalServer.ServerGet<RCustomer>("customer/" + c._id), r => r.data.name == "Uploaded").data.name);

            var photo = S.Dal.PhotoAddWithFile(new[] { S.Jpeg(40, 30, Color.Green) }, c._id).data.Single();
            // Waits for the local photo to report Remote_Success, which marks its upload as done.
            var synced = DalServer.Poll(() => S.Dal.PhotoGetByID(photo._id).data, p => p.SyncStatus == SyncStatus.Remote_Success);
            Assert.Equal(SyncStatus.Remote_Success, synced.SyncStatus);
            var file = DalServer.ServerGet<RCustomerPhoto>("customer/" + c._id + "/photo/" + photo._id);
            Assert.True(file.success, file.msg);
            // The stored file is the local copy the import wrote.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(photo.FilePath))).Replace("-", "").ToLower(), file.data.md5);
        }

        [Fact]
        public void Fork_PullsServerChangesIntoTheDatabase()
        {
            var shop = S.NewShop();
            // Creates the customer on the server directly, bypassing the local database, so only
            // the fork can bring it in.
            var req = PelraVio.Shop.Remote.PelraVioRemote.GetShopClientRestRequest();
            req.AddParameter("name", "From Server");
            req.AddParameter("type", "baby");
            var posted = req.POST<RCustomer>("customer");
            Assert.True(posted.success, posted.msg);
            // An album made without a template (as the movie wizard makes it) goes up as the upload
            // sends it, and the fork still reads the batch it comes back in.
            var album = new PelraVio.Shop.DB.DbAlbum { Name = "Movie", CustomerID = posted.data._id, Video = true, Template = ((MJsonModel)null).Serialize() };
            // The album gets a newly generated id before RemoteInsert, and the same id later finds
            // it locally.
            album.SetEntityID(PelraVio.Shop.DB.PelraVioData.GenerateNewId());
            var up = album.RemoteInsert(PelraVio.Shop.Remote.PelraVioRemote.GetShopClientRestRequest());
            Assert.True(up.success, up.msg);

            S.Dal.StartRemoteFork();
            // Searching by the customer's id within the shop finds exactly one row once the fork
            // has brought it in.
            var got = DalServer.Poll(() => S.Dal.CustomerFilter(posted.data._id, shop._id, "").data, d => d.Length == 1);
            Assert.Equal("From Server", got.Single().name);
            Assert.Equal("baby", got.Single().type);
            // The album inserted straight on the server arrives in the local database too.
            Assert.Equal("Movie", S.Dal.AlbumGetByID(album.ID).data.name);

            req.AddUrlSegment("id", posted.data._id);
            Assert.True(req.DELETE("customer/{id}").success);
            S.Dal.StartRemoteFork();
            // Deleting on the server and forking again must remove the local row; Assert.Empty on
            // the polled result tells a real removal from a timed-out wait.
            Assert.Empty(DalServer.Poll(() => S.Dal.CustomerFilter(posted.data._id, shop._id, "").data, d => d.Length == 0));
        }

        [Fact]
        public void BuildApp_ThenSendTheSmsToBothMobiles()
        {
            var shop = S.NewShop();
            var c = S.Dal.CustomerCreate(new MCustomer { name = "Couple", type = "wedding", shop_id = shop._id, boy_name = "Tom", girl_name = "Amy", boy_mobile = "13700000001", girl_mobile = "13700000002" }).data;
            var photos = S.Dal.PhotoAddWithFile(new[] { S.Jpeg(30, 30, Color.Yellow) }, c._id).data;

            // Builds the app from the ids of the imported photos. Afterwards the customer is
            // flagged is_builded and the app can be found by customer id.
            var app = S.Dal.APPBulid(new RCustomerAlbum { name = "Wedding", customer_id = c._id, total = 1 }, photos.Select(p => p._id).ToArray(), false);
            Assert.True(app.success, app.msg);
            Assert.False(string.IsNullOrEmpty(app.data._id));
            Assert.Equal(c._id, S.Dal.APPGetSingleByCustomerID(c._id).data.customer_id);
            Assert.True(S.Dal.CustomerGetByID(c._id).data.is_builded);

            // The customer is read again after the build, so the message is sent with the stored
            // record.
            var sent = S.Dal.SendMessage(app.data, S.Dal.CustomerGetByID(c._id).data);
            Assert.True(sent.success, sent.msg);
            var sms = DalServer.ServerGet<MSMS[]>("sms");
            // Messages are matched by the app id they contain, because the server's SMS list also
            // holds messages from other tests.
            var mine = sms.data.Where(m => m.message.Contains(app.data._id)).ToList();
            // The couple's mobiles are gathered and sorted, so the order in which the messages
            // were stored does not matter.
            Assert.Equal(new[] { "13700000001", "13700000002" }, mine.SelectMany(m => m.mobile).OrderBy(m => m));
            Assert.Contains(SoftEnv.APPResourceURL + "app/" + app.data._id, mine[0].message);

            // A baby customer's link goes to the parent.
            var baby = S.Dal.CustomerCreate(new MCustomer { name = "Kid", type = "baby", shop_id = shop._id, parent_mobile = "13700000003" }).data;
            Assert.True(S.Dal.SendMessage(app.data, baby).success);
            Assert.Contains(DalServer.ServerGet<MSMS[]>("sms").data, m => m.message.Contains(app.data._id) && m.mobile.SequenceEqual(new[] { "13700000003" }));
        }

        [Fact]
        public void ShopMusic_IsCheckedUploadedAndKeptPerShop()
        {
            var shop = S.NewShop();
            string mp3 = S.Dir + "song.mp3", wav = S.Dir + "song.wav";
            // A 2048-byte mp3 of zeros is accepted in the checks below, while the .wav file is
            // refused.
            File.WriteAllBytes(mp3, new byte[2048]);
            File.WriteAllBytes(wav, new byte[16]);
            Assert.False(S.Dal.MusicAddWithSaveFile(shop, wav).success);

            var first = S.Dal.MusicAddWithSaveFile(shop, mp3);
            Assert.True(first.success, first.msg);
            // The file is copied into BaseDirectory + MusicDirectory under its own name, and the
            // stored name drops the extension.
            Assert.True(File.Exists(SoftEnv.BaseDirectory + SoftEnv.MusicDirectory + "song.mp3"));
            Assert.Equal("song", S.Dal.ShopMusicGetByShopID(shop._id).data.name);
            Assert.Contains(DalServer.ServerGet<MShopMusic[]>("music").data, m => m.name == "song");

            string other = S.Dir + "tune.mp3";
            File.WriteAllBytes(other, new byte[16]);
            // A second song replaces the first: the name becomes "tune" but the record id stays
            // the same, so the shop keeps one music record.
            Assert.True(S.Dal.MusicAddWithSaveFile(shop, other).success);
            var now = S.Dal.ShopMusicGetByShopID(shop._id).data;
            Assert.Equal("tune", now.name);
            Assert.Equal(first.data._id, now._id);

            // 5 * 1024 * 1024 + 1 = 5242881 bytes is one byte over 5 MiB, and that file is
            // refused.
            File.WriteAllBytes(other, new byte[5 * 1024 * 1024 + 1]);
            Assert.False(S.Dal.MusicAddWithSaveFile(shop, other).success);
        }
    }
}
