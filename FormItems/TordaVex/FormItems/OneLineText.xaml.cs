/*
 * Single-line text form item with bindable text and input mode, exposing InputModeChanged as a
 * routed event on this control. PrepareForActualUse enables hit testing and disables the text box
 * in read-only view mode. PrepareForPrintingOnImage clears the border's colors, and Clone copies
 * text, input mode and tab index.
 */
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.UserControls;
using FormItems.Abstractions;
using FormItems.Helpers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static TorroRen.Helpers.DP;
using static TordaVex.Helpers.Extensions;

namespace TordaVex.FormItems
{
  /// <summary> 
  /// Interaction logic for OneLineText.xaml 
  /// </summary> 
  public partial class OneLineText : UserControl, IFormItem, ITextInputMode
  {

    #region DependencyProperty's

    public static readonly DependencyProperty InputModeProperty = Register<TextInputMode, OneLineText>(nameof(InputMode));
    public static readonly DependencyProperty TextProperty = Register<string, OneLineText>(nameof(Text));



    #endregion

    #region Events

    public event RoutedEventHandler InputModeChanged
    {
      // Handlers are stored by the routed event system on this element rather than in a delegate
      // field.
      add { this.AddHandler(TordaVex.Helpers.Extensions.InputModeChangedEvent, value); }
      remove { this.RemoveHandler(TordaVex.Helpers.Extensions.InputModeChangedEvent, value); }
    }

    #endregion

    #region Properties  

    /// <summary>
    /// Unlike Dropdown and UncheckedBox, the form's tab index here is set on the control itself.
    /// </summary>
    int IFormItem.TabIndex { get => TabIndex; set => TabIndex = value; }

    public string Text
    {
      get { return (string)this.GetValue(TextProperty); }
      set { this.SetValue(TextProperty, value); }
    }

    /// <summary>
    /// False for null, empty, or spaces only; a tab or line break alone counts as a value.
    /// </summary>
    public bool HasValue { get => !(string.IsNullOrEmpty(Text) || Text.All(ch => ch == ' ')); }

    public TextInputMode InputMode
    {
      get { return (TextInputMode)this.GetValue(InputModeProperty); }
      set { this.SetValue(InputModeProperty, value); }
    }

    #endregion

    #region Constructors

    public OneLineText()
    {
      InitializeComponent();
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
      border.BorderBrush = new SolidColorBrush(Colors.Transparent);
      border.Background = new SolidColorBrush(Colors.Transparent);
    }

    public void FindMe()
    {
      Animations.FlashBorder(border, Colors.LimeGreen, .2, 5);
    }

    public IFormItem Clone() => new OneLineText()
    {
      Text = Text,
      InputMode = InputMode,
      TabIndex = TabIndex
    };

    #endregion
  }
}
