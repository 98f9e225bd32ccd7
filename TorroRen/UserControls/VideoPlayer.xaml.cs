/*
 * Wraps mediaElement with a play/pause button and exposes State, VideoLength and CurrentPosition
 * as dependency properties so other controls can bind to them. Loading a file sets the source,
 * reads the duration through Video.GetDuration and hooks a one-shot MediaOpened handler that seeks
 * to openedPosition and pauses shortly after. Setting State to Playing starts a 100 ms timer that
 * copies the element's position into CurrentPosition; any other state stops it. Writes to
 * CurrentPosition from outside seek the element, and while paused they play it for 100 ms and
 * pause again. A one-second timer fades the button out after playback starts or the mouse moves.
 */
using TorroRen.Helpers;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TorroRen.UserControls
{
    /// <summary>
    /// Interaction logic for VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : UserControl
    {
        /// <summary>
        /// State's callback starts or stops the position timer, so the change callbacks are what
        /// tie these properties to playback.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DP.Register<PlayerState, VideoPlayer>("State", StateChangedCallback);
        public static readonly DependencyProperty VideoLengthProperty = DP.Register<TimeSpan?, VideoPlayer>("VideoLength");
        public static readonly DependencyProperty CurrentPositionProperty = DP.Register<TimeSpan, VideoPlayer>("CurrentPosition", CurrentPositionChangedCallback);

        /// <summary>
        /// Position that MediaOpened seeks to; it stays zero until the two-argument
        /// SetVideoFilePath overload sets it.
        /// </summary>
        private TimeSpan openedPosition = TimeSpan.FromSeconds(0);

        private readonly DispatcherTimer _hideButtonTimer;
        private readonly DispatcherTimer _positionCheckTimer;
        /// <summary>
        /// True while a fade-in started by MouseMove is running, so further mouse moves don't start
        /// overlapping fades; the FadeIn callback clears it.
        /// </summary>
        private bool _buttonFadingIn = false;
        /// <summary>
        /// Set only around the timer's write so CurrentPositionChangedCallback can tell playback
        /// updates from external ones.
        /// </summary>
        private bool _positionFromPlayback = false;

        public VideoPlayer()
        {
            InitializeComponent();
            // The control starts paused with the button shown, and the position timer does not run
            // until State becomes Playing.
            State = PlayerState.Paused;
            PlayPauseButtonVisibility = Visibility.Visible;

            _hideButtonTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
            };

            _positionCheckTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100),
            };

            _positionCheckTimer.Tick += PositionCheckTimer_Tick;
            _hideButtonTimer.Tick += HideButtonTimer_Tick;
        }

        public TimeSpan CurrentPosition
        {
            get { return (TimeSpan)GetValue(CurrentPositionProperty); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        public TimeSpan? VideoLength
        {
            get { return (TimeSpan?)GetValue(VideoLengthProperty); }
            set { SetValue(VideoLengthProperty, value); }
        }

        public Visibility PlayPauseButtonVisibility
        {
            get { return playPauseButton.Visibility; }
            set { playPauseButton.Visibility = value; }
        }

        public PlayerState State
        {
            get { return (PlayerState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Keeps the current openedPosition, which is zero unless an earlier two-argument call
        /// changed it. MediaOpened then seeks there and pauses after 50 ms.
        /// </summary>
        public void SetVideoFilePath(string filePath)
        {
            mediaElement.Source = new Uri(filePath, UriKind.RelativeOrAbsolute);
            VideoLength = Video.GetDuration(filePath);
            mediaElement.MediaOpened += MediaElement_MediaOpened;
            mediaElement.Source = new Uri(filePath, UriKind.RelativeOrAbsolute);
            mediaElement.Play();
            mediaElement.Position = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// openedPosition is set before the source changes so MediaOpened can seek there. Setting
        /// CurrentPosition also runs its change callback, which seeks the element directly.
        /// </summary>
        public void SetVideoFilePath(string filePath, TimeSpan at)
        {
            openedPosition = at;
            CurrentPosition = at;
            mediaElement.Source = new Uri(filePath, UriKind.RelativeOrAbsolute);
            VideoLength = Video.GetDuration(filePath);
            mediaElement.MediaOpened += MediaElement_MediaOpened;
            mediaElement.Play();
        }

        /// <summary>
        /// Detaches itself, so each SetVideoFilePath call adds one handler and the next MediaOpened
        /// removes it. The element is left paused at openedPosition. State is not changed here.
        /// </summary>
        private async void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            mediaElement.Position = openedPosition;
            await Task.Delay(50);
            mediaElement.Pause();
            mediaElement.MediaOpened -= MediaElement_MediaOpened;
        }

        /// <summary>
        /// Unlike a pause from the button, this leaves Volume and the hide timer as they are, and
        /// it fades the button back in.
        /// </summary>
        public void Pause()
        {
            State = PlayerState.Paused;
            mediaElement.Pause();
            playPauseButton.FadeIn();
        }

        #region event handlers

        /// <summary>
        /// Runs only while Playing (see StateChangedCallback). Each tick mirrors the playback
        /// position into CurrentPosition every 100 ms; CurrentPositionChangedCallback does not
        /// seek back to it.
        /// </summary>
        private void PositionCheckTimer_Tick(object sender, EventArgs e)
        {
            _positionFromPlayback = true;
            CurrentPosition = mediaElement.Position;
            _positionFromPlayback = false;
        }

        /// <summary>
        /// Toggles on State rather than on the element's own state. Because Volume goes to 0 on a
        /// button pause, the short play that CurrentPositionChangedCallback runs while paused is
        /// silent afterwards.
        /// </summary>
        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (State == PlayerState.Paused)
            {
                mediaElement.Play();
                State = PlayerState.Playing;
                _hideButtonTimer.Start();
                mediaElement.Volume = 1.0;
            }
            else
            {
                mediaElement.Volume = 0.0;
                mediaElement.Pause();
                State = PlayerState.Paused;
                _hideButtonTimer.Stop();
            }
        }

        /// <summary>
        /// Stops itself on the first tick, so each Start hides the button once.
        /// </summary>
        private void HideButtonTimer_Tick(object sender, EventArgs e)
        {
            playPauseButton.FadeOut();
            _hideButtonTimer.Stop();
        }

        /// <summary>
        /// Only while playing; while paused the button stays visible, so no hide timer is started.
        /// </summary>
        private void RootGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_buttonFadingIn && State == PlayerState.Playing)
            {
                _buttonFadingIn = true;
                playPauseButton.FadeIn(callback: () => _buttonFadingIn = false);
                _hideButtonTimer.Start();
            }
        }

        #endregion

        #region dependency callbacks

        /// <summary>
        /// CurrentPosition is updated from playback only while State is Playing.
        /// </summary>
        private static void StateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = (VideoPlayer)d;
            var newValue = (PlayerState)e.NewValue;

            if (newValue == PlayerState.Playing) thisControl._positionCheckTimer.Start();
            else thisControl._positionCheckTimer.Stop();
        }

        /// <summary>
        /// Every change of CurrentPosition but the playback's own seeks the element. This includes
        /// changes pushed back through the trim marker's two-way binding.
        /// </summary>
        private static async void CurrentPositionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = (VideoPlayer)d;
            if (thisControl._positionFromPlayback) return;
            thisControl.mediaElement.Position = (TimeSpan)e.NewValue;

            // async void: the caller returns as soon as Play runs, and the pause follows 100 ms
            // later.
            if (thisControl.State == PlayerState.Paused)
            {
                thisControl.mediaElement.Play();
                await Task.Delay(100);
                thisControl.mediaElement.Pause();
            }
        }

        #endregion
    }
}
