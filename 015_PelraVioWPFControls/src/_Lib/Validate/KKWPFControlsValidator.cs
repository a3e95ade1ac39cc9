using System;
using Mivinex.Validate;

namespace PelraVio.WPFControls._Lib.Validate
{
    /// <summary>
    /// The checks of the suite's edit forms. Each returns "" when the value passes, otherwise the
    /// message to show, built from the field's name. Apart from CheckRequire and CheckAlternative,
    /// an empty value passes: whether it may be empty is CheckRequire's business.
    /// </summary>
    public static class KKWPFControlsValidator
    {
        private const string EmailPattern = @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$";
        private const string PwdPattern = @"^[A-Za-z0-9_]+$";
        private const string NumberPattern = @"^\d+(\.\d+)?$";
        private const int NameMaxLength = 10;
        private const int APPNameMaxLength = 10;
        private const int APPTitleMaxLength = 30;

        /// <summary>
        /// A text, or a value such as the DateTime? of a date picker, that must be given.
        /// </summary>
        public static string CheckRequire(object value, string name)
        {
            return Message(new RequireValidator(name + "不能为空"), value == null ? null : value.ToString());
        }

        public static string CheckEmail(string value, string name)
        {
            return Message(new PatternValidator(EmailPattern, name + "不是有效的邮箱地址"), value);
        }

        public static string CheckMobile(string value, string name)
        {
            return Message(new MobileValidator(name + "不是有效的手机号码"), value);
        }

        public static string CheckPwd(string value, string name)
        {
            return Message(new PatternValidator(PwdPattern, name + "只能由字母、数字和下划线组成"), value);
        }

        public static string CheckLength(string value, string name, int max, int min)
        {
            return Message(new LengthValidator(min, max, name + "长度应为" + min + "到" + max + "位"), value);
        }

        public static string CheckNameLength(string value, string name)
        {
            return Message(new LengthValidator(0, NameMaxLength, name + "不能超过" + NameMaxLength + "个字"), value);
        }

        public static string CheckAPPName(string value, string name)
        {
            return Message(new LengthValidator(0, APPNameMaxLength, name + "不能超过" + APPNameMaxLength + "个字"), value);
        }

        public static string CheckAPPTitle(string value, string name)
        {
            return Message(new LengthValidator(0, APPTitleMaxLength, name + "不能超过" + APPTitleMaxLength + "个字"), value);
        }

        public static string CheckIsDate(string value, string name)
        {
            return Message(new DateValidator(name + "不是有效的日期"), value);
        }

        public static string CheckIsNumber(string value, string name)
        {
            return Message(new PatternValidator(NumberPattern, name + "必须是数字"), value);
        }

        /// <summary>
        /// The end must be later than the start; passes when either does not read as a date.
        /// </summary>
        public static string CheckDateIsLaterThanAnotherOne(string start, string startName, string end, string endName)
        {
            DateTime startDate, endDate;
            if (DateTime.TryParse(start, out startDate) && DateTime.TryParse(end, out endDate) && endDate <= startDate)
            {
                return endName + "必须晚于" + startName;
            }
            return "";
        }

        /// <summary>
        /// At least one of the two must be given.
        /// </summary>
        public static string CheckAlternative(string value, string otherValue, string name, string otherName)
        {
            return string.IsNullOrEmpty(value) && string.IsNullOrEmpty(otherValue) ? name + "和" + otherName + "至少填写一项" : "";
        }

        /// <summary>
        /// The confirmation must be the same as the value, an empty one included.
        /// </summary>
        public static string CheckConfirmValue(string value, string confirmValue, string name, string confirmName)
        {
            return (value ?? "") == (confirmValue ?? "") ? "" : confirmName + "与" + name + "不一致";
        }

        public static string CheckNotSame(string value, string otherValue, string name, string otherName)
        {
            return !string.IsNullOrEmpty(value) && value == otherValue ? name + "与" + otherName + "不能相同" : "";
        }

        private static string Message(IValidator validator, string value)
        {
            ValidResult result = validator.Validate(value);
            return result.Success ? "" : result.Message;
        }
    }
}
