namespace Mivinex.Resources
{
    /// <summary>
    /// A service result as the callers read it; Result and every SRestRequest call return it.
    /// </summary>
    public interface IResult
    {
        bool success { get; set; }

        string msg { get; set; }

        string errmsg { get; set; }

        int total { get; set; }

        bool connect_error { get; set; }

        string content { get; set; }

        object data { get; set; }
    }

    /// <summary>
    /// A service result with a typed data value.
    /// </summary>
    public interface IResult<T> : IResult
    {
        new T data { get; set; }
    }
}
