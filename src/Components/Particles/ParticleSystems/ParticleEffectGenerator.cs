using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Components.Particles.ParticleSystems
{
    /// <summary>
    /// A particle effect of a level: where it is, when it is drawn and the file of its settings.
    /// </summary>
    public class ParticleEffectGenerator
    {
        /// <summary>
        /// Reads ParticleSettings; its BlendState is set by its Blend and cannot be serialized itself.
        /// </summary>
        private static readonly XmlSerializer settingsSerializer = CreateSettingsSerializer();

        [XmlAttribute]
        public DrawPosition DrawOrder { get; set; }

        public Vector3 Position { get; set; }

        /// <summary>
        /// Path of the serialized ParticleSettings, relative to the game.
        /// </summary>
        [XmlAttribute]
        [Category("Path"), Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string SettingsPath { get; set; }

        /// <summary>
        /// Reads the particle settings from SettingsPath.
        /// </summary>
        public ParticleSettings Deserialize()
        {
            using (Stream stream = TitleContainer.OpenStream(SettingsPath))
            {
                return settingsSerializer.Deserialize(stream) as ParticleSettings;
            }
        }

        private static XmlSerializer CreateSettingsSerializer()
        {
            XmlAttributeOverrides overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(ParticleSettings), "BlendState", new XmlAttributes { XmlIgnore = true });
            return new XmlSerializer(typeof(ParticleSettings), overrides);
        }
    }
}
