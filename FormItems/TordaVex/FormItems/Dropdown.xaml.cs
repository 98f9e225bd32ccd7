/*
 * Combo-box form item whose options and selection are dependency properties, so they can be bound.
 * PrepareForActualUse makes it clickable and disables the combo box in read-only view mode.
 * PrepareForPrintingOnImage swaps the whole content for a plain TextBlock showing the chosen
 * option. Clone builds a copy with new option objects, the matching selection and the same tab
 * index.
 */
using TordaVex.Helpers;
using TordaVex.Models;
using FormItems.Abstractions;
using FormItems.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static TorroRen.Helpers.DP;
using static TordaVex.Helpers.Extensions;

namespace TordaVex.FormItems
{
  /// <summary> 
  /// Interaction logic for Dropdown.xaml 
  /// </summary> 
  public partial class Dropdown : UserControl, IFormItem, IDropdownItem
  {
    #region DependencyProperty's

    public static readonly DependencyProperty SelectedOptionProperty = Register<DropdownOption, Dropdown>(nameof(SelectedOption));
    public static readonly DependencyProperty ItemsSourceProperty = Register<ObservableCollection<DropdownOption>, Dropdown>(nameof(ItemsSource));

    #endregion

    #region Properties

    /// <summary>
    /// The form's tab order is applied to the inner combo box rather than to the user control
    /// itself.
    /// </summary>
    int IFormItem.TabIndex { get => comboBox.TabIndex; set => comboBox.TabIndex = value; }

    public ObservableCollection<DropdownOption> ItemsSource
    {
      get { return (ObservableCollection<DropdownOption>)this.GetValue(ItemsSourceProperty); }
      set { this.SetValue(ItemsSourceProperty, value); }
    }

    public DropdownOption SelectedOption
    {
      get { return (DropdownOption)this.GetValue(SelectedOptionProperty); }
      set { this.SetValue(SelectedOptionProperty, value); }
    }

    /// <summary>
    /// True once any option is selected; the option's content is not checked.
    /// </summary>
    public bool HasValue { get => (SelectedOption != null); }

    #endregion

    #region Constructors

    public Dropdown()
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
        comboBox.IsEnabled = false;
    }

    public void PrepareForPrintingOnImage()
    {
      var textblock = new TextBlock()
      {
        Margin = new Thickness(7, 5, 5, 5)
      };

      // With no selection the TextBlock stays empty, leaving blank space where the option would
      // be.
      var item = comboBox.SelectedItem as DropdownOption;
      if (item != null)
      {
        textblock.Text = item.Content;
        textblock.Foreground = item.TextSolidBrush;
        textblock.FontSize = comboBox.FontSize;
        textblock.FontFamily = comboBox.FontFamily;
        textblock.FontWeight = comboBox.FontWeight;
      }
     
      // The border is detached from the logical tree before Content is replaced by the TextBlock.
      RemoveLogicalChild(border);
      Content = textblock;
    }

    private void ComboBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Space)
      {
        comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
      }
    }

    public void FindMe()
    {
      Animations.FlashBorder(border, Colors.LimeGreen, .2, 5);
    }

    public IFormItem Clone()
    {
      var clonedDropDown = new Dropdown()
      {
        ItemsSource = new ObservableCollection<DropdownOption>()
      };

      if (ItemsSource.Count > 0)
      {
        foreach (var item in ItemsSource)
        {
          // Each option is copied into a new DropdownOption holding only Content and TextColor, so
          // the clone shares no option objects with this control.
          clonedDropDown.ItemsSource.Add(new DropdownOption()
          {
            Content = item.Content,
            TextColor = item.TextColor,
          });
        }

        if(SelectedOption != null)
        {
          // The selection is carried over by position: if the second option is selected here,
          // index 1 selects the second copied option in the clone.
          var itemIndex = ItemsSource.IndexOf(SelectedOption);
          clonedDropDown.SelectedOption = clonedDropDown.ItemsSource[itemIndex];
        }
      }

      ((IFormItem)clonedDropDown).TabIndex = ((IFormItem)this).TabIndex;

      return clonedDropDown;
    }

    #endregion
  }
}
