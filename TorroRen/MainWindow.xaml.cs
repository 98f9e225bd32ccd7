/*
 * Drives the app from command-line arguments in one of two modes. Without -Output, the user sets
 * trim markers and a skip value on the video, and the import button saves them as a settings file
 * and a thumbnail image, then exits. With -Output, the settings file must load, the controls are
 * hidden and ExtractVideoFramesCommand extracts frames while the player follows its progress.
 * ParseCliArguments must fill the fields before InitializeAppParameters reads them. Exit stores an
 * AppExitCode that Window_Closing reads to pick its confirmation prompt.
 */
using TorroRen.Exceptions;
using TorroRen.Helpers;
using TorroRen.Models;
using TorroRen.Services;
using TorroRen.Services.Ffmpeg;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace TorroRen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //
        // Variables
        //
        private ILogger _logger;
        private string _inputVideoFilePath;
        /// <summary>
        /// Frames to skip; defaults to 1 when the argument is absent.
        /// </summary>
        private int _skip;
        private bool _debugEnabled;
        private string _settingsFilePath;
        private string _importImagePath;
        private string _ffmpegFilePath;
        private string _outputFolderPath;
        private string _outFileFormat;
        private bool _showLogWindow;
        /// <summary>
        /// Window position from the X and Y arguments, 0 when absent.
        /// </summary>
        private double _x;
        private double _y;
        /// <summary>
        /// Stays null when no settings file exists and becomes InvalidSettings when the file fails
        /// to parse, so extraction mode can reject both cases.
        /// </summary>
        private Models.Settings _currentSettings = null;
        private AppExitCode _exitCode;
        /// <summary>
        /// Null until RunAsync starts an extraction, so the exit paths check it before use.
        /// </summary>
        private ExtractVideoFramesCommand _extractionCommand;

        //
        // Methods
        //
        public MainWindow()
        {
            InitializeComponent();
            _logger = new ConsoleLogger();
        }

        /// <summary>
        /// Any parsing failure is rethrown as an ArgumentException that keeps the original as its
        /// inner exception.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ParseCliArguments();
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid arguments. Double check your inputs and try agian", ex);
            }
            await InitializeAppParameters();
        }

        private async Task InitializeAppParameters()
        {
            if (_debugEnabled)
                Debugger.Launch();

            // Appends the input file name and its frame rate, e.g. " - clip.mp4 (30fps)".
            Title += $" - {System.IO.Path.GetFileName(_inputVideoFilePath)} ({Video.GetFrameRate(_inputVideoFilePath)}fps)";
            skipValueSelector.SelectedValue = _skip;
            // ImportButton_Click writes to the settings path, so without one the button can't
            // work.
            if (string.IsNullOrWhiteSpace(_settingsFilePath))
                importButton.IsEnabled = false;

            Left = _x;
            Top = _y;

            // Set on the FfmpegCommand type before any command is created; without -FfmpegPath it
            // uses ffmpeg\ffmpeg.exe relative to the working directory.
            FfmpegCommand.FfmpegExeFilePath = _ffmpegFilePath ?? System.IO.Path.Combine("ffmpeg", "ffmpeg.exe");
            FfmpegCommand.ShowLogWindow = _showLogWindow;

            // File.Exists returns false for a null path, so an absent -Settings argument takes the
            // else branch.
            if (File.Exists(_settingsFilePath))
            {
                try
                {
                    _currentSettings = Models.Settings.FromFile(_settingsFilePath);
                    saveButton.Visibility = Visibility.Visible;
                    // The video length is set before the settings are applied and before the
                    // player gets the file and its start position.
                    videoPlayer.VideoLength = Video.GetDuration(_inputVideoFilePath);
                    ApplySettings(_currentSettings);
                    videoPlayer.SetVideoFilePath(_inputVideoFilePath, _currentSettings.TrimStart);
                }
                catch (BadSettingsFileException)
                {
                    // A distinct marker rather than null, so the extraction check below can also
                    // reject a file that was present but unreadable.
                    _currentSettings = Models.Settings.InvalidSettings;
                    importButton.Visibility = Visibility.Visible;
                    videoPlayer.SetVideoFilePath(_inputVideoFilePath);
                    _logger.LogError("Invalid settings file");
                    _logger.LogWarning("Stored settings was discarded");
                }
            }
            else
            {
                importButton.Visibility = Visibility.Visible;
                videoPlayer.SetVideoFilePath(_inputVideoFilePath);
            }

            // An -Output folder switches to extraction mode, which needs settings from a readable
            // file; without a settings file there are none.
            if (!string.IsNullOrEmpty(_outputFolderPath))
            {
                // Both states are rejected because RunAsync reads trim and skip values from these
                // settings.
                if (_currentSettings == null || _currentSettings == Models.Settings.InvalidSettings)
                {
                    throw new Exception("Invalid settings file. Please pass a valid settings file or remove the -Output parameter to create a new one");
                }

                // Controls are hidden first so the user can't change trims or settings while
                // extraction runs.
                DisableControls();
                await RunAsync();
            }
        }

        private async Task RunAsync()
        {
            if (!Directory.Exists(_outputFolderPath))
                Directory.CreateDirectory(_outputFolderPath);

            _extractionCommand = new ExtractVideoFramesCommand(
                _inputVideoFilePath,
                _outputFolderPath,
                _outFileFormat,
                _currentSettings.TrimStart,
                _currentSettings.TrimEnd,
                _currentSettings.Skip
                );

            // Subscribed only for the duration of ExecuteAsync and detached afterwards, so later
            // updates can't move the player.
            _extractionCommand.TimeUpdate += ExtractionCommand_TimeUpdate;
            await _extractionCommand.ExecuteAsync();
            _extractionCommand.TimeUpdate -= ExtractionCommand_TimeUpdate;

            // IsCancelled is set when Window_Closing cancels the command after the user confirms.
            if (_extractionCommand.IsCancelled)
            {
                Console.WriteLine("Extraction halted");
            }
            else
            {
                Console.WriteLine($"Successfully extracted {_extractionCommand.FramesExtracted} of {_extractionCommand.TotalFramesCount} frames to images");
            }

            // Detaching the handler means this final close shows no prompt.
            Closing -= Window_Closing;
            Exit(AppExitCode.Success);
        }

        private void DisableControls()
        {
            skipValueSelector.Visibility = Visibility.Hidden;
            saveButton.Visibility = Visibility.Hidden;
            importButton.Visibility = Visibility.Hidden;
            videoPlayer.PlayPauseButtonVisibility = Visibility.Collapsed;
            videoTrimMarker.MarkersDragEnabled = false;
        }

        private void ExtractionCommand_TimeUpdate(object sender, TimeSpan e)
        {
            // Queues the update on the window's dispatcher, so the player position is set on the
            // UI thread without blocking the command that raised the event.
            Dispatcher.InvokeAsync(() =>
            {
                videoPlayer.CurrentPosition = e;
            });
        }

        private void ApplySettings(Models.Settings settings)
        {
            skipValueSelector.SelectedValue = settings.Skip;
            videoTrimMarker.TrimStart = settings.TrimStart;
            videoTrimMarker.TrimEnd = settings.TrimEnd;
        }

        private void ParseCliArguments()
        {
            // GetCommandLineArgs puts the executable path first, so it is dropped.
            string[] args = Environment.GetCommandLineArgs()
                .Skip(1)
                .ToArray();
            var container = new ArgumentsContainer<CommandLineArg>(args, true, KeyValueSeperator.Equal);
            // Every value falls back to a default when its argument is absent.
            _debugEnabled = container.GetBoolValue(CommandLineArg.DebugEnabled) ?? false;
            _inputVideoFilePath = container.GetValue(CommandLineArg.Input);
            _skip = container.GetIntegerValue(CommandLineArg.Skip) ?? 1;
            _settingsFilePath = container.GetValue(CommandLineArg.Settings);
            _importImagePath = container.GetValue(CommandLineArg.Image);
            _ffmpegFilePath = container.GetValue(CommandLineArg.FfmpegPath);
            _showLogWindow = container.GetBoolValue(CommandLineArg.ShowLogWindow) ?? false;
            _x = container.GetDoubleValue(CommandLineArg.X) ?? 0;
            _y = container.GetDoubleValue(CommandLineArg.Y) ?? 0;
            _outputFolderPath = container.GetValue(CommandLineArg.Output);
            // The default name has a %03d counter, which gives zero-padded names such as
            // img_001.jpg.
            _outFileFormat = container.GetValue(CommandLineArg.OutFileFormat) ?? "img_%03d.jpg";
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings file is written before the image path is checked, so it exists even
            // when the import stops on the error below.
            var settings = new Models.Settings(videoTrimMarker.TrimStart, videoTrimMarker.TrimEnd, skipValueSelector.SelectedValue);
            settings.WriteToFile(_settingsFilePath);
            Console.WriteLine("Settings file created at " + _settingsFilePath);

            if (string.IsNullOrWhiteSpace(_importImagePath))
            {
                Dialog.ShowError("No -Image file path was specified", "Error");
                // Returns without exiting, so the window stays open after the error.
                return;
            }

            var imageGenerator = new VideoThumbnailImageGenerator(_inputVideoFilePath);
            await imageGenerator.GenerateAsync(videoTrimMarker.TrimStart, _importImagePath);
            Console.WriteLine("Video image created at " + _importImagePath);

            Exit(AppExitCode.Success);
        }

        private void PromptExit_Click(object sender, RoutedEventArgs e)
        {
            // An extraction still running gets its own exit code, which makes Window_Closing pause
            // it and ask before cancelling.
            if (_extractionCommand != null && _extractionCommand.IsRunning)
                Exit(AppExitCode.TerminatingExtractionProcess);
            else
                Exit(AppExitCode.Cancelled);
        }

        private void Exit(AppExitCode exitCode)
        {
            // Stored before Close because Window_Closing picks its prompt from this value. Success
            // closes with no prompt. The generated Main ignores Run's result, so the process takes
            // its exit code from Environment.ExitCode.
            _exitCode = exitCode;
            Environment.ExitCode = (int)exitCode;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Choosing No cancels the close and leaves the window open.
            if (_exitCode == AppExitCode.Cancelled)
            {
                var result = Dialog.ShowYesNoPrompt("Are you sure you want to exit? Changes will not be saved.", "Discard changes?");
                e.Cancel = result == MessageBoxResult.No;
                if (!e.Cancel)
                    Console.WriteLine("Cancelled");
            }
            else if (_exitCode == AppExitCode.TerminatingExtractionProcess)
            {
                // The ffmpeg process is suspended while the prompt is open, resumed on No, and
                // cancelled and disposed on Yes.
                _extractionCommand.SuspendProcess();
                Console.WriteLine("Extraction Paused");
                var result = Dialog.ShowYesNoPrompt("Extraction is in progress. Are you sure you want to Cancel?", "Extraction in progress");
                e.Cancel = result == MessageBoxResult.No;
                if (e.Cancel)
                {
                    _extractionCommand.ResumeProcess();
                    Console.WriteLine("Extraction Resumed");
                }
                else
                {
                    _extractionCommand.Cancel();
                    _extractionCommand.Dispose();
                    Console.WriteLine("Cancelled");
                }
            }
        }
    }
}
