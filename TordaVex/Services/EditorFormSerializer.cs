using TordaVex.Helpers;
using TordaVex.Models;
using FormItems.Models;
using FormItems.Serialization;
using System;
using System.Globalization;

namespace TordaVex.Services
{
    /// <summary>
    /// Writes the form as <see cref="FormXmlSerializer"/> does, then the size presets of
    /// <see cref="SizePresetStore"/> in a SizePresets element, which is always written, empty or
    /// not. Each preset is a Preset element: its children must not be named like form items, or
    /// the renderer reads them as items.
    /// </summary>
    public class EditorFormSerializer : FormXmlSerializer
    {
        public const string SizePresetsTag = "SizePresets";
        public const string PresetTag = "Preset";

        public EditorFormSerializer(string outputFilePath, XmlSerializtionSettings settings, FormInfo formInfo)
            : base(outputFilePath, settings, formInfo)
        {
        }

        protected override void OnEndingDocument()
        {
            writer.WriteStartElement(SizePresetsTag);
            foreach (SizePresetTarget target in Enum.GetValues(typeof(SizePresetTarget)))
            {
                var container = SizePresetStore.GetContainerFor(target);
                if (container == null)
                    continue;

                foreach (ItemSizePreset size in Enum.GetValues(typeof(ItemSizePreset)))
                {
                    var preset = container[size];
                    if (preset == null)
                        continue;

                    writer.WriteStartElement(PresetTag);
                    writer.WriteAttributeString("Target", target.ToString());
                    writer.WriteAttributeString("Size", size.ToString());
                    writer.WriteAttributeString("Width", preset.Width.ToString(CultureInfo.InvariantCulture));
                    if (preset.FontSize.HasValue)
                        writer.WriteAttributeString("FontSize", preset.FontSize.Value.ToString(CultureInfo.InvariantCulture));
                    if (preset.Lines.HasValue)
                        writer.WriteAttributeString("Lines", preset.Lines.Value.ToString(CultureInfo.InvariantCulture));
                    if (preset.InputMode.HasValue)
                        writer.WriteAttributeString("InputMode", preset.InputMode.Value.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
    }
}
