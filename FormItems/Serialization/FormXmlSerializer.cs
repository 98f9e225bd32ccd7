/*
 * Writes InsertionRectangles to a form XML file in the layout FormRenderer reads back. The file
 * has a Form root carrying FormInfo's values, then one element per item named by its type, with
 * check boxes named by their current check state. Each element gets common attributes, then
 * type-specific ones, and for dropdowns and combos a list of Option children. Progress and
 * problems go out through the Info and Error events rather than exceptions, and Finished fires
 * once writing is done. Virtual hooks around the root element let subclasses add content, and
 * group tracking lives in the instance.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.FormItems;
using TordaVex.Helpers;
using FormItems.Abstractions;
using FormItems.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

namespace FormItems.Serialization
{
    public class FormXmlSerializer : IDisposable
    {
        /// <summary>
        /// A field so Dispose can close the writer when Serialize stops partway through.
        /// </summary>
        protected XmlWriter writer;
        protected readonly string outputFilePath;
        private readonly XmlSerializtionSettings settings;
        public event EventHandler<XmlSerializationEventArgs> Info;
        public event EventHandler<XmlSerializationEventArgs> Error;
        public event EventHandler Finished;
        private readonly FormInfo formInfo;
        /// <summary>
        /// Counts only errors raised with incrementCount true; the total appears in the closing
        /// Info message.
        /// </summary>
        private int errorCount = 0;

        public FormXmlSerializer(string outputFilePath, XmlSerializtionSettings settings, FormInfo formInfo)
        {
            this.outputFilePath = outputFilePath;
            this.settings = settings;
            this.formInfo = formInfo;
        }

        public void Serialize(IEnumerable<InsertionRectangle> formItems)
        {
            // OnStartingDocument runs before the writer is created, so the writer field is not yet
            // set for this call.
            NotifyInfo($"Creating file {outputFilePath}");
            OnStartingDocument();
            writer = XmlWriter.Create(outputFilePath, new XmlWriterSettings
            {
                CloseOutput = false,
                Indent = settings.Indent,
                OmitXmlDeclaration = !settings.IncludeXmlDeclaration,
                NewLineOnAttributes = settings.NewLineOnAttributes
            });

            writer.WriteStartDocument();
            writer.WriteStartElement("Form");
            // The bool flags are written as "True" or "False", which bool.Parse in the renderer
            // accepts.
            writer.WriteAttributeString("Version", formInfo.Version);
            writer.WriteAttributeString("DrawingEnabled", formInfo.IsDrawingEnabled.ToString());
            writer.WriteAttributeString("TextEnabled", formInfo.IsTextEnabled.ToString());
            // The Form start tag is still open here, so attributes written by an override land on
            // Form, and child elements come before the items.
            OnDocumentStarted();
            foreach (var formItem in formItems)
            {
                // The trailing space keeps the message readable: a name of "Age" gives
                // "Serializing item Age of type OneLineText".
                var itemName = (string)formItem.GetValue(Extensions.ItemNameProperty) + " ";
                NotifyInfo($"Serializing item {itemName}of type {GetItemTypeName(formItem)}");
                // Common attributes go first because XmlWriter needs every attribute written
                // before child elements such as the Options list.
                writer.WriteStartElement(GetItemTypeName(formItem));
                WriteCommonProperties(formItem);
                WriteSpecializedProperties(formItem);
                writer.WriteEndElement();
            }
            // OnEndingDocument writes inside Form after the last item; OnDocumentEnded runs after
            // the writer has been closed.
            OnEndingDocument();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
            OnDocumentEnded();
            NotifyInfo($"Serializtion finished with {errorCount} errors");
            Finished?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDocumentEnded()
        {
        }

        protected virtual void OnEndingDocument()
        {
        }

        protected virtual void OnStartingDocument()
        {
        }

        protected virtual void OnDocumentStarted()
        {
        }

        /// <summary>
        /// Maps a GroupId to true once a checked box in that group has been written; the map keeps
        /// its entries across Serialize calls on the same instance.
        /// </summary>
        private readonly Dictionary<string, bool> groupsDic = new Dictionary<string, bool>();

        /// <summary>
        /// Chooses a branch by the control's actual type, while the element name comes from
        /// GetItemTypeName. Each branch writes the attributes the matching renderer helper reads.
        /// </summary>
        private void WriteSpecializedProperties(InsertionRectangle item)
        {
            var itemType = item.FormItemType;
            if (itemType == typeof(OneLineText))
            {
                var oneLineText = (OneLineText)item.FormItem;
                writer.WriteAttributeString("Text", oneLineText.Text);
                writer.WriteAttributeString("Fontsize", item.FontSize.ToString());
                writer.WriteAttributeString("FontFamily", item.FontFamily.ToString());
                writer.WriteAttributeString("InputMode", oneLineText.InputMode.ToString());
            }
            else if (itemType == typeof(MultiLineText))
            {
                var multiLineText = (MultiLineText)item.FormItem;
                writer.WriteAttributeString("Text", multiLineText.Text);
                writer.WriteAttributeString("Fontsize", item.FontSize.ToString());
                writer.WriteAttributeString("FontFamily", item.FontFamily.ToString());
                writer.WriteAttributeString("Lines", multiLineText.AvailableLines.ToString());
            }
            else if (itemType == typeof(Dropdown))
            {
                writer.WriteAttributeString("Fontsize", item.FontSize.ToString());
                writer.WriteAttributeString("FontFamily", item.FontFamily.ToString());
                var dropDown = item.FormItem as Dropdown;
                // Each option becomes an empty Option element. Only the option that is the same
                // object as SelectedOption gets IsSelected.
                var options = dropDown.ItemsSource.ToList();
                var selectedOption = dropDown.SelectedOption;
                writer.WriteStartElement("Dropdown.Options");
                foreach (var option in options)
                {
                    var color = option.TextColor;
                    writer.WriteStartElement("Option");
                    writer.WriteAttributeString("Value", option.Content);
                    // Written as #RRGGBB with alpha dropped: R 255, G 0, B 128 gives "#FF0080",
                    // which loads back as opaque.
                    writer.WriteAttributeString("Color", $"#{color.R:X2}{color.G:X2}{color.B:X2}");
                    if (option == selectedOption)
                        writer.WriteAttributeString("IsSelected", "True");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            else if (itemType == typeof(Combo))
            {
                writer.WriteAttributeString("Fontsize", item.FontSize.ToString());
                writer.WriteAttributeString("FontFamily", item.FontFamily.ToString());
                var combo = item.FormItem as Combo;
                var options = combo.ItemsSource.ToList();
                var selectedOption = combo.SelectedOption;
                // Text and InputMode are attributes, so they must be written before the
                // Combo.Options child element.
                writer.WriteAttributeString("Text", combo.Text);
                writer.WriteAttributeString("InputMode", combo.InputMode.ToString());
                writer.WriteStartElement("Combo.Options");
                foreach (var option in options)
                {
                    var color = option.TextColor;
                    writer.WriteStartElement("Option");
                    writer.WriteAttributeString("Value", option.Content);
                    writer.WriteAttributeString("Color", $"#{color.R:X2}{color.G:X2}{color.B:X2}");
                    if (option == selectedOption)
                    {
                        writer.WriteAttributeString("IsSelected", "True");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            else if (itemType == typeof(CheckedBox) || itemType == typeof(UncheckedBox))
            {
                // GroupId is written only for grouped items, and the renderer groups an item only
                // when this attribute exists.
                var groupableItem = item.FormItem as IGroupable;
                if (groupableItem.IsGrouped)
                {
                    writer.WriteAttributeString("GroupId", groupableItem.GroupId);
                }

                // Group conflicts are tracked only for checked boxes, which are written as
                // CheckedBox whatever their control type.
                if (item.FormItem is ICheckBox checkBox && checkBox.IsChecked)
                {
                    // Ungrouped checked boxes are not tracked. For example, with three checked
                    // boxes in group "g1", the first adds g1 → true, the second raises an error
                    // (count 1) and the third raises another (count 2). Each of these items is
                    // still written.
                    if (groupableItem.IsGrouped)
                    {
                        if (groupsDic.Keys.Contains(groupableItem.GroupId))
                        {
                            var alreadyContainsChecked = groupsDic[groupableItem.GroupId];
                            if (alreadyContainsChecked)
                            {
                                var itemName = (string)item.GetValue(Extensions.ItemNameProperty);
                                NotifyError("Error: More than one CheckedBox exists within the same group", true);
                                // The detail message is sent only for named items and does not add
                                // to the error count.
                                if (!string.IsNullOrEmpty(itemName))
                                    NotifyError(string.Format("Item '{0}' of type {1} is within a group that already has another {2}", itemName, GetItemTypeName(item), GetItemTypeName(item)), false);
                            }
                            else
                                groupsDic[groupableItem.GroupId] = true;
                        }
                        else
                        {
                            groupsDic.Add(groupableItem.GroupId, checkBox.IsChecked);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds position and width to whole numbers because the renderer reads them with
        /// int.Parse. Math.Round rounds half to even: 12.5 becomes 12 and 13.5 becomes 14.
        /// </summary>
        private void WriteCommonProperties(InsertionRectangle rect)
        {
            var left = (double)rect.GetValue(System.Windows.Controls.Canvas.LeftProperty);
            var top = (double)rect.GetValue(System.Windows.Controls.Canvas.TopProperty);
            var itemName = (string)rect.GetValue(Extensions.ItemNameProperty);
            var itemDescription = (string)rect.GetValue(Extensions.ItemDescriptionProperty);
            var itemTip = (string)rect.GetValue(Extensions.ItemTipProperty);
            // Null DICOM and Parameters values are written as empty strings, matching the
            // renderer's defaults.
            var dicomTag = (string)rect.GetValue(Extensions.ItemDicomTagProperty) ?? string.Empty;
            var dicomParameters = (string)rect.GetValue(Extensions.ItemDicomParametersProperty) ?? string.Empty;
            var tabIndex = rect.TabIndex;
            var viewMode = rect.ViewMode;

            writer.WriteAttributeString("Name", itemName);
            writer.WriteAttributeString("Description", itemDescription);
            writer.WriteAttributeString("Tip", itemTip);
            writer.WriteAttributeString("DICOM", dicomTag);
            writer.WriteAttributeString("Parameters", dicomParameters);
            writer.WriteAttributeString("Xpos", Math.Round(left).ToString());
            writer.WriteAttributeString("Ypos", Math.Round(top).ToString());
            writer.WriteAttributeString("Width", Math.Round(rect.AreaWidth).ToString());
            writer.WriteAttributeString("ViewMode", viewMode.ToString());
            writer.WriteAttributeString("Preset", rect.SizePreset.ToString());
            // int.MaxValue is WPF's default TabIndex, so only indices that were set are written;
            // on load, a missing attribute leaves the default.
            if (tabIndex != int.MaxValue)
                writer.WriteAttributeString("TabIndex", tabIndex.ToString());
        }

        /// <summary>
        /// Any ICheckBox is named by its current state, so a ticked UncheckedBox control is written
        /// as CheckedBox and reloads as that class. Other items use their runtime type name.
        /// </summary>
        private string GetItemTypeName(InsertionRectangle rect)
        {
            var checkbox = rect.FormItem as ICheckBox;
            if (checkbox != null)
            {
                if (checkbox.IsChecked)
                    return typeof(CheckedBox).Name;
                return typeof(UncheckedBox).Name;
            }
            return rect.FormItemType.Name;
        }

        private void NotifyInfo(string message)
        {
            Info?.Invoke(this, new XmlSerializationEventArgs(message));
        }

        private void NotifyError(string message, bool incrementCount)
        {
            if (incrementCount)
                errorCount++;
            Error?.Invoke(this, new XmlSerializationEventArgs(message));
        }

        /// <summary>
        /// Serialize closes the writer itself after writing; this closes it when an exception left
        /// it open.
        /// </summary>
        public void Dispose()
        {
            writer?.Close();
        }
    }

    /// <summary>
    /// Carries the message text for the Info and Error events.
    /// </summary>
    public class XmlSerializationEventArgs : EventArgs
    {
        public string Message { get; set; }
        public XmlSerializationEventArgs(string message)
        {
            Message = message;
        }
    }
}
