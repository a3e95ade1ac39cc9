/*
 * Drives the data layer and the shop's REST server the way the quick-make, customer and movie
 * screens do, with each test making its own customer through the DalServer fixture shared by the
 * "DAL" collection. Photos are JPEG files made by S.Jpeg and added with the PhotoAddWithFile
 * calls, then read back through the data layer or straight from the server routes. Work that
 * finishes in the background, such as the sync build or a photo's upload, is awaited with
 * DalServer.Poll on a condition. ServerAlbum is the common way to read a customer's server album
 * that matches a JSON query.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using PelraVio.Shop.Remote;
using PelraVio.Tests.DAL;
using Xunit;

namespace PelraVio.Tests.APPBuilder
{
    /// <summary>
    /// The data-layer and server calls of 002's screens, made as the screens make them: the
    /// quick-make wizard, the customer page (reorder, delete, icon, movie build) and APPSender.
    /// </summary>
    [Collection("DAL")]
    public class CustomerPageTests
    {
        /// <summary>
        /// xUnit injects this fixture for the "DAL" collection. Tests in one collection do not run
        /// in parallel, so they can share its server and data layer.
        /// </summary>
        private readonly DalServer S;
        public CustomerPageTests(DalServer s) { S = s; }

        // The screens make albums without a template; Mono's JavaScriptSerializer cannot read back
        // the "null" stored for none (.NET reads it as no template), so the tests give one.
        private static readonly MJsonModel Template = new MJsonModel { _id = "t1", name = "classic" };

        /// <summary>The customer's first album on the server, as the page's QR code and APPSender ask for it.</summary>
        private static MAlbum ServerAlbum(string customerId, string query)
        {
            // With limit 1, the album returned is whichever the server lists first, so callers
            // pass a query that rules out the albums they don't want.
            var request = PelraVioRemote.GetShopClientRestRequest();
            request.AddParameter("offset", 0);
            request.AddParameter("limit", 1);
            request.AddParameter("query", query);
            request.AddUrlSegment("customer_id", customerId);
            var albums = request.GET<MAlbum[]>("/customer/{customer_id}/album");
            Assert.True(albums.success, albums.msg);
            // Gives null when nothing matches, so a caller reading .application fails with a
            // NullReferenceException rather than a failed assertion.
            return albums.data.FirstOrDefault();
        }

        [Fact]
        public void QuickMake_TheSyncBuildsTheAppAndTheMovieOnceThePhotosAreUp()
        {
            var shop = S.NewShop();
            string icon = S.Jpeg(512, 512, Color.Orange);
            // is_auto_build is true here, so the polls below wait for the sync to build this
            // customer and then clear that flag.
            var app = S.Dal.CustomerCreateWithAvator(new MCustomer { name = "Quick", type = "art", shop_id = shop._id, is_builded = false, is_auto_build = true }, Image.FromFile(icon));
            Assert.True(app.success, app.msg);
            Assert.True(File.Exists(app.data.file_path));
            Assert.Equal(app.data.file_path, S.Dal.CustomerGetByID(app.data._id).data.file_path);
            // The last argument is false for this app photo and true for the video-album photo at
            // 500, matching the album's video flag.
            Assert.True(S.Dal.PhotoAddWithFile(new[] { S.Jpeg(40, 40, Color.Red) }, app.data._id, "", "", 0, false).success);

            var movie = S.Dal.CustomerCreateWithAvator(new MCustomer { name = "Clip", type = "art", shop_id = shop._id, is_auto_build = false }, Image.FromFile(icon)).data;
            var album = S.Dal.AlbumCreateWithAvator(new RCustomerAlbum { name = "Clip", customer_id = movie._id, video = true, is_auto_build = true, template = Template }, Image.FromFile(icon));
            Assert.True(album.success, album.msg);
            Assert.True(S.Dal.PhotoAddWithFile(new[] { S.Jpeg(40, 40, Color.Blue) }, movie._id, album.data._id, "", 0, true).success);

            // Poll returns the customer once is_auto_build reads false, which the test takes as
            // the build being done. Only then can is_builded and the APP record be checked.
            var built = DalServer.Poll(() => S.Dal.CustomerGetByID(app.data._id).data, c => c.is_auto_build == false);
            Assert.True(built.is_builded);
            Assert.NotNull(S.Dal.APPGetSingleByCustomerID(app.data._id).data);
            Assert.False(DalServer.Poll(() => S.Dal.AlbumGetByID(album.data._id).data, a => a.is_auto_build == false).is_auto_build);
            Assert.NotNull(ServerAlbum(movie._id, "{\"video\":true}").application);
        }

        [Fact]
        public void CustomerPage_ReorderDeleteAndIconAreStored()
        {
            var c = S.Dal.CustomerCreate(new MCustomer { name = "Page", type = "art", shop_id = Guid.NewGuid().ToString("N"), is_builded = true }).data;
            var photos = S.Dal.PhotoAddWithFile(new[] { S.Jpeg(20, 20, Color.Red), S.Jpeg(21, 20, Color.Green), S.Jpeg(22, 20, Color.Blue) }, c._id).data;

            // save_Click: each photo's index becomes its place in the dragged list.
            var order = photos.Reverse().ToArray();
            // For example, photos A, B, C are reversed to C, B, A and given indices 0, 1, 2. The
            // listing must then come back as C, B, A.
            for (int i = 0; i < order.Length; i++)
            {
                order[i].photoIndex = i;
                Assert.True(S.Dal.PhotoUpdateByID(order[i]._id, order[i]).success);
            }
            Assert.Equal(order.Select(p => p._id), S.Dal.PhotoGetAllByCustomerID(c._id, false).data.Select(p => p._id));

            // btDelete_Click
            Assert.True(S.Dal.PhotoDeleteByID(order[0]._id).success);
            // The screen changes the count with its own call after the delete: 3 photos minus 1
            // gives the 2 asserted below.
            S.Dal.UpdatePhotoCount(c._id, -1, true);
            Assert.Equal(order.Skip(1).Select(p => p._id), S.Dal.PhotoGetAllByCustomerID(c._id, false).data.Select(p => p._id));
            Assert.Equal(2, S.Dal.CustomerGetByID(c._id).data.photoCount);

            // UcCustomerSetIcon: the crop as a 512 jpg replaces the icon and asks for a new build.
            var crop = global::Mivinex.Drawing.ImageHelper.GetNewSizedImage(Image.FromFile(S.Jpeg(90, 60, Color.Gray)), 512, 512, ImageFormat.Jpeg);
            // The crop is resized from 90×60 to 512×512, so a stored icon width of 512 shows that
            // the new file replaced the old one.
            var set = S.Dal.CustomerUpdateWithAvator(S.Dal.CustomerGetByID(c._id).data, crop);
            Assert.True(set.success, set.msg);
            var stored = S.Dal.CustomerGetByID(c._id).data;
            Assert.False(stored.is_builded);
            using (var img = Image.FromFile(stored.file_path))
            {
                Assert.Equal(512, img.Width);
            }
        }

        [Fact]
        public void APPSender_TextsTheDownloadLinkOfTheAppAlbum()
        {
            var shop = S.NewShop();
            var c = S.Dal.CustomerCreate(new MCustomer { name = "Solo", type = "art", shop_id = shop._id, mobile = "13600000001" }).data;
            var photos = S.Dal.PhotoAddWithFile(new[] { S.Jpeg(30, 30, Color.Pink) }, c._id).data;
            // The app is built from the customer's single photo, with total = 1.
            Assert.True(S.Dal.APPBulid(new RCustomerAlbum { name = c.name, customer_id = c._id, total = 1 }, photos.Select(p => p._id).ToArray(), false).success);
            // A video album made later, listed first by the server, which the query passes over.
            var video = PelraVioRemote.GetShopClientRestRequest();
            video.AddUrlSegment("customer_id", c._id);
            video.AddParameter("name", "clip");
            video.AddParameter("video", true);
            Assert.True(video.POST<MAlbum>("/customer/{customer_id}/album").success);

            // A built customer's app comes from the local store (UcCustomerSingle.BuildApp); the
            // sender takes the link from the app album on the server.
            var app = S.Dal.APPGetSingleByCustomerID(c._id).data;
            app.album = ServerAlbum(c._id, "{\"video\":{\"$ne\":true}}");
            Assert.True(S.Dal.SendMessage(app, S.Dal.CustomerGetByID(c._id).data).success);

            // Takes the newest SMS sent to the customer's number. Last throws if no SMS was sent
            // to it.
            var sms = PelraVioRemote.GetShopClientRestRequest().GET<MSMS[]>("sms").data.Last(m => m.mobile.Contains("13600000001"));
            // The text must hold the download URL joined with the album application's @private
            // value.
            Assert.Contains(SoftEnv.APPDownloadURL + app.album.application.@private, sms.message);
        }

        [Fact]
        public void MoviePage_BuildsTheVideoAlbumOnceItIsOnTheServer()
        {
            var shop = S.NewShop();
            var c = S.Dal.CustomerCreate(new MCustomer { name = "Movie", type = "art", shop_id = shop._id }).data;
            var album = S.Dal.AlbumCreate(new RCustomerAlbum { name = c.name, customer_id = c._id, video = true, template = Template }).data;
            // Listing with true returns only the video album, and listing photos with false
            // returns none of its photos.
            Assert.Equal(new[] { album._id }, S.Dal.AlbumGetAllByCustomerID(c._id, true, null).data.Select(a => a._id));
            var photo = S.Dal.PhotoAddWithFileByAlbumID(S.Jpeg(30, 20, Color.Cyan), c._id, album._id, 0, true).data.Single();
            Assert.Equal(new[] { photo._id }, S.Dal.PhotoGetAllByCustomerID(c._id, true).data.Select(p => p._id));
            Assert.Empty(S.Dal.PhotoGetAllByCustomerID(c._id, false).data);

            // The movie is built only after the photo's sync status reaches Remote_Success, since
            // the test says the album must be on the server first.
            DalServer.Poll(() => S.Dal.PhotoGetByID(photo._id).data, p => p.SyncStatus == global::Mivinex.Resources.SyncStatus.Remote_Success);
            // This names the existing album by _id only. The test then checks that the server
            // album now has an application.
            var built = S.Dal.MovieBulid(new RCustomerAlbum { _id = album._id, name = c.name, customer_id = c._id }, false);
            Assert.True(built.success, built.msg);
            Assert.NotNull(ServerAlbum(c._id, "{\"video\":true}").application);
        }
    }
}
