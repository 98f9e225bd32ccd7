/*
 * Runs a window for drawing over an image named on the command line: ink strokes, lines,
 * rectangles, ellipses, arrows, stars, inserted pictures and resizable text, plus form items when
 * a form file is given. The constructor parses the settings, and Loaded applies them, loads the
 * image and restores saved form content. Form items and text sit on ContainerCanvas, while strokes
 * and shapes sit on inkCanvas. Committed strokes, shapes and texts share one undo stack that Undo
 * and Redo move between by item type, with recordStrokes cleared around them. On closing, required
 * fields are checked, everything is moved onto inkCanvas, and on a Yes answer it is exported as
 * PNG over the source image and, with a form file, serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DocScanFx_Form_Editor;
using DocScanFx_Form_Editor.UserControls;
using TordaVex.Models;
using FormItems.Abstractions;
using FormItems.Models;
using FormItems.Serialization;
using MedicalDrawingApp.Extentions;
using MedicalDrawingApp.Controls;
using MedicalDrawingApp.FormRender;
using MedicalDrawingApp.FormSerialization;
using MedicalDrawingApp.Helpers;
using FormInfo = FormItems.Models.FormInfo;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;
using StackPanel = System.Windows.Controls.StackPanel;

namespace MedicalDrawingApp
{
    public partial class MainWindow
    {
        /// <summary>
        /// Active shape tool; stays null for the Pen and None tools, where the InkCanvas itself
        /// draws or nothing draws.
        /// </summary>
        ShapeDrawerBase shapeDrawer = null;
        readonly AppParameters AppParameters = null;
        private ResizeTextBlock currentText;
        /// <summary>
        /// A freshly drawn shape wrapped for resizing. While this is set, the shape is not on the
        /// undo stack; ExtractShapeFromCurrentResizer swaps it for the plain shape.
        /// </summary>
        private ShapeResizer shapeResizer;
        private TextBox focusedTextbox;
        /// <summary>
        /// Cleared only for the duration of undo, redo and text-style calls, so strokes added or
        /// removed there are not recorded as new undo steps.
        /// </summary>
        bool recordStrokes = true;
        /// <summary>
        /// Holds mixed items (Stroke, Shape, ResizeTextBlock and other UIElements); Undo and Redo
        /// pick the canvas and collection to touch by each item's runtime type.
        /// </summary>
        readonly Stack<object> undo = new Stack<object>();
        readonly Stack<object> redo = new Stack<object>();
        /// <summary>
        /// Pixel sizes of the loaded image; they size inkCanvas, feed the scale calculation and set
        /// the PNG export size on close.
        /// </summary>
        private double originalImageHeight;
        private List<InsertionRectangle> formItems = new List<InsertionRectangle>();
        private double originalImageWidth;
        private FormInfo formInfo;
        /// <summary>
        /// Editing mode and cursor flag saved when the eraser is switched on, and restored when it
        /// is switched off.
        /// </summary>
        private EraserSavedState eraserSavedState = null;
        private int _eraserSize;

        #region Properties
        public int PenSize
        {
            // Backed by AppParameters, so the pen size and the rest of the application state stay
            // in one place.
            get => AppParameters.CurrentPenSize;
            set
            {
                AppParameters.CurrentPenSize = value;
                // Height and width are set to the same value, so pen strokes use a round tip of
                // the chosen size.
                inkCanvas.DefaultDrawingAttributes.Height = value;
                inkCanvas.DefaultDrawingAttributes.Width = value;
                if (shapeDrawer != null)
                {
                    shapeDrawer.StrokeThickness = value;
                }
                // Only a value equal to one of the three presets checks a toggle button; any other
                // value leaves the buttons as they were.
                if (value == PenSizes.Small)
                {
                    btnSmall.IsChecked = true;
                }
                else if (value == PenSizes.Medium)
                {
                    btnMedium.IsChecked = true;
                }
                else if (value == PenSizes.Large)
                {
                    btnLarge.IsChecked = true;
                }
            }
        }

        public int EraserSize
        {
            get { return _eraserSize; }
            set
            {
                _eraserSize = value;

                // The eraser is square, with a side equal to the given size.
                inkCanvas.EraserShape = new RectangleStylusShape(value, value);
                if (eraserButton.IsChecked.HasValue && eraserButton.IsChecked.Value)
                {
                    // Switching the editing mode away and back while erasing is active makes the
                    // InkCanvas pick up the new eraser shape at once, rather than on the next time
                    // erasing is turned on.
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                }
            }
        }

        public Color SelectedColor
        {
            get => AppParameters.CurrentColor;
            set
            {
                AppParameters.CurrentColor = value;
                inkCanvas.DefaultDrawingAttributes.Color = value;
                // The highlighter flag is reapplied with every colour change, so new strokes keep
                // the highlighter setting of AppParameters.
                inkCanvas.DefaultDrawingAttributes.IsHighlighter = AppParameters.IsHighlighter;
                if (shapeDrawer != null)
                {
                    shapeDrawer.StrokeColor = value;
                }
                // A text block that is being edited takes the new colour as well; sealed texts
                // keep theirs.
                if (currentText != null)
                {
                    currentText.TextColor = value;
                }
            }
        }
        #endregion
        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
            shapeResizer = null;
            // The first element is the executable path, so a length of 1 means no settings were
            // passed. The application then shuts down, and AppParameters is never assigned.
            var args = Environment.GetCommandLineArgs();
            if (args.Length <= 1)
            {
                Application.Current.Shutdown();
                return;
            }

            AppParameters = AppParameters.Parse(args);
        }
        #endregion

      
        #region Initialization

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first, because LoadImage inside it computes AppParameters.ActualViewScale,
            // which the next line copies onto ContainerCanvas.
            InitializeApplicationState();
            ContainerCanvas.SetValue(AttachedProperties.ViewScaleProperty, AppParameters.ActualViewScale);
            if (AppParameters.FormFilePath != null)
            {
                // A form file path that is given but missing stops loading with an exception,
                // instead of opening without the form.
                if (!File.Exists(AppParameters.FormFilePath))
                {
                    throw new Exception($"Form file {AppParameters.FormFilePath} does not exist");
                }
                PopulateFormItems();
            }

            //popup events
            drawingToolsListBox.SelectionChanged += DrawingToolListBox_SelectionChanged;
            // These handlers are attached only after InitializeApplicationState has set the
            // starting font and tool selections, so those assignments are not handled through
            // these subscriptions.
            cbxFontFamily.SelectionChanged += FontFamilyComboBox_SelectionChanged;
            cbxFontSize.SelectionChanged += FontSizeComboBox_SelectionChanged;
            // Subscribed after PopulateFormItems, which pushes the loaded strokes onto the undo
            // stack itself. Subscribing earlier would push each loaded stroke twice.
            inkCanvas.Strokes.StrokesChanged += Strokes_StrokesChanged;
            // When the starting tool is Image, this already opens the image picker dialog during
            // Loaded.
            shapeDrawer = GetDrawerForTool(AppParameters.CurrentDrawingTool);
            // Pen draws through the InkCanvas itself; every other tool turns InkCanvas editing off
            // and lets the shape drawer (if any) handle the mouse.
            if (shapeDrawer == null && AppParameters.CurrentDrawingTool == DrawingTool.Pen)
            {
                inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            }
            else
            {
                inkCanvas.EditingMode = InkCanvasEditingMode.None;
                shapeDrawer?.BeginDrawing();
            }
        }

        private void InitializeApplicationState()
        {
            // Window position, image, size presets, font, colour, pen and eraser size and tool all
            // come from the command-line settings.
            Left = AppParameters.XAxis;
            Top = AppParameters.YAxis;
            LoadImage(AppParameters.ImageLocation);
            // The presets must be initialised before GetByName and the PenSize/EraserSize setters,
            // which compare against them.
            PenSizes.Initialize(AppParameters.PenSmallSize, AppParameters.PenMediumSize, AppParameters.PenLargeSize);
            EraserSizes.Initialize(AppParameters.EraserSmallSize, AppParameters.EraserMediumSize, AppParameters.EraserLargeSize);
            AppParameters.CurrentPenSize = PenSizes.GetByName(AppParameters.InitialPenSizeName);
            AppParameters.CurrentEraserSize = EraserSizes.GetByName(AppParameters.InitialPenSizeName);
            // Set before the SelectionChanged handlers are attached in MainWindow_Loaded.
            cbxFontSize.SelectedItem = AppParameters.CurrentFontSize;
            cbxFontFamily.SelectedItem = AppParameters.CurrentFontFamily;
            // Going through the property setters, rather than only AppParameters, pushes the
            // values into the InkCanvas drawing attributes and the size toggle buttons.
            SelectedColor = AppParameters.CurrentColor;
            PenSize = AppParameters.CurrentPenSize;
            EraserSize = AppParameters.CurrentEraserSize;
            drawingToolsListBox.SelectedItem = AppParameters.CurrentDrawingTool;
            if (AppParameters.CurrentDrawingTool != DrawingTool.None)
            {
                inkCanvas.Cursor = Cursors.Cross;
                inkCanvas.UseCustomCursor = true;
            }

            //handle image picker
            if (string.IsNullOrEmpty(AppParameters.AdditionalImagePath) || !Directory.Exists(AppParameters.AdditionalImagePath))
            {
                if (!AppParameters.AllowScreenCapture && string.IsNullOrEmpty(AppParameters.AllowImageBrowse))
                {
                    var index = drawingToolsListBox.Items.IndexOf(DrawingTool.Image);
                    drawingToolsListBox.Items.Remove(DrawingTool.Image);
                    // A null entry is inserted at the old position so the remaining tools keep
                    // their indexes in the list.
                    drawingToolsListBox.Items.Insert(index,null);
                }
            }
        }

        /// <summary>
        /// Builds a new drawer for the tool and wires it up. Pen and None return null with nothing
        /// wired; an unknown tool value throws.
        /// </summary>
        private ShapeDrawerBase GetDrawerForTool(DrawingTool tool)
        {
            ShapeDrawerBase shapeDrawerBase;
            switch (tool)
            {
                case DrawingTool.Pen:
                    return null;
                case DrawingTool.Line:
                    shapeDrawerBase = new ShapeDrawer<Line>(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter);
                    break;
                case DrawingTool.DashedLine:
                    // Dashed variants reuse the plain shape drawer with Dashed set.
                    shapeDrawerBase = new ShapeDrawer<Line>(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter) { Dashed = true };
                    break;
                case DrawingTool.Rectangle:
                    shapeDrawerBase = new ShapeDrawer<Rectangle>(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter);
                    break;
                case DrawingTool.DashedRectangle:
                    shapeDrawerBase = new ShapeDrawer<Rectangle>(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter) { Dashed = true };
                    break;
                case DrawingTool.Ellipse:
                    shapeDrawerBase = new ShapeDrawer<Ellipse>(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter);
                    break;
                case DrawingTool.DashedEllipse:
                    shapeDrawerBase = new ShapeDrawer<Ellipse>(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter) { Dashed = true };
                    break;
                case DrawingTool.ArrowOutline:
                    shapeDrawerBase = new ArrowDrawer(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter);
                    break;
                case DrawingTool.Arrow:
                    shapeDrawerBase = new ArrowDrawer(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter) { IsSolid = true };
                    break;
                case DrawingTool.Star:
                    shapeDrawerBase = new StarDrawer(inkCanvas, Cursors.Cross, AppParameters.IsHighlighter);
                    break;
                case DrawingTool.Image:
                    // The Image tool opens a modal picker first; the drawer is created from its
                    // result.
                    var imagePickerDialog = new ImagePickerDialog(AppParameters.AdditionalImagePath)
                    {
                        AllowImageBrowse = AppParameters.AllowImageBrowse,
                        EnableScreenCapture = AppParameters.AllowScreenCapture
                    };
                    imagePickerDialog.ShowDialog();
                    switch (imagePickerDialog.ResultType)
                    {
                        // A null result type means the dialog closed without a choice; the tool
                        // falls back to None and no drawer is returned.
                        case null:
                            // Reset with the handler detached, as for the image drawer, so the
                            // handler does not run on the emptied selection.
                            drawingToolsListBox.SelectionChanged -= DrawingToolListBox_SelectionChanged;
                            drawingToolsListBox.SelectedItem = DrawingTool.None;
                            drawingToolsListBox.SelectionChanged += DrawingToolListBox_SelectionChanged;
                            return null;
                        case PickerResultType.ImageFile:
                            shapeDrawerBase = new ImageDrawer(inkCanvas, Cursors.Cross, imagePickerDialog.SelectedFilePath);
                            break;
                        case PickerResultType.ScreenCapture:
                            shapeDrawerBase = new ImageDrawer(inkCanvas, Cursors.Cross, imagePickerDialog.ScreenCapture);
                            break;
                        default:
                            // A result type not handled above stops with an exception, rather than
                            // leaving a drawer unset.
                            throw new InvalidOperationException("Unsupported Dialog.ResultType");
                    }
                    break;
                case DrawingTool.None:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (shapeDrawerBase != null)
            {
                // Every drawer returned from here reports start and finish to this window, and
                // starts with the current pen size and colour.
                shapeDrawerBase.DrawingStarted += ShapeDrawer_DrawingStarted;
                shapeDrawerBase.DrawingFinished += ShapeDrawer_DrawingFinished;
                shapeDrawerBase.StrokeThickness = PenSize;
                shapeDrawerBase.StrokeColor = SelectedColor;
            }
            return shapeDrawerBase;
        }

        #endregion

        private void ColorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected colour is used.
            SelectedColor = (Color)e.AddedItems[0];
        }
        #region Drawing Events
        private void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            // The recordStrokes flag is false while undo or redo runs. That keeps strokes re-added by
            // redo from being pushed onto the undo stack a second time, which would duplicate
            // entries.
            if (recordStrokes)
            {
                // Only added strokes are recorded; removals, such as by the eraser, push nothing
                // here.
                foreach (Stroke stroke in e.Added)
                {
                    undo.Push(stroke);
                }
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Keyboard.Modifiers must equal Control exactly, so for example Ctrl+Shift+Z matches
            // none of these shortcuts.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Z)
            {
                // Every keyboard branch clears recordStrokes for the duration of its call and restores it
                // afterwards, so stroke changes made inside the call are not recorded as new undo
                // steps.
                recordStrokes = false;
                Undo();
                recordStrokes = true;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Y)
            {
                recordStrokes = false;
                Redo();
                recordStrokes = true;
            }
            if (e.Key == Key.Escape)
            {
                // Escape only forgets the focused text box; it does not seal or remove any text.
                if (focusedTextbox != null)
                {
                    focusedTextbox = null;
                }
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.B)
            {
                recordStrokes = false;
                ToggleBoldText();
                recordStrokes = true;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.I)
            {
                recordStrokes = false;
                ToggleItalicText();
                recordStrokes = true;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.U)
            {
                recordStrokes = false;
                MakeTextUnderlined();
                recordStrokes = true;
            }
            if (e.Key == Key.Delete)
            {
                // Delete removes the current text block only when its editor does not have focus,
                // so Delete typed inside the text still edits the text. The removal is not pushed
                // onto either stack.
                if (currentText != null && !currentText.HasFocus())
                {
                    ContainerCanvas.Children.Remove(currentText);
                    currentText = null;
                }
            }
        }

        private void FontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The family is read from SelectedItem, while the size handler below reads
            // AddedItems[0].
            AppParameters.CurrentFontFamily = (FontFamily)cbxFontFamily.SelectedItem;
            if (currentText != null)
            {
                currentText.FontFamily = AppParameters.CurrentFontFamily;
            }
        }

        private void FontSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AppParameters.CurrentFontSize = (double)e.AddedItems[0];
            if (currentText != null)
            {
                currentText.FontSize = AppParameters.CurrentFontSize;
            }
        }

        private void LargeThicknessButton_Click(object sender, RoutedEventArgs e)
        {
            // Each thickness button sets pen and eraser to the matching preset together, so the
            // two sizes stay paired.
            PenSize = PenSizes.Large;
            EraserSize = EraserSizes.Large;
        }

        private void MediumThicknessButton_Click(object sender, RoutedEventArgs e)
        {
            PenSize = PenSizes.Medium;
            EraserSize = EraserSizes.Medium;
        }

        private void SmallThicknessButton_Click(object sender, RoutedEventArgs e)
        {
            PenSize = PenSizes.Small;
            EraserSize = EraserSizes.Small;
        }


        private void Undo_click(object sender, RoutedEventArgs e)
        {
            recordStrokes = false;
            Undo();
            recordStrokes = true;
        }
        private void Redo_click(object sender, RoutedEventArgs e)
        {
            recordStrokes = false;
            Redo();
            recordStrokes = true;
        }
        #endregion

        #region Text Events
        private void InsertTextButton_Click(object sender, RoutedEventArgs e)
        {
            // A shape still in its resizer is committed and made undoable before the new text is
            // added.
            if (shapeResizer != null)
            {
                Shape shape = ExtractShapeFromCurrentResizer();
                undo.Push(shape);
            }
            AddResizeText();
        }

        private void AddResizeText()
        {
            // Any text being edited is sealed first, so only one text block is editable at a time.
            if (currentText != null)
                currentText.Seal();

            // New text uses the current font size, family and colour, is 400 wide and is placed at
            // (50, 50) on ContainerCanvas.
            var text = new ResizeTextBlock(ContainerCanvas) { FontSize = AppParameters.CurrentFontSize, TextColor = SelectedColor, FontFamily = AppParameters.CurrentFontFamily, Width = 400 };
            text.MouseDoubleClick += NewResizeTextItem_MouseDoubleClick;

            Canvas.SetLeft(text, 50);
            Canvas.SetTop(text, 50);
            ContainerCanvas.Children.Add(text);

            // InkCanvas hit testing is turned off so clicks reach the new text block rather than
            // the ink layer; a click on ContainerCanvas turns it back on.
            inkCanvas.IsHitTestVisible = false;

            currentText = text;
            // Pushed at creation, so Ctrl+Z removes the whole text block.
            undo.Push(currentText);

            currentText.Focus();
        }

        private void ContainerCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (currentText != null)
            {
                // A click outside the text commits it. Marking the event handled keeps the same
                // click from also acting as a new action below it.
                currentText.Seal();
                currentText = null;
                inkCanvas.IsHitTestVisible = true;
                e.Handled = true;
            }

            // A left click elsewhere commits the shape being resized and pushes it onto the undo
            // stack.
            if (shapeResizer != null && e.LeftButton == MouseButtonState.Pressed)
            {
                var shape = ExtractShapeFromCurrentResizer();
                undo.Push(shape);
            }
        }

        /// <summary>
        /// Precondition: shapeResizer is not null. Replaces the resizer on inkCanvas with the plain
        /// shape it holds and clears the field. Callers decide whether to push the returned shape
        /// onto the undo stack; Window_Closing does not.
        /// </summary>
        private Shape ExtractShapeFromCurrentResizer()
        {
            var shape = shapeResizer.ExtractShape();
            inkCanvas.Children.Remove(shapeResizer);
            shapeResizer = null;
            inkCanvas.Children.Add(shape);
            return shape;
        }

        private void NewResizeTextItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var resizeText = (ResizeTextBlock)sender;
            // A double click on text that is still being edited is swallowed; only sealed text is
            // reopened for editing.
            if (!resizeText.IsTextSealed)
            {
                e.Handled = true;
            }
            else
            {
                resizeText.Unseal();
                currentText = resizeText;
                e.Handled = true;
            }
        }

        private void InkCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Seals the text being edited when the ink layer is clicked. Unlike the
            // ContainerCanvas handler, it leaves inkCanvas hit testing unchanged.
            if (currentText != null)
            {
                currentText.Seal();
                currentText = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Callers clear recordStrokes around this call; otherwise a later Redo of a stroke would
        /// fire StrokesChanged and push that stroke a second time. An empty stack does nothing.
        /// </summary>
        public void Undo()
        {
            if (undo.Count != 0)
            {
                var item = undo.Pop();
                redo.Push(item);

                if (item is Stroke stroke)
                {
                    inkCanvas.Strokes.Remove(stroke);
                }
                else if (item is Shape shape)
                {
                    inkCanvas.Children.Remove(shape);
                }
                else if (item is ResizeTextBlock text)
                {
                    // Text is sealed before removal, so a redone text block comes back in its
                    // sealed state.
                    if (!text.IsTextSealed)
                        text.Seal();

                    currentText = null;
                    ContainerCanvas.Children.Remove(text);
                }
                else
                {
                    // Any other item is cast to UIElement and removed from ContainerCanvas; an
                    // item that is not a UIElement makes the cast throw.
                    ContainerCanvas.Children.Remove((UIElement)item);
                }
            }
        }
        public void Redo()
        {
            if (redo.Count != 0)
            {
                // The item returns to the undo stack before it is re-added, so undo and redo stay
                // mirror images for the types handled below.
                var item = redo.Pop();
                undo.Push(item);

                if (item is Stroke stroke)
                {
                    inkCanvas.Strokes.Add(stroke);
                }
                else if (item is Shape shape)
                {
                    inkCanvas.Children.Add(shape);
                }
                else if (item is ResizeTextBlock text)
                {
                    if (!text.IsTextSealed)//if item is not sealed
                        text.Seal();
                    ContainerCanvas.Children.Add(text);
                }
                else if (item is Canvas canvas)
                {
                    // A Canvas item is added to RootGrid; an item of any other type only moves
                    // back to the undo stack, with no change to the view.
                    RootGrid.Children.Add(canvas);
                }
            }
        }
        #endregion
        #region Button Event
        public void ToggleBoldText()
        {
            // Does nothing while no text block is current; the same holds for italic and
            // underline.
            if (currentText != null)
                currentText.ToggleBold();
        }
        public void ToggleItalicText()
        {
            if (currentText != null)
                currentText.ToggleItalic();
        }
        public void MakeTextUnderlined()
        {
            if (currentText != null)
                currentText.ToggleUnderline();
        }
        #endregion

        //This completes the drawing / erase process 
        private void PostDrawing()
        {
            // Re-enables stroke recording and drops the custom cursor.
            recordStrokes = true;
            inkCanvas.UseCustomCursor = false;
        }

        private void CustomTitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button alone is pressed, which is the case in
            // which WPF allows it.
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                Application.Current.MainWindow.DragMove();
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Close();
        }

        private void LoadImage(string imageLocationWithName)
        {
            // The stream is left open because it is the BitmapImage's StreamSource; Window_Closing
            // disposes it before the PNG is written over this same path.
            FileStream fileStream = File.OpenRead(imageLocationWithName);

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = fileStream;
            image.EndInit();

            originalImageWidth = image.PixelWidth;
            originalImageHeight = image.PixelHeight;

            //Center image in Canvas
            inkCanvas.Background = new ImageBrush(image) { Stretch = Stretch.None };


            ApplyScaleValue(out double scale);
            AppParameters.ActualViewScale = scale;
            // The 8 and 108 pixels add room for the window chrome and toolbars. Example: a 500x400
            // image at scale 1 gives Width 508 and Height 508.
            Width = (scale * originalImageWidth) + 8;
            Height = 108 + (scale * originalImageHeight);
            inkCanvas.Width = originalImageWidth;
            inkCanvas.Height = originalImageHeight;
            inkCanvas.MaxWidth = originalImageWidth;
            inkCanvas.MaxHeight = originalImageHeight;
            inkCanvas.ResizeEnabled = false;
            // Narrow images get a minimum window width of 650 and a centred canvas. Example: width
            // 500 at scale 1 leaves a difference of 150, so the left margin is 75.
            if (Width < 650)
            {
                Width = 650;
                RootGrid.Background = new SolidColorBrush(Colors.DarkGray);
                var actualCanvasWidth = inkCanvas.Width * scale;
                double difference = 650 - actualCanvasWidth;              
               
                ContainerCanvas.Width = actualCanvasWidth;
                ContainerCanvas.Height = originalImageHeight * scale;
                ContainerCanvas.Margin = new Thickness(difference/2, 0, 0, 0); 
            }
            else
            {
                ContainerCanvas.Width = Width;
                ContainerCanvas.Height = originalImageHeight * scale;
            }

        }

        private void EraserButton_Click(object sender, RoutedEventArgs e)
        {
            CheckBox eraserCheckBox = (CheckBox)sender;
            // Turning the eraser on saves the current mode and cursor so turning it off can
            // restore them exactly. A shape still in its resizer is committed first, so the eraser
            // works on plain shapes.
            if (eraserCheckBox.IsChecked.Value)
            {
                eraserSavedState = new EraserSavedState(inkCanvas.EditingMode, inkCanvas.UseCustomCursor);
                inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                inkCanvas.UseCustomCursor = false;
                inkCanvas.EraserShape = new RectangleStylusShape(EraserSize, EraserSize);
                if (shapeResizer != null)
                {
                    var shape = ExtractShapeFromCurrentResizer();
                    undo.Push(shape);
                }
            }
            else
            {
                // Relies on an earlier checked click having filled eraserSavedState.
                inkCanvas.EditingMode = eraserSavedState.EditMode;
                inkCanvas.UseCustomCursor = eraserSavedState.UseCustomCursor;
            }
        }

        private void ApplyScaleValue(out double appliedScale)
        {
            // An explicit ViewScale from the settings wins; otherwise the scale is fitted to the
            // screen work area. Both paths apply the same uniform ScaleTransform and report the
            // scale used.
            if (AppParameters.ViewScale != null)
            {
                ContainerCanvas.RenderTransform = new ScaleTransform() { ScaleX = AppParameters.ViewScale.Value, ScaleY = AppParameters.ViewScale.Value };
                appliedScale = AppParameters.ViewScale.Value;
            }
            else
            {
                var scale = CalculateScale();
                ContainerCanvas.RenderTransform = new ScaleTransform() { ScaleX = scale, ScaleY = scale };
                appliedScale = scale;
            }
        }

        private double CalculateScale()
        {
            //230 = height of controls above and bellow drawing canvas
            var additionalHeight = 230;

            Rect desktopWorkingArea = SystemParameters.WorkArea;
            double actualHeightNeeded = originalImageHeight + additionalHeight;

            //scale not needed if height and width smaller then desktop working area
            if ((actualHeightNeeded < desktopWorkingArea.Height) && (originalImageWidth < desktopWorkingArea.Width))
            {
                return 1;
            }

            if (actualHeightNeeded > desktopWorkingArea.Height)
            {
                // Example: in a 1920x1040 work area, a 1000x1200 image needs 1430, giving
                // 1040/1430 ≈ 0.727 against 1.92 for width; the smaller value, 0.727, is used.
                double scaleHeight = desktopWorkingArea.Height / actualHeightNeeded;
                double scaleWidth = desktopWorkingArea.Width / originalImageWidth;
                return Math.Min(scaleHeight, scaleWidth);
              
            }
            else //originalImageWidth > desktopWorkingArea.Width
            {
                double scaleHeight = desktopWorkingArea.Height / actualHeightNeeded;
                double scaleWidth = desktopWorkingArea.Width / originalImageWidth;
                return Math.Min(scaleHeight, scaleWidth); 
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A required item counts as unfilled while its FormItem has no value.
            var unfilledItems = formItems.Where((i) => i.ViewMode == ItemViewMode.Required && !i.FormItem.HasValue).ToList();
            if (unfilledItems.Count > 0)
            {
                var dialogResult = Controls.CustomMessageBox.Show($"You have {unfilledItems.Count} required fields that are not filled yet. Please fill these fields before saving.", "Fields required but not filled", "Ok", "Close and do not save changes");
                if (dialogResult == MessageBoxResult.OK)
                {
                    // OK cancels the close and points the user at each missing field; the other
                    // button closes without saving.
                    e.Cancel = true;
                    unfilledItems.ForEach((r) => r.FormItem.FindMe());
                }
                else
                {
                    e.Cancel = false;
                }
            }
            else
            {

                try
                {
                    // Pending edits are committed before export: open text is sealed and a shape
                    // in its resizer is put on the canvas.
                    if (currentText != null)
                    {
                        currentText.Seal();
                    }

                    if (shapeResizer != null)
                    {
                        ExtractShapeFromCurrentResizer();
                    }

                    var imageBrush = inkCanvas.Background as ImageBrush;
                    var sourceImage = imageBrush.ImageSource as BitmapImage;
                    // Disposing the source stream releases the image file, which ExportToPng
                    // overwrites below.
                    sourceImage.StreamSource.Dispose();

                    //prepare shapes for printing
                    var resizeItems = GetAllResizeText();
                    // Form items and texts move from ContainerCanvas to inkCanvas, with their
                    // Canvas positions copied to InkCanvas positions, so the export of inkCanvas
                    // includes them. This happens before the save question, whatever the answer.
                    formItems.ForEach(item =>
                    {
                        ContainerCanvas.Children.Remove(item);
                        item.SetValue(InkCanvas.LeftProperty, item.GetValue(Canvas.LeftProperty));
                        item.SetValue(InkCanvas.TopProperty, item.GetValue(Canvas.TopProperty));
                        inkCanvas.Children.Add(item);
                        item.FormItem.PrepareForPrintingOnImage();
                    });
                    resizeItems.ForEach((item) =>
                    {
                        ContainerCanvas.Children.Remove(item);
                        item.SetValue(InkCanvas.LeftProperty, item.GetValue(Canvas.LeftProperty));
                        item.SetValue(InkCanvas.TopProperty, item.GetValue(Canvas.TopProperty));
                        inkCanvas.Children.Add(item);
                    });

                    var result = MessageBox.Show("Save Changes?", "Save changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Exported at the image's original pixel size and 96 DPI, whatever view
                        // scale was applied.
                        inkCanvas.ExportToPng(AppParameters.ImageLocation, (int)originalImageWidth, (int)originalImageHeight, 96, 96);
                        //save resized text and ink strokes to file (needed for reopening the image in edit mode)
                        if (AppParameters.FormFilePath != null)
                        {
                            var serializationSettings = new XmlSerializtionSettings
                            {
                                IncludeXmlDeclaration = true,
                                Indent = true,
                                NewLineOnAttributes = false
                            };
                            var serializer = new DrawerFormSerializer(AppParameters.FormFilePath, serializationSettings, formInfo);
                            serializer.AddResizeTextItems(resizeItems);
                            serializer.AddInkStrokes(inkCanvas.Strokes.ToList());
                            serializer.AddDrawingShapes(inkCanvas.GetDrawingShapes());
                            serializer.Serialize(formItems);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this block is rethrown wrapped, with the original exception
                    // kept as the inner exception.
                    throw new Exception("An error occured while saving form file.", ex);
                }

            }

        }

        private List<ResizeTextBlock> GetAllResizeText()
        {
            var result = new List<ResizeTextBlock>();
            // Only ResizeTextBlock children are collected; form items and other children are
            // skipped.
            foreach (UIElement item in ContainerCanvas.Children)
            {
                if (item is ResizeTextBlock resizeText)
                {
                    result.Add(resizeText);
                }
            }
            return result;
        }
        private void PopulateFormItems()
        {
            // The renderer is disposed when the block ends, after form items, texts, drawings and
            // form info have all been read from it.
            using (var renderer = new DrawerFormRenderer(ContainerCanvas, AppParameters.FormFilePath, AppParameters.IsHighlighter, AppParameters.AdditionalImagePath))
            {
                formItems = renderer.Render();

                var resizeTextsItems = renderer.ReadResizeTexts();
                foreach (var text in resizeTextsItems)
                {
                    ContainerCanvas.Children.Add(text);
                    text.MouseDoubleClick += NewResizeTextItem_MouseDoubleClick;
                    // Loaded texts, strokes and shapes are pushed onto the undo stack, so saved
                    // content can be undone like new drawing.
                    undo.Push(text);
                }

                renderer.ReadDrawings(out var strokes, out var shapes);
                foreach (var stroke in strokes)
                {
                    inkCanvas.Strokes.Add(stroke);
                    undo.Push(stroke);
                }
                foreach (var shape in shapes)
                {
                    inkCanvas.Children.Add(shape);
                    undo.Push(shape);
                }
                formInfo = renderer.FormInfo;
                // The form's flags enable or disable the drawing controls, the ink layer and the
                // text button.
                var isDrawingEnabled = formInfo.IsDrawingEnabled;
                var isTextEnabled = formInfo.IsTextEnabled;
                btnSmall.IsEnabled = isDrawingEnabled;
                btnMedium.IsEnabled = isDrawingEnabled;
                btnLarge.IsEnabled = isDrawingEnabled;
                eraserButton.IsEnabled = isDrawingEnabled;
                drawingToolSelectionButton.IsEnabled = isDrawingEnabled;
                inkCanvas.IsEnabled = isDrawingEnabled;
                textButton.IsEnabled = isTextEnabled;
            }

            //initialize the group Table
            var groupableItems = formItems.Where(i => i.FormItem is IGroupable).Select(i => i.FormItem as IGroupable).ToList();
            // The group table has to be built before check handlers are wired, because
            // CheckBox_CheckChanged looks groups up through GroupHelper.
            GroupHelper.InitializeGroupTable(groupableItems);

            //wire the checkBox group up
            foreach (var item in groupableItems)
            {
                // Only grouped items get the handler, and each must also implement ICheckBox or
                // the cast throws.
                if (item.IsGrouped)
                {
                    var checkBox = (ICheckBox)item;
                    checkBox.CheckChanged += CheckBox_CheckChanged;
                }
            }
        }



        #region DrawingToolPopup Events

        private void SelectDrawingToolButton_Click(object sender, RoutedEventArgs e)
        {
            drawingToolPopup.IsOpen = true;
        }

        private void DrawingToolListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (shapeResizer != null)
            {
                var shape = ExtractShapeFromCurrentResizer();
                undo.Push(shape);
            }

            // The new tool comes from the first added item.
            var newDrawingTool = (DrawingTool)e.AddedItems[0];
            inkCanvas.IsHitTestVisible = true;
            eraserButton.IsChecked = false;
            AppParameters.CurrentDrawingTool = newDrawingTool;

            // The previous drawer is ended before a new one replaces it.
            if (shapeDrawer != null)
            {
                shapeDrawer.EndDrawing();
            }

            drawingToolPopup.IsOpen = false;

            shapeDrawer = GetDrawerForTool(newDrawingTool);

            // An image is placed at the canvas centre at once, and the list is reset to None with
            // the handler detached, so choosing Image again later raises a new selection change.
            if (shapeDrawer is ImageDrawer imageDrawer)
            {
                imageDrawer.InsertAtCenter();
                drawingToolsListBox.SelectionChanged -= DrawingToolListBox_SelectionChanged;
                drawingToolsListBox.SelectedItem = DrawingTool.None;
                drawingToolsListBox.SelectionChanged += DrawingToolListBox_SelectionChanged;
            }
            else if (shapeDrawer != null)
            {
                shapeDrawer.BeginDrawing();
            }


            switch (newDrawingTool)
            {
                // Only Pen uses the InkCanvas ink mode with its own cursor; every other tool turns
                // ink editing off and shows the custom cursor.
                case DrawingTool.Pen:
                    inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                    inkCanvas.UseCustomCursor = false;
                    break;
                case DrawingTool.Line:
                case DrawingTool.Arrow:
                case DrawingTool.ArrowOutline:
                case DrawingTool.Star:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                case DrawingTool.DashedLine:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                case DrawingTool.Rectangle:
                case DrawingTool.Image:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                case DrawingTool.DashedRectangle:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                case DrawingTool.Ellipse:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                case DrawingTool.DashedEllipse:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                case DrawingTool.None:
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.UseCustomCursor = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            drawingToolPopup.IsOpen = false;
        }

        private void ShapeDrawer_DrawingStarted(object sender, EventArgs e)
        {
            //disabling hit test visible for all items other then inkCanvas to enable drawing shapes over them
            foreach (UIElement item in ContainerCanvas.Children)
            {
                item.IsHitTestVisible = false;
            }

            inkCanvas.IsHitTestVisible = true;
        }

        private void ShapeDrawer_DrawingFinished(object sender, ShapeDrawingFinishedEventArgs e)
        {
            var currentTool = (DrawingTool)drawingToolsListBox.SelectedItem;
            // The shape is tagged with the tool selected in the list, so later code can tell which
            // tool drew it.
            e.Shape.SetValue(AttachedProperties.DrawingToolProperty, currentTool);
            if (e.Shape is Line line)
            {
                // Lines longer than 10 go into a resizer; shorter lines are committed as they are
                // and made undoable.
                if (line.GetLength() > 10)
                {
                    shapeResizer = new ShapeResizer(line);
                    inkCanvas.Children.Add(shapeResizer);
                }
                else
                {
                    // The drawer took the shape off the canvas.
                    inkCanvas.Children.Add(line);
                    undo.Push(line);
                }
            }
            else if (e.Shape is Polyline polyline && polyline.GetArea() > 0)
            {
                shapeResizer = new ShapeResizer(polyline);
                inkCanvas.Children.Add(shapeResizer);
            }
            else if (sender is ImageDrawer imageDrawer)
            {
                // Image shapes are wrapped in a resizer that keeps the drawer's aspect ratio.
                inkCanvas.Children.Remove(e.Shape);
                shapeResizer = new ShapeResizer(e.Shape, imageDrawer.AspectRatio);
                inkCanvas.Children.Add(shapeResizer);
            }
            else if (e.Shape.ActualWidth > 50 && e.Shape.ActualHeight > 50)
            {
                shapeResizer = new ShapeResizer(e.Shape);
                inkCanvas.Children.Add(shapeResizer);
            }
            else
            {
                inkCanvas.Children.Add(e.Shape);
                undo.Push(e.Shape);
            }

            //enabling disabled hit test visible 
            foreach (UIElement item in ContainerCanvas.Children)
            {
                item.IsHitTestVisible = true;
            }
        }

        private void InkCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Shapes are not strokes, so point erasing does not reach them; while erasing with the
            // left button down, every shape under the pointer is removed here instead.
            if (e.LeftButton == MouseButtonState.Pressed && inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                // The hits are collected first and removed afterwards, because removing from
                // inkCanvas.Children while enumerating it would fail.
                List<Shape> shapes = new List<Shape>();
                foreach (UIElement item in inkCanvas.Children)
                {
                    if (item is Shape shape)
                    {
                        bool pointWithinShape = shape.PointWithin(e.GetPosition(inkCanvas));
                        if (pointWithinShape)
                        {
                            shapes.Add(shape);
                        }
                    }
                }
                EraseShapes(shapes);
            }

        }

        private void EraseShapes(IEnumerable<Shape> shapes)
        {
            foreach (var shape in shapes)
            {
                EraseShape(shape);
            }
        }

        private void EraseShape(Shape shape)
        {
            inkCanvas.Children.Remove(shape);
            // An erased shape goes onto the redo stack, so Redo can bring it back, and it is
            // dropped from the undo stack if it is there.
            redo.Push(shape);
            if (undo.Contains(shape))
            {
                undo.Remove(shape);
            }
        }

        #endregion


        #region ToolbarEvents
        private void ToggleBoldButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no text is current.
            currentText?.ToggleBold();
        }

        private void ToggleItalicButton_Click(object sender, RoutedEventArgs e)
        {
            currentText?.ToggleItalic();
        }

        #endregion

        private void CheckBox_CheckChanged(object sender, CheckChangedEventArgs e)
        {
            // Only a change to checked acts, so a group works like radio buttons. If unchecking
            // the others raises CheckChanged again, this check ends that call at once.
            if (e.NewState == false)
                return;

            var checkBox = (IGroupable)sender;
            if (checkBox.IsGrouped == false)
                return;

            // Every other member of the checked item's group is unchecked; the item itself is
            // skipped by reference.
            var groupItems = GroupHelper.GetGroupItems(checkBox.GroupId);
            foreach (var item in groupItems)
            {
                if (item == checkBox)
                {
                    continue;
                }
                ((ICheckBox)item).IsChecked = false;
            }
        }
    }
 }
