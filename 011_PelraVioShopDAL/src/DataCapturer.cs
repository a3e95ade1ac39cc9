/*
 * Holds delegates for producing and caching a model result, and its Done method runs the local
 * capture delegate and returns that result.
 */
using Mivinex.Resources;

namespace PelraVio.Shop.DAL {
    internal class DataCapturer<TModel> {
        internal delegate IResult<T> DataCaptureFunc<T>();

        internal DataCaptureFunc<TModel> LocalCapture { get; set; }
        internal DataCaptureFunc<TModel> RemoteCapture { get; set; }

        internal delegate void DataCacheFunc<T>(IResult<T> result);
        internal DataCacheFunc<TModel> DataCache { get; set; }

        /// <summary>
        /// Returns null when LocalCapture has not been assigned, so callers must handle a null
        /// result.
        /// </summary>
        internal IResult<TModel> Done() {
            IResult<TModel> result = null;
            if (LocalCapture != null) {
                result = LocalCapture();
            }
            return result;
        }

        internal string UserMessageOnError { get; set; }
    }
}
