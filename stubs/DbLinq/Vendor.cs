// Stand-in for DbLinq's vendor types (DbLinq is not served by any registry here): the SQL
// dialect the DataContext writes its statements in.
namespace DbLinq.Vendor
{
    public interface IVendor
    {
        /// <summary>Quotes a table or column name for the SQL the DataContext writes.</summary>
        string GetSqlFieldSafeName(string name);
    }
}

namespace DbLinq.Sqlite
{
    public class SqliteVendor : DbLinq.Vendor.IVendor
    {
        public string GetSqlFieldSafeName(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
