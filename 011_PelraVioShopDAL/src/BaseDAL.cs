/*
 * Gives data-access classes a shared way to get a database context and to left-pad values with
 * zeros.
 */
using PelraVio.Shop.DB;

namespace PelraVio.Shop.DAL
{
    public abstract class BaseDAL
    {
        protected PelraVioData CreateDB()
        {
            return PelraVioData.CreateDB();
        }

        protected string EnsureLength(object value, int len)
        {
            string i = value.ToString();
            // Prepends zeros until the length reaches len, so 42 with len 4 gives "0042"; longer
            // strings come back unchanged.
            while (i.Length < len)
            {
                i = "0" + i;
            }
            return i;
        }
    }
}
