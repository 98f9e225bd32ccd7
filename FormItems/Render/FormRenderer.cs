/*
 * Builds form items on a WPF canvas from a form XML file by reading it forward with an XmlReader.
 * Render turns the root Form element into FormInfo. For each start element named after a form item
 * type, it creates an InsertionRectangle through CreateBareRect and a helper for that type,
 * collecting the rectangles in file order. Subclasses can hook in once the root is read
 * (OnReadingRootForm) and once the full list exists (PostRendering). The reader stays open in a
 * field after Render returns; Dispose closes it.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.FormItems;
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.UserControls;
using FormItems.Abstractions;
using FormItems.Helpers;
using FormItems.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace FormItems.Render
{
    public class FormRenderer : IDisposable
    {
        protected readonly string formXmlFilePath;
        protected readonly Canvas targetCanvas;

        public FormInfo FormInfo { get; private set; }

        public FormRenderer(Canvas targetCanvas, string formXmlFilePath)
        {
            this.formXmlFilePath = formXmlFilePath;
            this.targetCanvas = targetCanvas;
        }

        /// <summary>
        /// Kept as a field so Dispose can close it. The helper methods receive this same reader and
        /// move it forward, so their reads affect where Render's loop continues.
        /// </summary>
        protected XmlReader reader;

        public List<InsertionRectangle> Render()
        {
            var itemsList = new List<InsertionRectangle>();
            var formItemTypes = FormItemHelpers.GetAllFormItemTypes();
            // Skipping whitespace, comments and processing instructions keeps Read on meaningful
            // nodes. CloseInput makes closing the reader also close the file.
            XmlReaderSettings settings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                CloseInput = true
            };
            reader = XmlReader.Create(formXmlFilePath, settings);
            InsertionRectangle rect = null;
            while (reader.Read())
            {
                // Missing root attributes default to version "2.0" with drawing and text enabled.
                // For example, <Form Version="3"/> gives version 3 with both flags true. The
                // continue keeps the root from being looked up as an item type.
                if (reader.Name == "Form" && reader.IsStartElement())
                {
                    var drawingEnabled = reader.GetBoolAttribute("DrawingEnabled");
                    var textEnabled = reader.GetBoolAttribute("TextEnabled");
                    var version = reader.GetAttribute("Version");
                    if (string.IsNullOrEmpty(version))
                        version = "2.0";
                    if (drawingEnabled == null)
                        drawingEnabled = true;
                    if (textEnabled == null)
                        textEnabled = true;
                    FormInfo = new FormInfo(version, drawingEnabled.Value, textEnabled.Value);
                    OnReadingRootForm();
                    continue;
                }

                // SingleOrDefault throws if two form item types share a name. Names that match no
                // type, such as Option or the .Options wrappers, and end tags fall through to the
                // continue.
                var type = formItemTypes.SingleOrDefault(t => t.Name == reader.Name);
                if (type == null || !reader.IsStartElement())
                    continue;

                // The element name alone picks CheckedBox or UncheckedBox, so the loaded check
                // state comes from which class is created.
                if (type == typeof(UncheckedBox) || type == typeof(CheckedBox))
                {
                    rect = CreateCheckBox(reader, type);
                }
                else if (type == typeof(OneLineText))
                {
                    rect = CreateBasicTextItem(reader, type);
                    var thisItem = (OneLineText)rect.FormItem;
                    thisItem.Text = reader.GetAttribute("Text");
                    string inputMode = reader.GetAttribute("InputMode");
                    // A missing InputMode leaves the control's own default. Text that Enum.Parse
                    // rejects, such as "integers" (the match is case-sensitive), falls back to
                    // AnyText.
                    if (!string.IsNullOrEmpty(inputMode))
                    {
                        try
                        {
                            thisItem.InputMode = (TextInputMode)Enum.Parse(typeof(TextInputMode), inputMode);
                        }
                        catch
                        {
                            thisItem.InputMode = TextInputMode.AnyText;
                        }
                    }
                }
                else if (type == typeof(MultiLineText))
                {
                    rect = CreateBasicTextItem(reader, type);
                    // Lines is required; GetIntAttribute throws when it is absent.
                    var lines = reader.GetIntAttribute("Lines");
                    var thisItem = (MultiLineText)rect.FormItem;
                    thisItem.AvailableLines = lines;
                    thisItem.Text = reader.GetAttribute("Text");
                }
                else if (type == typeof(Dropdown) || type == typeof(Combo))
                {
                    rect = CreateDropdownItem(reader, type);
                    // CreateDropdownItem has already moved the reader through the option list;
                    // this Read steps one node further before the loop's own Read.
                    reader.Read();
                }
                else
                {
                    // A name that matches a form item type but none of the branches above stops
                    // rendering with a bare Exception.
                    throw new Exception();
                }

                itemsList.Add(rect);
            }
            // PostRendering runs after the whole file has been read and gets the same list that
            // Render returns.
            PostRendering(itemsList);
            return itemsList;
        }

        protected virtual void OnReadingRootForm()
        {
        }

        protected virtual void PostRendering(List<InsertionRectangle> allItems)
        {
        }

        /// <summary>
        /// Reads the common attributes, font, preset, optional Text, and InputMode for a Combo. It
        /// then walks forward to the &lt;TypeName.Options&gt; element and builds the options from
        /// its Option children. If several options are marked IsSelected, the last one wins; if
        /// none is, SelectedOption is null.
        /// </summary>
        private InsertionRectangle CreateDropdownItem(XmlReader reader, Type type)
        {
            InsertionRectangle rect = CreateBareRect(reader, type);
            rect.FontSize = reader.GetIntAttribute("Fontsize");
            var fontFamilyName = reader.GetAttribute("FontFamily");
            rect.SizePreset = reader.TryGetAttribute("Preset", ItemSizePreset.Custom, presetString =>
            {
                return (ItemSizePreset)Enum.Parse(typeof(ItemSizePreset), presetString);
            });
            // An empty or missing FontFamily leaves the rectangle's existing font.
            if (!string.IsNullOrEmpty(fontFamilyName))
            {
                rect.FontFamily = new FontFamily(fontFamilyName);
            }

            var initialText = reader.GetAttribute("Text");
            if (initialText != null)
            {
                var comboItem = (Combo)rect.FormItem;
                comboItem.Text = initialText;
            }

            if (type == typeof(Combo))
            {
                var comboItem = (Combo)rect.FormItem;
                var modeString = reader.GetAttribute("InputMode");
                if (!string.IsNullOrEmpty(modeString))
                {
                    try
                    {
                        comboItem.InputMode = (TextInputMode)Enum.Parse(typeof(TextInputMode), modeString);
                    }
                    catch
                    {
                        comboItem.InputMode = TextInputMode.AnyText;
                    }
                }
            }

            var options = new System.Collections.ObjectModel.ObservableCollection<DropdownOption>();
            DropdownOption selectedOption = null;
            // For example, "Combo.Options" for a Combo, which is the wrapper name
            // FormXmlSerializer writes.
            string endTag = type.Name + ".Options";
            while (reader.Name != endTag)
                reader.Read();
            // A self-closing options element has no children, so the item gets an empty list and
            // no selection.
            if (reader.IsEmptyElement)
            {
                ((IDropdownItem)rect.FormItem).ItemsSource = new System.Collections.ObjectModel.ObservableCollection<DropdownOption>();
                return rect;
            }
            reader.Read();

            // Each Option is read from its attributes, then one Read moves to the next node; the
            // loop stops at the first node that is not an Option start tag. A Color of "#FF0080",
            // for example, becomes an opaque colour with R 255, G 0, B 128.
            while (reader.IsStartElement("Option"))
            {
                string content = reader.GetAttribute("Value");
                var colorInHex = reader.GetAttribute("Color");
                var color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(colorInHex);
                var dropDownOption = new DropdownOption
                {
                    Content = content,
                    TextColor = color
                };
                options.Add(dropDownOption);
                var isSelected = reader.GetBoolAttribute("IsSelected");
                // Comparing the nullable to true treats a missing IsSelected as not selected.
                if (isSelected == true)
                {
                    selectedOption = dropDownOption;
                }
                reader.Read();
            }
            var comboControl = (IDropdownItem)rect.FormItem;
            comboControl.ItemsSource = options;
            comboControl.SelectedOption = selectedOption;
            return rect;
        }

        /// <summary>
        /// Fontsize is a required integer here, and the preset uses Custom as its fallback value.
        /// </summary>
        private InsertionRectangle CreateBasicTextItem(XmlReader reader, Type type)
        {
            InsertionRectangle rect = CreateBareRect(reader, type);
            var fontSize = reader.GetIntAttribute("Fontsize");
            var fontFamilyName = reader.GetAttribute("FontFamily");
            rect.FontSize = fontSize;
            rect.FontFamily = new FontFamily(fontFamilyName);
            rect.SizePreset = reader.TryGetAttribute("Preset", ItemSizePreset.Custom, presetString =>
            {
                return (ItemSizePreset)Enum.Parse(typeof(ItemSizePreset), presetString);
            });

            return rect;
        }

        /// <summary>
        /// An item is grouped only when the GroupId attribute exists; otherwise it is left
        /// ungrouped.
        /// </summary>
        private InsertionRectangle CreateCheckBox(XmlReader reader, Type type)
        {
            InsertionRectangle rect = CreateBareRect(reader, type);
            var groupId = reader.GetAttribute("GroupId");
            if (groupId != null)
            {
                var thisItem = (IGroupable)rect.FormItem;
                thisItem.Group(groupId);
            }
            return rect;
        }

        /// <summary>
        /// Xpos, Ypos and Width must be integers and ViewMode must be an ItemViewMode name, or
        /// parsing throws. The item type needs a public parameterless constructor for Activator.
        /// DICOM and Parameters fall back to empty strings; Name, Description and Tip may stay
        /// null.
        /// </summary>
        private InsertionRectangle CreateBareRect(XmlReader reader, Type type)
        {
            var xpos = reader.GetIntAttribute("Xpos");
            var ypos = reader.GetIntAttribute("Ypos");
            var width = reader.GetIntAttribute("Width");
            var item = (UserControl)Activator.CreateInstance(type);
            var rect = new InsertionRectangle(new Point(xpos, ypos), targetCanvas, item as IFormItem)
            { AreaWidth = width };
            var itemName = reader.GetAttribute("Name");
            var tip = reader.GetAttribute("Tip");
            var dicomTag = reader.GetAttribute("DICOM") ?? string.Empty;
            var dicomParams = reader.GetAttribute("Parameters") ?? string.Empty;
            string description = reader.GetAttribute("Description");
            var viewModeString = reader.GetAttribute("ViewMode");
            var tabIndex = reader.GetAttribute("TabIndex");

            var viewmode = (ItemViewMode)Enum.Parse(typeof(ItemViewMode), viewModeString);

            rect.SetValue(Extensions.ItemNameProperty, itemName);
            rect.SetValue(Extensions.ItemDescriptionProperty, description);
            rect.SetValue(Extensions.ItemTipProperty, tip);
            rect.SetValue(Extensions.ItemDicomTagProperty, dicomTag);
            rect.SetValue(Extensions.ItemDicomParametersProperty, dicomParams);
            // A tooltip is set only when the tip has text.
            if (!string.IsNullOrEmpty(tip))
                rect.ToolTip = tip;
            rect.ViewMode = viewmode;
            // Without a TabIndex attribute, the rectangle keeps WPF's default tab index.
            if (!string.IsNullOrEmpty(tabIndex))
            {
                rect.TabIndex = int.Parse(tabIndex);
            }
            // The pixel width from the file lives on AreaWidth; the item's own Width is set to
            // NaN, WPF's value for automatic size.
            rect.FormItem.Width = double.NaN;
            return rect;
        }

        /// <summary>
        /// Closes the reader left open by Render; with CloseInput set, this also releases the file.
        /// </summary>
        public void Dispose()
        {
            reader?.Close();
        }
    }
}
