namespace ZenroLia.Framework
{
    /// <summary>
    /// 日志服务接口。
    /// </summary>
    public interface ILogService
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Warn(string message, Exception ex);
        void Error(string message, Exception ex);
    }
}
