/*
 * Holds the fixture shared by the data-layer tests. The constructor starts Server.dll under
 * dotnet, waits until it answers, points SoftEnv at it and at a unique temp folder, and then
 * prepares the local database. Test classes reach the ShopDAL through Dal and use the helpers to
 * register and log in shops, send requests as the logged-in shop, wait for asynchronous results
 * and write JPEG files. Dispose stops the remote sync, kills the server process and deletes the
 * temp folder. DalCollection binds the fixture to the "DAL" collection, so xUnit creates it once
 * for all classes in it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.Shop.DAL;
using PelraVio.Shop.Remote;
using Xunit;

namespace PelraVio.Tests.DAL
{
    /// <summary>
    /// Starts the server stand-in once on a free 127.0.0.1 port, points every SoftEnv setting at it
    /// and at a temp folder as 018's App.ConfigSettings does, then ensures the database as
    /// App_Startup does. SoftEnv is static, so every data-layer test is in this one collection.
    /// </summary>
    public sealed class DalServer : IDisposable
    {
        public readonly string Url, Dir;
        public readonly ShopDAL Dal = new ShopDAL();
        private readonly Process _server;
        /// <summary>
        /// Static and incremented with Interlocked, so the addresses NewShop builds differ even
        /// across fixture instances.
        /// </summary>
        private static int _count;

        public DalServer()
        {
            Url = "http://127.0.0.1:" + Mivinex.RestRequestTests.FreePort() + "/";
            // The folder name is unique for each run. It ends with a separator, so file paths are
            // built by plain concatenation.
            Dir = Path.Combine(Path.GetTempPath(), "pelravio-dal-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            // Server.dll is found relative to the directory the test binaries run from.
            string dll = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Server/bin/Debug/Server.dll"));
            _server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + Url + " --data \"" + Dir + "server\" --test-levels true") { UseShellExecute = false });
            // Probes a level endpoint every 200 ms. The exception filter catches WebException only
            // while i < 150, so after about 150 tries (roughly 30 s) the exception escapes and the
            // fixture fails to build.
            for (int i = 0; ; i++)
            {
                try { new WebClient().DownloadString(Url + "shopclient/level/key/up"); break; }
                catch (WebException) when (i < 150) { Thread.Sleep(200); }
            }
            // The directory settings below are relative to BaseDirectory and end with a separator;
            // tests build paths such as BaseDirectory + MusicDirectory + file name.
            SoftEnv.BaseDirectory = Dir + "_Data" + Path.DirectorySeparatorChar;
            string sep = Path.DirectorySeparatorChar.ToString();
            SoftEnv.CustomerDirectory = "Customers" + sep;
            SoftEnv.MusicDirectory = "Music" + sep;
            SoftEnv.ICONDirectory = "ICON" + sep;
            SoftEnv.TEMPDirectory = "TEMP" + sep;
            SoftEnv.PhotoFileMaxSize = 20;
            SoftEnv.VideoFileMaxSize = 1000;
            // The video test goes over this 10-minute limit with an 11-minute clip.
            SoftEnv.VideoFileMaxMinute = 10;
            // The customer-number test expects numbers that begin with "010".
            SoftEnv.ShopNo = "10";
            SoftEnv.DBFile = "lovedata";
            SoftEnv.LogoPath = "logo.png";
            SoftEnv.AppIconPath = "icon.png";
            SoftEnv.ShopClientResourceURL = Url + "shopclient/";
            SoftEnv.WeiShopManageResourceURL = Url + "weishopmanage/";
            SoftEnv.ShopClientManageResourceURL = Url + "shopclientmanage/";
            SoftEnv.PelraVioManageResourceURL = Url + "pelraviomanage/";
            SoftEnv.IMResourceURL = Url + "im/";
            SoftEnv.NewsResourceURL = Url + "news/";
            SoftEnv.APPResourceURL = Url + "app/";
            SoftEnv.APPDownloadURL = Url + "app/";
            // Reuses the port of Url, with a /ws path and the ws scheme.
            SoftEnv.WebSocketURL = "ws://127.0.0.1:" + new Uri(Url).Port + "/ws";
            SoftEnv.Package = SoftEnv.EPackage.sankuayun;
            SoftEnv.SoftCustomerType = SoftEnv.ESoftCustomerType.一体化;
            SoftEnv.Version = new MVersionInfo { name = "PelraVio.Tests", code = "1.0.0.0" };
            SoftEnv.DebugModel = SoftEnv.EDebugModel.Runing;
            SoftEnv.PageSize = 20;
            // Runs last, so the database is created under the BaseDirectory and DBFile set just
            // above.
            Dal.SoftEnsureDatabase();
        }

        /// <summary>Registers a new shop as WPFLogin does and logs it in.</summary>
        public MShop NewShop(string password = "secret1", string package = "sankuayun", string level = null, bool login = true)
        {
            // The counter plus 6 random hex characters makes each email unique, so registration
            // never collides with an earlier shop.
            var reg = Dal.Register(new ARegisterShop
            {
                email = "shop" + Interlocked.Increment(ref _count) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.com",
                password = password, name = "Studio", package = package, level = level,
            });
            Assert.True(reg.success, reg.msg);
            // With login false, a test can call Login itself and check its result.
            if (login)
            {
                var res = Dal.Login(new ALoginShop { email = reg.data.email, password = password });
                Assert.True(res.success, res.msg);
            }
            return reg.data;
        }

        /// <summary>A request with the program's login cookie, for what the screens send themselves.</summary>
        public SRestRequest Rest()
        {
            return PelraVioRemote.GetWeiShopManageRestRequest();
        }

        /// <summary>GET of a record on the server, as the logged-in shop.</summary>
        public static IResult<T> ServerGet<T>(string path)
        {
            return PelraVioRemote.GetShopClientRestRequest().GET<T>(path);
        }

        /// <summary>Polls up to 20 s until the value satisfies ok.</summary>
        public static T Poll<T>(Func<T> get, Func<T, bool> ok)
        {
            // Returns the last value it read even if ok never held within 20 seconds, so callers
            // must assert on the returned value; the wait alone never fails a test.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                T v = get();
                if (ok(v) || watch.Elapsed.TotalSeconds > 20) return v;
                Thread.Sleep(200);
            }
        }

        public string Jpeg(int width, int height, Color color)
        {
            // Each call writes a new randomly named file under Dir, so two calls never return the
            // same path.
            string path = Dir + Guid.NewGuid().ToString("N") + ".jpg";
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        public void Dispose()
        {
            Dal.SoftStopRemoteSync();
            // Kill throws InvalidOperationException when the process has already exited; that case
            // is ignored.
            try { _server.Kill(); _server.WaitForExit(5000); } catch (InvalidOperationException) { }
            // Deleting the folder is best effort: a locked or denied file leaves it in place
            // without failing the run.
            try { Directory.Delete(Dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Classes marked [Collection("DAL")] share the one DalServer and xUnit runs them one after
    /// another.
    /// </summary>
    [CollectionDefinition("DAL")]
    public class DalCollection : ICollectionFixture<DalServer> { }
}
