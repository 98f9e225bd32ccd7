/*
 * Suspends and resumes the threads of another process through kernel32 thread handles, giving a
 * pause and continue for a running process. Each thread is opened with only the suspend/resume
 * right, acted on, then its handle is closed. Threads that cannot be opened are skipped.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TorroRen.Helpers
{
    [Flags]
    public enum ThreadAccess : int
    {
        TERMINATE = (0x0001),
        SUSPEND_RESUME = (0x0002),
        GET_CONTEXT = (0x0008),
        SET_CONTEXT = (0x0010),
        SET_INFORMATION = (0x0020),
        QUERY_INFORMATION = (0x0040),
        SET_THREAD_TOKEN = (0x0080),
        IMPERSONATE = (0x0100),
        DIRECT_IMPERSONATION = (0x0200)
    }

    public static class ProcessExtensions
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll")]
        static extern uint SuspendThread(IntPtr hThread);
        [DllImport("kernel32.dll")]
        static extern int ResumeThread(IntPtr hThread);

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        public static void Suspend(this Process process)
        {
            foreach (ProcessThread thread in process.Threads)
            {
                var pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, (uint)thread.Id);

                if (pOpenThread == IntPtr.Zero)
                {
                    continue;
                }

                // SuspendThread raises the thread's suspend count, so calling Suspend twice
                // stacks; Resume undoes any depth.
                SuspendThread(pOpenThread);

                CloseHandle(pOpenThread);
            }
        }

        public static void Resume(this Process process)
        {
            if (process.ProcessName == string.Empty)
                return;

            foreach (ProcessThread thread in process.Threads)
            {
                var pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, (uint)thread.Id);

                if (pOpenThread == IntPtr.Zero)
                {
                    continue;
                }

                // ResumeThread returns the count before decrementing it, so a thread suspended
                // three times gives 3, 2, 1, then 0, and the loop stops with the thread running; a
                // -1 failure result also ends the loop.
                var suspendCount = 0;
                do
                {
                    suspendCount = ResumeThread(pOpenThread);
                } while (suspendCount > 0);

                CloseHandle(pOpenThread);
            }
        }
    }
}
