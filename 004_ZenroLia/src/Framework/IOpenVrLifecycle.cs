namespace ZenroLia.Framework
{
    /// <summary>
    /// OpenVR overlay 相关服务的初始化状态。
    /// </summary>
    public interface IOpenVrLifecycle
    {
        /// <summary>
        /// 覆盖层是否已初始化就绪。
        /// </summary>
        bool IsInitialized { get; }
    }
}
