/*
 * Lets the user view and change the tab order of a set of form fields. The constructor wraps each
 * InsertionRectangle in a TabIndexInfo, keeps the pair in a dictionary, and binds the infos to the
 * list view. Index changes go through SetIndexInfo so the info and its field agree, and
 * ReorderCollection then re-sorts the list by index. The list view selection and the shared
 * SelectedItemsList mirror each other, and each handler detaches the other while copying to avoid
 * a feedback loop. Manual ordering hooks PreviewMouseDown on fields and numbers them in the order
 * they are clicked.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.Helpers;
using TordaVex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVex.Windows {
  public partial class OrderTabIndexWindow : Window {
    private readonly IEnumerable<InsertionRectangle> formItems;
    private readonly SelectedItemsList selectedList;
    /// <summary>
    /// Maps each list entry back to its field; GetInfoForItem searches the values the other way.
    /// </summary>
    private readonly Dictionary<TabIndexInfo, InsertionRectangle> itemsDic;
    private readonly ObservableCollection<TabIndexInfo> infosCollection;
    /// <summary>
    /// Both stay -1 until manual ordering starts; current is the next index to hand out and end is
    /// one past the last.
    /// </summary>
    private int manualOrder_currentTabIndex = -1;
    private int manualOrder_endTabIndex = -1;

    public OrderTabIndexWindow( IEnumerable<InsertionRectangle> formItems, SelectedItemsList selectedList) {
      InitializeComponent();
      this.CloseOnEscape();

      this.formItems = formItems;
      this.selectedList = selectedList;
      itemsDic = new Dictionary<TabIndexInfo, InsertionRectangle>();

      foreach (var item in formItems) {
        string name = (string)item.GetValue(Extensions.ItemNameProperty);
        // A field with no item name is listed under its type name instead.
        if(name == string.Empty) {
          name = item.FormItemType.Name;
        }
        TabIndexInfo info = new TabIndexInfo {
          Index = item.TabIndex,
          ItemName = name,
          X = item.X,
          Y = item.Y,
        };
        itemsDic.Add(info, item);
        item.ShowTabIndex();
      }

      infosCollection = new ObservableCollection<TabIndexInfo>(itemsDic.Keys);
      DataContext = new { InfosCollection = infosCollection };

      // int.MaxValue marks a field that has no tab index yet. If no field has one, all are
      // numbered from 1. Otherwise only the unnumbered ones are numbered, after the largest
      // existing index: with existing 1 to 4 and two new fields, those get 5 and 6.
      if (infosCollection.All(i => i.Index == int.MaxValue)) {
        AutoReorder();
      } else if (infosCollection.Any(i => i.Index == int.MaxValue)) {
        var toAdd = infosCollection.Where(i => i.Index == int.MaxValue).ToList();
        var rectToAdd = toAdd.Select(ii => itemsDic[ii]).ToList();
        var startIndex = infosCollection.Where(i => i.Index != int.MaxValue).Max(i => i.Index);

        AutoReorder(rectToAdd, startIndex + 1);
      }

      // Clearing before subscribing makes the window start with nothing selected.
      selectedList.Clear();
      selectedList.SelectionChanged += SelectedList_SelectionChanged;

      ReorderCollection();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) {
      Close();
    }

    private void TitleBarBorder_MouseDown(object sender, MouseButtonEventArgs e) {
      if (e.ChangedButton == MouseButton.Left)
        DragMove();
    }

    private void AutoReorderButton_Click(object sender, RoutedEventArgs e) {
      AutoReorder();
    }

    private void AutoReorder() {
      //top-left -> right -> down -> right -> ... -> bottom-right
      var orderedItems = formItems.OrderBy(i => i.Y).ThenBy(i => i.X).ToList();
      // Fields are taken row by row, by Y then X, and numbered from 1 in that order.
      for (int i = 0; i < formItems.Count(); i++) {
        var item = orderedItems[i];
        var tabIndexInfo = GetInfoForItem(item);
        SetIndexInfo(tabIndexInfo, i + 1);
      }

      ReorderCollection();
    }

    private void AutoReorder(List<InsertionRectangle> items, int startIndex) {
      //top-left -> right -> down -> right -> ... -> bottom-right
      var orderedItems = items.OrderBy(i => i.Y).ThenBy(i => i.X).ToList();
      // Same row-major order as above, but numbering starts at startIndex and covers only the
      // given fields.
      for (int i = 0; i < items.Count; i++) {
        var item = orderedItems[i];
        var tabIndexInfo = GetInfoForItem(item);
        SetIndexInfo(tabIndexInfo, i + startIndex);
      }

      ReorderCollection();
    }

    private void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      // Detached so the shared list's change event does not rebuild the list view selection while
      // it is being copied.
      selectedList.SelectionChanged -= SelectedList_SelectionChanged;

      foreach (TabIndexInfo info in e.AddedItems) {
        selectedList.Add(itemsDic[info]);
      }

      foreach (TabIndexInfo info in e.RemovedItems) {
        selectedList.Remove(itemsDic[info]);
      }

      EnableAvailableOrderButtons();

      selectedList.SelectionChanged += SelectedList_SelectionChanged;
    }

    /// <summary>
    /// Rebuilds the list view selection from the shared list, with the list view handler detached
    /// to stop it writing back.
    /// </summary>
    private void SelectedList_SelectionChanged(object sender, EventArgs e) {
      itemsListView.SelectionChanged -= ItemsListView_SelectionChanged;
      itemsListView.SelectedItems.Clear();
      foreach (InsertionRectangle rect in selectedList) {
        itemsListView.SelectedItems.Add(GetInfoForItem(rect));
      }

      EnableAvailableOrderButtons();

      itemsListView.SelectionChanged += ItemsListView_SelectionChanged;
    }

    private void SwapButton_Click(object sender, RoutedEventArgs e) {
      var selectedItems = itemsListView.SelectedItems;
      // EnableAvailableOrderButtons enables this button only when exactly two items are selected.
      if (selectedItems.Count != 2) {
        throw new InvalidOperationException("Swapping should be enabled only when two item are selected");
      }

      var one = (TabIndexInfo)selectedItems[0];
      var two = (TabIndexInfo)selectedItems[1];

      // Exchanges the two indexes: entries at 2 and 5 end up at 5 and 2.
      int tmp = one.Index;
      SetIndexInfo(one, two.Index);
      SetIndexInfo(two, tmp);

      ReorderCollection();
    }

    private void SetIndexInfo(TabIndexInfo indexInfo, int newIndex) {
      // The info and the field must both change, or the list and the form would disagree.
      indexInfo.Index = newIndex;
      itemsDic[indexInfo].TabIndex = newIndex;
    }

    private void ManualFromSelectedButton_Click(object sender, RoutedEventArgs e) {
      var firstItemInfo = itemsListView.SelectedItem as TabIndexInfo;

      var firstItem = itemsDic[firstItemInfo];

      // Position in the sorted list; the selected field and every field after it are renumbered by
      // clicks, starting from the selected field's own index.
      var index = infosCollection.IndexOf(firstItemInfo);
      manualOrder_currentTabIndex = firstItemInfo.Index;
      manualOrder_endTabIndex = manualOrder_currentTabIndex + formItems.Count() - index;

      for (int i = index; i < formItems.Count(); i++) {
        var item = itemsDic[infosCollection[i]];
        item.PreviewMouseDown += Item_MouseDown;
        item.LockForManualTabOrder();
      }

      DisableSwapButton();
      DisableManualFromSelected();
      DisableAutoReorder();
    }

    private void Item_MouseDown(object sender, MouseButtonEventArgs e) {
      var item = (InsertionRectangle)sender;
      // Each click takes the next index and removes the handler, so every locked field is counted
      // once.
      item.TabIndex = manualOrder_currentTabIndex;
      var tabInfo = GetInfoForItem(item);
      tabInfo.Index = item.TabIndex;
      manualOrder_currentTabIndex++;
      item.UnlockManualOrder();
      item.PreviewMouseDown -= Item_MouseDown;

      // Marks the click handled so it goes no further as an ordinary mouse press on the field.
      e.Handled = true;

      // With 5 fields, starting at the third with index 3, clicks assign 3, 4 and 5, and the
      // counter reaches the end index 6. Only then is the list re-sorted.
      if (manualOrder_currentTabIndex == manualOrder_endTabIndex) {
        // Swap and manual-order buttons are not re-enabled here; they follow the next selection
        // change.
        ReorderCollection();
        EnableAutoReorder();
      }
    }

    /// <summary>
    /// One selection enables manual ordering from that item, two enable swapping, any other count
    /// disables both.
    /// </summary>
    private void EnableAvailableOrderButtons() {
      switch (selectedList.Count) {
        case 1:
          DisableSwapButton();
          EnableManualFromSelected();
          break;
        case 2:
          DisableManualFromSelected();
          EnableSwapButton();
          break;
        default:
          DisableSwapButton();
          DisableManualFromSelected();
          break;
      }
    }

    private void DisableAutoReorder() {
      autoReorderButton.IsEnabled = false;
    }

    private void EnableAutoReorder() {
      autoReorderButton.IsEnabled = true;
    }

    private void DisableManualFromSelected() {
      manualFromSelectedButton.IsEnabled = false;
    }

    private void EnableManualFromSelected() {
      manualFromSelectedButton.IsEnabled = true;
    }

    private void EnableSwapButton() {
      swapButton.IsEnabled = true;
    }

    private void DisableSwapButton() {
      swapButton.IsEnabled = false;
    }

    private void ReorderCollection() {
      // The list is cleared and refilled in index order so the bound view shows the new order.
      var ordered = infosCollection.OrderBy(i => i.Index).ToList();

      infosCollection.Clear();

      foreach (var item in ordered) {
        infosCollection.Add(item);
      }
    }

    private TabIndexInfo GetInfoForItem(InsertionRectangle rect) {
      // Single throws if the field is not in the dictionary or appears more than once.
      return itemsDic.Single(kvPair => kvPair.Value == rect).Key;
    }

    private void rootWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      // The selected list outlives this window, so the handler is detached and the fields' display,
      // locks and waiting manual-order clicks are reset.
      selectedList.SelectionChanged -= SelectedList_SelectionChanged;

      // Fields still waiting for a manual-order click are unhooked too, so later clicks do not
      // change their index.
      foreach (var item in formItems) {
        item.PreviewMouseDown -= Item_MouseDown;
        item.HideTabIndex();
        item.IsSelected = false;
        item.UnlockManualOrder();
      }
    }

    private void ItemsListView_ItemDoubleClick(object sender, MouseButtonEventArgs e) {
      var listViewItem = (ListViewItem)sender;
      var tabIndexInfo = (TabIndexInfo)listViewItem.DataContext;

      // Points the user to the field behind the double-clicked row.
      itemsDic[tabIndexInfo].FindMe();
    }
  }
}
