namespace PelraVio.SDK.Delegates
{
    /// <summary>
    /// 网络连接状态发生变化
    /// </summary>
    public delegate void ConnectedChangedHandler(bool Connected);
}
