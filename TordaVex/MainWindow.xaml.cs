/*
 * Main editor window that places, selects, moves, aligns, groups, copies and deletes item
 * rectangles over a background image, then writes them to a form XML file. The constructor reads
 * command-line arguments and loads the image. If the form file exists, it also loads size presets
 * and renders the saved items; Window_Loaded then binds the template checkboxes and picks the view
 * scale. New and pasted rectangles join the editor only when they raise Released, which sends them
 * through OnInsertionRectangleReleased. allItems is the list that gets serialized, searched by
 * area selection and toggled by undo/redo; selectedItems is the set that menu commands, drags and
 * arrow keys act on.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex;
using TordaVex.FormItems;
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.Services;
using TordaVex.UserControls;
using TordaVex.Windows;
using FormItems;
using FormItems.Abstractions;
using FormItems.Helpers;
using FormItems.Models;
using FormItems.Serialization;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TordaVex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Last right-click point in itemsCanvas coordinates, set by OpenContextMenu. Each insert
        /// moves it by 30,30, and the paste menu uses it plus 10,10. While it is null, an insert
        /// starts at (50,50) and a menu paste lands at (10,10).
        /// </summary>
        private Point? insertLocation = null;
        /// <summary>
        /// Found in the window template only in Window_Loaded; GenerateXmlForm reads their state,
        /// so saving depends on Loaded having run.
        /// </summary>
        private CheckBox drawingEnabledCheckbox, userTextEnabledCheckbox;
        /// <summary>
        /// Every registered rectangle: ones rendered from the form file, plus ones released after
        /// insertion or paste. Serialization, area selection and Ctrl+A use this list, not the
        /// canvas children.
        /// </summary>
        private readonly List<InsertionRectangle> allItems = new List<InsertionRectangle>();
        private readonly SelectedItemsList selectedItems = new SelectedItemsList();
        /// <summary>
        /// Undo and redo store rectangles, not operations: popping one toggles it in or out of
        /// allItems and the canvas. Inserts and deletes both push onto undoStack.
        /// </summary>
        private readonly Stack<InsertionRectangle> redoStack = new Stack<InsertionRectangle>();
        private readonly Stack<InsertionRectangle> undoStack = new Stack<InsertionRectangle>();
        /// <summary>
        /// Remembers the mouse position of the last Ctrl+V and the last position of the current
        /// paste streak.
        /// </summary>
        private readonly SessionDataStore sessionData = new SessionDataStore();
        private ItemPropertiesWindow propertiesWindow;
        /// <summary>
        /// Scale given on the command line; when set, Window_Loaded applies it instead of the scale
        /// from CalculateScale.
        /// </summary>
        private double? viewScaleOverride = null;
        private FormInfo formInfo;
        /// <summary>
        /// Set only by ScaleView and handed to the properties window; it stays 0 until a scale has
        /// been applied.
        /// </summary>
        private double currentViewScale;
        /// <summary>
        /// Comma-separated command-line value split into trimmed entries, for example "A, B" gives
        /// ["A", "B"]; an empty array when the argument is absent.
        /// </summary>
        private string[] customDicomMacros;
        /// <summary>
        /// True from an insert menu click until the new rectangle is released; while set,
        /// RootCanvas_MouseDown starts no selection rectangle.
        /// </summary>
        private bool userInsertingItem = false;
        /// <summary>
        /// Background bitmap kept for CalculateScale, which needs its pixel size.
        /// </summary>
        private BitmapImage image;
        private readonly string formPath;
        /// <summary>
        /// Set when argument validation fails or the image file is missing. Window_Loaded then
        /// reports invalidInitializationError and shuts down, and Window_Closing skips the save
        /// prompt.
        /// </summary>
        private readonly bool invalidInitialization = false;
        private readonly string invalidInitializationError;
        /// <summary>
        /// Context-menu items whose tag contains this substring act on a selection; all other items
        /// insert new controls.
        /// </summary>
        private readonly string toolItemTag = "tool";

        public MainWindow()
        {
            // Runs first so that named elements such as rootCanvas and itemsCanvas exist before
            // LoadImage and RenderForm touch them.
            InitializeComponent();
            WindowHelper.MainWindow = this;

            // Arguments come from the process command line, not from constructor parameters.
            CliArgs args = new CliArgs(Environment.GetCommandLineArgs());
            try
            {
                // On failure, the flag and message are recorded and shutdown is requested, but the
                // constructor keeps running past this block.
                args.Validate();
            }
            catch (Exception ex)
            {
                invalidInitialization = true;
                invalidInitializationError = ex.Message;
                MessageBox.Show(ex.Message, "Argument Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }

            string imageSrcPath = args.GetValue(CliArgs.ImgPathArgName);
            formPath = args.GetValue(CliArgs.FormPathArgName);
            // Position defaults to 0 when the argument is absent; a present value that
            // double.Parse cannot read throws FormatException.
            Left = args.GetValue(CliArgs.WindowXArgName, 0, (x) => double.Parse(x));
            Top = args.GetValue(CliArgs.WindowYArgName, 0, (x) => double.Parse(x));
            viewScaleOverride = args.GetValue<double?>(CliArgs.ViewScaleOverrideArgName, null, (x) => double.Parse(x));
            // A static property, so the mere presence of the flag turns DICOM tag editing on for
            // every properties window.
            ItemPropertiesWindow.IsDicomTagEnabled = args.Contains(CliArgs.DicomArgName);
            customDicomMacros = args.GetValue<string[]>(CliArgs.CustomDicomMacrosArgName, new string[] { }, x => x.Split(',').Select(s => s.Trim()).ToArray());

            // A missing image sets the failure flag and returns early, leaving formInfo null and
            // skipping key-hold registration. Window_Loaded checks the flag before formInfo is
            // read.
            if (File.Exists(imageSrcPath))
            {
                LoadImage(imageSrcPath);
            } else
            {
                invalidInitialization = true;
                invalidInitializationError = "The provided image path does not exist. Please check your input and try again";
                return;
            }

            // Size presets are loaded into SizePresetStore before the saved items are rendered.
            if (File.Exists(formPath))
            {
                LoadSizePresets();
                RenderForm();
            }
            else
            {
                // A new form gets version "2.0" with drawing and user text enabled; the two
                // checkboxes start from these values.
                formInfo = new FormInfo("2.0", true, true);
            }

            this.RegisterForKeyHolding();
            propertiesWindow = null;
        }

        /// <summary>
        /// Draws the saved items onto itemsCanvas, keeps the renderer's FormInfo, then wires each
        /// canvas child as an already placed item. The loop casts every child to
        /// InsertionRectangle, so anything else on the canvas at this point would throw. Rendered
        /// items are not pushed onto undoStack, so Undo cannot remove them.
        /// </summary>
        private void RenderForm()
        {
            using (var renderer = new FormEditorRenderer(this.itemsCanvas, this.formPath))
            {
                renderer.Render();
                this.formInfo = renderer.FormInfo;
            }

            foreach (InsertionRectangle rect in this.itemsCanvas.Children)
            {
                // Rendered items are complete, so Released is detached in case it was wired; only
                // click and drag handlers are attached.
                rect.Released -= InsertionRect_Released;
                rect.MouseLeftButtonDown += Rect_MouseLeftButtonDown;
                rect.MouseRightButtonDown += Rect_MouseRightButtonDown;
                rect.SelectionDrag += Rect_SelectionDrag;
                allItems.Add(rect);
            }
        }

        /// <summary>
        /// Reads every size preset from the form file and gives the whole set to SizePresetStore.
        /// </summary>
        private void LoadSizePresets()
        {
            using (var formDeserializer = new FormXmlDeserializer(this.formPath))
            {
                var presetContainer = formDeserializer.ReadAllSizePresets();
                SizePresetStore.Initialize(presetContainer);
            }
        }

        /// <summary>
        /// Sizes the window to the scaled image, capped near 90% of the work area, and sets the
        /// canvas sizes. Without an image background it falls back to 800x600. Example at scale 1
        /// with a 1000x800 image on a 1920x1040 work area: the width becomes 1000 + scroll bar
        /// width + 4, the height fits, both bars are disabled, and the scroll bar width is taken
        /// back, giving 1004. The height becomes 800 plus the toolbar height plus 3.
        /// </summary>
        private void SetWindowDimensionBasedOnImage(double scale = 1)
        {
            if (!(this.rootCanvas.Background is ImageBrush))
            {
                this.rootCanvas.Width = 800;
                this.rootCanvas.Height = 600;
                return;
            }

            Rect workingArea = SystemParameters.WorkArea;

            ImageBrush background = this.rootCanvas.Background as ImageBrush;
            BitmapImage image = background.ImageSource as BitmapImage;
            double scrollWidth = SystemParameters.VerticalScrollBarWidth + 4;
            double fullWidth = image.Width * scale;
            double fullHeight = image.Height * scale;
            if (fullWidth > workingArea.Width)
            {
                // Too wide: 90% of the work area plus room for the vertical scroll bar, and the
                // image scrolls horizontally.
                fullWidth = workingArea.Width * 0.9 + scrollWidth;
                this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            else
            {
                this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                fullWidth += scrollWidth;
            }

            if (fullHeight > workingArea.Height)
            {
                // Too tall: 90% of the work area, and the image scrolls vertically.
                fullHeight = workingArea.Height * 0.9;
                this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            } else
            {
                // When the height fits, the vertical scroll bar is disabled, and the horizontal one
                // too when the width fits, the reserved scroll bar width is taken back, and the
                // toolbar row plus 3 for the border is added to the height.
                this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                if (image.Width * scale <= workingArea.Width)
                    this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                fullWidth -= SystemParameters.VerticalScrollBarWidth;
                var toolbarHeight = (GridLength)Application.Current.Resources["ToolbarHeight"];
                fullHeight += toolbarHeight.Value + 3;
            }

            this.Width = fullWidth;
            this.Height = fullHeight;

            // rootCanvas takes the scaled size because layout measures it. itemsCanvas keeps the
            // unscaled size because its RenderTransform does the scaling without affecting layout,
            // so item coordinates stay in image pixels.
            this.rootCanvas.Width = image.Width * scale;
            this.itemsCanvas.Width = image.Width;
            this.rootCanvas.Height = image.Height * scale;
            this.itemsCanvas.Height = image.Height;

        }

        /// <summary>
        /// Uses the image as the rootCanvas background, pinned to the top-left corner and not
        /// tiled; SetWindowDimensionBasedOnImage later gives the canvas the image's aspect ratio.
        /// </summary>
        private void LoadImage(string imgPath)
        {
            Uri imageUri = new Uri(imgPath, UriKind.RelativeOrAbsolute);
            this.image = new BitmapImage(imageUri);
            ImageBrush background = new ImageBrush()
            {
                ImageSource = image,
                Stretch = Stretch.Uniform,
                TileMode = TileMode.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };

            rootCanvas.Background = background;
        }

        private void Canvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenContextMenu(e);
        }

        private void OpenContextMenu(MouseButtonEventArgs e)
        {
            // The position is taken in itemsCanvas coordinates, so it matches the unscaled item
            // areas at any view scale.
            Point clickPoint = e.GetPosition(itemsCanvas);
            bool clickOnSelectedItem = selectedItems.Any(i => i.GetCurrentAreaInfo().ToRect().Contains(clickPoint));
            // Menu items are filtered before the menu opens, and the click is kept as the next
            // insertion point.
            FilterContextMenuItems(clickOnSelectedItem);
            itemsCanvas.ContextMenu.IsOpen = true;
            insertLocation = clickPoint;
        }

        /// <summary>
        /// Splits context-menu items by whether their tag contains the tool substring and shows one
        /// of three sets. With no selection, or a click outside the selection, the selection is
        /// cleared and only insert items and, if something was copied, paste are shown. With one
        /// selected item, only delete, copy and save-as-preset are shown. With several, every tool
        /// item except save-as-preset is shown.
        /// </summary>
        private void FilterContextMenuItems(bool clickOnSelectedItem)
        {
            List<MenuItem> toolItems = new List<MenuItem>();
            List<MenuItem> dataItems = new List<MenuItem>();
            foreach (object child in this.contextMenu.Items)
            {
                MenuItem item = child as MenuItem;
                if (item == null) continue;
                string tag = item.GetStringTag();
                if (tag.Contains(toolItemTag))
                    toolItems.Add(item);
                else
                    dataItems.Add(item);
            }

            // A right-click outside the current selection drops the selection, so the menu offers
            // inserts instead of acting on items that were not clicked.
            if (selectedItems.Count == 0 || !clickOnSelectedItem)
            {
                selectedItems.Clear();
                toolItems.ForEach(i => i.Visibility = Visibility.Collapsed);
                dataItems.ForEach(i => i.Visibility = Visibility.Visible);
                pasteMenuItem.Visibility = CloneHelper.CanPaste ? Visibility.Visible : Visibility.Collapsed;
                pasteItemSeperator.Visibility = pasteMenuItem.Visibility;
            } 
            else if (selectedItems.Count() == 1)
            {
                pasteItemSeperator.Visibility = Visibility.Collapsed;
                toolItems.ForEach(i => i.Visibility = Visibility.Collapsed);
                dataItems.ForEach(i => i.Visibility = Visibility.Collapsed);
                toolItems
                    .Where(i =>
                    {
                        string tag = i.GetStringTag();
                        return tag.Contains("delete") || tag.Contains("copy") || tag.Contains("saveAsPreset");
                    })
                    .ToList()
                    .ForEach(i => i.Visibility = Visibility.Visible);

                var selectedItem = selectedItems.First();
                // Here the group and ungroup items are already collapsed as tool items; a single
                // grouped checkbox gets only the ungroup option. The cast requires that the
                // FormItem of both checkbox types implements IGroupable.
                if (selectedItem.FormItemType == typeof(CheckedBox) || selectedItem.FormItemType == typeof(UncheckedBox))
                {
                    IGroupable groupable = selectedItem.FormItem as IGroupable;
                    if (groupable.IsGrouped)
                    {
                        this.groupMenuItem.Visibility = Visibility.Collapsed;
                        this.ungroupMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.groupMenuItem.Visibility = Visibility.Collapsed;
                        this.ungroupMenuItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                toolItems.ForEach(i => i.Visibility = Visibility.Visible);
                dataItems.ForEach(i => i.Visibility = Visibility.Collapsed);
                // Single requires exactly one tool item tagged saveAsPreset and throws otherwise.
                toolItems.Single(i => i.GetStringTag().Contains("saveAsPreset")).Visibility = Visibility.Collapsed;
                this.pasteMenuItem.Visibility = Visibility.Collapsed;
                this.pasteItemSeperator.Visibility = Visibility.Visible;
                this.copyMenuItem.Visibility = Visibility.Visible;

                // Grouping is offered only when every selected item is a checkbox, and the choice
                // of group or ungroup depends on whether they already form one group.
                bool selectedAllCheckBoxes = selectedItems.All(i => i.FormItemType == typeof(CheckedBox) || i.FormItemType == typeof(UncheckedBox));
                if (selectedAllCheckBoxes)
                {
                    bool areGrouped = GroupHelper.AreGroup(selectedItems);
                    if(areGrouped)
                    {
                        this.groupMenuItem.Visibility = Visibility.Collapsed;
                        this.ungroupMenuItem.Visibility = Visibility.Visible;
                    } else
                    {
                        this.groupMenuItem.Visibility = Visibility.Visible;
                        this.ungroupMenuItem.Visibility = Visibility.Collapsed;
                    }
                } else
                {
                    this.groupMenuItem.Visibility = Visibility.Collapsed;
                    this.ungroupMenuItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Closes any properties window first, then opens the tab-order window without blocking,
        /// handing it the live item and selection lists.
        /// </summary>
        private void TabIndexReorder_Click(object sender, RoutedEventArgs e)
        {
            if (propertiesWindow != null)
            {
                propertiesWindow.Close();
                propertiesWindow = null;
            }

            var reorderWindow = new OrderTabIndexWindow(allItems, selectedItems);
            reorderWindow.Show();

        }

        private void InsertControlMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            string itemTag = item.GetStringTag();
            // The clicked menu item's tag names the form item type to create.
            Type itemType = FormItemHelpers.GetFormItemType(itemTag);

            // Inserts step diagonally: after a right-click at (100,200), the first insert goes to
            // (130,230) and the next to (160,260).
            if (insertLocation == null)
                insertLocation = new Point(50, 50);
            else
                insertLocation = new Point(insertLocation.Value.X + 30, insertLocation.Value.Y + 30);

            // The new rectangle joins allItems only when it raises Released, which
            // InsertionRect_Released handles.
            InsertionRectangle rect = new InsertionRectangle(insertLocation.Value, itemsCanvas, itemType)
            {
                AreaWidth = 80
            };

            userInsertingItem = true;
            rect.Released += InsertionRect_Released;
            rect.SelectionDrag += Rect_SelectionDrag;
        }

        private void Rect_SelectionDrag(object sender, DragDeltaEventArgs e)
        {
            // Dragging any item moves the whole selection by the same delta.
            Move.By(selectedItems, e.HorizontalChange, e.VerticalChange);
        }

        private void InsertionRect_Released(object sender, ItemAreaInfo info)
        {
            InsertionRectangle rect = (InsertionRectangle)sender;
            OnInsertionRectangleReleased(rect);
        }

        /// <summary>
        /// Registers a finished rectangle: it goes into allItems and onto undoStack, and Released
        /// is detached so later drags do not register it again. Left and right mouse handlers are
        /// attached. Pastes pass false so that no properties window opens.
        /// </summary>
        private void OnInsertionRectangleReleased(InsertionRectangle rect, bool showPropertiesWindow = true)
        {
            allItems.Add(rect);
            undoStack.Push(rect);

            if (showPropertiesWindow)
                ShowPropertiesWindowFor(rect);

            userInsertingItem = false;
            rect.Released -= InsertionRect_Released;
            rect.MouseLeftButtonDown += Rect_MouseLeftButtonDown;
            rect.MouseRightButtonDown += Rect_MouseRightButtonDown;
        }

        private void Rect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            InsertionRectangle rect = (InsertionRectangle)sender;
            // Right-clicking an item that is already selected keeps the selection, so menu
            // commands apply to all selected items.
            if (selectedItems.Contains(rect))
            {
                OpenContextMenu(e);
                return;
            }

            // Only the left Ctrl key extends the selection here, whereas left-click checks the
            // Control modifier.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
                selectedItems.Clear();

            selectedItems.Add(rect);

            OpenContextMenu(e);
        }

        private void Rect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InsertionRectangle rect = (InsertionRectangle)sender;

            // A single click replaces the selection unless Control is the only modifier held; a
            // double-click opens the properties window.
            if (e.ClickCount == 1)
            {
                if (Keyboard.Modifiers != ModifierKeys.Control)
                    selectedItems.Clear();

                if (rect.IsSelected)
                    selectedItems.Remove(rect);
                else
                    selectedItems.Add(rect);
            }
            else if (e.ClickCount == 2)
            {
                ShowPropertiesWindowFor(rect);
            }


            // Marked handled so the press is not routed further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// Keeps at most one properties window. Closing the old one runs PropertiesWindow_Closing,
        /// which clears the field before the new window is assigned.
        /// </summary>
        private void ShowPropertiesWindowFor(InsertionRectangle rect)
        {
            propertiesWindow?.Close();

            propertiesWindow = new ItemPropertiesWindow
            {
                CustomDicomMacros = customDicomMacros
            };

            propertiesWindow.Closing += PropertiesWindow_Closing;
            propertiesWindow.ShowForItem(rect, currentViewScale);
        }

        private void PropertiesWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The handler is detached and the reference cleared, so other code sees that no
            // properties window is open.
            propertiesWindow.Closing -= PropertiesWindow_Closing;
            propertiesWindow = null;
        }

        /// <summary>
        /// Yes saves and then closes, No closes without saving, and Cancel keeps the window open.
        /// Before closing, every other application window is closed. After a failed start-up the
        /// window closes with no prompt.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (invalidInitialization)
            {
                e.Cancel = false;
                return;
            }

            MessageBoxResult result = MessageBox.Show("Do you want to save changes to the form?", "Save Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            if (result == MessageBoxResult.Cancel)
                e.Cancel = true;
            else
            {
                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        GenerateXmlForm();
                    }
                    catch (Exception ex)
                    {
                        // A failed save, such as one with no -form path, keeps the window open.
                        MessageBox.Show($"Save failed. {ex.Message}.", "Form Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        e.Cancel = true;
                        return;
                    }
                }

                foreach (Window w in Application.Current.Windows)
                {
                    if (w == this)
                        continue;

                    w.Close();
                }
            }
        }

        /// <summary>
        /// Every press on the canvas background clears the selection. Unless an insertion is in
        /// progress, the press also starts a rubber-band selection from the press point.
        /// </summary>
        private void RootCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RemoveSelections();

            if (userInsertingItem)
                return;

            Point clickPoint = e.GetPosition(itemsCanvas);
            var selectionRect = new SelectionRectangle(clickPoint, itemsCanvas);
            selectionRect.Released += SelectionArea_Released;
        }

        /// <summary>
        /// Selects the items whose current area lies inside the released rubber-band area. The
        /// handler is detached because each selection rectangle is used once.
        /// </summary>
        private void SelectionArea_Released(object sender, ItemAreaInfo e)
        {
            selectedItems.Clear();
            var selectionRect = (SelectionRectangle)sender;
            selectionRect.Released -= SelectionArea_Released;

            List<InsertionRectangle> areaSelected = allItems.Where(i =>
            {
                ItemAreaInfo info = i.GetCurrentAreaInfo();
                return info.IsInside(e);
            }).ToList();

            selectedItems.AddRange(areaSelected);

            if (selectedItems.Count > 0)
            {
                // Any open properties window is closed once an area selection picks at least one
                // item.
                propertiesWindow?.Close();
            }
        }

        private void RemoveSelections()
        {
            selectedItems.Clear();
        }

        private void AlignMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The tag is matched by substring in the order left, right, top, bottom; a tag
            // matching none of them does nothing.
            string tag = (string)menuItem.Tag;
            if (tag.Contains("left"))
                Align.ToLeft(selectedItems);
            else if (tag.Contains("right"))
                Align.ToRight(selectedItems);
            else if (tag.Contains("top"))
                Align.ToTop(selectedItems);
            else if (tag.Contains("bottom"))
                Align.ToBottom(selectedItems);
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItems();
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedItems();
        }

        private void CopySelectedItems()
        {
            CloneHelper.Copy(this.selectedItems);
        }

        private void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Before any right-click the insertion point defaults to (0,0), so this pastes at
            // (10,10).
            Point insertLocation = this.insertLocation.GetValueOrDefault();
            var pasteAt = Point.Add(insertLocation, new System.Windows.Vector(10, 10));
            PasteClonedItems(pasteAt);
        }

        /// <summary>
        /// Pastes either the copied collection or a single copied item at the given point. Each
        /// clone is pulled back inside the right edge of the canvas, then gets Released and drag
        /// handlers. Calling Release on it at once registers it through PastedRect_Released without
        /// opening a properties window. Only the horizontal position is clamped.
        /// </summary>
        private void PasteClonedItems(Point at)
        {
            if (!CloneHelper.CanPaste) return;

            if (CloneHelper.CollectionCopy)
            {
                var cloned = CloneHelper.PasteCollection(itemsCanvas, at);
                foreach (var rect in cloned)
                {
                    if (IsOutOfBounds(rect, out double maxLeft))
                    {
                        Canvas.SetLeft(rect, maxLeft);
                    }
                    rect.Released += PastedRect_Released;
                    rect.SelectionDrag += Rect_SelectionDrag;
                    rect.Release();
                }
            } else {
                var cloned = CloneHelper.Paste(itemsCanvas, at);
                if (IsOutOfBounds(cloned, out double maxLeft))
                {
                    Canvas.SetLeft(cloned, maxLeft);
                }
                cloned.Released += PastedRect_Released;
                cloned.SelectionDrag += Rect_SelectionDrag;
                cloned.Release();
            }
        }

        private void PastedRect_Released(object sender, ItemAreaInfo info)
        {
            InsertionRectangle rect = (InsertionRectangle)sender;
            // Detached so later drags of the pasted item do not register it again.
            rect.Released -= PastedRect_Released;
            OnInsertionRectangleReleased(rect, false);
        }

        /// <summary>
        /// Tests whether the rectangle's right edge passes the canvas width. Example: width 600,
        /// left 560, area width 80 gives 640 &gt; 600, so maxLeft is 520. When the rectangle fits,
        /// maxLeft is NaN, and callers use it only when true is returned.
        /// </summary>
        private bool IsOutOfBounds(InsertionRectangle rect, out double maxLeft)
        {
            bool result = (Canvas.GetLeft(rect) + rect.AreaWidth) > this.itemsCanvas.ActualWidth;

            if (result)
            {
                maxLeft = this.itemsCanvas.ActualWidth - rect.AreaWidth;
                return result;
            }

            maxLeft = double.NaN;

            return result;
        }

        /// <summary>
        /// Removes each selected rectangle from the canvas and allItems and pushes it onto
        /// undoStack. Because it is no longer in allItems, Undo adds it back. A properties window
        /// showing a deleted item is closed.
        /// </summary>
        private void DeleteSelectedItems()
        {
            foreach (InsertionRectangle rect in selectedItems)
            {
                itemsCanvas.Children.Remove(rect);
                allItems.Remove(rect);

                if (propertiesWindow != null)
                {
                    if (propertiesWindow.TargetFormItem == rect)
                    {
                        propertiesWindow.Close();
                        propertiesWindow = null;
                    }
                }

                undoStack.Push(rect);
            }

            selectedItems.Clear();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ToolBarGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a pure left-button press drags the window by its toolbar.
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                DragMove();
            }
        }

        private void ScaleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected option's tag holds the scale as a string, for example "0.75".
            ComboBoxItem comboBoxItem = (ComboBoxItem)e.AddedItems[0];
            string scaleStr = (string)comboBoxItem.Tag;
            double scale = double.Parse(scaleStr);

            ScaleView(scale);

            // Published as an application resource so other code can read the current view scale.
            Application.Current.Resources["GlobalViewScale"] = scale;
        }

        /// <summary>
        /// Scales only the items canvas through a render transform, resizes the window and canvases
        /// for that scale, and records it for properties windows.
        /// </summary>
        private void ScaleView(double scale)
        {
            ScaleTransform scaleTransform = new ScaleTransform()
            {
                ScaleX = scale,
                ScaleY = scale
            };

            this.itemsCanvas.RenderTransform = scaleTransform;

            SetWindowDimensionBasedOnImage(scale);
            currentViewScale = scale;
        }

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        /// <summary>
        /// Toggles the most recent rectangle: one still in allItems is removed, one that is absent
        /// is put back, and either way it moves to redoStack. Example: insert A, then undo removes
        /// A, and redo restores it and pushes it back onto undoStack. For a deleted item, undo
        /// restores it instead.
        /// </summary>
        private void Undo()
        {
            if (undoStack.Count == 0) return;
            var rect = undoStack.Pop();
            if (allItems.Contains(rect))
            {
                allItems.Remove(rect);
                itemsCanvas.Children.Remove(rect);
            }
            else
            {
                allItems.Add(rect);
                itemsCanvas.Children.Add(rect);
            }
            redoStack.Push(rect);
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            Redo();
        }

        /// <summary>
        /// Mirror of Undo: it toggles the rectangle from redoStack and pushes it onto undoStack.
        /// </summary>
        private void Redo()
        {
            if (redoStack.Count == 0) return;
            var rect = redoStack.Pop();
            if (allItems.Contains(rect))
            {
                allItems.Remove(rect);
                itemsCanvas.Children.Remove(rect);
            }
            else
            {
                allItems.Add(rect);
                itemsCanvas.Children.Add(rect);
            }
            undoStack.Push(rect);
        }

        private void RightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromRight(e);
        }

        private void LeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromLeft(e);
        }

        private void BottomThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromBottom(e);
        }

        private void ResizeFromBottom(DragDeltaEventArgs e)
        {
            this.Height += e.VerticalChange;
        }

        /// <summary>
        /// Moving the left edge shifts the window by the same delta it adds to the width, so the
        /// right edge stays put. Dragging left by 20 widens the window by 20 and moves it 20 to the
        /// left.
        /// </summary>
        private void ResizeFromLeft(DragDeltaEventArgs e)
        {
            this.Width -= e.HorizontalChange;
            this.Left += e.HorizontalChange;
        }

        private void RightBottomThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromRight(e);
            ResizeFromBottom(e);
        }

        private void LeftBottomThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromLeft(e);
            ResizeFromBottom(e);
        }

        private void ResizeFromRight(DragDeltaEventArgs e)
        {
            this.Width += e.HorizontalChange;
        }

        /// <summary>
        /// Throws when no form path was given; both save paths catch it and report it. The version
        /// comes from the loaded or default formInfo, and the drawing and text flags come from the
        /// checkboxes. Every item in allItems is serialized, and serializer errors are shown
        /// through Serializer_Error message boxes.
        /// </summary>
        private void GenerateXmlForm()
        {
            if (formPath is null)
                throw new Exception("No specified form XML file path, Please specify one via CLI argument");

            var xmlSettings = new XmlSerializtionSettings()
            {
                Indent = true,
                IncludeXmlDeclaration = true,
                NewLineOnAttributes = false
            };

            bool isDrawingEnabled = (bool)drawingEnabledCheckbox.IsChecked;
            bool isTextEnabled = (bool)userTextEnabledCheckbox.IsChecked;
            var newFormInfo = new FormInfo(this.formInfo.Version, isDrawingEnabled, isTextEnabled);

            using (var formSerializer = new EditorFormSerializer(this.formPath, xmlSettings, newFormInfo))
            {
                formSerializer.Error += Serializer_Error;
                formSerializer.Serialize(allItems);
            }
        }

        private void Serializer_Error(object sender, XmlSerializationEventArgs e)
        {
            MessageBox.Show(e.Message, "Form Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void GroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Grouping and ungrouping act on the whole current selection.
            GroupHelper.Group(this.selectedItems);
        }

        private void UngroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            GroupHelper.Ungroup(this.selectedItems);
        }

        /// <summary>
        /// Delete removes the selection, Escape closes every other window, and arrow keys nudge the
        /// selection. Ctrl shortcuts select all, undo, redo, copy and paste. Ctrl+V pastes at the
        /// cursor, but repeated presses without moving the mouse step each paste from the previous
        /// one.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteSelectedItems();
            }
            else if (e.Key == Key.Escape)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w == this)
                        continue;
                    w.Close();
                }
            }
            else if (KeyboardHelper.IsArrowKey(e.Key))
            {
                if (selectedItems.Count != 0)
                    MoveSelectedByArrowKeys(e);

                // Arrow keys are marked handled even when nothing is selected, so no later handler
                // processes them.
                e.Handled = true;
                return;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        // Ctrl+A selects every registered item.
                        selectedItems.AddRange(allItems);
                        break;
                    case Key.Z:
                        Undo();
                        break;
                    case Key.Y:
                        Redo();
                        break;
                    case Key.C:
                        CopySelectedItems();
                        break;
                    case Key.V:
                        var currentCursorPos = Mouse.GetPosition(itemsCanvas);
                        // The stored mouse position defaults to (0,0), so a first Ctrl+V with the
                        // cursor exactly at (0,0) counts as a repeat.
                        var lastCtrlVPos = sessionData.Get(Keys.CTRL_V_LAST_MOUSE_POS, new Point());
                        if (currentCursorPos == lastCtrlVPos)
                        {
                            // Repeat with the cursor unmoved: the streak position, or else the
                            // last paste location, is moved by a Helpers.Vector built from π/4 and
                            // 20 and stored for the next press. This keeps successive pastes from
                            // stacking on one spot.
                            var loc = sessionData.Get(Keys.CTRL_V_PASTE_STREAK_LAST_POS, CloneHelper.LastPasteLocation);
                            loc = MathHelper.Move(loc, new Helpers.Vector(Math.PI / 4, 20));
                            sessionData.AddOrUpdate(Keys.CTRL_V_PASTE_STREAK_LAST_POS, loc);
                            PasteClonedItems(loc);
                        } else
                        {
                            // The cursor has moved: a new streak starts at the cursor, and both
                            // stored positions are reset to it.
                            sessionData.AddOrUpdate(Keys.CTRL_V_LAST_MOUSE_POS, currentCursorPos);
                            sessionData.AddOrUpdate(Keys.CTRL_V_PASTE_STREAK_LAST_POS, currentCursorPos);
                            PasteClonedItems(currentCursorPos);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Moves the selection one unit in itemsCanvas coordinates per key press, with y growing
        /// downward.
        /// </summary>
        private void MoveSelectedByArrowKeys(KeyEventArgs e)
        {
            if (e.Key == Key.Right)
                Move.By(selectedItems, 1, 0);
            else if (e.Key == Key.Left)
                Move.By(selectedItems, -1, 0);
            else if (e.Key == Key.Down)
                Move.By(selectedItems, 0, 1);
            else if (e.Key == Key.Up)
                Move.By(selectedItems, 0, -1);
        }

        /// <summary>
        /// Saves the single selected item's size as the preset named by the menu tag. The tag must
        /// be an ItemSizePreset member name, or Enum.Parse throws. Any other item with the same
        /// preset target and the same preset is reset to Custom first, so only the selected item
        /// keeps that preset.
        /// </summary>
        private void SaveSizePreset_Click(object sender, RoutedEventArgs e)
        {
            string selectedPreset = (sender as MenuItem).GetStringTag();
            // The context menu offers this only for a single selected item, so any other count is
            // treated as an error.
            if (selectedItems.Count != 1)
            {
                throw new Exception("Save Preset should only be available when a single item is selected");
            }

            var selectedItem = selectedItems.First();
            var sizePreset = (ItemSizePreset)Enum.Parse(typeof(ItemSizePreset), selectedPreset);

            foreach (var item in allItems)
            {
                // Only one item per preset target may hold a given preset, so the same preset is
                // cleared (set to Custom) on others before it is assigned here.
                var areSamePresetTarget = SizePresetStore.HaveSamePresetTarget(item, selectedItem);
                bool sizePresetHasSameValue = sizePreset == item.SizePreset;

                if (areSamePresetTarget && sizePresetHasSameValue)
                {
                    item.SizePreset = ItemSizePreset.Custom;
                }
            }

            var preset = SizePreset.CreateFor(selectedItem);
            SizePresetStore.SaveFor(selectedItem.FormItemType, preset, sizePreset);
            selectedItem.SizePreset = sizePreset;
        }

        /// <summary>
        /// After a failed start-up, the window is shown, the error is written to the console and
        /// shown in a message box, and then the application shuts down. Otherwise the template
        /// checkboxes are bound to formInfo and a scale is chosen: the command-line override, or
        /// the fitted scale from CalculateScale. Selecting the option raises SelectionChanged,
        /// which applies the scale again and publishes it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (invalidInitialization)
            {
                this.Show();
                Console.WriteLine(this.invalidInitializationError);
                MessageBox.Show(this.invalidInitializationError, "Invalid Initialization", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                return;
            }

            drawingEnabledCheckbox = (CheckBox)this.Template.FindName("drawingEnabledCheckbox", this);
            userTextEnabledCheckbox = (CheckBox)this.Template.FindName("userTextEnabledCheckbox", this);
            drawingEnabledCheckbox.IsChecked = this.formInfo.IsDrawingEnabled;
            userTextEnabledCheckbox.IsChecked = this.formInfo.IsTextEnabled;
            
            ComboBox scaleComboBox = (ComboBox)this.Template.FindName("scaleComboBox", this);

            if (viewScaleOverride != null)
            {
                ScaleView(viewScaleOverride.Value);
                // An override equal to an existing option reuses that entry instead of adding a
                // duplicate.
                if (ScaleOptionsContains(scaleComboBox, (double)viewScaleOverride, out ComboBoxItem containingItem))
                {
                    scaleComboBox.SelectedItem = containingItem;
                    return;
                }

                ComboBoxItem scaleComboBoxItem = AddScaleOption(scaleComboBox, (double)viewScaleOverride);
                scaleComboBox.SelectedItem = scaleComboBoxItem;
                return;
            }

            double scale = CalculateScale();
            ComboBoxItem item = AddScaleOption(scaleComboBox, scale);
            scaleComboBox.SelectedItem = item;    
        }

        /// <summary>
        /// Inserts a new option at the top of the list, labelled as a percentage rounded to two
        /// decimals (0.8125 shows as "81.25%"). The raw scale is kept in the tag for parsing.
        /// </summary>
        private ComboBoxItem AddScaleOption(ComboBox scaleComboBox, double scale)
        {
            var scaleComboBoxItem = new ComboBoxItem()
            {
                Content = $"{Math.Round(scale * 100, 2)}%",
                Tag = scale.ToString()
            };
            scaleComboBox.Items.Insert(0, scaleComboBoxItem);
            return scaleComboBoxItem;
        }

        /// <summary>
        /// Parses each option's tag and compares it exactly with the scale; every entry must be a
        /// ComboBoxItem whose tag parses as a double.
        /// </summary>
        private bool ScaleOptionsContains(ComboBox scaleComboBox, double scale, out ComboBoxItem containingItem)
        {
            foreach (ComboBoxItem item in scaleComboBox.Items)
            {
                var scaleStr = (string)item.Tag;
                double itemScale = double.Parse(scaleStr);
                if (itemScale == scale)
                {
                    containingItem = item;
                    return true;
                }
            }
            containingItem = null;
            return false;
        }

        /// <summary>
        /// Returns 1 when the image plus a fixed 80-unit toolbar allowance fits the work area,
        /// otherwise the smaller of the height and width ratios. Example: a 1200x1400 image on a
        /// 1920x1040 work area needs 1480 in height, giving 1040/1480 ≈ 0.703 against 1920/1200 =
        /// 1.6, so the scale is 0.703.
        /// </summary>
        private double CalculateScale()
        {
            int toolbarHeight = 80;
            Rect workingArea = SystemParameters.WorkArea;
            double requiredHeight = this.image.Height + toolbarHeight;

            if (requiredHeight < workingArea.Height && this.image.Width < workingArea.Width)
            {
                return 1;
            } 

            double heightRatio = workingArea.Height / requiredHeight;
            double widthRatio = workingArea.Width / this.image.Width;
            return Math.Min(heightRatio, widthRatio);
        }

        /// <summary>
        /// Unlike saving at close, a failed save here is reported as a toast and leaves the window
        /// as it is.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GenerateXmlForm();
                toastNotification.ShowSuccessMessage("File saved successfully.");
            } catch(Exception ex)
            {
                toastNotification.ShowErrorMessage($"Save failed. {ex.Message}.");
            }
        }
    }
}
