/*
 * Gives data-access subclasses a database handle and left zero-padding of values to a minimum
 * length.
 */
using System;
using PelraVio.Shop.DB;
namespace PelraVio.DAL
{
    public   abstract class  BaseDAL
    {

        protected PelraVio.Shop.DB.PelraVioData CreateDB()
        {

            return PelraVioData.CreateDB();
        }


  protected string EnsureLength(Object value,int len)
{
string lengStr =value.ToString();

// Prepends zeros one at a time: 7 with len 3 gives "007"; longer strings stay unchanged.
for(;lengStr.Length<len;)
{

lengStr="0"+lengStr;


}

return lengStr;
}



    }
}
