/*
 * Draws a trim range over a canvas as a start thumb, an end thumb, a rectangle between them, and a
 * playback-position thumb. Pixels map linearly to time: x divided by canvas width, times
 * ActualVideoLength. Assigning VideoPlayer binds ActualVideoLength to the player's VideoLength and
 * binds CurrentPlaybackPosition two-way to its CurrentPosition, so dragging the position thumb
 * seeks the player and playback moves the thumb. The start thumb is placed by Canvas.Left and the
 * end thumb by Canvas.Right, and 22 is half of the 44-pixel thumb width noted below. When playback
 * passes TrimEnd the player is paused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using TorroRen.Helpers;
using System.Windows.Input;

namespace TorroRen.UserControls
{
    /// <summary>
    /// Interaction logic for VideoTrimMarker.xaml
    /// </summary>
    public partial class VideoTrimMarker : UserControl
    {
        /// <summary>
        /// Measured in pixels, not seconds: it is the smallest allowed gap between the inner edges
        /// of the two trim thumbs, checked only when a drag moves them closer together.
        /// </summary>
        private const int MinimumTrimLength = 5;

        public static readonly DependencyProperty ActualVideoLengthProperty = DP.Register<TimeSpan?, VideoTrimMarker>("ActualVideoLength", ActualVideoLengthChangedHandler);
        public static readonly DependencyProperty CurrentPlaybackPositionProperty = DP.Register<TimeSpan, VideoTrimMarker>("CurrentPlaybackPosition", CurrentPositionChangedCallback);
        public static readonly DependencyProperty VideoPlayerProperty = DP.Register<VideoPlayer, VideoTrimMarker>("VideoPlayer", VideoPlayerChangedCallback);

        /// <summary>
        /// True only while PositionThumb_DragDelta is running.
        /// </summary>
        private bool _dragging = false;

        public VideoTrimMarker()
        {
            InitializeComponent();
            // Attaches the drag handlers for all three thumbs.
            MarkersDragEnabled = true;
        }

        public VideoPlayer VideoPlayer
        {
            get { return (VideoPlayer)GetValue(VideoPlayerProperty); }
            set { SetValue(VideoPlayerProperty, value); }
        }

        public TimeSpan? ActualVideoLength
        {
            get { return (TimeSpan?)GetValue(ActualVideoLengthProperty); }
            set { SetValue(ActualVideoLengthProperty, value); }
        }

        public TimeSpan CurrentPlaybackPosition
        {
            get { return (TimeSpan)GetValue(CurrentPlaybackPositionProperty); }
            set { SetValue(CurrentPlaybackPositionProperty, value); }
        }

        /// <summary>
        /// The thumb's centre is mapped to time. Example: canvas 400, left 78 gives centre 100,
        /// which is 0.25 of the width, so 15 s of a 60 s video. The setter does the inverse and
        /// refreshes the tooltip and the rectangle. Both directions read ActualVideoLength.Value,
        /// so they throw while no length is bound.
        /// </summary>
        public TimeSpan TrimStart
        {
            get
            {
                var left = (double)trimStartThumb.GetValue(Canvas.LeftProperty);
                var centre = left + 22;
                var percentage = centre / canvas.ActualWidth;
                return TimeSpan.FromSeconds(percentage * ActualVideoLength.Value.TotalSeconds);
            }
            set
            {
                var centre = TimeSpanToLeft(value);
                trimStartThumb.SetLeft(centre - 22);
                trimStartToolTip.Text = value.ToFormattedString();
                SetTrimWidth();
            }
        }

        /// <summary>
        /// The centre is measured from the right offset: width minus right minus 22. Example:
        /// canvas 400, right 78 gives centre 300, which is 0.75, so 45 s of 60 s. The setter turns
        /// the centre back into a right offset.
        /// </summary>
        public TimeSpan TrimEnd
        {
            get
            {
                var right = trimEndThumb.GetRight();
                var centre = canvas.ActualWidth - right - 22;
                var percentage = centre / canvas.ActualWidth;
                return TimeSpan.FromSeconds(percentage * ActualVideoLength.Value.TotalSeconds);
            }
            set
            {
                var centre = TimeSpanToLeft(value);
                var right = canvas.ActualWidth - centre;
                trimEndThumb.SetRight(right - 22);
                trimEndToolTip.Text = value.ToFormattedString();
                SetTrimWidth();
            }
        }

        /// <summary>
        /// Write-only. Handlers are removed before being added, so setting true twice leaves one
        /// handler per thumb, and setting false detaches all three.
        /// </summary>
        public bool MarkersDragEnabled
        {
            set
            {
                // remove any existing event handlers to prevent them being fired multiple times in case the consumer sets this stuff multiple times
                trimStartThumb.DragDelta -= TrimStartThumb_DragDelta;
                trimEndThumb.DragDelta -= TrimEndThumb_DragDelta;
                positionThumb.DragDelta -= PositionThumb_DragDelta;

                if (value)
                {
                    trimStartThumb.DragDelta += TrimStartThumb_DragDelta;
                    trimEndThumb.DragDelta += TrimEndThumb_DragDelta;
                    positionThumb.DragDelta += PositionThumb_DragDelta;
                }
            }
        }

        #region event handlers

        /// <summary>
        /// A move is rejected if the centre would pass the canvas's left edge (newLeft &lt; -22),
        /// or if it moves right and the gap drops under MinimumTrimLength. Example: width 400,
        /// right 0, newLeft 352 gives a distance of 400-352-0-44 = 4, which is less than 5, so the
        /// move is rejected. Moving left is never blocked by the gap.
        /// </summary>
        private void TrimStartThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var right = trimEndThumb.GetRight();
            var left = trimStartThumb.GetLeft();

            // calculate trim start in pixels
            var newLeft = left + e.HorizontalChange;

            // calculate video width borders and boundaries - it shouldnt be smaller than 5 px
            var distance = canvas.ActualWidth - newLeft - right - 44; // 44 is thumb width (as we want trim markers not to overlap when sliding)

            if (newLeft < -22 || (distance < MinimumTrimLength && e.HorizontalChange > 0))
                return;
	
            trimStartThumb.SetLeft(newLeft);
            SetTrimWidth();

            // check for overlapping playback marker
            if (newLeft + 22 > positionThumb.GetLeft())
            {
                AdjustPositionThumb(newLeft + 22);
            }

            SetThumbToolTip(trimStartThumb);
        }
        
        /// <summary>
        /// A rightward drag makes the right offset smaller, hence the subtraction. The same bounds
        /// as the start thumb apply, mirrored.
        /// </summary>
        private void TrimEndThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // 'e' should have the horizontal change in its coordinates
            var left = trimStartThumb.GetLeft();
            var right = trimEndThumb.GetRight();

            var newRight = right - e.HorizontalChange;
            var distance = canvas.ActualWidth - newRight - left - 44; // 44 is thumb width (as we want trim markers not to overlap when sliding)

            if (newRight < -22 || (distance < MinimumTrimLength && e.HorizontalChange < 0))
                return;

            trimEndThumb.SetRight(newRight);
            SetTrimWidth();

            // check for overlapping playback marker
            if (canvas.ActualWidth - newRight - 22 < positionThumb.GetLeft())
            {
                // left + 22 + rectangle width equals width - newRight - 22, the end thumb's
                // centre, because SetTrimWidth has just set the width to width - left - newRight -
                // 44.
                AdjustPositionThumb(left + trimLengthRect.Width + 22);
            }

            SetThumbToolTip(trimEndThumb);
        }

        /// <summary>
        /// _dragging stops CurrentPositionChangedCallback from repositioning the thumb while this
        /// drag writes the position. Steps that would leave the range between the trim centres are
        /// ignored.
        /// </summary>
        private void PositionThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _dragging = true;

            var newLeft = positionThumb.GetLeft() + e.HorizontalChange;
            var left = trimStartThumb.GetLeft() + 22;
            var right = canvas.ActualWidth - trimEndThumb.GetRight() - 22;

            // Using >= and <= lets the thumb sit exactly on either trim centre.
            if (newLeft >= left && newLeft <= right)
            {
                AdjustPositionThumb(newLeft);
            }

            _dragging = false;
        }

        #endregion

        #region private methods

        /// <summary>
        /// The rectangle runs from the start centre to the end centre. Example: width 400, left 78,
        /// right 78 places it at x 100 with width 200.
        /// </summary>
        private void SetTrimWidth()
        {
            var right = trimEndThumb.GetRight();
            var left = trimStartThumb.GetLeft();

            trimLengthRect.SetLeft(left + 22);
            trimLengthRect.Width = canvas.ActualWidth - left - right - 44;
        }

        /// <summary>
        /// The tooltip TextBlock is kept in the thumb's Tag. For the end thumb, the left edge is
        /// worked out as width - right - 44 before the same centre-to-time mapping is used.
        /// </summary>
        private void SetThumbToolTip(Thumb thumb)
        {
            double left;
            if (thumb == trimEndThumb)
            {
                var right = (double)thumb.GetValue(Canvas.RightProperty);
                left = canvas.ActualWidth - right - 44;
            }
            else
            {
                left = (double)thumb.GetValue(Canvas.LeftProperty);
            }

            var centre = left + 22;
            var percentage = centre / canvas.ActualWidth;
            var seconds = percentage * ActualVideoLength.Value.TotalSeconds;
            var timeSpan = TimeSpan.FromSeconds(seconds);
            var tooltip = (TextBlock)thumb.Tag;
            tooltip.Text = timeSpan.ToFormattedString();
        }

        /// <summary>
        /// The position thumb is moved and the position written. Through the two-way binding,
        /// VideoPlayer then seeks to it.
        /// </summary>
        private void AdjustPositionThumb(double positionLeft)
        {
            positionThumb.SetLeft(positionLeft);
            SetCurrentPosition(positionLeft);
        }

        /// <summary>
        /// The position thumb's left edge itself is the position, unlike the trim thumbs, whose
        /// centre is used. Without a length nothing is written.
        /// </summary>
        private void SetCurrentPosition(double thumbLeft)
        {
            if (ActualVideoLength == null) return;

            var percentage = thumbLeft / canvas.ActualWidth;
            CurrentPlaybackPosition = TimeSpan.FromSeconds(percentage * ActualVideoLength.Value.TotalSeconds);
        }

        #endregion

        #region callbacks

        /// <summary>
        /// Assigning null leaves any existing bindings in place. Each non-null player replaces the
        /// bindings on both properties.
        /// </summary>
        private static void VideoPlayerChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (VideoTrimMarker)d;
            var player = (VideoPlayer)e.NewValue;

            if (player == null) return;

            control.SetBinding(ActualVideoLengthProperty, new Binding
            {
                Source = player,
                Path = new PropertyPath(nameof(VideoPlayer.VideoLength))
            });

            control.SetBinding(CurrentPlaybackPositionProperty, new Binding
            {
                Source = player,
                Path = new PropertyPath(nameof(VideoPlayer.CurrentPosition)),
                Mode = BindingMode.TwoWay
            });
        }

        /// <summary>
        /// Converts the new time to x. Example: 30 s of 60 s on a 400-pixel canvas gives x 200.
        /// Past TrimEnd the player is paused and the thumb is not moved.
        /// </summary>
        private static void CurrentPositionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (VideoTrimMarker)d;

            // skip if being dragged
            if (control._dragging) return;

            if (control.ActualVideoLength == null) return;

            var currentPosition = (TimeSpan)e.NewValue;
            var actualVideoLength = control.ActualVideoLength.Value.TotalSeconds;
            var percentage = currentPosition.TotalSeconds / actualVideoLength;
            var current = percentage * control.canvas.ActualWidth;

            if (currentPosition > control.TrimEnd)
            {
                control.VideoPlayer.Pause();
                return;
            }

            control.positionThumb.SetValue(Canvas.LeftProperty, current);
        }
 
        /// <summary>
        /// A null length leaves both texts unchanged. The end tooltip shows the full length.
        /// </summary>
        private static void ActualVideoLengthChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = (TimeSpan?)e.NewValue;
            var control = (VideoTrimMarker)d;
            if (newValue == null) return;

            var timeString = newValue.Value.ToFormattedString();
            control.actualVideoLengthTextBox.Text = timeString;
            control.trimEndToolTip.Text = timeString;
        }

        /// <summary>
        /// The tooltip is made visible before fading in. On leave it is collapsed only after the
        /// fade-out completes.
        /// </summary>
        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            var thumb = sender as Thumb;
            var tooltip = (TextBlock)thumb.Tag;
            tooltip.Visibility = Visibility.Visible;
            tooltip.FadeIn();
        }

        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            var thumb = sender as Thumb;
            var tooltip = (TextBlock)thumb.Tag;
            tooltip.FadeOut(callback: () => tooltip.Visibility = Visibility.Collapsed);
        }

        #endregion
        
        /// <summary>
        /// Inverse of the mapping in TrimStart: 15 s of 60 s on a 400-pixel canvas gives 100. The
        /// result is a centre x, so callers subtract 22 to place a thumb.
        /// </summary>
        private double TimeSpanToLeft(TimeSpan time)
        {
            var totalSeconds = time.TotalSeconds;
            var seconds = ActualVideoLength.Value.TotalSeconds;
            var percentage = totalSeconds / seconds;
            return percentage * canvas.ActualWidth;
        }
    }
}
