/*
 * Declares logging at four levels; Warn can, and Error must, carry an exception with the message.
 */
namespace ZenroLia.Framework
{
    /// <summary>
    /// Logging service.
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
