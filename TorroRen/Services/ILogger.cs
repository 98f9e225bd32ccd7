/*
 * Sink for warnings and errors, each passed as a single string.
 */
namespace TorroRen.Services
{
    public interface ILogger
    {
        void LogWarning(string warning);
        void LogError(string error);
    }
}
