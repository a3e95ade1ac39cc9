using System.IO;
using System.Linq;
using Mivinex.Net.Restful;
using Mivinex.Security;
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.SDK.Models.Shop;
using PelraVio.Tests.DAL;
using Xunit;

namespace PelraVio.Tests.Main
{
    /// <summary>
    /// The calls 018's screens make on their own (not through a data-layer job the DAL tests
    /// cover), sent as the screens send them.
    /// </summary>
    [Collection("DAL")]
    public class MainJobTests
    {
        private readonly DalServer S;
        public MainJobTests(DalServer s) { S = s; }

        /// <summary>
        /// WPFLogin keeps the login on the local shop record, MainWindow hands the last one to the
        /// next login, and safe quit clears it there.
        /// </summary>
        [Fact]
        public void LastShop_RemembersTheLoginUntilSafeQuit()
        {
            S.NewShop();
            var shop = S.NewShop(password: "secret2", login: false);
            var login = S.Dal.Login(new ALoginShop { email = shop.email, password = "secret2" });
            Assert.True(login.success, login.msg);
            login.data.password = DESEncrypt.Encrypt("secret2");
            login.data.remember = login.data.autoLogin = true;
            Assert.True(S.Dal.UpdateShop(login.data).success);

            var last = S.Dal.ShopGetAll().data[0];
            Assert.Equal(shop._id, last._id);
            Assert.Equal("secret2", DESEncrypt.Decrypt(last.password));
            Assert.True(last.remember && last.autoLogin);

            var record = S.Dal.ShopGetByID(shop._id).data;
            record.autoLogin = record.remember = false;
            Assert.True(S.Dal.UpdateShop(record).success);
            last = S.Dal.ShopGetAll().data[0];
            Assert.Equal(shop._id, last._id);
            Assert.False(last.remember || last.autoLogin);
        }

        /// <summary>UCFriendEditor adds, changes and uploads the logo; UCFriendList deletes.</summary>
        [Fact]
        public void Friends_AddUploadLogoAndDelete()
        {
            S.NewShop();
            var add = S.Rest();
            add.AddParameter("name", "Lens Shop");
            add.AddParameter("address", "1 Road");
            add.AddParameter("tel", "010-12345");
            var created = add.POST<MShopFriend>("/friend");
            Assert.True(created.success, created.msg);

            var logo = S.Rest();
            logo.AddUrlSegment("friend_id", created.data._id);
            logo.AddFile("logoFile", S.Jpeg(200, 200, System.Drawing.Color.Red));
            Assert.True(logo.PUT("/friend/{friend_id}").success);

            var one = S.Rest();
            one.AddUrlSegment("friend_id", created.data._id);
            var got = one.GET<MShopFriend>("/friend/{friend_id}");
            Assert.Equal("1 Road", got.data.address);
            string cached = S.Dir + "logo" + created.data._id;
            Assert.True(new SRestRequest(SoftEnv.ShopClientManageResourceURL).Download(got.data.path, cached));
            Assert.True(new FileInfo(cached).Length > 0);

            var del = S.Rest();
            del.AddUrlSegment("friend_id", created.data._id);
            Assert.True(del.DELETE("/friend/{friend_id}").success);
            var list = S.Rest();
            list.AddParameter("offset", 0);
            list.AddParameter("limit", SoftEnv.PageSize);
            Assert.DoesNotContain(list.GET<MShopFriend[]>("/friend").data, f => f._id == created.data._id);
        }

        /// <summary>WPFEditShopInfo makes the "shop" gallery, uploads a photo and deletes it.</summary>
        [Fact]
        public void ShopGallery_CreateUploadListAndDeletePhotos()
        {
            S.NewShop();
            Assert.Empty(S.Rest().GET<MGallery[]>("/gallery").data);
            var make = S.Rest();
            make.AddParameter("name", "shop");
            var gallery = make.POST<MGallery>("/gallery").data;

            var upload = S.Rest();
            upload.AddFile("file", S.Jpeg(40, 30, System.Drawing.Color.Blue));
            upload.AddUrlSegment("gallery_id", gallery._id);
            upload.AddParameter("width", 40);
            upload.AddParameter("height", 30);
            Assert.True(upload.POST("/gallery/{gallery_id}/photo").success);

            var photos = S.Rest();
            photos.AddUrlSegment("gallery_id", gallery._id);
            var photo = photos.GET<MPhoto[]>("/gallery/{gallery_id}/photo").data.Single();
            Assert.Equal(40, photo.width);

            var del = S.Rest();
            del.AddUrlSegment("gallery_id", gallery._id);
            del.AddUrlSegment("photo_id", photo._id);
            Assert.True(del.DELETE("/gallery/{gallery_id}/photo/{photo_id}").success);
            photos = S.Rest();
            photos.AddUrlSegment("gallery_id", gallery._id);
            Assert.Empty(photos.GET<MPhoto[]>("/gallery/{gallery_id}/photo").data);
        }

        /// <summary>UCAddressEditor saves a map-picked address, changes it; UCAddressList deletes.</summary>
        [Fact]
        public void Addresses_SavePickedPointEditAndDelete()
        {
            S.NewShop();
            var post = S.Rest();
            post.AddParameter("remark", "1 Road");
            post.AddParameter("province", "Beijing");
            post.AddParameter("longitude", 116.4f);
            post.AddParameter("latitude", 39.9f);
            var created = post.POST<MShopAddress>("/address");
            Assert.True(created.success, created.msg);
            Assert.True(created.data.longitude > 116 && created.data.latitude > 39);

            var put = S.Rest();
            put.AddParameter("remark", "2 Road");
            put.AddUrlSegment("address_id", created.data._id);
            Assert.Equal("2 Road", put.PUT<MShopAddress>("/address/{address_id}").data.remark);

            var del = S.Rest();
            del.AddUrlSegment("address_id", created.data._id);
            Assert.True(del.DELETE("/address/{address_id}").success);
            var list = S.Rest();
            list.AddParameter("offset", 0);
            list.AddParameter("limit", SoftEnv.PageSize);
            var left = list.GET<MShopAddress[]>("/address");
            Assert.True(left.success, left.msg);
            Assert.DoesNotContain(left.data, a => a._id == created.data._id);
        }

        /// <summary>UCTagManager adds a tag with its icon, reads it back with the icon's address and hides it.</summary>
        [Fact]
        public void Tags_AddWithIconReadAndHide()
        {
            var shop = S.NewShop();
            var post = S.Rest();
            post.AddParameter("name", "样照");
            post.AddParameter("type", "album");
            post.AddFile("file", S.Jpeg(25, 25, System.Drawing.Color.Green));
            post.AddParameter("hidden", "false");
            post.AddUrlSegment("shop_id", shop._id);
            Assert.True(post.POST("/shop/{shop_id}/tag").success);

            var get = S.Rest();
            get.AddUrlSegment("shop_id", shop._id);
            var tag = get.GET<MTag[]>("/shop/{shop_id}/tag").data.Single();
            Assert.Equal("album", tag.type);
            Assert.False(tag.hidden.Value);
            Assert.True(S.Rest().Download(tag.path, S.Dir + tag.filename + "." + tag.extension));

            var put = S.Rest();
            put.AddParameter("type", "album");
            put.AddParameter("hidden", "true");
            put.AddUrlSegment("tag_id", tag._id);
            Assert.True(put.PUT("/tag/{tag_id}").success);
            get = S.Rest();
            get.AddUrlSegment("shop_id", shop._id);
            Assert.True(get.GET<MTag[]>("/shop/{shop_id}/tag").data.Single().hidden.Value);
        }
    }
}
