using System;
using PelraVio.SDK.Models.IM;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using PelraVio.SDK;

namespace PelraVio.Chat.HelperClass
{
    /// <summary>
    /// Holds the signed-in IM user for the process in a static field.
    /// </summary>
    public class ChatHelper
    {
        public static MIMUser LoginUser;
        /// <summary>
        /// 登录im服务器获取user
        /// </summary>
        /// <param name="shop"></param>
        /// <returns></returns>
        public static MIMUser LoginIMServer(MShop shop,MAccount account)
        {
            // With no account the shop's own credentials are used, otherwise the staff account's
            // name and password. The login keeps the shop's password DES-encrypted (as every other
            // sender does, it is decrypted first); the account's is kept plain.
            if (account == null)
            {
                return LoginIMServer(email: shop.email, password: Mivinex.Security.DESEncrypt.Decrypt(shop.password), account_name: "", account_password: "");
            }
            else
            {
                return LoginIMServer(email: shop.email, password: "", account_name: account.name, account_password: account.password);
            }
        }

        public static MIMUser LoginIMServer(String email, String password = "",String  account_name="",String account_password="")
        {
            var request = PelraVioRemote.GetShopIMRestRequest();
            request.AddParameter("source.type", "weixiangben");
            request.AddParameter("source.data.email", email);
            // Which fields are sent depends on SoftEnv.IsAccountLogin, not on which arguments were
            // filled, so the flag must match the caller.
            if (PelraVio.SDK.SoftEnv.IsAccountLogin)
            {
                request.AddParameter("source.data.name", account_name);
                request.AddParameter("source.data.password", account_password);
            }
            else
            {
                request.AddParameter("source.data.password", password);
            }
            
            var result = request.POST<MIMUser>("/login");
            if (result.success)
            {
                MIMUser user = result.data;
                // LoginUser is replaced only on success; a failed login returns null and keeps the
                // previous user.
                LoginUser = user;
                return user;
            }
            else
            {
                return null;
            }
        }
    }
}
