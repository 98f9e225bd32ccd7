/*
 * Check box form item whose checked state is a plain field, drawn by showing or hiding a checkMark
 * path in the button's template. The box can belong to a group by string id. Clicks toggle the
 * state only after PrepareForActualUse turns checking on, and every set of IsChecked raises
 * CheckChanged.
 */
using FormItems.Abstractions;
using FormItems.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TordaVex.Helpers;
using static TorroRen.Helpers.DP;
using static TordaVex.Helpers.Extensions;
using FormItems.Helpers;
using TordaVex.Models;

namespace TordaVex.FormItems
{
  /// <summary> 
  /// Interaction logic for UncheckedBox.xaml 
  /// </summary> 
  public partial class UncheckedBox : UserControl, IFormItem, IGroupable, ICheckBox
  {
    #region Fields 

    private bool isChecked = false;

    #endregion

    #region Events

    public event EventHandler<CheckChangedEventArgs> CheckChanged;

    #endregion

    #region Properties

    /// <summary>
    /// The form's tab index goes to the inner button, while the public TabIndex below stays on the
    /// control itself.
    /// </summary>
    int IFormItem.TabIndex { get => btn.TabIndex; set => btn.TabIndex = value; }
    public new int TabIndex { get => base.TabIndex; set => base.TabIndex = value; }

    public bool IsGrouped { get => !string.IsNullOrEmpty(GroupId); }

    public string GroupId { get; private set; }

    public bool IsChecked
    {
      get => isChecked;
      set 
      {
        isChecked = value;
        // The template must already be applied; the mark is looked up by name on each set.
        var mark = (Path)btn.Template.FindName("checkMark", btn);

        if (value == true)        
          mark.Visibility = Visibility.Visible;        
        else
          mark.Visibility = Visibility.Hidden;

        // Raised on every set, including setting the same value again.
        CheckChanged?.Invoke(this, new CheckChangedEventArgs(value));
      }
    }

    public bool IsCheckingEnabled { get; set; }

    /// <summary>
    /// Always true, so an unchecked box also counts as having a value.
    /// </summary>
    public bool HasValue { get => true; }

    #endregion

    #region Constructors

    public UncheckedBox()
    {
      InitializeComponent();
    }

    #endregion

    #region Handlers

    private void btn_Click(object sender, RoutedEventArgs e)
    {
      if (IsCheckingEnabled)
        IsChecked = !IsChecked;
    }

    #endregion

    #region Methods

    public void PrepareForActualUse()
    {
      IsCheckingEnabled = true;
      IsHitTestVisible = true;
      btn.BorderThickness = new Thickness(0);

      var viewMode = (ItemViewMode)GetValue(ViewModeProperty);

      // READ ONLY VIEWMODE
      if (viewMode == ItemViewMode.ReadOnly)      
        btn.IsEnabled = false;      
    }

    public void PrepareForPrintingOnImage()
    {
      btn.Background = new SolidColorBrush(Colors.Transparent);
    }

    public void FindMe()
    {

    }

    public IFormItem Clone()
    {
      // The checked state is not copied, so a clone starts unchecked with checking enabled or
      // disabled as configured here.
      var clonedBox = new UncheckedBox()
      {
        IsCheckingEnabled = IsCheckingEnabled,
      };

      ((IFormItem)clonedBox).TabIndex = ((IFormItem)this).TabIndex;

      // An empty group id counts as ungrouped, so it is not copied.
      if (IsGrouped)
        clonedBox.Group(GroupId);

      return clonedBox;
    }


    public void Group(string groupId)
    {
      GroupId = groupId;
    }

    public void Ungroup()
    {
      GroupId = null;
    }

    #endregion
  }
}
