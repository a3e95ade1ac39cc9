/*
 * Wraps a response payload with success and message fields that are serialized as a data contract.
 * The non-generic Result carries untyped data, and Result<T> carries typed data. The public
 * factory methods of Result<T> all pass through one private Create, which fills success, data and
 * msg; the success and msg fields come from BaseResult.
 */
using System.Runtime.Serialization;

namespace Mivinex.Resources
{
    [DataContract]
    public class Result : BaseResult, IResult
    {
        [DataMember]
        public object data { get; set; }

        /// <summary>
        /// Sets only msg, so success keeps whatever default BaseResult gives it.
        /// </summary>
        public static IResult CreateFailedResult(string msg)
        {
            return new Result
            {
                msg = msg
            };
        }
    }

    [DataContract]
    public class Result<T> : BaseResult, IResult<T>
    {
        [DataMember]
        public T data { get; set; }

        /// <summary>
        /// Gives the untyped IResult view of the same property, and IgnoreDataMember keeps it from
        /// being serialized a second time.
        /// </summary>
        [IgnoreDataMember]
        object IResult.data
        {
            get { return data; }
            // The cast throws InvalidCastException if the value is not a T.
            set { data = (T)value; }
        }

        public static Result<T> CreateSuccessResult(T obj)
        {
            return Create(true, obj);
        }

        public static Result<T> CreateFailedResult(T obj)
        {
            return Create(false, obj);
        }

        public static Result<T> CreateSuccessResult()
        {
            return Create(true);
        }

        public static Result<T> CreateFailedResult()
        {
            return Create(false);
        }

        private static Result<T> Create(bool success)
        {
            return Create(success, default(T), null);
        }

        private static Result<T> Create(bool success, T obj)
        {
            return Create(success, obj, null);
        }

        private static Result<T> Create(bool success, string message)
        {
            return Create(success, default(T), message);
        }

        /// <summary>
        /// Every overload ends here, and any parameter it did not get is passed as default(T) or
        /// null.
        /// </summary>
        private static Result<T> Create(bool success, T obj, string message)
        {
            return new Result<T>
            {
                success = success,
                data = obj,
                msg = message,
            };
        }

        public static Result<T> CreateFailedResult(string message)
        {
            return Create(false, message);
        }
    }
}
