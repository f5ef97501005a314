using System.Diagnostics;

namespace Veldevik.Scripter.Common
{
    /// <summary>
    /// Receives the life cycle and output of the process run by <see cref="ProcessRunnerWithNotification"/>.
    /// </summary>
    public interface IProcessRunnerNotification
    {
        void OnRunningProcessStarted(Process process);

        void OnRunningProcessExited(Process process);

        void OnRunningProcessDisposed(Process process);

        void OnRunningProcessLog(Process process, string data, LogItemKind kind);
    }
}
