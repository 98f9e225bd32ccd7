/*
 * Named process exit codes, with Success as 0.
 */
namespace TorroRen.Models
{
    public enum AppExitCode
    {
        Success = 0,
        Error = 1,
        Cancelled = 2,
        TerminatingExtractionProcess = 3
    }
}
