/*
 * Sets up the log window from command-line options and wires its controls to the view model. The
 * constructor first collects the lowercase Colors names, creates the view model and subscribes to
 * its LineAdded event for scrolling, and only then parses arguments, since option handling needs
 * both. Arguments are read in key/value pairs into cliArgs and applied to size, position, file,
 * wrapping, topmost state, font size and color highlights. When the window loads, the collected
 * highlight map is handed to the view model before reading starts, because line colouring reads
 * it.
 */
using LogView.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LogView.Extentions;
using LogView.Models;

namespace LogView
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Members
        /// <summary>
        /// Created in the constructor before the options are applied, because several options write
        /// straight into its properties.
        /// </summary>
        private MainWindowViewModel viewModel;
        /// <summary>
        /// Option name to value, filled by PopulateArgsDictionary; keys keep their leading dash and
        /// exact case.
        /// </summary>
        private Dictionary<string, string> cliArgs = new Dictionary<string, string>();
        /// <summary>
        /// Text to look for in a line, mapped to its color; built from color options and passed to
        /// the view model on load.
        /// </summary>
        private Dictionary<string, Color> highlightDictionary = new Dictionary<string, Color>();
        /// <summary>
        /// Lowercase names of every Colors property, used to tell whether an option names a color.
        /// </summary>
        private List<string> colorNames = new List<string>();
        private readonly string widthArgName = "-w";
        private readonly string heightArgName = "-h";
        private readonly string xArgName = "-x";
        private readonly string yArgName = "-y";
        private readonly string fileArgName = "-file";
        private readonly string fileArgNameAbbrv = "-f";
        private readonly string autoScrollArgName = "-auto_scroll";
        private readonly string autoScrollArgNameAbbrv = "-as";
        private readonly string wrapLinesArgName = "-wrap_lines";
        private readonly string wrapLinesArgNameAbbrv = "-wl";
        private readonly string alwaysOnTopArgName = "-always_on_top";
        private readonly string alwaysOnTopArgNameAbbrv = "-aot";
        private readonly string fontSizeArgName = "-font_size";
        private readonly string fontSizeArgNameAbbrv = "-fs";
        /// <summary>
        /// Read by Window_Deactivated; the window's Topmost only changes when it loses activation.
        /// </summary>
        private bool alwaysOnTop = false;
        #endregion

        #region Constructor
        public MainWindow()
        {
            InitializeComponent();

            // Must run before HandleCliArgs, which checks color options against this list.
            FillColorNames();

            viewModel = new MainWindowViewModel();
            DataContext = viewModel;
            viewModel.LineAdded += (sender, args) =>
            {
                // The view model only raises LineAdded when AutoScroll is on, so this keeps the
                // newest line in view.
                ScrollToLatestItem();
            };
            HandleCliArgs();
        }
        #endregion
        
        #region Methods
        private void FillColorNames()
        {
            // Reflection over the static Colors properties; for example Red is stored as "red".
            PropertyInfo[] colorNameInfo = typeof(Colors).GetProperties();
            foreach (PropertyInfo colorName in colorNameInfo)
            {
                colorNames.Add(colorName.Name.ToLower());
            }
        }
        private void HandleCliArgs()
        {
            string[] appArgs = Environment.GetCommandLineArgs();
            // Only the executable path is present, so the window keeps its XAML size and is just
            // centered.
            if (appArgs.Length == 1)
            {
                CenterWindowVertically();
                CenterWindowHorizontally();
                return;
            }
            // Any parse error, bad number or duplicate option shows one message box, and the
            // options not yet applied are skipped.
            try
            {
                PopulateArgsDictionary(appArgs);
                ActOnArgs();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "CLI args error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void ActOnArgs()
        {
            #region Width and Height
            // Defaults of 500 by 560 apply only when some option was given, and are set before
            // centering so centering uses the final size.
            if (cliArgs.ContainsKey(widthArgName))
            {
                Width = int.Parse(cliArgs[widthArgName]);
            }
            else
            {
                Width = 500;
            }

            if (cliArgs.ContainsKey(heightArgName))
            {
                Height = int.Parse(cliArgs[heightArgName]);
            }
            else
            {
                Height = 560;
            }
            #endregion

            #region X and Y
            // Without -x the window is centered using the width just set.
            if (cliArgs.ContainsKey(xArgName))
            {
                Left = int.Parse(cliArgs[xArgName]);
            }
            else
            {
               CenterWindowHorizontally();
            }

            if (cliArgs.ContainsKey(yArgName))
            {
                Top = int.Parse(cliArgs[yArgName]);
            }
            else
            {
                CenterWindowVertically();
            }
            #endregion

            #region Filepath
            // The long form wins when both forms are present; a missing file shows an error and
            // returns, so the options after this one are not applied.
            if (cliArgs.ContainsKey(fileArgName))
            {
                string path = cliArgs[fileArgName];
                if (!System.IO.File.Exists(path))
                {
                    MessageBox.Show("file " + path + " does not exist", "File not found", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                viewModel.FilePath = path;
            }
            else if(cliArgs.ContainsKey(fileArgNameAbbrv))
            {
                string path = cliArgs[fileArgNameAbbrv];
                if (!System.IO.File.Exists(path))
                {
                    MessageBox.Show("file " + path + " does not exist", "File not found", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                viewModel.FilePath = path;
            }
            #endregion

            #region AutoScroll
            // bool.Parse accepts "true" or "false" in any letter case; anything else throws.
            if (cliArgs.ContainsKey(autoScrollArgName))
            {
                viewModel.AutoScroll = bool.Parse(cliArgs[autoScrollArgName]);
            }
            else if(cliArgs.ContainsKey(autoScrollArgNameAbbrv))
            {
                viewModel.AutoScroll = bool.Parse(cliArgs[autoScrollArgNameAbbrv]);
            }
            #endregion

            #region Wrap Lines
            // Without either form the lines are unwrapped, which also clears the wrap check box.
            if (cliArgs.ContainsKey(wrapLinesArgName))
            {
                bool wrapLines = bool.Parse(cliArgs[wrapLinesArgName]);
                if (wrapLines)
                {
                    WrapLines();
                }
                else
                {
                    UnwrapLines();
                }
            }
            else if (cliArgs.ContainsKey(wrapLinesArgNameAbbrv))
            {
                bool wrapLines = bool.Parse(cliArgs[wrapLinesArgNameAbbrv]);
                if (wrapLines)
                {
                    WrapLines();
                }
                else
                {
                    UnwrapLines();
                }
            }
            else
            {
                UnwrapLines();
            }
            #endregion

            #region Always On Top
            // The check box is set to match, so the UI shows the parsed state.
            if (cliArgs.ContainsKey(alwaysOnTopArgName))
            {
                alwaysOnTop = bool.Parse(cliArgs[alwaysOnTopArgName]);
                alwaysOnTopCheckBox.IsChecked = alwaysOnTop;
            }
            else if (cliArgs.ContainsKey(alwaysOnTopArgNameAbbrv))
            {
                alwaysOnTop = bool.Parse(cliArgs[alwaysOnTopArgNameAbbrv]);
                alwaysOnTopCheckBox.IsChecked = alwaysOnTop;
            }
            else
            {
                alwaysOnTop = false;
                alwaysOnTopCheckBox.IsChecked = alwaysOnTop;
            }
            #endregion
            #region FontSize
            // The value goes into the application resource LineFontSize; parsing follows the
            // current culture's number format.
            if (cliArgs.ContainsKey(fontSizeArgName))
            {
                double fontSize = double.Parse(cliArgs[fontSizeArgName]);
                Application.Current.Resources["LineFontSize"] = fontSize;
            }
            else if (cliArgs.ContainsKey(fontSizeArgNameAbbrv))
            {
                double fontSize = double.Parse(cliArgs[fontSizeArgNameAbbrv]);
                Application.Current.Resources["LineFontSize"] = fontSize;
            }
            #endregion

            #region Highlight
            // A key whose text after its first character is a lowercase color name is a highlight
            // option: "-red" with "error|fail" maps both "error" and "fail" to Red. "-Red" is not
            // matched, since colorNames holds lowercase names.
            foreach (string key in cliArgs.Keys)
            {
                string keyNoLead = key.Substring(1);
                bool isColorArg = colorNames.Contains(keyNoLead);
                if (isColorArg)
                {
                    string colorString = cliArgs[key];
                    string[] highLightedStrings = colorString.Split('|');
                    // The property lookup ignores case, so a multi-word name such as "darkred"
                    // finds DarkRed.
                    Color color = GetColorByName(keyNoLead.CapitalizeFirstLetter());
                    foreach (string item in highLightedStrings)
                    {
                        // Add throws if the same text is listed twice, even under another color,
                        // and that error ends in the message box.
                        highlightDictionary.Add(item, color);
                    }
                }
            }
            #endregion
        }
        private void CenterWindowHorizontally()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double windowWidth = Width;
            // Example: a primary screen 1920 wide and a window 500 wide give Left = 960 - 250 =
            // 710.
            Left = (screenWidth / 2) - (windowWidth / 2);
        }
        private void CenterWindowVertically()
        {
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double windowHeight = Height;
            Top = (screenHeight / 2) - (windowHeight / 2);
        }
        private void PrintCliArgs()
        {
            // Shows every parsed option as a key = value line in a message box.
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> item in cliArgs)
            {
                builder.Append(item.Key + " = " + item.Value + " " + Environment.NewLine);
            }
            MessageBox.Show(builder.ToString());
        }
        private void PopulateArgsDictionary(string[] args)
        {
            // Drops the executable path, which GetCommandLineArgs puts first.
            args = args.Skip(1).ToArray();
            // Takes pairs, and an odd trailing argument is ignored: for -w 800 -x the loop stops
            // after (-w, 800), since 2 + 2 > 3.
            for (int i = 0; i + 2 <= args.Length; i += 2)
            {
                var key = args[i];
                var val = args[i + 1];

                // Add throws on a repeated option name; HandleCliArgs catches it.
                cliArgs.Add(key, val);
            }
        }
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            // Joins the text of the selected lines in selection order, each followed by a newline.
            foreach (var item in LinesList.SelectedItems)
            {
                Line line = item as Line;
                builder.Append(line.Text);
                builder.Append(Environment.NewLine);
            }
            Clipboard.SetText(builder.ToString());
        }
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to open until a file path was given.
            if (string.IsNullOrEmpty(viewModel.FilePath)) return;
            // The shell opens the file with the program associated to its extension.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(viewModel.FilePath) { UseShellExecute = true });
        }
        private void AutoScrollCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // Turning auto-scroll on jumps to the newest line at once rather than waiting for the
            // next added line.
            if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
            {
                ScrollToLatestItem();
            }
        }
        private void ScrollToLatestItem()
        {
            // The guard is needed because indexing Count - 1 on an empty list would throw.
            if (LinesList.Items.Count == 0) return;
            LinesList.ScrollIntoView(LinesList.Items[LinesList.Items.Count - 1]);
        }
        private void WrapLinesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsChecked.HasValue && checkBox.IsChecked.Value)
                WrapLines();
            else
                UnwrapLines();
        }
        private void UnwrapLines()
        {
            // The check box is set here too, so calls from ActOnArgs keep it in step; Auto lets
            // lines extend past the visible width with a scroll bar.
            wrapLinesCheckBox.IsChecked = false;
            LinesList.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
        }
        private void WrapLines()
        {
            wrapLinesCheckBox.IsChecked = true;
            // Disabled gives the items only the visible width, so long lines get no horizontal
            // scroll.
            LinesList.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        }
        private void AlwaysOnTopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // A null, indeterminate state leaves the flag unchanged; the new value only takes
            // effect on the next Window_Deactivated.
            if (checkBox.IsChecked != null)
            {
                alwaysOnTop = checkBox.IsChecked.Value;
            }
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Topmost is applied when focus leaves the window, which is when staying on top
            // matters.
            this.Topmost = alwaysOnTop;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Must come before StartIntervalReading, which colours lines using the keys taken from
            // this dictionary; with no color options it is empty and no line is highlighted.
            viewModel.HighlightDictionary = highlightDictionary;
            viewModel.StartIntervalReading();
        }
        /// <summary>
        /// The name is matched against the Colors properties ignoring case.
        /// </summary>
        private Color GetColorByName(string colorName)
        {
            // Called only with names from colorNames, which come from Colors itself, so the
            // property is found; GetValue with null reads the static property.
            return (Color)typeof(Colors).GetProperty(colorName, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null, null);
        }
        #endregion
    }
}
