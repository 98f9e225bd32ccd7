/*
 * Keeps a text box limited to a hex code of up to eight digits, optionally followed by a comma and
 * a number from 1 to 99. Each edit is checked by IsValidHexCode; an invalid one is replaced with
 * the last valid text and a tip popup opens, which a timer closes ten seconds later. HexCode
 * returns the text only while it is valid.
 */
using FormItems.Abstractions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows;

namespace TordaVex.UserControls
{
    public partial class HexCodeBox : UserControl, IHexCodeBox
    {
        private readonly DispatcherTimer _popupCloseTimer;
        public HexCodeBox()
        {
            InitializeComponent();
            _popupCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            _popupCloseTimer.Tick += PopupCloseTimer_Tick;
        }

        private void PopupCloseTimer_Tick(object sender, EventArgs e)
        {
            inputTip.IsOpen = false;
            _popupCloseTimer.Stop();
        }

        /// <summary>
        /// Writing Text here raises TextChanged again, but the restored text was valid, so that
        /// call takes the first branch; the caret is then put at the end of the restored text.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsValidHexCode)
            {
                inputTip.IsOpen = false;
                _lastValidInput = textBox.Text;
            }
            else
            {
                textBox.Text = _lastValidInput;
                textBox.CaretIndex = _lastValidInput.Length;
                inputTip.IsOpen = true;
            }
        }

        /// <summary>
        /// An empty string fails TryParse, and eight hex digits fit an int: "FF00FF00" passes while
        /// "G1" or nine digits fail.
        /// </summary>
        private bool CanParseHex(string input)
            => input.Length <= 8 && int.TryParse(input, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);

        public int InputLength => textBox.Text.Length;

        public string HexCode
        {
            get => IsValidHexCode ? textBox.Text : string.Empty;
            set
            {
                // A value set from outside is validated too.
                textBox.Text = value ?? string.Empty;
                // TextChanged puts back the last valid text when the value is invalid.
                if (textBox.Text != (value ?? string.Empty))
                {
                    // An invalid value is reported.
                    NotifyInvalidInput();
                    inputTip.IsOpen = true;
                }
            }
        }

        public void NotifyInvalidInput()
        {
            inputTip.IsOpen = true;
            textBox.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        private string _lastValidInput = string.Empty;

        public bool IsValidHexCode
        {
            get
            {
                var text = textBox.Text;

                if (string.IsNullOrEmpty(text)) return true;

                if (text.Contains(','))
                {
                    // A trailing comma is accepted so the comma can be typed before its number.
                    if (text.EndsWith(","))
                        return CanParseHex(text.TrimEnd(','));

                    // The comma must follow exactly eight characters: "FF00FF00,50" passes,
                    // "FF,50" fails.
                    if (text.IndexOf(',') != 8)
                        return false;

                    var parts = text.Split(',');
                    // The suffix is read as a decimal number from 1 to 99, so ",0" and ",100"
                    // fail.
                    if (parts.Length != 2 || !int.TryParse(parts[1], out var rgbBit) || rgbBit > 99 || rgbBit < 1)
                        return false;

                    return CanParseHex(parts[0]);
                }
                else
                {
                    return CanParseHex(text);
                }
            }
        }

        private void InputTip_Opened(object sender, EventArgs e)
        {
            _popupCloseTimer.Start();
        }
    }
}
