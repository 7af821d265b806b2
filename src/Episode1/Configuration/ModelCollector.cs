/*
 * Reads the preset list from Presets.xml under the content root, loads the textures of each
 * preset, and serves the presets by name or by enumeration. The list is set only in Load, so a
 * collector must come from Load before its indexer or enumerator is used.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrariTro.Episode1.Configuration
{
    /// <summary>
    /// The presets of the game, read from Content\Presets.xml with their textures.
    /// </summary>
    public class ModelCollector : IEnumerable<ModelPreset>
    {
        private List<ModelPreset> presets;

        public ModelPreset this[string name]
        {
            get
            {
                // First throws InvalidOperationException when no preset has the name; with
                // duplicate names, the earliest in the file wins.
                return presets.First(p => p.Name == name);
            }
        }

        /// <summary>
        /// reads the presets and loads their textures
        /// </summary>
        /// <param name="content">content manager of the game</param>
        public static ModelCollector Load(ContentManager content)
        {
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(content.RootDirectory, "Presets.xml")))
            {
                // Under the Presets root, each item is read from a child element named
                // ModelPreset, the default name for the list's items.
                XmlSerializer xs = new XmlSerializer(typeof(List<ModelPreset>), new XmlRootAttribute("Presets"));
                ModelCollector collector = new ModelCollector();
                collector.presets = xs.Deserialize(stream) as List<ModelPreset>;
                foreach (ModelPreset preset in collector.presets)
                {
                    // Textures load only after the whole file is read, so one that fails to load
                    // makes Load throw.
                    preset.LoadContent(content);
                }
                return collector;
            }
        }

        public IEnumerator<ModelPreset> GetEnumerator()
        {
            return presets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
