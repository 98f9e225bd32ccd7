/*
 * Base class for ffmpeg commands: a subclass supplies the argument string, and Execute or
 * ExecuteAsync starts ffmpeg with both streams redirected. Each line goes to the optional log
 * window and to the OnNewOutputLine or OnNewErrorLine hook, and a finish hook runs after exit. The
 * two static properties are shared by all commands and are read at each start. SuspendProcess,
 * ResumeProcess, Cancel and Dispose act on the stored process, so the first three need a command
 * that has been started.
 */
using TorroRen.Helpers;
using TorroRen.Windows;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TorroRen.Services.Ffmpeg
{
    public abstract class FfmpegCommand : IDisposable
    {
        private Process ffmpegProcess = null;
        private FfmpegLogWindow logWindow;

        protected abstract string BuildArguments();

        public static string FfmpegExeFilePath { get; set; }
        public static bool ShowLogWindow { get; set; }

        public bool IsCancelled { get; private set; }
        public bool IsRunning { get; private set; }

        public FfmpegCommand()
        {
            this.IsCancelled = false;
        }

        public void Execute()
        {
            // Redirection needs UseShellExecute false; CreateNoWindow keeps a console from
            // appearing.
            var startInfo = new ProcessStartInfo
            {
                FileName = FfmpegExeFilePath,
                Arguments = BuildArguments(),
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            ffmpegProcess = new Process
            {
                StartInfo = startInfo
            };
            ffmpegProcess.OutputDataReceived += Process_OutputDataReceived;
            ffmpegProcess.ErrorDataReceived += Process_ErrorDataReceived;

            ffmpegProcess.Start();

            // The log window is created on the calling thread, so ShowLogWindow needs this to run
            // on a WPF UI thread.
            if (ShowLogWindow)
            {
                logWindow = new FfmpegLogWindow
                {
                    Title = startInfo.Arguments
                };
                logWindow.Show();
            }

            ffmpegProcess.BeginOutputReadLine();
            ffmpegProcess.BeginErrorReadLine();

            // The parameterless WaitForExit also waits for the async readers to reach end of
            // stream, so OnExecuteFinished runs after every line has been handled.
            ffmpegProcess.WaitForExit();

            OnExecuteFinished();
        }

        public async Task ExecuteAsync()
        {
            IsRunning = true;
            var startInfo = new ProcessStartInfo
            {
                FileName = FfmpegExeFilePath,
                Arguments = BuildArguments(),
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            ffmpegProcess = new Process
            {
                StartInfo = startInfo
            };
            ffmpegProcess.OutputDataReceived += Process_OutputDataReceived;
            ffmpegProcess.ErrorDataReceived += Process_ErrorDataReceived;

            ffmpegProcess.Start();

            if (ShowLogWindow)
            {
                logWindow = new FfmpegLogWindow
                {
                    Title = startInfo.Arguments
                };
                logWindow.Show();
            }

            ffmpegProcess.BeginOutputReadLine();
            ffmpegProcess.BeginErrorReadLine();

            // Waiting on a pool thread keeps the caller's thread free, and the rest of the method
            // resumes on the caller's captured context.
            await Task.Run((Action)ffmpegProcess.WaitForExit);

            IsRunning = false;

            // A killed process also ends the wait, so IsCancelled, set by Cancel before Kill,
            // decides which hook runs; Execute never calls OnCancelled.
            if (IsCancelled)
                OnCancelled();
            else
                OnExecuteFinished();
        }

        public void SuspendProcess()
        {
            ffmpegProcess.Suspend();
        }

        public void ResumeProcess()
        {
            ffmpegProcess.Resume();
        }

        protected virtual void OnCancelled()
        {
        }

        public void Cancel()
        {
            // This is set before Kill so that ExecuteAsync sees it once the wait returns.
            IsCancelled = true;
            ffmpegProcess.Kill();
        }

        protected virtual void OnExecuteFinished()
        {
        }

        protected virtual void OnNewOutputLine(string line)
        {
        }

        protected virtual void OnNewErrorLine(string line)
        {
        }

        /// <summary>
        /// Data events arrive on pool threads, hence InvokeAsync for the window; OnNewErrorLine
        /// also runs there, and it gets null at end of stream.
        /// </summary>
        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if(logWindow != null)
            {
                logWindow.Dispatcher.InvokeAsync(() =>
                {
                    logWindow.AppendErrorLine(e.Data);
                });
            }
            OnNewErrorLine(e.Data);
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (logWindow != null)
            {
                logWindow.Dispatcher.InvokeAsync(() =>
                {
                    logWindow.AppendOutputLine(e.Data);
                });
            }
            OnNewOutputLine(e.Data);
        }

        public void Dispose()
        {
            ffmpegProcess?.Dispose();
        }
    }
}
