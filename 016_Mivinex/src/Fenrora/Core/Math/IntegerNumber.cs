using System;

namespace Fenrora.Core.Math
{
    /// <summary>
    /// Holds one integer written in a given base. The value is computed lazily in base 10 and held
    /// in an int, so it overflows past Int32.
    /// </summary>
    public class IntegerNumber
    {
        private string _OrgionalNumber;

        private int _OrgionalBase;

        private int? _TenBaseValue = null;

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
            for (int i = 0; i < number.Length; i++)
            {
                // Each character is parsed as a single decimal digit, so bases above 10 cannot be
                // read.
                var currentNum = Convert.ToInt32(number[(number.Length - i - 1)].ToString());

                tenBaseNumber += (int)(currentNum * System.Math.Pow(fromBase, i));
            }

            return tenBaseNumber;
        }

        private string CovertFromTenToOtherBase(int number, int toBase)
        {
            string num = "";
            int n1 = number;

            do
            {
                // For a negative number the loop runs once and emits a negative remainder.
                int n2 = n1 % toBase;
                num = n2.ToString() + num;
                n1 = (n1 - n2) / toBase;
            }
            while (n1 > 0);

           return num;
        }

        /// <summary>
        /// Changes num in place and returns the same instance, so the left operand changes too.
        /// </summary>
        public static IntegerNumber operator +(IntegerNumber num, int intNum)
        {
            num.TenBaseValue += intNum;

            return num;
        }

        public static IntegerNumber operator -(IntegerNumber num, int intNum)
        {
            num.TenBaseValue -= intNum;

            return num;
        }
    }
}
