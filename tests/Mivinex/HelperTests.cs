/*
 * Exercises Mivinex helpers, one xUnit fact per area: JSON serialization and array appends, DES
 * encryption and MD5, text validators, bitmap thumbnails, rotation, cropping and overlays, QR
 * codes, four-argument thread-pool work, Unix-millisecond dates, and an ID builder with
 * arbitrary-base integers. Facts share no state. Each builds its own inputs from Item, the
 * half-red Picture bitmap or the dictionary-backed MemoryConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using Fenrora.Core.Math;
using Mivinex;
using Mivinex.Buliders;
using Mivinex.Configuring;
using Mivinex.DateTimes;
using Mivinex.Drawing;
using Mivinex.Security;
using Mivinex.Serializable;
using Mivinex.Threading;
using Mivinex.Validate;
using Xunit;

namespace PelraVio.Tests.Mivinex
{
    public class HelperTests
    {
        /// <summary>
        /// Lower-case property names, so the serialized keys match the exact text asserted below.
        /// </summary>
        public class Item
        {
            public string name { get; set; }
            public int[] values { get; set; }
        }

        [Fact]
        public void Json_RoundTripsAndAppendsOnlyNewValues()
        {
            string json = new Item { name = "a", values = new[] { 1, 2 } }.Serialize();
            // The expected text has no whitespace and keeps the declared property order, name then
            // values.
            Assert.Equal("{\"name\":\"a\",\"values\":[1,2]}", json);
            Assert.Equal(new[] { 1, 2 }, json.Deserialize<Item>().values);
            // A null array string starts a new one-element array, and the second call appends "y"
            // after "x".
            Assert.Equal("[\"x\",\"y\"]", JsonHelper.AppendValueToJSONArrStr(JsonHelper.AppendValueToJSONArrStr(null, "x"), "y"));
            // Appending a value already in the array leaves the text unchanged.
            Assert.Equal("[\"x\"]", JsonHelper.AppendValueToJSONArrStr("[\"x\"]", "x"));
        }

        [Fact]
        public void Des_DecryptsWhatItEncryptedAndMd5IsHex()
        {
            string secret = DESEncrypt.Encrypt("pass word");
            Assert.NotEqual("pass word", secret);
            Assert.Equal("pass word", DESEncrypt.Decrypt(secret));
            // The same plaintext under a different key must give a different ciphertext.
            Assert.NotEqual(secret, DESEncrypt.Encrypt("pass word", "other key"));
            // The digest is lower-cased first, so the test holds whatever hex case MD5 returns.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SecureHelper.MD5("abc").ToLowerInvariant());
        }

        [Fact]
        public void Validators_AcceptEmptyTextExceptRequire()
        {
            // Only the require rule rejects empty text, and it reports the message given to its
            // constructor.
            Assert.False(new RequireValidator("必填").Validate("").Success);
            Assert.Equal("必填", new RequireValidator("必填").Validate("").Message);
            var rules = new IValidator[]
            {
                new LengthValidator(2, 4), new RangeValidator(1, 9), new MobileValidator(), new PhoneValidator(),
                new ZipCodeValidator(), new UserNameValidator(), new DateValidator(), new CompareValidator(() => "x")
            };
            foreach (var rule in rules)
            {
                // Empty text passes every other rule, so an optional field may be left blank.
                Assert.True(rule.Validate("").Success);
            }
        }

        [Fact]
        public void Validators_CheckTheirRules()
        {
            Assert.False(new LengthValidator(2, 4).Validate("abcde").Success);
            // The upper bound is inclusive: 9 passes, 10 fails, and non-numeric text fails too.
            Assert.True(new RangeValidator(1, 9).Validate("9").Success);
            Assert.False(new RangeValidator(1, 9).Validate("10").Success);
            Assert.False(new RangeValidator(1, 9).Validate("x").Success);
            Assert.True(new MobileValidator().Validate("13800138000").Success);
            Assert.False(new MobileValidator().Validate("23800138000").Success);
            Assert.True(new PhoneValidator().Validate("010-12345678").Success);
            Assert.False(new ZipCodeValidator().Validate("12345").Success);
            Assert.False(new UserNameValidator().Validate("1abcdef").Success);
            Assert.False(new DateValidator().Validate("2014-13-40").Success);
            Assert.False(new CompareValidator(() => "secret").Validate("other").Success);
            // The delegate receives the text and a result object it fills in, so both Success and
            // Message come from it.
            var custom = new CustomValidator((text, result) => { result.Success = text == "ok"; result.Message = "m:" + text; });
            Assert.False(custom.Validate("no").Success);
            Assert.Equal("m:no", custom.Validate("no").Message);
        }

        /// <summary>
        /// Only the left half is painted red and the right half keeps the bitmap's default pixels,
        /// so pixel checks can tell the halves apart.
        /// </summary>
        private static Bitmap Picture(int width, int height)
        {
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            {
                g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
            }
            return bmp;
        }

        [Fact]
        public void Image_ThumbnailRotateAndCrop()
        {
            // Fitting 400x200 into 100x100 keeps the aspect ratio: the scale is 0.25, giving
            // 100x50.
            Assert.Equal(new Size(100, 50), ImageHelper.GetThumbnailImage(Picture(400, 200), 100, 100).Size);
            // An image already smaller than the box is not enlarged.
            Assert.Equal(new Size(40, 20), ImageHelper.GetThumbnailImage(Picture(40, 20), 100, 100).Size);

            // EXIF orientation 6: the camera was turned, so the picture is turned upright.
            // (Mono's GDI+ does not read EXIF tags from a file, so the value is handed in.)
            Image rotated = Picture(400, 200);
            // The image is rotated in place, so its Size swaps from 400x200 to 200x400.
            ImageHelper.RotateImage(rotated, 6);
            Assert.Equal(new Size(200, 400), rotated.Size);
            // After the turn the red left half lies at the top: (100,10) is red and (100,390) is
            // not.
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)rotated).GetPixel(100, 10).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), ((Bitmap)rotated).GetPixel(100, 390).ToArgb());

            // Columns 190..210 straddle the red edge at x 200, so cropped x 5 is red and x 15 is
            // not.
            var cropped = (Bitmap)ImageHelper.CropImage(Picture(400, 200), new DoubleRectangle(190, 10, 20, 30));
            Assert.Equal(new Size(20, 30), cropped.Size);
            Assert.Equal(Color.Red.ToArgb(), cropped.GetPixel(5, 5).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), cropped.GetPixel(15, 5).ToArgb());

            // Overlaid at its fitted 100x50, centred; turned 90 degrees it stands 50x100.
            var overlay = new Bitmap(100, 100);
            ImageHelper.DrawImage(overlay, Picture(400, 200), new Size(100, 100), 0);
            // At 0 degrees the fitted image spans y 25..75 with red on the left, so (25,50) is red
            // and (75,50) is not.
            Assert.Equal(Color.Red.ToArgb(), overlay.GetPixel(25, 50).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), overlay.GetPixel(75, 50).ToArgb());
            overlay = new Bitmap(100, 100);
            ImageHelper.DrawImage(overlay, Picture(400, 200), new Size(100, 100), 90);
            Assert.Equal(Color.Red.ToArgb(), overlay.GetPixel(50, 25).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), overlay.GetPixel(50, 75).ToArgb());
        }

        [Fact]
        public void QRCode_IsASquareBlackAndWhiteImage()
        {
            var code = (Bitmap)BarCodeHelper.CreateQRcode("http://127.0.0.1/app/5f1a2b3c");
            Assert.Equal(code.Width, code.Height);
            Assert.Equal(37 * 3, code.Width); // version 5 has 37 modules a side, 3 pixels each
            Assert.Equal(Color.Black.ToArgb(), code.GetPixel(1, 1).ToArgb()); // finder pattern corner
            // 500 characters is more than this code accepts, so creation must throw.
            Assert.ThrowsAny<Exception>(() => BarCodeHelper.CreateQRcode(new string('a', 500)));
        }

        [Fact]
        public void ThreadPool_RunsTheWorkWithItsArguments()
        {
            var done = new ManualResetEvent(false);
            string got = null;
            // The bool is concatenated as "True", which gives "a1Truez". The event signals that
            // the pool thread has finished.
            ThreadPoolHelper.QueueUserWorkItem<string, int, bool, char>((a, b, c, d) => { got = a + b + c + d; done.Set(); }, "a", 1, true, 'z');
            // WaitOne returns false if the work has not run within five seconds.
            Assert.True(done.WaitOne(5000));
            Assert.Equal("a1Truez", got);
        }

        [Fact]
        public void UnixMilliseconds_RoundTrip()
        {
            long ms = 1400000000123;
            // The milliseconds must survive both the conversion to local time and the conversion
            // back.
            DateTime local = ms.GetLocalDateTimeFromUnixMilliseconds();
            Assert.Equal(ms, DateTimeHelper.GetUnixTimeMilliseconds(local));
            Assert.Equal(123, local.Millisecond);
        }

        private class MemoryConfiguration : Configuration
        {
            /// <summary>
            /// ReadConfiguration uses the dictionary indexer, so reading a name that was never
            /// saved throws KeyNotFoundException.
            /// </summary>
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public override void SaveConfiguration(string name, string value) { Values[name] = value; }
            public override string ReadConfiguration(string name) { return Values[name]; }
        }

        [Fact]
        public void IdBuilder_TakesANewBaseNineSeedAndCountsUp()
        {
            var config = new MemoryConfiguration();
            config.Values["seed"] = "18";
            var builder = new IDBuilder(config, "seed");
            // Seed "18" plus one, counted in base nine, is "20". That new seed is saved, and each
            // call then yields the next ID, 2091 and then 2092.
            Assert.Equal(2091, builder.GetInt32NewID());
            Assert.Equal(2092, builder.GetInt32NewID());
            Assert.Equal("20", config.Values["seed"]);

            config.Values["seed"] = "9";
            // "9" is not a base-nine digit, so the seed cannot be read and building an ID throws.
            Assert.ThrowsAny<Exception>(() => new IDBuilder(config, "seed").GetInt32NewID());

            // Other bases: letter digits both ways, a sign, and a sum that leaves its operand as it was.
            var hex = new IntegerNumber("fF", 16);
            // Digits are accepted in either case: "fF" is 255, and 255 + 1 = 256, which is "100"
            // in base sixteen.
            Assert.Equal("100", (hex + 1).ToString());
            // The sum leaves hex unchanged, and letter digits are printed in lower case.
            Assert.Equal("ff", hex.ToString());
            // A negative value prints with a leading minus: -26 is "-1a".
            Assert.Equal("-1a", new IntegerNumber("0", 16) { TenBaseValue = -26 }.ToString());
        }
    }
}
