using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Configuration
{
    /// <summary>
    /// A level, a character or a set of textures, as listed in Content\Presets.xml.
    /// </summary>
    public class ModelPreset
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("Type")]
        public ModelPresetType PresetType { get; set; }

        /// <summary>
        /// the level file of a level
        /// </summary>
        [XmlAttribute]
        public string Param { get; set; }

        /// <summary>
        /// the character's name of a character
        /// </summary>
        [XmlAttribute]
        public string ModelName { get; set; }

        [XmlAttribute]
        public string PreviewPath { get; set; }

        [XmlIgnore]
        public Texture2D Preview { get; private set; }

        [XmlElement("Texture")]
        public List<PresetTexture> Textures { get; set; }

        public PresetTexture this[string name]
        {
            get
            {
                return Textures.First(t => t.Name == name);
            }
        }

        public ModelPreset()
        {
            Textures = new List<PresetTexture>();
        }

        public void LoadContent(ContentManager content)
        {
            if (PreviewPath != null)
                Preview = content.Load<Texture2D>(PreviewPath);
            foreach (PresetTexture item in Textures)
            {
                item.Texture = content.Load<Texture2D>(item.Path);
            }
        }
    }

    /// <summary>
    /// A named texture of a preset.
    /// </summary>
    public class PresetTexture
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlIgnore]
        public Texture2D Texture { get; set; }
    }
}
