/*
 * Checks three services: the SoftEnv config.xml store in the current directory, the SoftEnv log
 * file under the base directory, and URLHelper's query splitting of a callback URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelraVio.SDK;
using Xunit;

namespace PelraVio.Tests.SDK
{
    /// <summary>
    /// These tests change the process-wide current directory, so they share one collection and do
    /// not run alongside each other.
    /// </summary>
    [Collection("CurrentDirectory")]
    public class SoftEnvTests
    {
        [Fact]
        public void ConfigXml_IsCreatedWrittenAndReadBack()
        {
            string old = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try
            {
                // Before the file exists, reading any key gives an empty string.
                Assert.Equal("", SoftEnv.ReadConfigXML("last_login_name"));
                Assert.True(SoftEnv.WriteConfigXML("last_login_name", "shop@example.com"));
                Assert.True(SoftEnv.WriteConfigXML("login_type", "p"));
                // Writing a key again replaces its value, so the read below gives "c", not "p".
                Assert.True(SoftEnv.WriteConfigXML("login_type", "c"));
                Assert.Equal("shop@example.com", SoftEnv.ReadConfigXML("last_login_name"));
                Assert.Equal("c", SoftEnv.ReadConfigXML("login_type"));
                Assert.StartsWith("<config>", File.ReadAllLines(Path.Combine(dir, "config.xml"))[1]);

                // A damaged file is reported, not thrown.
                File.WriteAllText(Path.Combine(dir, "config.xml"), "<config>");
                // A truncated file makes writes return false and reads return an empty string.
                Assert.False(SoftEnv.WriteConfigXML("login_type", "p"));
                Assert.Equal("", SoftEnv.ReadConfigXML("login_type"));
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Logger_WritesToTheConfiguredFile()
        {
            string marker = Guid.NewGuid().ToString("N");
            SoftEnv.Logger.Info(marker);
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "pelravio.log");
            // FileShare.ReadWrite lets this read open the log while another handle still holds it
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains(marker, reader.ReadToEnd());
            }
        }

        [Fact]
        public void UrlToData_SplitsTheCallbackQuery()
        {
            // "%2B" decodes to a plus and "+" decodes to a space, and the #top fragment appears in
            // neither the base nor the values.
            Tuple<string, IEnumerable<KeyValuePair<string, string>>> res = URLHelper.UrlToData("http://127.0.0.1/callback?code=a%2Bb&state=x+y#top");
            Assert.Equal("http://127.0.0.1/callback", res.Item1);
            var pairs = (List<KeyValuePair<string, string>>)res.Item2;
            Assert.Equal("a+b", pairs.Find(p => p.Key == "code").Value);
            Assert.Equal("x y", pairs.Find(p => p.Key == "state").Value);
            // An absent key yields the default pair, whose Value is null.
            Assert.Null(pairs.Find(p => p.Key == "none").Value);
        }
    }
}
