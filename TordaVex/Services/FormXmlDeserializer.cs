/*
 * Opens a forward-only XmlReader on the form file that skips whitespace and comments.
 * ReadAllSizePresets moves it to the first SizePresets element after its current position and
 * turns each Preset inside into a SizePreset, grouped by target and keyed by size. A second call
 * starts where the first stopped. Dispose closes the reader.
 */
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.UserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace TordaVex.Services
{
    /// <summary>
    /// Reads back from a form file what <see cref="EditorFormSerializer"/> adds to it.
    /// </summary>
    public class FormXmlDeserializer : IDisposable
    {
        private readonly XmlReader reader;

        public FormXmlDeserializer(string formXmlFilePath)
        {
            reader = XmlReader.Create(formXmlFilePath, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true });
        }

        /// <summary>
        /// The presets of the SizePresets element, one container for each target that has any; a
        /// form without the element gives none.
        /// </summary>
        public Dictionary<SizePresetTarget, ItemPresetsContainer> ReadAllSizePresets()
        {
            var presets = new Dictionary<SizePresetTarget, ItemPresetsContainer>();
            // The serializer writes an empty SizePresets element when the store holds no presets;
            // that element also gives an empty dictionary.
            if (!reader.ReadToFollowing(EditorFormSerializer.SizePresetsTag) || reader.IsEmptyElement)
                return presets;

            // The subtree reader stops at the end of SizePresets, so elements elsewhere in the
            // file that happen to be named Preset are never read.
            using (var presetsReader = reader.ReadSubtree())
            {
                while (presetsReader.ReadToFollowing(EditorFormSerializer.PresetTag))
                {
                    // Enum.Parse and double.Parse throw on a missing or unknown attribute; numbers
                    // use the invariant culture, as the serializer writes them.
                    var target = (SizePresetTarget)Enum.Parse(typeof(SizePresetTarget), presetsReader.GetAttribute("Target"));
                    var size = (ItemSizePreset)Enum.Parse(typeof(ItemSizePreset), presetsReader.GetAttribute("Size"));
                    var preset = SizePreset.Create(double.Parse(presetsReader.GetAttribute("Width"), CultureInfo.InvariantCulture));
                    var fontSize = presetsReader.GetAttribute("FontSize");
                    if (fontSize != null)
                        preset.FontSize = double.Parse(fontSize, CultureInfo.InvariantCulture);
                    var lines = presetsReader.GetAttribute("Lines");
                    if (lines != null)
                        preset.Lines = int.Parse(lines, CultureInfo.InvariantCulture);
                    var inputMode = presetsReader.GetAttribute("InputMode");
                    if (inputMode != null)
                        preset.InputMode = (TextInputMode)Enum.Parse(typeof(TextInputMode), inputMode);

                    // A repeated target and size pair keeps the last preset read.
                    if (!presets.ContainsKey(target))
                        presets[target] = new ItemPresetsContainer();
                    presets[target][size] = preset;
                }
            }
            return presets;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
