/*
 * Shows a text annotation on a parent canvas. The text is edited in a TextBox and then sealed into
 * a read-only TextBlock. Drag handlers on the thumbs move and resize the control, and refuse any
 * change that would cross the canvas borders. Those border checks multiply positions by the
 * canvas's ViewScale attached value before comparing them with the canvas's ActualWidth and
 * ActualHeight. Text changes also clamp the width: at once for one typed character, or through a
 * 250 ms timer for larger insertions. Formatting calls act on the text box; Seal copies them into
 * a new text block and hides the thumbs, and Unseal puts the text box back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using MedicalDrawingApp.Extentions;

namespace MedicalDrawingApp.Controls
{
    public partial class ResizeTextBlock : UserControl
    {
        /// <summary>
        /// Lower bound for widths set by the side and corner thumbs; a drag that would give this
        /// width or less is ignored, so the width stays above 140.
        /// </summary>
        private const double MinWidth = 140;
        private readonly Canvas parentCanvas;
        /// <summary>
        /// Started by a multi-character insertion and stopped after its first tick, so it clamps
        /// the width once, 250 ms later.
        /// </summary>
        private readonly DispatcherTimer _pastedTextWidthTimer;
        private TextBox _textBox;
        private TextBlock _textBlock;

        /// <summary>
        /// The text box holds the text sealed or not; Seal copies it into the text block.
        /// </summary>
        public string Text
        {
            get => _textBox.Text;
            set {
                _textBox.Text = value;
                // The text block exists only after the first Seal; until then the text box alone
                // holds the text.
                if (_textBlock != null) _textBlock.Text = value;
            }
        }

        /// <summary>
        /// Font size, color and family act on the text box alone; a sealed text block picks them up
        /// only at the next Seal.
        /// </summary>
        public double FontSize 
        { 
            get
            {
                return _textBox.FontSize;
            }
            set
            {
                _textBox.FontSize = value;
            }
        }

        public System.Windows.Media.Color TextColor
        {
            get
            {
                // Only a SolidColorBrush foreground can be read here; for any other brush the cast
                // gives null and the read throws. The setter always stores a SolidColorBrush.
                return (_textBox.Foreground as System.Windows.Media.SolidColorBrush).Color;
            }
            set
            {
                _textBox.Foreground = new System.Windows.Media.SolidColorBrush(value);
            }
        }
        public System.Windows.Media.FontFamily FontFamily
        {
            get => _textBox.FontFamily;
            set => _textBox.FontFamily = value;
        }

        public bool IsTextSealed { get; private set; }

        public ResizeTextBlock(Canvas parentCanvas, string initialText)
        {
            InitializeComponent();
            _textBox = CreateTextBox();
            // The text box goes to index 0 of the container; Seal and Unseal later swap it with
            // the text block at whatever index it then holds.
            container.Children.Insert(0, _textBox);
            IsTextSealed = false;
            this.parentCanvas = parentCanvas;
            _pastedTextWidthTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _pastedTextWidthTimer.Tick += PastedTextWidthTimer_Tick;
            _textBox.TextChanged += _textBox_TextChanged;
        }

        public ResizeTextBlock(Canvas parentCanvas)
        {
            InitializeComponent();
            _textBox = CreateTextBox();
            _textBox.TextChanged += _textBox_TextChanged;
            container.Children.Insert(0, _textBox);
            IsTextSealed = false;
            this.parentCanvas = parentCanvas;
            _pastedTextWidthTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _pastedTextWidthTimer.Tick += PastedTextWidthTimer_Tick;
        }

        public bool Focus()
        {
            // Focus is queued at Input priority and true is returned at once, before the text box
            // has actually received focus.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                _textBox.Focus();
                Keyboard.Focus(_textBox);
                return;
            }));
            return true;
        }
        private void _textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler detaches itself while it runs so that a text change made meanwhile does
            // not re-enter it, and reattaches at the end.
            _textBox.TextChanged -= _textBox_TextChanged;
            var Left = (double)this.GetValue(Canvas.LeftProperty);
            // A change adding more than one character, such as a paste, leaves the check to a
            // later timer tick, after layout has had time to measure the new text.
            if (e.Changes.Any(ch => ch.AddedLength > 1))
            {
                _pastedTextWidthTimer.Start();
            }
            else
            {
                // A zero parent width means the canvas has no laid-out size yet, and clamping
                // against it would give a negative width.
                if (IsWidthOffBorders(ActualWidth, 0) && parentCanvas.ActualWidth != 0)
                {
                    EnsureNotOffCanvasBorders();
                }
            }
            _textBox.TextChanged += _textBox_TextChanged;
        }

        private void PastedTextWidthTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                EnsureNotOffCanvasBorders();
            }
            finally
            {
                // Stopping in finally makes the timer fire once per start even if clamping throws.
                _pastedTextWidthTimer.Stop();
            }
        }

        private void EnsureNotOffCanvasBorders()
        {
            var left = (double)this.GetValue(Canvas.LeftProperty);
            var viewScaleProperty = (double)parentCanvas.GetValue(AttachedProperties.ViewScaleProperty);
            if (IsWidthOffBorders(ActualWidth, 0) && parentCanvas.ActualWidth != 0)
            {
                // Free on-screen width right of the box, turned back into unscaled units with a 10
                // px margin. With scale 2, left 100 and canvas width 800: 800 − 200 = 600, then
                // (600 − 10) / 2 = 295, so the scaled right edge lands at 790.
                var maxWidth = parentCanvas.ActualWidth - viewScaleProperty * left;
                Width = (maxWidth - 10) * (1 / viewScaleProperty);
            }
        }

        public bool HasFocus()
        {
            if (_textBox == null) return false;
            return _textBox.IsFocused;
        }

        private TextBox CreateTextBox()
        {
            var _textBox = new TextBox()
            {
                Height = double.NaN,
                FontSize = 20,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent),
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true
            };
            return _textBox;
        }

        private void AddText_Click(object sender, RoutedEventArgs e)
        {
            this.container.Visibility = Visibility.Visible;
            this._textBox.Focus();
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Height changes by a third of the vertical drag, in the opposite direction: a 30 px
            // drag down takes 10 off the height.
            _textBox.Height -= e.VerticalChange / 3;
        }

        private void VerticalSizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var alignment = (sender as Thumb).VerticalAlignment;
            if (alignment == VerticalAlignment.Bottom)
                ResizeFromBottom(e);
            else
                ResizeFromTop(e);
        }

        private void CornerSize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            var verticalAlignment = thumb.VerticalAlignment;
            var horizontalAlignment = thumb.HorizontalAlignment;
            if (verticalAlignment == VerticalAlignment.Bottom && horizontalAlignment == HorizontalAlignment.Right)
            {
                ResizeFromRight(e);
                ResizeFromBottom(e);
            }
            else if (verticalAlignment == VerticalAlignment.Top && horizontalAlignment == HorizontalAlignment.Right)
            {
                ResizeFromTop(e);
                ResizeFromRight(e);
            }
            else if (verticalAlignment == VerticalAlignment.Top && horizontalAlignment == HorizontalAlignment.Left)
            {
                ResizeFromTop(e);
                ResizeFromLeft(e);
            }
            else
            {
                // Any other alignment pair resizes from the bottom and the left.
                ResizeFromBottom(e);
                ResizeFromLeft(e);
            }
        }

        private void HorizontalSizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            var alignment = thumb.HorizontalAlignment;
            if (alignment == HorizontalAlignment.Left)
                ResizeFromLeft(e);
            else
                ResizeFromRight(e);
        }

        private void Move_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var oldLeft = Canvas.GetLeft(this);
            var oldTop = Canvas.GetTop(this);
            var newLeft = oldLeft + e.HorizontalChange;
            var newTop = oldTop + e.VerticalChange;
            // The move is all-or-nothing: if either new coordinate is off the border, neither is
            // applied.
            if (IsLeftOffBorders(newLeft) || IsTopOffBorders(newTop))
                return;
            Canvas.SetLeft(this, newLeft);
            Canvas.SetTop(this, newTop);
        }

        private bool IsTopOffBorders(double newTop)
        {
            var viewScaleProperty = (double)parentCanvas.GetValue(AttachedProperties.ViewScaleProperty);
            var scaledTop = viewScaleProperty * newTop;
            // Both edges are tested in scaled units with a 5 px margin: the top must be at least
            // 5, and the bottom must stay more than 5 above the canvas height.
            return scaledTop < 5 || (newTop + ActualHeight) * viewScaleProperty >= parentCanvas.ActualHeight - 5;
        }
        private void ResizeFromRight(DragDeltaEventArgs e)
        {
            var newWidth = Width + e.HorizontalChange;
            // Widening is refused once the right edge would come within 10 px of the canvas
            // border; narrowing passes because IsWidthOffBorders ignores negative deltas.
            if (newWidth <= MinWidth || IsWidthOffBorders(newWidth, e.HorizontalChange))
                return;
            Width = newWidth;
        }

        private void ResizeFromLeft(DragDeltaEventArgs e)
        {
            var newWidth = Width - e.HorizontalChange;
            // Growing to the left shifts the box left as well, so the left-edge check only
            // applies when the change is negative.
            if (newWidth <= MinWidth || (e.HorizontalChange < 0 && IsLeftOffBorders(Canvas.GetLeft(this) + e.HorizontalChange)))
                return;
            // Moving left by the change and shrinking the width by it keeps the right edge fixed:
            // left 50, width 200 and change −20 give left 30 and width 220, with the right edge
            // still at 250.
            Canvas.SetLeft(this, Canvas.GetLeft(this) + e.HorizontalChange);
            Width -= e.HorizontalChange;
        }

        private void ResizeFromBottom(DragDeltaEventArgs e)
        {
            // Dragging up shrinks the text box by at most ActualHeight − MinHeight, so it never
            // goes below MinHeight; dragging down makes delta negative and grows it. With height
            // 100, MinHeight 20 and a 100 px upward drag, delta is 80 and the height becomes 20.
            var delta = Math.Min(-e.VerticalChange, _textBox.ActualHeight - _textBox.MinHeight);
            // Height starts as NaN (auto), so the new height is taken from the laid-out one.
            _textBox.Height = _textBox.ActualHeight - delta;
        }

        private void ResizeFromTop(DragDeltaEventArgs e)
        {
            var delta = Math.Min(e.VerticalChange, _textBox.ActualHeight - _textBox.MinHeight);
            // The container's top moves by the same amount the height loses, so the bottom edge
            // stays put; the MinHeight cap works as in ResizeFromBottom.
            Canvas.SetTop(container, Canvas.GetTop(container) + delta);
            _textBox.Height = _textBox.ActualHeight - delta;
        }

        public void Seal()
        {
            Seal(_textBox.Text);
        }

        public void Seal(string text)
        {
            // The handler is detached so that setting the text here does not trigger width
            // clamping.
            _textBox.TextChanged -= _textBox_TextChanged;
            SetThumbsVisibility(Visibility.Hidden);
            var index = container.Children.IndexOf(_textBox);
            _textBox.Text = text;
            // The text block copies the text box's current font settings and shares its foreground
            // brush; later formatting calls change only the text box.
            _textBlock = new TextBlock
            {
                Text = text,
                TextWrapping = TextWrapping.Wrap,
                FontSize = _textBox.FontSize,
                FontFamily = _textBox.FontFamily,
                FontWeight = _textBox.FontWeight,
                Foreground = _textBox.Foreground,
                FontStyle = _textBox.FontStyle,
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent),
                Margin = new Thickness(5, 3, 5, 5),
                Cursor = Cursors.Hand
            };
            foreach(var t in _textBox.TextDecorations)
            {
                _textBlock.TextDecorations.Add(t);
            }
            this.container.Children.Remove(_textBox);
            // The text block takes the text box's old index, so the container's child order is
            // unchanged.
            this.container.Children.Insert(index, _textBlock);
            IsTextSealed = true;
            _textBox.TextChanged += _textBox_TextChanged;
        }

        public void Unseal()
        {
            SetThumbsVisibility(Visibility.Visible);
            // Unseal expects a prior Seal to have put the text block in the container; the text
            // box comes back holding the text Seal stored in it.
            var index = container.Children.IndexOf(_textBlock);
            this.container.Children.Remove(_textBlock);
            this.container.Children.Insert(index, _textBox);
            IsTextSealed = false;
        }

        private bool IsWidthOffBorders(double width, double delta)
        {
            var viewScaleProperty = (double)parentCanvas.GetValue(AttachedProperties.ViewScaleProperty);
            var Left = (double)this.GetValue(Canvas.LeftProperty) * viewScaleProperty;
            var right = width * viewScaleProperty + Left;
            // Only a non-negative delta can count as off the border, so shrinking is never
            // blocked. With scale 1, left 500, width 300 and canvas width 800, right is 800, and
            // 810 > 800, so the width counts as off.
            return (right + 10) > parentCanvas.ActualWidth && delta >= 0;
        }

        private bool IsLeftOffBorders(double left)
        {
            var viewScaleProperty = (double)parentCanvas.GetValue(AttachedProperties.ViewScaleProperty);
            // Unlike IsWidthOffBorders, the 10 px margin is scaled here, while the left < 5 test
            // uses the unscaled coordinate.
            return (viewScaleProperty*(left + ActualWidth + 10) > parentCanvas.ActualWidth || left < 5);
        }

        private void SetThumbsVisibility(Visibility newVisibility)
        {
            // All ten thumbs share one visibility, so a sealed annotation shows none of them.
            TRThumb.Visibility = newVisibility;
            TLThumb.Visibility = newVisibility;
            BRThumb.Visibility = newVisibility;
            BLThumb.Visibility = newVisibility;
            RCThumb.Visibility = newVisibility;
            LCThumb.Visibility = newVisibility;
            LThumb.Visibility = newVisibility;
            RThumb.Visibility = newVisibility;
            BThumb.Visibility = newVisibility;
            TThumb.Visibility = newVisibility;
        }
        
        public void ToggleBold()
        {
            var fontWeight = _textBox.FontWeight;
            // Any weight other than Bold becomes Bold; Bold goes back to Regular.
            if(fontWeight == FontWeights.Bold)
            {
                _textBox.FontWeight = FontWeights.Regular;
            }
            else
            {
                _textBox.FontWeight = FontWeights.Bold;
            }
        }
        public void ToggleItalic()
        {
            var fontStyle = _textBox.FontStyle;
            // Only Normal becomes Italic; Italic and Oblique both return to Normal.
            if (fontStyle == FontStyles.Normal)
            {
                _textBox.FontStyle = FontStyles.Italic;
            }
            else
            {
                _textBox.FontStyle = FontStyles.Normal;
            }
        }

        public void ToggleUnderline()
        {
            // Any decoration at all counts as underlined, and the toggle clears every decoration,
            // not just the underline.
            if(_textBox.TextDecorations.Count == 0)
                _textBox.TextDecorations.Add(TextDecorations.Underline);
            else
                _textBox.TextDecorations.Clear();
        }
    }
}
