/*
 * Exercises the data layer's customer operations against the shared DalServer fixture. Each test
 * gets its own random shop id through the Customer helper, so totals and filters see only that
 * test's rows even though all tests share one database. The tests cover creating, filtering,
 * paging, updating and deleting customers, and the generated customer number. They also cover
 * importing images and video clips as photos, and customer albums. The video test renders its
 * clips by running the ffmpeg executable found on the PATH, so it needs ffmpeg on the machine.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using Mivinex.Models.GeneralArguments;
using Mivinex.Resources;
using PelraVio.SDK.RemoteModels;
using Xunit;

namespace PelraVio.Tests.DAL
{
    /// <summary>Customers, customer numbers, photo import and albums in the local database.</summary>
    [Collection("DAL")]
    public class CustomerTests
    {
        /// <summary>
        /// Injected by xUnit from the DAL collection, so this one DalServer instance is shared with
        /// every other class in that collection.
        /// </summary>
        private readonly DalServer S;
        public CustomerTests(DalServer s) { S = s; }

        /// <summary>
        /// Creates a customer with fixed boy and girl mobile numbers. It fails the test at once
        /// with the DAL message when creation is refused, so later asserts never work on a null
        /// customer.
        /// </summary>
        private MCustomer Customer(string shopId, string name, string type = "wedding")
        {
            var res = S.Dal.CustomerCreate(new MCustomer { name = name, type = type, shop_id = shopId, boy_mobile = "13900000001", girl_mobile = "13900000002" });
            Assert.True(res.success, res.msg);
            return res.data;
        }

        [Fact]
        public void Customers_CreateListFilterUpdateAndSoftDelete()
        {
            // A fresh shop id keeps the counts below free of customers made by other tests.
            string shop = Guid.NewGuid().ToString("N");
            var ann = Customer(shop, "Ann Lee");
            var bob = Customer(shop, "Bob Wu", "baby");
            Assert.Equal(24, ann._id.Length);
            Assert.Equal("Ann Lee", S.Dal.CustomerGetByID(ann._id).data.name);

            // An empty keyword matches every customer of the shop, so Ann and Bob give a total of
            // 2.
            Assert.Equal(2, S.Dal.CustomerFilter("", shop).total);
            Assert.Equal(new[] { bob._id }, S.Dal.CustomerFilter("Bob", shop).data.Select(c => c._id));
            // Bob was created with type "baby", so filtering by the baby type returns only him.
            Assert.Equal(new[] { bob._id }, S.Dal.CustomerFilter("", shop, CUSTOMER_TYPE.BABY).data.Select(c => c._id));
            // With an empty keyword, the third argument "Ann" narrows the result to Ann alone.
            Assert.Equal(new[] { ann._id }, S.Dal.CustomerFilter("", shop, "Ann").data.Select(c => c._id));
            // The helper gives both customers the same girl mobile, so looking up that number
            // finds 2.
            Assert.Equal(2, S.Dal.GetCustomersByMobile("13900000002", shop).total);
            // Skipping 1 of the 2 matching rows with a limit of 5 leaves exactly one.
            Assert.Single(S.Dal.CustomerFilter("", shop, new APager { skip = 1, limit = 5 }).data);

            ann.name = "Ann Wu";
            Assert.True(S.Dal.CustomerUpdateByID(ann._id, ann).success);
            // After the rename both "Ann Wu" and "Bob Wu" contain "Wu", so the total is 2.
            Assert.Equal(2, S.Dal.CustomerFilter("Wu", shop).total);

            Assert.True(S.Dal.CustomerDeleteByID(ann._id).success);
            Assert.Equal(new[] { bob._id }, S.Dal.CustomerFilter("", shop).data.Select(c => c._id));
            // Deleting an id that is already deleted reports failure.
            Assert.False(S.Dal.CustomerDeleteByID(ann._id).success);

            // A context that deletes one customer and later saves a change to another keeps it.
            var cy = Customer(shop, "Cy Ho");
            using (var db = PelraVio.Shop.DB.PelraVioData.CreateDB())
            {
                db.DeleteOnSubmit(db.DbCustomer.Single(p => p.ID == bob._id));
                db.SubmitChanges();
                db.DbCustomer.Single(p => p.ID == cy._id).Name = "Cy Lee";
                db.SubmitChanges();
            }
            // Ann and Bob are both gone, so the shop's only customer is Cy, with the name saved by
            // the second submit.
            Assert.Equal(new[] { "Cy Lee" }, S.Dal.CustomerFilter("", shop).data.Select(c => c.name));
        }

        [Fact]
        public void CustomerGenerateNo_IsShopNoDateAndARunningIndex()
        {
            // The two numbers are taken back to back, so their indexes must be consecutive.
            string first = S.Dal.CustomerGenerateNo(), second = S.Dal.CustomerGenerateNo();
            // The literal "010" followed by today's date as yyyyMMdd makes an 11-character prefix.
            string prefix = "010" + DateTime.Now.ToString("yyyyMMdd");
            Assert.StartsWith(prefix, first);
            // The number is the prefix plus exactly 3 characters of index, for example 005
            // followed by 006 on the next call.
            Assert.Equal(prefix.Length + 3, first.Length);
            Assert.Equal(int.Parse(first.Substring(prefix.Length)) + 1, int.Parse(second.Substring(prefix.Length)));
        }

        [Fact]
        public void Photos_ImportedForACustomer_AreStoredCountedAndNotDuplicated()
        {
            var c = Customer(Guid.NewGuid().ToString("N"), "Photo Customer");
            int marked = 0;
            // Counts only UnSync notifications for this test's customer, so photo events from
            // other customers leave the count alone.
            Action<DataStatus, SyncStatus, MPhoto> changed = (d, sync, p) => { if (p.customer_id == c._id && sync == SyncStatus.UnSync) marked++; };
            // 002 UcCustomerSingle registers its handler twice; it is called once a change.
            S.Dal.RegisterPhotoChangedHandler(changed);
            S.Dal.RegisterPhotoChangedHandler(changed);
            string red = S.Jpeg(64, 48, Color.Red);
            var added = S.Dal.PhotoAddWithFile(new[] { red }, c._id);
            // The handler is removed right after the first import, so the later imports cannot
            // raise marked past 1.
            S.Dal.UnRegisterPhotoChangedHandler(changed);
            Assert.True(added.success, added.msg);
            Assert.Equal(1, marked);
            var photo = added.data.Single();
            Assert.True(File.Exists(photo.FilePath));
            Assert.Equal(64, photo.width);
            Assert.Equal(1, S.Dal.CustomerGetByID(c._id).data.photoCount);

            // Importing the same file again for the same customer is refused, and so is a text
            // file.
            Assert.False(S.Dal.PhotoAddWithFile(new[] { red }, c._id).success);
            string text = S.Dir + "note.txt";
            File.WriteAllText(text, "x");
            Assert.False(S.Dal.PhotoAddWithFile(new[] { text }, c._id).success);

            // A different blue image is accepted and brings the customer's photo count to 2.
            Assert.True(S.Dal.PhotoAddWithFile(new[] { S.Jpeg(32, 32, Color.Blue) }, c._id, startIndex: 1).success);
            Assert.Equal(2, S.Dal.CustomerGetByID(c._id).data.photoCount);
            Assert.Equal(1, marked);
            var list = S.Dal.PhotoGetAllByCustomerID(c._id, false).data;
            // The red photo imported first is still the first entry of the list.
            Assert.Equal(new[] { photo._id }, list.Take(1).Select(p => p._id));
            Assert.Equal(2, list.Length);
            // Passing true instead of false gives an empty list for this customer.
            Assert.Empty(S.Dal.PhotoGetAllByCustomerID(c._id, true).data);
        }

        /// <summary>
        /// Runs ffmpeg on a lavfi test source for the given number of seconds, overwriting the
        /// target (-y) and printing only errors. It returns path once the process has exited.
        /// </summary>
        private static string Clip(string path, string source, int seconds)
        {
            using (var ffmpeg = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg",
                "-y -loglevel error -f lavfi -i " + source + " -t " + seconds + " \"" + path + "\"") { UseShellExecute = false }))
            {
                ffmpeg.WaitForExit();
            }
            return path;
        }

        [Fact]
        public void Videos_AreConvertedAndMeasured_AndTooLongOnesRefused()
        {
            // The ffmpeg of this machine (VideoHelper.FFmpegPath is a setting).
            global::Mivinex.Video.VideoHelper.FFmpegPath = "ffmpeg";
            var c = Customer(Guid.NewGuid().ToString("N"), "Video Customer");
            // A 1-second 64x48 test pattern at 5 fps in a .mov container; importing it with video:
            // true must yield an .mp4 file of the same 64x48 size.
            string mov = Clip(S.Dir + "clip.mov", "testsrc=size=64x48:rate=5", 1);
            var added = S.Dal.PhotoAddWithFile(new[] { mov }, c._id, video: true);
            Assert.True(added.success, added.msg);
            var video = added.data.Single();
            Assert.EndsWith(".mp4", video.FilePath);
            Assert.True(File.Exists(video.FilePath));
            Assert.Equal(64, video.width);
            Assert.Equal(48, video.height);

            // With VideoFileMaxMinute set to 10 by the fixture, the clip lasts (10 + 1) * 60 = 660
            // seconds. A 16x16 black frame at 1 fps keeps that long file small.
            string longer = Clip(S.Dir + "long.mp4", "color=c=black:s=16x16:r=1", (SoftEnv.VideoFileMaxMinute + 1) * 60);
            var refused = S.Dal.PhotoAddWithFile(new[] { longer }, c._id, video: true);
            Assert.False(refused.success);
            // The refusal is recognised by the text its message must contain.
            Assert.Contains("动态影像长度大于", refused.msg);
        }

        [Fact]
        public void Albums_CreateListUpdateAndDelete()
        {
            var c = Customer(Guid.NewGuid().ToString("N"), "Album Customer");
            // With a template: Mono's JavaScriptSerializer cannot read back the "null" that .NET reads as no template.
            var t = new MJsonModel { _id = "t1", name = "classic" };
            var a = S.Dal.AlbumCreate(new RCustomerAlbum { name = "Spring", customer_id = c._id, total = 3, template = t });
            Assert.True(a.success, a.msg);
            Assert.Equal("classic", a.data.template.name);
            // The second album is a video album with is_auto_build set, so it can be told apart in
            // the queries below.
            var v = S.Dal.AlbumCreate(new RCustomerAlbum { name = "Clip", customer_id = c._id, video = true, is_auto_build = true, template = t }).data;

            Assert.Equal(2, S.Dal.AlbumGetAllByCustomerID(c._id).total);
            // The overload with true returns only v, the video album.
            Assert.Equal(new[] { v._id }, S.Dal.AlbumGetAllByCustomerID(c._id, true).data.Select(x => x._id));
            // AlbumGetAllByIsAutoBuild spans all customers, so the check is that v is present and
            // the first album absent, not an exact list.
            Assert.Contains(S.Dal.AlbumGetAllByIsAutoBuild(true).data, x => x._id == v._id);
            Assert.DoesNotContain(S.Dal.AlbumGetAllByIsAutoBuild(true).data, x => x._id == a.data._id);

            a.data.name = "Summer";
            Assert.True(S.Dal.AlbumUpdateByID(a.data._id, a.data).success);
            Assert.Equal("Summer", S.Dal.AlbumGetByID(a.data._id).data.name);
            Assert.True(S.Dal.AlbumDeleteByID(v._id).success);
            // After v is deleted, only the renamed first album remains for the customer.
            Assert.Equal(new[] { a.data._id }, S.Dal.AlbumGetAllByCustomerID(c._id).data.Select(x => x._id));
        }
    }
}
