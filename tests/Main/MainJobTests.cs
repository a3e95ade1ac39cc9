using Mivinex.Security;
using PelraVio.SDK.Arguments;
using PelraVio.Tests.DAL;
using Xunit;

namespace PelraVio.Tests.Main
{
    /// <summary>018's login memory, through the data-layer calls its screens make.</summary>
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
    }
}
