using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TordaVex.UserControls
{
    /// <summary>
    /// A short message at the bottom of its parent that fades in, stays a moment and fades out. It
    /// never takes clicks, so what lies under it stays usable.
    /// </summary>
    public class ToastNotification : UserControl
    {
        private readonly TextBlock messageText = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(12, 6, 12, 6) };
        private readonly Border messageBorder;

        public ToastNotification()
        {
            IsHitTestVisible = false;
            Opacity = 0;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Bottom;
            Margin = new Thickness(0, 0, 0, 30);
            messageBorder = new Border { CornerRadius = new CornerRadius(4), Child = messageText };
            Content = messageBorder;
        }

        public void ShowSuccessMessage(string message)
        {
            Show(message, Color.FromRgb(0x2E, 0x7D, 0x32));
        }

        public void ShowErrorMessage(string message)
        {
            Show(message, Color.FromRgb(0xC6, 0x28, 0x28));
        }

        private void Show(string message, Color background)
        {
            messageText.Text = message;
            messageBorder.Background = new SolidColorBrush(background);
            var fade = new DoubleAnimationUsingKeyFrames();
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2))));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.7))));
            fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.2))));
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
