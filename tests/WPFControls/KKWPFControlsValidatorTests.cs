/*
 * Checks KKWPFControlsValidator's field checks. Each returns an empty string when the value passes
 * and otherwise a message that names the given field label. CheckRegister chains them so that
 * later checks run only while no message has appeared, and the tests read which label the first
 * failure names.
 */
using System;
using PelraVio.WPFControls._Lib.Validate;
using Xunit;

namespace PelraVio.Tests.WPFControls
{
    public class KKWPFControlsValidatorTests
    {
        // The register form's checks, chained as WPFLogin chains them: the first message wins.
        private static string CheckRegister(string email, string pwd, string confirmPwd, string mobile, string phone)
        {
            // Each step below runs only while msg is still empty, so a bad email hides any
            // password or phone error.
            string msg = KKWPFControlsValidator.CheckRequire(email, "邮箱");
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(email, "邮箱") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(pwd, "密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwd, "密码") : msg;
            // Arguments 12 and 6 bound the password length: 5 and 13 characters fail below, and 7
            // passes.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwd, "密码", 12, 6) : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckConfirmValue(pwd, confirmPwd, "密码", "确认密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(mobile, "手机") : msg;
            // An empty mobile fails only here, when the phone is empty too, because CheckMobile
            // leaves an empty value alone.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAlternative(mobile, phone, "手机", "座机") : msg;
            return msg;
        }

        [Fact]
        public void RegisterForm_PassesGoodInputAndNamesTheFirstBadField()
        {
            Assert.Equal("", CheckRegister("shop@example.com", "abc_123", "abc_123", "13800000000", ""));
            Assert.Equal("", CheckRegister("shop@example.com", "abc_123", "abc_123", "", "010-12345678"));
            Assert.Contains("邮箱", CheckRegister("", "abc_123", "abc_123", "13800000000", ""));
            Assert.Contains("邮箱", CheckRegister("shop.example.com", "abc_123", "abc_123", "13800000000", ""));
            // The space makes CheckPwd fail even though the length, 6, is within bounds.
            Assert.Contains("密码", CheckRegister("shop@example.com", "abc 12", "abc 12", "13800000000", ""));
            Assert.Contains("密码", CheckRegister("shop@example.com", "abc12", "abc12", "13800000000", ""));
            Assert.Contains("密码", CheckRegister("shop@example.com", "abcdefghijklm", "abcdefghijklm", "13800000000", ""));
            Assert.Contains("确认密码", CheckRegister("shop@example.com", "abc_123", "abc_124", "13800000000", ""));
            // Ten digits fail the mobile check.
            Assert.Contains("手机", CheckRegister("shop@example.com", "abc_123", "abc_123", "1380000000", ""));
            // With both numbers empty, the message names the second label.
            Assert.Contains("座机", CheckRegister("shop@example.com", "abc_123", "abc_123", "", ""));
        }

        [Fact]
        public void Require_TakesTextOrAPickedDate_OtherChecksLeaveEmptyToIt()
        {
            // The date overload treats null as missing and any picked date as present.
            Assert.NotEqual("", KKWPFControlsValidator.CheckRequire((DateTime?)null, "日期"));
            Assert.Equal("", KKWPFControlsValidator.CheckRequire((DateTime?)new DateTime(2020, 5, 1), "日期"));
            Assert.NotEqual("", KKWPFControlsValidator.CheckRequire("", "用户名"));
            Assert.Equal("", KKWPFControlsValidator.CheckEmail("", "男方邮箱"));
            Assert.Equal("", KKWPFControlsValidator.CheckIsDate("", "宝贝生日"));
            // An edit form's empty password must still match its confirmation.
            Assert.NotEqual("", KKWPFControlsValidator.CheckConfirmValue("abc_123", "", "密码", "确认密码"));
            // Two empty passwords match, so an edit form may leave both blank.
            Assert.Equal("", KKWPFControlsValidator.CheckConfirmValue("", "", "密码", "确认密码"));
        }

        [Fact]
        public void FieldRules_LengthsNumbersDatesAndTwoFields()
        {
            // Ten characters pass the name length and eleven fail; the title check allows 30 and
            // rejects 31.
            Assert.Equal("", KKWPFControlsValidator.CheckNameLength("一二三四五六七八九十", "姓名"));
            Assert.NotEqual("", KKWPFControlsValidator.CheckNameLength("一二三四五六七八九十一", "姓名"));
            Assert.NotEqual("", KKWPFControlsValidator.CheckAPPName("一二三四五六七八九十一", "应用名称"));
            Assert.Equal("", KKWPFControlsValidator.CheckAPPTitle(new string('相', 30), "应用标题"));
            Assert.NotEqual("", KKWPFControlsValidator.CheckAPPTitle(new string('相', 31), "应用标题"));
            Assert.Equal("", KKWPFControlsValidator.CheckIsNumber("12.5", "价格"));
            // A trailing unit character makes the value not a number.
            Assert.NotEqual("", KKWPFControlsValidator.CheckIsNumber("12元", "价格"));
            Assert.NotEqual("", KKWPFControlsValidator.CheckIsDate("2020-13-01", "开始时间"));
            Assert.Equal("", KKWPFControlsValidator.CheckDateIsLaterThanAnotherOne("2020-05-01", "开始时间", "2020-05-02", "截至日期"));
            // When the start is later than the end, the message names the second label.
            Assert.Contains("截至日期", KKWPFControlsValidator.CheckDateIsLaterThanAnotherOne("2020-05-02", "开始时间", "2020-05-01", "截至日期"));
            Assert.NotEqual("", KKWPFControlsValidator.CheckNotSame("13800000000", "13800000000", "男方手机", "女方手机"));
            // Two empty values do not count as the same.
            Assert.Equal("", KKWPFControlsValidator.CheckNotSame("", "", "男方手机", "女方手机"));
        }
    }
}
