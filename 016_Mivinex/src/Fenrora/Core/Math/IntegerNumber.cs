/*
 * Holds an integer written as a digit string in some base and converts it through an int to
 * strings in other bases. The decimal value is parsed on the first read of TenBaseValue and then
 * cached. The + and - operators build new instances that hold only that cached value, so their
 * digit string is never parsed.
 */
using System;

namespace Fenrora.Core.Math
{
    public class IntegerNumber
    {
        private string _OrgionalNumber;

        private int _OrgionalBase;

        /// <summary>
        /// Null until first read or until set; once it has a value, it takes precedence over the
        /// digit string.
        /// </summary>
        private int? _TenBaseValue = null;

        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public IntegerNumber(string orgionalNumber, int orgionalBase)
        {
            _OrgionalNumber = orgionalNumber;
            _OrgionalBase = orgionalBase;
        }

        public int TenBaseValue
        {
            get
            {
                if (!_TenBaseValue.HasValue)
                {
                    _TenBaseValue = ConvertToTenBase(_OrgionalNumber, _OrgionalBase);
                }

                return _TenBaseValue.Value;
            }
            set
            {
                _TenBaseValue = value;
            }
        }

        public string ToString(int toBase)
        {
            return CovertFromTenToOtherBase(TenBaseValue, toBase);
        }

        public override string ToString()
        {
            return CovertFromTenToOtherBase(TenBaseValue, _OrgionalBase);
        }

        private int ConvertToTenBase(string number, int fromBase)
        {
            int tenBaseNumber = 0;
            // Digits are read from the right, each multiplied by the base raised to its position:
            // "21" in base 9 is 1 + 2*9 = 19.
            for (int i = 0; i < number.Length; i++)
            {
                // Each character is read as a hex digit, so "ff" in base 16 reads 255.
                var currentNum = Convert.ToInt32(number[(number.Length - i - 1)].ToString(), 16);

                tenBaseNumber += (int)(currentNum * System.Math.Pow(fromBase, i));
            }

            return tenBaseNumber;
        }

        private string CovertFromTenToOtherBase(int number, int toBase)
        {
            string num = "";
            // The magnitude is converted and a minus sign is prefixed afterwards.
            int n1 = System.Math.Abs(number);

            // The do-while makes zero yield "0"; 19 in base 9 gives remainder 1, then 2, building
            // "21" from the right.
            do
            {
                int n2 = n1 % toBase;
                num = Digits[n2] + num;
                n1 = (n1 - n2) / toBase;
            }
            while (n1 > 0);

           return number < 0 ? "-" + num : num;
        }

        /// <summary>
        /// Returns a new number in the same base; the operand keeps its value.
        /// </summary>
        public static IntegerNumber operator +(IntegerNumber num, int intNum)
        {
            num = new IntegerNumber(null, num._OrgionalBase) { TenBaseValue = num.TenBaseValue + intNum };

            return num;
        }

        public static IntegerNumber operator -(IntegerNumber num, int intNum)
        {
            num = new IntegerNumber(null, num._OrgionalBase) { TenBaseValue = num.TenBaseValue - intNum };

            return num;
        }
    }
}
