/*
 * Multi-line text form item that tracks how many lines its AutoSuggestTextBox actually shows and
 * grows its line allowance to match. The text box's LineCountChanged handler writes the raw count
 * to ActualLineCount and raises AvailableLines when the count exceeds it, never lowering it. The
 * other members follow the shared form item pattern of preparing for use, printing, flashing the
 * border and cloning.
 */
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.UserControls;
using FormItems.Abstractions;
using FormItems.Helpers;
using FormItems.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static TorroRen.Helpers.DP;
using static TordaVex.Helpers.Extensions;

namespace TordaVex.FormItems
{
  /// <summary> 
  /// Interaction logic for MultiLineText.xaml 
  /// </summary> 
  public partial class MultiLineText : UserControl, IFormItem
  {
    #region DependencyProperty's

    public static readonly DependencyProperty ActualLineCountProperty = Register<int, MultiLineText>(nameof(ActualLineCount), 2);
    public static readonly DependencyProperty LinesProperty = Register<int, MultiLineText>(nameof(AvailableLines), 2);
    public static readonly DependencyProperty TextProperty = Register<string, MultiLineText>(nameof(Text));

    #endregion

    #region Properties

    public string Text
    {
      get { return (string)this.GetValue(TextProperty); }
      set { this.SetValue(TextProperty, value); }
    }

    public int AvailableLines
    {
      get { return (int)this.GetValue(LinesProperty); }
      set { this.SetValue(LinesProperty, value); }
    }

    /// <summary>
    /// False for null, empty, or spaces only; tabs or line breaks alone count as a value.
    /// </summary>
    public bool HasValue { get => !(string.IsNullOrEmpty(Text) || Text.All(ch => ch == ' ')); }
    
    /// <summary> 
    /// Gets or sets actual lines count including empty lines and exceeding characters 
    /// </summary> 
    public int ActualLineCount
    {
      get
      {
        var actualLineCount = (int)this.GetValue(ActualLineCountProperty);

        // 1 treated as 2 for ActualLineCount value 
        if (actualLineCount == 1)
          return 2;

        return actualLineCount;
      }
      set { this.SetValue(ActualLineCountProperty, value); }
    }

    #endregion

    #region Constructors

    public MultiLineText()
    {
      InitializeComponent();
    }

    #endregion

    #region Handlers

    private void AutoSuggestTextBox_LineCountChanged(object sender, EventArgs e)
    {
      var actualLineCount = ((AutoSuggestTextBox)sender).LineCount;
      ActualLineCount = actualLineCount;

      // Example: with AvailableLines at 2, text wrapping to 4 lines sets both to 4; shrinking back
      // to 3 lines sets ActualLineCount to 3 while AvailableLines stays 4.
      if (actualLineCount > AvailableLines)
        AvailableLines = actualLineCount;
    }

    #endregion

    #region Methods

    public void PrepareForActualUse()
    {
      IsHitTestVisible = true;
      var viewMode = (ItemViewMode)GetValue(ViewModeProperty);

      // READ ONLY VIEWMODE
      if (viewMode == ItemViewMode.ReadOnly)      
        autoSuggestTextBox.Disable();      
    }

    public void PrepareForPrintingOnImage()
    {
      // Only the border's colors are cleared; the text content is left as is.
      border.BorderBrush = new SolidColorBrush(Colors.Transparent);
      border.Background = new SolidColorBrush(Colors.Transparent);
    }

    public void FindMe()
    {
      Animations.FlashBorder(border, Colors.LimeGreen, .2, 5);
    }

    /// <summary>
    /// ActualLineCount is read through its getter, so a stored 1 reaches the clone as 2.
    /// </summary>
    public IFormItem Clone() => new MultiLineText()
    {
      Text = Text,
      AvailableLines = AvailableLines,
      ActualLineCount = ActualLineCount,
      TabIndex = TabIndex
    };

    #endregion
  }
}
