/*
 * Wraps one form item in an on-canvas frame that sizes and positions it while it is placed, and
 * then links it to an editing window. The type-based constructor creates a blank item and follows
 * the parent panel's mouse. Mouse moves widen the area from the insertion point, the wheel cycles
 * size presets, and a mouse down calls Release, which detaches those handlers and raises Released.
 * The item-based constructor wraps an existing item that starts out released.
 * RegisterPropertiesWindow binds this control and its item to the window's controls.
 * UnregisterPropertiesWindow copies the window's values back, clears this control's bindings and
 * drops the window; Finialize strips the editing parts before real use.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


using TordaVex.FormItems;
using TordaVex.Models;
using TordaVex.Helpers;
using TorroRen.Helpers;
using TordaVex.UserControls;
using FormItems.Abstractions;
using System.Windows.Documents;

namespace DocScanFx_Form_Editor.UserControls
{
    /// <Summary>
    /// Represents a system element used to denote the position, width, and height of a 
    /// <see cref="IFormItem"/> as it is being inserted onto a form.
    /// </Summary>
    public partial class InsertionRectangle : UserControl
    {
        /// <summary>
        /// Holds the wrapped item as a UserControl; FormItem casts it to IFormItem, so every
        /// wrapped item must be both, and both constructors insert it at index 0 of
        /// mainContainerGrid.
        /// </summary>
        private UserControl _formItem;
        /// <summary>
        /// Chosen once from the item type by InitializeSizePresetsForItem; the resize handlers read
        /// it to decide which edges may move and whether width and height stay equal.
        /// </summary>
        private ItemResizeConstraint _itemResizeConstraint;
        /// <summary>
        /// Null until RegisterPropertiesWindow and null again after UnregisterPropertiesWindow; the
        /// binding helpers and GetPropertiesWindowAreaInfo dereference it, so they are only valid
        /// while a window is registered.
        /// </summary>
        private IPropertiesWindow propertiesWindow;
        /// <summary>
        /// Last mouse position seen by ParentPanel_MouseMove, null until the first move; it lets
        /// the handler ignore repeated events at the same point.
        /// </summary>
        private Point? _lastMoveMousePosition = null;
        /// <summary>
        /// Size is a struct and this is a field, so the resize handlers can assign its Width and
        /// Height in place; every resize path and mouse move keeps it equal to the current area.
        /// </summary>
        private Size _lastCustomSize = new Size();
        /// <summary>
        /// The panel whose mouse events drive placement and to which this control adds itself;
        /// Canvas.Left and Canvas.Top set here only position the control when this panel is a
        /// Canvas.
        /// </summary>
        private readonly Panel parentPanel;
        private bool _isSelected;
        /// <summary>
        /// Order in which the mouse wheel cycles presets, with wrap-around at both ends; wheel up
        /// steps backward and wheel down steps forward through this list.
        /// </summary>
        private readonly List<ItemSizePreset> _sizePresets = new List<ItemSizePreset>()
        {
            ItemSizePreset.Custom,
            ItemSizePreset.Small,
            ItemSizePreset.Medium,
            ItemSizePreset.Large
        };
        private string _manualTabOrderLock = null;

        
        /// <summary>
        /// Thickness restored by UnlockManualOrder when manual tab ordering ends.
        /// </summary>
        private const double defaultStrokeThickness = 2;

        /// <summary>
        /// Thickness shown while the rectangle flashes as locked for manual tab ordering.
        /// </summary>
        private const double manualIndexOrderStrokeThickness = 3;
        
        /// <summary>
        /// Thickness applied by the IsSelected setter when the rectangle is deselected.
        /// </summary>
        private const double normalStrokeThickness = 2;

        /// <summary>
        /// Thickness applied by the IsSelected setter when the rectangle is selected.
        /// </summary>
        private const double selectedStrokeThickness = 4;

        /// <summary>
        /// Opacity of the size tip when the mouse leaves a released rectangle and when HideTabIndex
        /// runs.
        /// </summary>
        private const double fadedSizeTipOpacity = 0.05;

        /// <summary>
        /// Height of the item area; it has no change callback, and only the resize handlers change
        /// it, for constraints that allow height changes.
        /// </summary>
        public static readonly DependencyProperty AreaHeightProperty = DP.Register<double, InsertionRectangle>(nameof(AreaHeight));

        /// <summary>
        /// Width of the item area; the mouse-move handler, the resize handlers and
        /// PresetChangedCallback write it, and RegisterPropertiesWindow binds it to the window's
        /// width control.
        /// </summary>
        public static readonly DependencyProperty AreaWidthProperty = DP.Register<double, InsertionRectangle>(nameof(AreaWidth), new PropertyChangedCallback(WidthChangedCallback));

        /// <summary>
        /// Each change runs PresetChangedCallback, which applies the preset's width and optional
        /// font, lines and input mode; RegisterPropertiesWindow binds it TwoWay to the window's
        /// preset selector.
        /// </summary>
        public static readonly DependencyProperty SizePresetProperty = DP.Register<ItemSizePreset, InsertionRectangle>(nameof(SizePreset), new PropertyChangedCallback(PresetChangedCallback));

        /// <summary>
        /// Applied to the move thumb by both constructors.
        /// </summary>
        public static readonly Color DefaultMoveThumbColor = Colors.LimeGreen;


        /// <summary>
        /// Initializes a new instance of <see cref="InsertionRectangle"/>
        /// </summary>
        /// <param name="initialPoint">Initial position on screen.</param>
        /// <param name="parentPanel">Parent <see cref="Panel"/> the rectangle is to draw on.</param>
        /// <param name="formItemType">Type of the <see cref="IFormItem"/> the rectangle represents. Used to identify item constraints.</param>
        /// <exception cref="ArgumentException">formItemType is not a <see cref="IFormItem"/></exception>
        public InsertionRectangle(Point initialPoint, Panel parentPanel, Type formItemType)
        {
            // The assignments before InitializeComponent don't touch named parts; the lines after
            // it use sizeTipGrid and moveThumb, which exist only once InitializeComponent has run.
            FormItemType = formItemType;
            InsertionPoint = initialPoint;
            this.parentPanel = parentPanel;
            InitializeComponent();
            MoveThumbColor = DefaultMoveThumbColor;

            SetValue(Canvas.LeftProperty, initialPoint.X);
            // Top is raised by sizeTipGrid.Height here, while the item-based constructor places an
            // existing item at initialPoint.Y with no offset.
            SetValue(Canvas.TopProperty, initialPoint.Y - sizeTipGrid.Height);

            // These handlers stay attached until Release, so the rectangle tracks the mouse and
            // wheel while it is being placed. OptimalVisibilityHandler is never detached, not even
            // by Release.
            parentPanel.MouseMove += ParentPanel_MouseMove;
            parentPanel.MouseWheel += ParentPanel_MouseWheel;
            parentPanel.MouseMove += OptimalVisibilityHandler;
            // Any button press on the panel ends placement through ParentPanel_MouseDown.
            parentPanel.MouseDown += ParentPanel_MouseDown;

            // Also validates the type: a type outside the supported form items throws
            // ArgumentException here, before Activator creates any instance.
            InitializeSizePresetsForItem(formItemType);
            // Creates the item with Activator, so the type needs a public parameterless
            // constructor and must derive from UserControl.
            InsertBlankFormItem(formItemType);

            // Added to the panel last, once the item is inside mainContainerGrid.
            parentPanel.Children.Add(this);
        }


        /// <summary>
        /// Wraps an item that already exists and is placed: no mouse handlers are attached, the
        /// size tip is faded and the thumbs shown at once, and IsReleased is true from the start,
        /// so hover fading applies. The item must be a UserControl, or the FormItem setter's cast
        /// throws.
        /// </summary>
        public InsertionRectangle(Point initialPoint, System.Windows.Controls.Panel parentPanel, IFormItem formItem)
        {
            // The resize constraint comes from the item's runtime type, so an unsupported item
            // type throws ArgumentException when InitializeSizePresetsForItem runs below.
            FormItemType = formItem.GetType();
            FormItem = formItem;
            InsertionPoint = initialPoint;
            this.parentPanel = parentPanel;
            InitializeComponent();
            MoveThumbColor = DefaultMoveThumbColor;

            SetValue(Canvas.LeftProperty, initialPoint.X);
            SetValue(Canvas.TopProperty, initialPoint.Y);

            FadeOutSizeTip();
            ShowResizeMoveThumbs();
            InitializeSizePresetsForItem(FormItemType);

            // Index 0 matters: Finialize keeps child 0 and removes every later child of
            // mainContainerGrid.
            mainContainerGrid.Children.Insert(0, (UserControl)formItem);
            parentPanel.Children.Add(this);
            // The item ignores hit tests until a properties window is registered, so clicks fall
            // through to the container grid's transparent background and reach this rectangle.
            _formItem.IsHitTestVisible = false;
            IsReleased = true;
        }

        private void InsertBlankFormItem(Type formItemType)
        {
            // Activator.CreateInstance runs the parameterless constructor; the cast throws
            // InvalidCastException if the type isn't a UserControl.
            _formItem = (UserControl)Activator.CreateInstance(formItemType);
            mainContainerGrid.Children.Insert(0, _formItem);
        }

        /// <Summary>
        /// Gets the <see cref="Type"/> of <see cref="IFormItem"/> this <see cref="InsertionRectangle"/> is inserting.
        /// </Summary>
        public Type FormItemType { get; }

        /// <summary>
        /// Gets the instance of <see cref="IFormItem"/> this <see cref="InsertionRectangle"/> is handling.
        /// </summary>
        public IFormItem FormItem
        {
            // Explicit cast, so it throws if the wrapped control does not implement IFormItem.
            get { return (IFormItem)_formItem; }
            private set { _formItem = (UserControl)value; }
        }

        /// <Summary>
        /// Gets the initial Point this <see cref="InsertionRectangle"/> was created at.
        /// </Summary>
        public Point InsertionPoint { get; }

        /// <summary>
        /// Gets or Sets the viewing mode.
        /// </summary>
        public ItemViewMode ViewMode
        {
            // Reads and writes the attached view-mode property on the wrapped item, not on this
            // control; BindViewMode later binds that same property on the item.
            get { return (ItemViewMode)_formItem.GetValue(Extensions.ViewModeProperty); }
            set { _formItem.SetValue(Extensions.ViewModeProperty, value); }
        }

        /// <summary>
        /// Gets whether or not this <see cref="InsertionRectangle"/> has been released from the mouse.
        /// </summary>
        public bool IsReleased { get; private set; } = false;

        /// <Summary>
        /// Gets whether or not this <see cref="InsertionRectangle"/> is locked to preserve the manual tab order.
        /// </Summary>
        public bool IsLockedForTabOrder { get; private set; } = false;

        /// <Summary>
        /// Gets or Sets whether or not this <see cref="InsertionRectangle"/> has been selected.
        /// </Summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // Each call assigns a fresh brush; StartRectangleFlashing reads the current stroke
                // colour, so a flash started while selected runs green to red and otherwise red to
                // green.
                _isSelected = value;
                if (value)
                {
                    rectangle.Stroke = new SolidColorBrush(Colors.LimeGreen);
                    rectangle.StrokeThickness = selectedStrokeThickness;
                }
                else
                {
                    rectangle.Stroke = new SolidColorBrush(Colors.Red);
                    rectangle.StrokeThickness = normalStrokeThickness;
                }
            }
        }

        /// <summary>
        /// Gets or Sets this <see cref="InsertionRectangle"/>'s move <see cref="Thumb"/> back-ground color.
        /// </summary>
        public Color MoveThumbColor
        {
            get
            {
                // Assumes the background is a SolidColorBrush; the `as` cast yields null for any
                // other brush and reading Color then throws. Both constructors set a
                // SolidColorBrush through the setter.
                return (moveThumb.Background as SolidColorBrush).Color;
            }
            set
            {
                moveThumb.Background = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// Gets or Sets the width of the <see cref="IFormItem"/> instance handled by this <see cref="InsertionRectangle"/>.
        /// </summary>
        public double AreaWidth
        {
            get { return (double)GetValue(AreaWidthProperty); }
            set { SetValue(AreaWidthProperty, value); }
        }

        /// <summary>
        /// Gets or Sets the height of the <see cref="IFormItem"/> instance handled by this <see cref="InsertionRectangle"/>.
        /// </summary>
        public double AreaHeight
        {
            get { return (double)GetValue(AreaHeightProperty); }
            set { SetValue(AreaHeightProperty, value); }
        }

        /// <summary>
        /// Gets or Sets the <see cref="SizePreset"/> value of this <see cref="IFormItem"/>. Value determines <see cref="AreaWidth"/> and, where the preset defines them, the font size, lines and input mode.
        /// </summary>
        public ItemSizePreset SizePreset
        {
            get { return (ItemSizePreset)GetValue(SizePresetProperty); }
            set { SetValue(SizePresetProperty, value); }
        }

        /// <summary>
        /// Set only by SetPresetWithoutCallback around one assignment, so a preset can be restored
        /// without reapplying its width and font.
        /// </summary>
        private bool _skipSizePresetChangedCallback = false;
        /// <summary>
        /// Turns a preset choice into concrete values. Custom returns at once and leaves the
        /// current size alone. Otherwise the item type maps to a preset target, and the store's
        /// container for that target is asked for the preset. If the container is missing, or has
        /// no entry for that preset, a default for the item type and preset is used. Only width
        /// changes; AreaHeight is never touched. FontSize is set on this control, not on the item.
        /// </summary>
        private static void PresetChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rect = (InsertionRectangle)d;
            if (rect._skipSizePresetChangedCallback) return;

            var val = (ItemSizePreset)e.NewValue;

            if (val == ItemSizePreset.Custom)
            {
                return;
            }

            var target = FormItemHelpers.GetPresetTarget(rect.FormItemType);
            var container = SizePresetStore.GetContainerFor(target);

            SizePreset itemSpecificPreset;

            // The indexer is read twice, once to test for null and once to take the value.
            if ( container != null && container[val] != null )
            {
                itemSpecificPreset = container[val];
            }
            else
            {
                // Fallback when no stored container or entry exists for this target and preset.
                itemSpecificPreset = SizePresetStore.GetDefaultFor(rect.FormItemType, val);
            }

            rect.AreaWidth = itemSpecificPreset.Width;

            if ( itemSpecificPreset.FontSize.HasValue )
                rect.FontSize = (double)itemSpecificPreset.FontSize;

            // A preset with a Lines value is applied as AvailableLines through a MultiLineText
            // cast of the item.
            if ( itemSpecificPreset.Lines.HasValue )
                (rect.FormItem as MultiLineText).AvailableLines = itemSpecificPreset.Lines.Value;

            if ( itemSpecificPreset.InputMode.HasValue )
            {
                // Input mode applies only to items implementing ITextInputMode; other items ignore
                // it.
                if ( rect.FormItem is ITextInputMode textInput )
                {
                    textInput.InputMode = itemSpecificPreset.InputMode.Value;
                }
            }
          
        }

        private static void WidthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        private void ParentPanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta steps backward through _sizePresets and zero or negative steps
            // forward. From Small (index 1), wheel up gives Custom (0), and another wheel up gives
            // -1, which wraps to Large (3). From Large, wheel down gives 4, which equals Count and
            // wraps to Custom (0).
            if (e.Delta > 0)
            {
                var previousIndex = _sizePresets.IndexOf(SizePreset) - 1;
                if (previousIndex == -1)
                    previousIndex = _sizePresets.Count - 1;

                // Assigning SizePreset runs PresetChangedCallback, so a non-Custom preset resizes
                // the area at once.
                SizePreset = _sizePresets[previousIndex];
            }
            else
            {
                var nextIndex = _sizePresets.IndexOf(SizePreset) + 1;
                if (nextIndex == _sizePresets.Count)
                    nextIndex = 0;

                SizePreset = _sizePresets[nextIndex];
            }

            // Marks the wheel event handled so ancestors such as a scroll viewer do not also
            // scroll.
            e.Handled = true;
        }

        /// <summary>
        /// Registers an instance of <see cref="Window"/> to this <see cref="InsertionRectangle"/> exlusively to manage the bindings necessary to edit the <see cref="IFormItem"/>
        /// this <see cref="InsertionRectangle"/> is handling.
        /// </summary>
        /// <param name="propsWindow">Window encapsulating all UI for editing this <see cref="IFormItem"/>.</param>
        public void RegisterPropertiesWindow(IPropertiesWindow propsWindow)
        {
            // Each window value is seeded from this control before its binding is attached,
            // because attaching a binding copies the source value into the target. The seeding
            // keeps current values from being overwritten by whatever the window held before.
            propertiesWindow = propsWindow;

            // The lines control is enabled only for MultiLineText; the comparison is on the exact
            // type.
            propertiesWindow.LinesControlEnabled = FormItemType == typeof(MultiLineText);

            // Seeded before the TwoWay SizePreset binding below, so attaching it copies back the
            // same preset and PresetChangedCallback sees no change.
            propsWindow.ItemSizePresetSelector.SelectedSizePreset = SizePreset;

            // These three bindings take the up-down controls as source. When each is attached, WPF
            // copies the control's current Value into AreaWidth, Canvas.Left or Canvas.Top on this
            // control.
            BindIntegerUpDownControls(AreaWidthProperty, propsWindow.WidthControl);
            BindIntegerUpDownControls(Canvas.LeftProperty, propsWindow.XControl);
            BindIntegerUpDownControls(Canvas.TopProperty, propsWindow.YControl);

            BindNameDescriptionTipFields();

            Binding binding = new Binding
            {
                Source = propertiesWindow.ItemSizePresetSelector,
                Path = new PropertyPath("SelectedSizePreset"),
                Mode = BindingMode.TwoWay
            };
            SetBinding(SizePresetProperty, binding);

            BindSpecializedProperties();
            BindViewMode();

            // Dicom tag and parameters are copied into the window once, not bound;
            // UnregisterPropertiesWindow reads them back from the window.
            var itemDicom = (string)this.GetValue(Extensions.ItemDicomTagProperty);
            var dicomParam = (string)this.GetValue(Extensions.ItemDicomParametersProperty);

            propsWindow.ItemDicomTagBox.HexCode = itemDicom;
            propsWindow.ItemDicomParametersTextBox.Text = dicomParam;

            // The item takes mouse input only while a window is registered;
            // UnregisterPropertiesWindow turns this off again.
            _formItem.IsHitTestVisible = true;
        }

        /// <summary>
        /// Each text box is filled from this control's attached value first, then becomes the
        /// source of a binding. Without that order, the first transfer would overwrite the stored
        /// name, description and tip with the boxes' old text.
        /// </summary>
        private void BindNameDescriptionTipFields()
        {
            var nameTextBox = propertiesWindow.ItemNameTextBox;
            var descriptionTextBox = propertiesWindow.ItemDescriptionTextBox;
            var tipTextBox = propertiesWindow.ItemTipTextBox;

            nameTextBox.Text = (string)GetValue(Extensions.ItemNameProperty);

            descriptionTextBox.Text = (string)GetValue(Extensions.ItemDescriptionProperty);

            tipTextBox.Text = (string)GetValue(Extensions.ItemTipProperty);

            // UpdateSourceTrigger.PropertyChanged makes target-to-source updates happen on every
            // change rather than on lost focus.
            Binding nameBinding = new Binding
            {
                Source = nameTextBox,
                Path = new PropertyPath("Text"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            Binding descriptionBinding = new Binding
            {
                Source = descriptionTextBox,
                Path = new PropertyPath("Text"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            Binding tipBinding = new Binding
            {
                Source = tipTextBox,
                Path = new PropertyPath("Text"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };


            SetBinding(Extensions.ItemNameProperty, nameBinding);
            SetBinding(Extensions.ItemDescriptionProperty, descriptionBinding);
            SetBinding(Extensions.ItemTipProperty, tipBinding);
        }

        /// <summary>
        /// Seeds the selector with the item's current mode, then binds the item's view mode OneWay
        /// from the selector, so later selector changes flow to the item and never back.
        /// </summary>
        private void BindViewMode()
        {
            var selector = propertiesWindow.ViewModeSelector;

            var currentMode = (ItemViewMode)_formItem.GetValue(Extensions.ViewModeProperty);

            selector.SelectedViewMode = currentMode;

            Binding b = new Binding
            {
                Source = selector,
                Path = new PropertyPath(nameof(selector.SelectedViewMode)),
                Mode = BindingMode.OneWay
            };

            // Bound on the item, so ClearAllBindings(this) in UnregisterPropertiesWindow does not
            // remove it.
            _formItem.SetBinding(Extensions.ViewModeProperty, b);
        }

        /// <Summary>
        /// Handles binding of unique <see cref="IFormItem"/> members to the <see cref="Window"/> controlling edit functionality.
        /// </Summary>
        private void BindSpecializedProperties()
        {
            /* General Description
            ** ----------------------------------------------------------------------------
            ** This method handles binding the correct property between the Form Item, the Bridge UC, and this InsertionRectangle
            ** For all four Form Items TextBox and Canvas.Left/Canvas.Top all work identically, but each individual
            ** Form Item type requires a specifc binding for it to display the data it contains
            */


            // OneLineText
            if (_formItem is OneLineText oneLine)
            {
                // OneLineText: text and input mode bind TwoWay on the item itself. Font family
                // binds on this control; FontFamily is an inherited WPF property, so it reaches
                // the item unless the item sets its own.
                var textControl = propertiesWindow.TextEditor;

                textControl.Text = oneLine.Text;
                textControl.SelectedFontFamily = oneLine.FontFamily;
                textControl.SelectedInputMode = oneLine.InputMode;

                Binding textBind = new Binding
                {
                    Source = textControl,
                    Path = new PropertyPath(nameof(textControl.Text)),
                    Mode = BindingMode.TwoWay
                };

                Binding fontBind = new Binding
                {
                    Source = textControl,
                    Path = new PropertyPath(nameof(textControl.SelectedFontFamily)),
                    Mode = BindingMode.TwoWay
                };

                Binding inputModeBind = new Binding
                {
                    Source = textControl,
                    Path = new PropertyPath(nameof(IItemTextEditor.SelectedInputMode)),
                    Mode = BindingMode.TwoWay
                };


                // These item bindings lie outside this control's own binding set, so
                // UnregisterPropertiesWindow's ClearAllBindings(this) does not clear them.
                _formItem.SetBinding(OneLineText.TextProperty, textBind);
                _formItem.SetBinding(OneLineText.InputModeProperty, inputModeBind);
                this.SetBinding(FontFamilyProperty, fontBind);
            }
            else // MultiLineText
            if (_formItem is MultiLineText multiline)
            {
                // Must run before the text bindings; it seeds and binds the line count on the item
                // (see BindMultiLineTextBoxLines).
                BindMultiLineTextBoxLines(propertiesWindow.LineCountControl);
                var textControl = propertiesWindow.TextEditor;

                textControl.Text = multiline.Text;
                textControl.SelectedFontFamily = multiline.FontFamily;

                Binding textBind = new Binding
                {
                    Source = textControl,
                    Path = new PropertyPath(nameof(textControl.Text)),
                    Mode = BindingMode.TwoWay
                };

                // Unlike the single-line case, the font binding here is OneWay, from the editor to
                // this control only.
                Binding fontBind = new Binding
                {
                    Source = textControl,
                    Path = new PropertyPath(nameof(textControl.SelectedFontFamily)),
                    Mode = BindingMode.OneWay
                };

                _formItem.SetBinding(MultiLineText.TextProperty, textBind);
                SetBinding(FontFamilyProperty, fontBind);
            }
            else // Dropdown
            if (_formItem is Dropdown dropdown)
            {
                var optionsDesigner = propertiesWindow.DropDownOptionsDesigner;
                optionsDesigner.SelectedFontFamily = dropdown.FontFamily;

                // Options are copied only when the item already has entries; for a null or empty
                // list the designer keeps the Options it already holds, and the binding below then
                // hands those to the item.
                if (dropdown.ItemsSource != null && dropdown.ItemsSource.Count > 0)
                {
                    optionsDesigner.Options = dropdown.ItemsSource;
                }
                
                // No Mode is given, so the binding uses the default mode of the item's ItemsSource
                // property.
                Binding itemSourceBind = new Binding
                {
                    Source = optionsDesigner,
                    Path = new PropertyPath(nameof(optionsDesigner.Options))
                };

                Binding fontBind = new Binding
                {
                    Source = optionsDesigner,
                    Path = new PropertyPath(nameof(optionsDesigner.SelectedFontFamily)),
                    Mode = BindingMode.TwoWay
                };

                _formItem.SetBinding(Dropdown.ItemsSourceProperty, itemSourceBind);
                this.SetBinding(FontFamilyProperty, fontBind);
            }
            else // CheckedBox | UncheckedBox
            if (_formItem is CheckedBox || _formItem is UncheckedBox) { }
            else // Combo
            if (_formItem is Combo combo)
            {
                var designer = propertiesWindow.DropDownOptionsDesigner;

                // Combo: input mode is bound through the shared attached InputMode property rather
                // than a Combo-specific one, and the designer is seeded before any binding is
                // attached.
                designer.SelectedInputMode = combo.InputMode;
                designer.SelectedFontFamily = combo.FontFamily;

                if (combo.ItemsSource != null && combo.ItemsSource.Count > 0)
                {
                    designer.Options = combo.ItemsSource;
                }

                Binding fontBind = new Binding
                {
                    Source = designer,
                    Path = new PropertyPath(nameof(designer.SelectedFontFamily)),
                    Mode = BindingMode.TwoWay
                };

                Binding itemSourceBind = new Binding
                {
                    Source = designer,
                    Path = new PropertyPath(nameof(designer.Options))
                };

                Binding inputModeBind = new Binding
                {
                    Source = designer,
                    Path = new PropertyPath(nameof(designer.SelectedInputMode)),
                    Mode = BindingMode.TwoWay
                };

                _formItem.SetBinding(Combo.ItemsSourceProperty, itemSourceBind);
                // Unlike the OneLineText branch, this binding targets the attached
                // Extensions.InputModeProperty on the item.
                _formItem.SetBinding(Extensions.InputModeProperty, inputModeBind);
                SetBinding(FontFamilyProperty, fontBind);
            }

            // Font size bindings
            if (FormItemHelpers.IsTextBasedItem(this))
            {
                // Font size is bound on this control only for items that FormItemHelpers reports
                // as text-based.
                BindIntegerUpDownControls(Control.FontSizeProperty, propertiesWindow.FontSizeControl);
            }
        }

        /// <summary>
        /// Unregisters the bound <see cref="Window"/> from re-writing the underlying bindings and clears all of its data. Used when changing the editing target to prevent reused data.
        /// </summary>
        /// <exception cref="InvalidOperationException">No <see cref="Window"/> has been bound to this <see cref="InsertionRectangle"/>.</exception>
        public void UnregisterPropertiesWindow()
        {
            // Every window value is captured into locals first, because ClearAllBindings below
            // breaks the link and the values are then written back by hand.
            if (propertiesWindow == null)
                throw new InvalidOperationException("There is no registered Properties Window");

            string name = propertiesWindow.ItemNameTextBox.Text;
            string desc = propertiesWindow.ItemDescriptionTextBox.Text;
            string tip = propertiesWindow.ItemTipTextBox.Text;
            string itemDicomTag = propertiesWindow.ItemDicomTagBox.HexCode;
            string itemDicomParams = propertiesWindow.ItemDicomParametersTextBox.Text;
            var preset = propertiesWindow.ItemSizePresetSelector.SelectedSizePreset;
            var fontSize = propertiesWindow.FontSizeControl.Value;

            // Clears only bindings set on this control (name, description, tip, preset, width,
            // position, font). Bindings set on the item itself are not touched by this call.
            BindingOperations.ClearAllBindings(this);

            this.SetValue(Extensions.ItemNameProperty, name);
            this.SetValue(Extensions.ItemDescriptionProperty, desc);
            this.SetValue(Extensions.ItemTipProperty, tip);
            this.SetValue(Extensions.ItemDicomTagProperty, itemDicomTag);
            this.SetValue(Extensions.ItemDicomParametersProperty, itemDicomParams);

            // Restoring the preset with the callback skipped keeps PresetChangedCallback from
            // overriding the font size and width restored next.
            SetPresetWithoutCallback(this, preset);

            this.FontSize = fontSize;
            AreaWidth = propertiesWindow.WidthControl.Value;

            // Input mode lives on the item, not on this control, so it is copied explicitly for
            // the two item types that have it.
            if (FormItem is OneLineText oneLine)
            {
                oneLine.InputMode = propertiesWindow.TextEditor.SelectedInputMode;
            }
            else if (FormItem is Combo combo)
            {
                combo.InputMode = propertiesWindow.DropDownOptionsDesigner.SelectedInputMode;
            }

            // Dropdown-based items take their font from the options designer, other text-based
            // items from the text editor; box items keep their font.
            if (FormItemHelpers.IsTextBasedItem(this))
            {
                if(FormItemHelpers.IsDropdownBasedItem(this))
                {
                    this.FontFamily = propertiesWindow.DropDownOptionsDesigner.SelectedFontFamily;
                }
                else
                {
                    this.FontFamily = propertiesWindow.TextEditor.SelectedFontFamily;
                }
            }

            double x = Convert.ToDouble(propertiesWindow.XControl.Value);
            double y = Convert.ToDouble(propertiesWindow.YControl.Value);

            this.SetValue(Canvas.LeftProperty, x);
            this.SetValue(Canvas.TopProperty, y);

            // Dropping the reference makes the next UnregisterPropertiesWindow throw until a
            // window is registered again.
            this.propertiesWindow = null;

            _formItem.IsHitTestVisible = false;
        }

        /// <summary>
        /// The callback runs synchronously inside the SizePreset setter, so the flag is cleared
        /// immediately after the assignment.
        /// </summary>
        private static void SetPresetWithoutCallback(InsertionRectangle rect, ItemSizePreset preset)
        {
            rect._skipSizePresetChangedCallback = true;
            rect.SizePreset = preset;
            rect._skipSizePresetChangedCallback = false;
        }

        private void BindIntegerUpDownControls(System.Windows.DependencyProperty dp, IIntegerUpDownControl src, BindingMode mode = BindingMode.TwoWay)
        {
            // Binds any dependency property of this control to an up-down control's Value; TwoWay
            // by default, so edits flow both ways.
            Binding bind = new Binding
            {
                Source = src,
                Path = new PropertyPath(nameof(src.Value)),
                Mode = mode,
            };

            SetBinding(dp, bind);
        }

        private void BindMultiLineTextBoxLines(IIntegerUpDownControl src)
        {
            // Seeds the control with the item's AvailableLines before binding, so the initial
            // transfer does not overwrite the line count.
            src.Value = ((MultiLineText)_formItem).AvailableLines;

            Binding bind1 = new Binding
            {
                Source = src,
                Path = new PropertyPath(nameof(src.Value)),
                Mode = BindingMode.TwoWay
            };

            // OneWayToSource pushes the item's ActualLineCount into the control's MinimumValue, so
            // the control cannot go below the lines already in use.
            Binding bind2 = new Binding
            {
                Source = src,
                Path = new PropertyPath(nameof(src.MinimumValue)),
                Mode = BindingMode.OneWayToSource
            };

            _formItem.SetBinding(MultiLineText.LinesProperty, bind1);
            _formItem.SetBinding(MultiLineText.ActualLineCountProperty, bind2);
        }

        /// <Summary>
        /// Releases this <see cref="InsertionRectangle"/> from the mouse and dispatches <see cref="Released"/>.
        /// </Summary>
        public void Release()
        {
            // OptimalVisibilityHandler stays attached. Release never sets a flag that blocks repeat
            // calls, so a second call raises Released again.
            parentPanel.MouseMove -= ParentPanel_MouseMove;

            // ParentPanel_MouseMove is removed above, so the width stops following the mouse after
            // release.
            parentPanel.MouseWheel -= ParentPanel_MouseWheel;
            parentPanel.MouseDown -= ParentPanel_MouseDown;

            // Removes the resize tip text; a second call finds nothing to remove.
            FadeOutSizeTip();
            // The event reports the original InsertionPoint, not the current Canvas position, with
            // the area's current width and height.
            Released?.Invoke(this, new ItemAreaInfo()
            {
                X = InsertionPoint.X,
                Y = InsertionPoint.Y,
                Height = AreaHeight,
                Width = AreaWidth
            });

            // Set after Released is raised, so Released handlers still see IsReleased as false.
            this.IsReleased = true;
        }

        /// <Summary>
        /// Finds this <see cref="InsertionRectangle"/> instance by temporarily changing its <see cref="Shape.StrokeThickness"/>.
        /// </Summary>
        public void FindMe()
        {
            // Captured before doubling so the Completed callback can restore it; for a selected
            // rectangle, 4 becomes 8 and returns to 4.
            var currentStrokeThickness = rectangle.StrokeThickness;

            rectangle.StrokeThickness = (currentStrokeThickness * 2);

            // With AutoReverse each repeat lasts 0.4 s, so three repeats flash for 1.2 s and the
            // colour ends where it started.
            StartRectangleFlashing(new RepeatBehavior(3), () => rectangle.StrokeThickness = currentStrokeThickness);
        }

        /// <Summary>
        /// Locks this <see cref="InsertionRectangle"/> so it cannot be manipulated while 
        /// manual tab ordering is active. Will also visually indicate to the user that this <see cref="InsertionRectangle"/> is locked.
        /// </Summary>
        public void LockForManualTabOrder()
        {
            // The item stops receiving mouse input while locked; the flashing started below
            // repeats forever because no callback or count is given.
            IsLockedForTabOrder = true;
            FormItem.IsHitTestVisible = false;

            rectangle.StrokeThickness = manualIndexOrderStrokeThickness;
            StartRectangleFlashing(RepeatBehavior.Forever);
        }

        private void StartRectangleFlashing(RepeatBehavior repeat, Action callback = null)
        {
            // Requires the stroke to be a SolidColorBrush. The animation runs between the current
            // colour and the other of lime green and red: if the stroke is lime green it goes to
            // red, otherwise to lime green.
            var currentColor = ((SolidColorBrush)rectangle.Stroke).Color;
            var finalColor = currentColor == Colors.LimeGreen ? Colors.Red : Colors.LimeGreen;

            ColorAnimation colorAnim = new ColorAnimation()
            {
                From = currentColor,
                To = finalColor,
                Duration = TimeSpan.FromSeconds(.2),
                AutoReverse = true,
                RepeatBehavior = repeat
            };

            var storyboard = new Storyboard();
            storyboard.Children.Add(colorAnim);

            Storyboard.SetTarget(colorAnim, rectangle);
            // The property path animates the Color of the brush held in the rectangle's Stroke.
            Storyboard.SetTargetProperty(colorAnim, new PropertyPath("(Rectangle.Stroke).(SolidColorBrush.Color)"));

            // Completed is subscribed only when a callback is given; a Forever animation never
            // completes.
            if(callback != null)
                storyboard.Completed += (object s, EventArgs a) => callback();

            storyboard.Begin();
        }

        /// <Summary>
        /// Unlocks this <see cref="InsertionRectangle"/> after manual tab ordering is complete.
        /// </Summary>
        public void UnlockManualOrder()
        {
            // Resets the stroke to the plain red, default-thickness look and clears the lock flag.
            rectangle.StrokeThickness = defaultStrokeThickness;
            rectangle.Stroke = new SolidColorBrush(Colors.Red);

            IsLockedForTabOrder = false;
        }

        /// <Summary>
        /// Makes this <see cref="InsertionRectangle"/>'s <see cref="TabIndex"/> visible.
        /// </Summary>
        public void ShowTabIndex()
        {
            // While the tab index is shown the size tip stays fully opaque, so the hover handlers
            // that fade it are detached.
            tabIndexView.Visibility = Visibility.Visible;
            dimensionsView.Visibility = Visibility.Collapsed;
            this.sizeTipStackPanel.Opacity = 1;

            mainContainerGrid.MouseEnter -= MainContainerGrid_MouseEnter;
            mainContainerGrid.MouseLeave -= MainContainerGrid_MouseLeave;
        }

        /// <Summary>
        /// Hides this <see cref="InsertionRectangle"/>'s <see cref="TabIndex"/>.
        /// </Summary>
        public void HideTabIndex()
        {
            tabIndexView.Visibility = Visibility.Collapsed;
            dimensionsView.Visibility = Visibility.Visible;
            sizeTipStackPanel.Opacity = fadedSizeTipOpacity;

            // Each HideTabIndex call adds one subscription of these hover handlers; ShowTabIndex
            // and Finialize each remove one.
            mainContainerGrid.MouseEnter += MainContainerGrid_MouseEnter;
            mainContainerGrid.MouseLeave += MainContainerGrid_MouseLeave;
        }

        /// <summary>
        /// This declaration hides Control.TabIndex: callers typed as this class reach it, while
        /// calls through a Control reference reach only the base property. The setter writes the
        /// base value, the item's value and the visible label; the getter reads the item's value.
        /// </summary>
        public int TabIndex
        {
            get => ((IFormItem)_formItem).TabIndex;
            set 
            {
                base.TabIndex = value;
                ((IFormItem)_formItem).TabIndex = value;
                tabIndexText.Text = value.ToString();
            }
        }
        /// <Summary>
        /// Gets the x position of this <see cref="InsertionRectangle"/> on its parent <see cref="Canvas"/>.
        /// </Summary>
        public int X
            => Convert.ToInt32((double)GetValue(Canvas.LeftProperty));

        /// <Summary>
        /// Gets the y position of this <see cref="InsertionRectangle"/> on its parent <see cref="Canvas"/>.
        /// </Summary>
        public int Y
            => Convert.ToInt32((double)GetValue(Canvas.TopProperty));

        /// <Summary>
        /// Gets the <see cref="ItemAreaInfo"/> based on the <see cref="X"/>, <see cref="Y"/>, <see cref="AreaWidth"/>, and <see cref="Control.ActualHeight"/> of the <see cref="IFormItem"/> 
        /// this <see cref="InsertionRectangle"/> is handling.
        /// </Summary>
        public ItemAreaInfo GetCurrentAreaInfo()
            => new ItemAreaInfo()
            {
                X = (double)GetValue(Canvas.LeftProperty),
                Y = (double)GetValue(Canvas.TopProperty),
                Width = this.AreaWidth,
                Height = this.ActualHeight
            };

        /// <summary>
        /// Unlike GetCurrentAreaInfo, the position is the control's origin mapped into the main
        /// window; TransformToAncestor throws InvalidOperationException when the main window is not
        /// an ancestor of this control.
        /// </summary>
        public ItemAreaInfo GetAreaInfoRelativeToMainWindow()
        {
            var relativePoint = this.TransformToAncestor(Application.Current.MainWindow)
                                  .Transform(new Point(0, 0));

            return new ItemAreaInfo()
            {
                X = relativePoint.X,
                Y = relativePoint.Y,
                Width = this.AreaWidth,
                Height = this.ActualHeight
            };
        }

        /// <summary>
        /// Only sets the resize constraint: single-line, multi-line, dropdown and combo items get
        /// NoHeightResize, checked and unchecked boxes get Square, and any other type throws
        /// ArgumentException. No type maps to AutoHeight here.
        /// </summary>
        private void InitializeSizePresetsForItem(Type formItemType)
        {
            if (formItemType == typeof(OneLineText))
            {
                _itemResizeConstraint = ItemResizeConstraint.NoHeightResize;
            }
            else if (formItemType == typeof(MultiLineText))
            {
                _itemResizeConstraint = ItemResizeConstraint.NoHeightResize;
            }
            else if (formItemType == typeof(Dropdown) || formItemType == typeof(Combo))
            {
                _itemResizeConstraint = ItemResizeConstraint.NoHeightResize;
            }
            else if (formItemType == typeof(CheckedBox) || formItemType == typeof(UncheckedBox))
            {
                _itemResizeConstraint = ItemResizeConstraint.Square;
            }
            else
            {
                throw new ArgumentException($"{formItemType} has to be a typeof a form item");
            }
        }


        //////////////////////// FORM RESIZE ////////////////////////
        private ItemAreaInfo GetPropertiesWindowAreaInfo()
        {
            // Reads the registered window's screen position and actual size, so a window must be
            // registered.
            return new ItemAreaInfo()
            {
                X = propertiesWindow.Left,
                Y = propertiesWindow.Top,
                Width = propertiesWindow.ActualWidth,
                Height = propertiesWindow.ActualHeight
            };
        }

        #region Resize Events
        /// <summary>
        /// For both constraints InitializeSizePresetsForItem assigns, ResizeFromTop returns
        /// immediately, so this handler changes only width, and only for non-square items.
        /// </summary>
        private void ResizeTopLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromTop(e);
            ResizeFromLeft(e);
        }

        private void ResizeBottomRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Square items resize from the right only, because ResizeFromRight keeps height equal
            // to width; other items also try the bottom edge, which returns for NoHeightResize.
            if (_itemResizeConstraint == ItemResizeConstraint.Square)
            {
                ResizeFromRight(e);
            }
            else
            {
                ResizeFromRight(e);
                ResizeFromBottom(e);
            }
        }

        private void ResizeBottomLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // For square items the bottom edge sets both sides and the left edge returns; for
            // NoHeightResize items only the left edge acts.
            ResizeFromBottom(e);
            ResizeFromLeft(e);
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var left = (double)GetValue(Canvas.LeftProperty);
            var top = (double)GetValue(Canvas.TopProperty);

            // A selected rectangle does not move itself; it raises SelectionDrag with the drag
            // delta, and the subscriber moves every selected rectangle, this one included.
            if (IsSelected)
            {
                SelectionDrag?.Invoke(this, e);
            }
            else
            {
                SetValue(Canvas.LeftProperty, left + e.HorizontalChange);
                SetValue(Canvas.TopProperty, top + e.VerticalChange);
            }

        }

        private void OptimalVisibilityHandler(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Shows all eight resize thumbs and the move thumb; both the item-based constructor and
        /// the first mouse down after placement call it.
        /// </summary>
        private void ShowResizeMoveThumbs()
        {
            Visibility show = Visibility.Visible;

            thumbR.Visibility = show;
            thumbL.Visibility = show;
            thumbBottom.Visibility = show;
            thumbTop.Visibility = show;
            thumbTopL.Visibility = show;
            thumbBottomR.Visibility = show;
            thumbTopR.Visibility = show;
            thumbBottomLeft.Visibility = show;

            moveThumb.Visibility = show;
        }

        private void FadeOutSizeTip()
        {
            sizeTipStackPanel.Children.Remove(resizeTipText);
            this.sizeTipStackPanel.Opacity = 0.1;
        }

        private void ResizeTopThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromTop(e);
        }

        /// <summary>
        /// Height grows by as much as the top moves up, so the bottom edge stays put: a drag of -10
        /// adds 10 to AreaHeight and subtracts 10 from Canvas.Top. No minimum height is applied.
        /// </summary>
        private void ResizeFromTop(DragDeltaEventArgs e)
        {
            if (_itemResizeConstraint == ItemResizeConstraint.NoHeightResize ||
                _itemResizeConstraint == ItemResizeConstraint.Square)
                return;

            this.AreaHeight -= e.VerticalChange;

            double top = (double)GetValue(Canvas.TopProperty);
            SetValue(Canvas.TopProperty, top + e.VerticalChange);
            this._lastCustomSize.Height = AreaHeight;

            OnSizeChangedAfterRelease();
        }


        private void ResizeLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromLeft(e);
        }

        /// <summary>
        /// Width grows when the drag goes left: a change of -15 adds 15 to AreaWidth and moves
        /// Canvas.Left by -15, keeping the right edge fixed.
        /// </summary>
        private void ResizeFromLeft(DragDeltaEventArgs e)
        {
            if (_itemResizeConstraint == ItemResizeConstraint.Square)
                return;

            this.AreaWidth += (-1 * e.HorizontalChange);
            double left = (double)GetValue(Canvas.LeftProperty);

            // Below the 40 minimum the width is pinned and Left is not shifted. For example, width
            // 45 with a drag of +10 gives 35, which becomes 40 while Left stays unchanged.
            if (AreaWidth < 40)
            {
                AreaWidth = 40;
                SetValue(Canvas.LeftProperty, left);
            }
            else
            {
                SetValue(Canvas.LeftProperty, left + e.HorizontalChange);
                _lastCustomSize.Width = AreaWidth;
                OnSizeChangedAfterRelease();
            }
        }

        private void ResizeRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromRight(e);
        }

        private void ResizeFromRight(DragDeltaEventArgs e)
        {
            if (_itemResizeConstraint == ItemResizeConstraint.Square)
            {
                // Square items keep both sides equal: width 50 with a drag of -20 gives 30, which
                // is clamped to 40, so height also becomes 40.
                this.AreaWidth += e.HorizontalChange;

                if (AreaWidth < 40)
                    AreaWidth = 40;

                AreaHeight = AreaWidth;
                _lastCustomSize.Width = AreaWidth;
                _lastCustomSize.Height = AreaWidth;
            }
            else
            {
                this.AreaWidth += e.HorizontalChange;

                if (AreaWidth < 40)
                    AreaWidth = 40;

                _lastCustomSize.Width = AreaWidth;
            }


            OnSizeChangedAfterRelease();
        }

        private void ResizeBottomThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ResizeFromBottom(e);
        }

        private void ResizeFromBottom(DragDeltaEventArgs e)
        {
            // Returns for NoHeightResize and AutoHeight; of the constraints assigned in this
            // class, only Square items get past this check.
            if (_itemResizeConstraint == ItemResizeConstraint.NoHeightResize ||
                _itemResizeConstraint == ItemResizeConstraint.AutoHeight)
                return;


            if (_itemResizeConstraint == ItemResizeConstraint.Square)
            {
                // For square items the bottom edge drives both sides, clamped at 40, mirroring
                // ResizeFromRight.
                this.AreaHeight += e.VerticalChange;

                if (AreaHeight < 40)
                    AreaHeight = 40;

                AreaWidth = AreaHeight;
                _lastCustomSize.Height = AreaHeight;
                _lastCustomSize.Width = AreaHeight;
            }
            else
            {
                this.AreaHeight += e.VerticalChange;
                _lastCustomSize.Height = AreaHeight;
            }


            OnSizeChangedAfterRelease();
        }

        private void ResizeTopRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // ResizeFromTop returns at once for both assigned constraints, so only the right edge
            // changes here.
            ResizeFromTop(e);
            ResizeFromRight(e);
            OnSizeChangedAfterRelease();
        }
        #endregion

        /// <summary>
        /// Copies the current area into _lastCustomSize after each resize; it runs whether or not
        /// the rectangle has been released.
        /// </summary>
        private void OnSizeChangedAfterRelease()
        {
            _lastCustomSize.Width = AreaWidth;
            _lastCustomSize.Height = AreaHeight;
        }


        private void ParentPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any button press on the panel ends placement, and the resize and move thumbs become
            // available.
            Release();
            ShowResizeMoveThumbs();
        }

        private void ParentPanel_MouseMove(object sender, MouseEventArgs e)
        {
            var mousePosition = e.GetPosition(parentPanel);

            // Skips events whose position has not changed since the last one handled.
            if (_lastMoveMousePosition.HasValue)
                if (_lastMoveMousePosition.Value == mousePosition) return;

            // Width follows the pointer from the insertion point, clamped at 40. With the
            // insertion point at X 100, the pointer at 130 gives 30, which becomes 40, and the
            // pointer at 260 gives 160. Height never changes here.
            double width = mousePosition.X - InsertionPoint.X;

            if (width < 40)
                width = 40;

            this.AreaWidth = width;

            _lastMoveMousePosition = mousePosition;
            _lastCustomSize = new Size(AreaWidth, AreaHeight);
        }

        public void Finialize()
        {
            // Removes the size tip and every container child after index 0, where the item was
            // inserted, then calls the item's own preparation.
            rootGrid.Children.Remove(sizeTipStackPanel);
            this.mainContainerGrid.Children.RemoveRange(1, mainContainerGrid.Children.Count - 1);

            mainContainerGrid.MouseEnter -= MainContainerGrid_MouseEnter;
            mainContainerGrid.MouseLeave -= MainContainerGrid_MouseLeave;

            FormItem.PrepareForActualUse();
        }

        private void MainContainerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover fading applies only after release, so the tip stays fixed while the rectangle
            // is still being placed.
            if (IsReleased == false) return;
            sizeTipStackPanel.Opacity = 1;
        }

        private void MainContainerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsReleased == false) return;
            sizeTipStackPanel.Opacity = fadedSizeTipOpacity;
        }

        /// <summary>
        /// Event dispatched when the <see cref="InsertionRectangle"/> has been released from the mouse.
        /// </summary>
        public event EventHandler<ItemAreaInfo> Released;

        /// <Summary>
        /// Event used for selected <see cref="InsertionRectangle"/> objects to tell all other selected <see cref="InsertionRectangle"/> objects that a single 
        /// <see cref="InsertionRectangle"/> has been dragged by the user, and a collective move should take place.
        /// </Summary>
        public event EventHandler<DragDeltaEventArgs> SelectionDrag;
    }
}
