/*
 * Tests the shop-side bootstrap and login paths of the data layer against the shared DalServer. It
 * covers the SQLite tables that database setup creates, the key-value config store, and
 * registration with online, offline and staff-account logins. It also covers password change, the
 * websocket connection and level rules. Login and AccountLogin set static SoftEnv flags that many
 * tests read or preset, so the tests depend on the collection running one test at a time. Several
 * put the flags back at the end so later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.Shop.DB;
using Xunit;

namespace PelraVio.Tests.DAL
{
    /// <summary>Database bootstrap, config, register, login (online, offline, sub-account), password, level rules.</summary>
    [Collection("DAL")]
    public class ShopLoginTests
    {
        private readonly DalServer S;
        public ShopLoginTests(DalServer s) { S = s; }

        [Fact]
        public void EnsureDatabase_CreatesEveryTableOnceAndKeepsData()
        {
            // Opens the database file directly, bypassing the DAL, at the path SoftEnv gives, and
            // reads the table names from sqlite_master.
            using (var c = new SQLiteConnection("data source=" + SoftEnv.BaseDirectory + SoftEnv.DBFile))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                var tables = new List<string>();
                using (var r = cmd.ExecuteReader()) while (r.Read()) tables.Add(r.GetString(0));
                // Except keeps only the expected names missing from the file, so an empty result
                // means each one exists; extra tables are allowed.
                Assert.Empty(new[]
                {
                    "DbsYsConfig", "DbSysDirtyData", "db_customer", "db_app", "db_photo", "db_shop", "db_shop_album",
                    "db_shop_photo", "db_shop_series", "db_shop_activity", "db_album", "db_shop_music",
                }.Except(tables));
            }
            // A value saved before setup runs again must survive, so setup on an existing file
            // keeps its rows.
            S.Dal.SaveConfig("kept", "yes");
            S.Dal.SoftEnsureDatabase();
            Assert.Equal("yes", S.Dal.GetConfigValue<string>("kept"));
        }

        [Fact]
        public void Config_SavesOverwritesAndReadsBack()
        {
            // An unknown key reads back as 0 when asked for as int.
            Assert.Equal(0, S.Dal.GetConfigValue<int>("missing"));
            S.Dal.SaveConfig("count", 5);
            // Saving the same key twice keeps the second value, which reads back both as the int 7
            // and as the string "7".
            S.Dal.SaveConfig("count", 7);
            Assert.Equal(7, S.Dal.GetConfigValue<int>("count"));
            Assert.Equal("7", S.Dal.GetConfigValue<string>("count"));
        }

        [Fact]
        public void RegisterThenLogin_CachesTheShopAndRefusesAWrongPassword()
        {
            // Cleared first, so the final assertion shows that Login set it.
            SoftEnv.HasShopAccess = false;
            var shop = S.NewShop(login: false);
            Assert.NotNull(shop._id);
            Assert.Contains(S.Dal.ShopGetAll().data, p => p.email == shop.email && p._id == shop._id);

            var wrong = S.Dal.Login(new ALoginShop { email = shop.email, password = "nope" });
            Assert.False(wrong.success);
            // A wrong password is a plain refusal, not a connection error.
            Assert.False(wrong.connect_error);

            var ok = S.Dal.Login(new ALoginShop { email = shop.email, password = "secret1" });
            Assert.True(ok.success, ok.msg);
            Assert.Equal(shop._id, ok.data._id);
            // A shop login, as opposed to a staff-account login, leaves IsAccountLogin false.
            Assert.False(SoftEnv.IsAccountLogin);
            Assert.True(SoftEnv.HasShopAccess);
        }

        [Fact]
        public void Login_RefusesAnotherPackageAndPassesItsOwnInAnyCase()
        {
            // Package "A" differs from the package the fixture puts in SoftEnv, so this login is
            // refused with a message containing the checked text.
            var other = S.NewShop(package: "A", login: false);
            var refused = S.Dal.Login(new ALoginShop { email = other.email, password = "secret1" });
            Assert.False(refused.success);
            Assert.Contains("套餐", refused.msg);

            // The upper-case spelling of the fixture's package is accepted, so the comparison
            // ignores case.
            var upper = S.NewShop(package: "SANKUAYUN", login: false);
            Assert.True(S.Dal.Login(new ALoginShop { email = upper.email, password = "secret1" }).success);
        }

        [Fact]
        public void Login_Offline_ChecksTheLocalShop()
        {
            var shop = S.NewShop(login: false);
            string url = SoftEnv.WeiShopManageResourceURL;
            // Points the management URL at a fresh free port with nothing listening, so Login must
            // use the shop stored locally when it was registered.
            SoftEnv.WeiShopManageResourceURL = "http://127.0.0.1:" + Mivinex.RestRequestTests.FreePort() + "/";
            try
            {
                var ok = S.Dal.Login(new ALoginShop { email = shop.email, password = "secret1" });
                Assert.True(ok.success, ok.msg);
                Assert.Equal(shop._id, ok.data._id);
                Assert.False(S.Dal.Login(new ALoginShop { email = shop.email, password = "nope" }).success);

                // Set true first, so the assertion below shows that the offline account login
                // clears it.
                SoftEnv.HasApplicationAccess = true;
                // Offline, a staff login with the shop's own password succeeds and yields the
                // shop, while a wrong password is refused.
                var account = S.Dal.AccountLogin(new ALoginShop { email = shop.email, name = "staff", password = "secret1" });
                Assert.True(account.success, account.msg);
                Assert.Equal(shop._id, account.data.shop._id);
                Assert.False(SoftEnv.HasApplicationAccess);
                Assert.False(S.Dal.AccountLogin(new ALoginShop { email = shop.email, name = "staff", password = "nope" }).success);
            }
            finally
            {
                // Restored even when an assertion fails, because SoftEnv is shared with every
                // later test.
                SoftEnv.WeiShopManageResourceURL = url;
            }
        }

        [Fact]
        public void AccountLogin_SetsTheRoleFlags()
        {
            var shop = S.NewShop();
            // As 018 UCAccountEdit creates a staff account.
            var req = S.Rest();
            req.AddParameter("mobile", "13800000001");
            req.AddParameter("password", "staffpw");
            req.AddArray("role", new[] { "application", "coupon" });
            req.AddParameter("name", "staff");
            Assert.True(req.POST("/account").success);

            // A wrong staff password is refused before the right one is tried.
            Assert.False(S.Dal.AccountLogin(new ALoginShop { email = shop.email, name = "staff", password = "nope" }).success);
            var res = S.Dal.AccountLogin(new ALoginShop { email = shop.email, name = "staff", password = "staffpw" });
            Assert.True(res.success, res.msg);
            Assert.Equal(shop._id, res.data.shop._id);
            // Only the two granted roles turn their flags on; shop and bespeak access stay off.
            Assert.True(SoftEnv.IsAccountLogin);
            Assert.True(SoftEnv.HasApplicationAccess);
            Assert.True(SoftEnv.HasCuoponAccess);
            Assert.False(SoftEnv.HasShopAccess);
            Assert.False(SoftEnv.HasBespeakAccess);
            // Reset so later tests do not run as an account login.
            SoftEnv.IsAccountLogin = false;
        }

        [Fact]
        public void ChangePassword_OnTheServerAndInTheLocalShop()
        {
            var shop = S.NewShop();
            var wrong = S.Dal.ChangePassword("nope", "newpw1", shop._id);
            Assert.False(wrong.success);
            // A wrong old password is refused with this exact message.
            Assert.Equal("原密码错误", wrong.msg);

            Assert.True(S.Dal.ChangePassword("secret1", "newpw1", shop._id).success);
            // A record saved later reaches the server after whatever the change queued for upload.
            var c = S.Dal.CustomerCreate(new MCustomer { name = "after", type = "art", shop_id = shop._id }).data;
            Assert.True(DalServer.Poll(() => DalServer.ServerGet<MCustomer>("customer/" + c._id), r => r.success).success);
            // Once the earlier upload has reached the server, the old password fails and the new
            // one logs in.
            Assert.False(S.Dal.Login(new ALoginShop { email = shop.email, password = "secret1" }).success);
            var again = S.Dal.Login(new ALoginShop { email = shop.email, password = "newpw1" });
            Assert.True(again.success, again.msg);
            // The local shop row stores the MD5 of the new password, so an offline login also uses
            // it.
            using (var db = PelraVioData.CreateDB())
                Assert.Equal(global::Mivinex.SecureHelper.MD5("newpw1"), db.DbShop.Single(p => p.ID == shop._id).Password);
        }

        /// <summary>The websocket MainWindow keeps up after login, and its stop at exit.</summary>
        [Fact]
        public void RemoteConnect_OpensTheWebsocketUntilStopped()
        {
            S.Dal.RemoteConnect();
            try
            {
                // Polling gives the connection up to 20 s to open.
                Assert.True(DalServer.Poll(() => S.Dal.IsRemoteConnected, c => c));
            }
            finally
            {
                S.Dal.StopRemoteConnect();
            }
            // After the stop, polling waits until the connection is reported closed.
            Assert.False(DalServer.Poll(() => S.Dal.IsRemoteConnected, c => !c));
        }

        [Fact]
        public void LevelRules_SetTheOpenFlagsOnlyWhenTheServerHasThem()
        {
            // Cleared first, so only the rules for this test's key can set them.
            SoftEnv.OpenGift = SoftEnv.OpenCoupon = SoftEnv.OpenWeiShop = false;
            string key = "lv" + Guid.NewGuid().ToString("N");
            // The server has no rules for this fresh key yet, so registering with it leaves all
            // three flags off.
            S.NewShop(level: key);
            Assert.False(SoftEnv.OpenGift || SoftEnv.OpenCoupon || SoftEnv.OpenWeiShop);

            var req = S.Rest();
            req.AddUrlSegment("key", key);
            // Stores the rules pc_gift and pc_coupon for the key. The next registration with that
            // key turns on OpenGift and OpenCoupon but not OpenWeiShop, which the rules do not
            // name.
            req.AddJsonString("{\"rules\":[\"pc_gift\",\"pc_coupon\"]}");
            Assert.True(req.PUT("/level/key/{key}").success);
            S.NewShop(level: key);
            Assert.True(SoftEnv.OpenGift);
            Assert.True(SoftEnv.OpenCoupon);
            Assert.False(SoftEnv.OpenWeiShop);
            // Reset so later tests start with these flags off.
            SoftEnv.OpenGift = SoftEnv.OpenCoupon = false;
        }
    }
}
