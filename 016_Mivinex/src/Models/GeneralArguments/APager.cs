/*
 * Holds skip and limit, rendered by ToUrlParamString as a fragment such as limit=10&skip=20.
 */
namespace Mivinex.Models.GeneralArguments
{
    public class APager
    {
        public int skip { get; set; }
        public int limit { get; set; }

        public string ToUrlParamString()
        {
            return "limit=" + limit + "&skip=" + skip;
        }



    }
}
