/*
 * Holds delegates that produce or cache a typed result, and Done runs only the local producer to
 * get it.
 */
using Mivinex.Resources;

namespace PelraVio.DAL
{
    internal class DataCapturer<TModel>
    {
        internal delegate IResult<T> DataCaptureFunc<T>();
        internal DataCaptureFunc<TModel> LocalCapture { get; set; }
        internal DataCaptureFunc<TModel> RemoteCapture { get; set; }

        internal delegate void DataCacheFunc<T>(IResult<T> result);
        internal DataCacheFunc<TModel> DataCache { get; set; }

        /// <summary>
        /// Returns null when LocalCapture is unset; otherwise returns whatever LocalCapture yields,
        /// without calling RemoteCapture or DataCache.
        /// </summary>
        internal IResult<TModel> Done()
        {
            IResult<TModel> ret = null;

            if (LocalCapture != null)
            {
                ret = LocalCapture();
            }

            return ret;
        }

        internal string UserMessageOnError { get; set; }
    }
}
