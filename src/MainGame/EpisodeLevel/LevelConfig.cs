using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components.Particles.ParticleSystems;
using BrariTro.Episode1.Components.Particles;
using System.IO;
using System.Drawing.Design;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using BrariTro.Util;



namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// this class holds the config information of a playLevel.
    /// </summary>
    [XmlInclude(typeof(PowerUpConfig))]
    [XmlInclude(typeof(BackgroundItemConfig))]
    [XmlInclude(typeof(PlatformConfig))]
    [XmlInclude(typeof(FluidDeathConfig))]
    public class LevelConfig
    {
        /// <summary>
        /// get name of background music file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always), XmlAttribute]
        [Category("Path"), Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string MusicPath { get; set; }

        /// <summary>
        /// get the name of the background texture.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always), XmlAttribute]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor)), Category("Path")]
        public string BackgroundPath { get; set; }

        /// <summary>
        /// Get the list of platformconfigs
        /// </summary>
        public List<PlatformConfig> Platforms { get; set; }

        /// <summary>
        /// Gets or sets the list of elements which are drawn in the background.
        /// </summary>
        public List<BackgroundItemConfig> BackgroundItems { get; set; }

        /// <summary>
        /// Gets or sets the list of available power ups on this level.
        /// </summary>
        public List<PowerUpConfig> PowerUpConfigs { get; set; }

        /// <summary>
        /// Gets or sets the list of particle eefect on this level.
        /// </summary>
        public List<ParticleEffectGenerator> Particles { get; set; }

        /// <summary>
        /// Gets or sets the level respawns
        /// </summary>
        [XmlArrayItem("Point")]
        public List<Vector2> Respawns { get; set; }

        /// <summary>
        /// get or sets the fluid which kills players
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FluidDeathConfig Fluid { get; set; }

        /// <summary>
        /// Gets or sets the level hud text color for player 1 to 4
        /// </summary>
        public List<Color> HudTextColors { get; set; }

       /// <summary>
       /// Gets or sets the camera and perspective transformation
       /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public CameraAndPerspective ViewConfig { get; set; }

        /// <summary>
        /// Gets or set the waypoints path
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Path"), Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string WaypointsPath { get; set; }

        /// <summary>
        /// Only HudTextColors is created here; other lists stay null unless the XML contains them.
        /// </summary>
        public LevelConfig()
        {
            HudTextColors = new List<Color>();
        }

        /// <summary>
        /// construct a level based on this config
        /// </summary>
        /// <param name="game">game element</param>
        public Level ConstructLevel(GameBrariTro game, bool physics)
        {
            // The level receives this config instance itself.
            Level newLevel = new Level(game, this, physics);
            return newLevel;
        }

        public static Level LoadLevel(string path, GameBrariTro game)
        {
            // Builds the level with physics enabled.
            return LoadLevel(path, game, true);
        }

        /// <summary>
        /// load level config based on a xml file given by the path and constructs a playLevel
        /// </summary>
        /// <param name="path">xml file path</param>
        /// <param name="game">game</param>
        public static Level LoadLevel(string path, GameBrariTro game, bool physics)
        {
            // Reads from a file-system path, not through TitleContainer.
            using (Stream tr = File.OpenRead(path))
            {
                XmlSerializer xs = new XmlSerializer(typeof(LevelConfig));
                // Deserialize throws on malformed XML.
                LevelConfig conf = xs.Deserialize(tr) as LevelConfig;

                return conf.ConstructLevel(game, physics);
            }
        }

        /// <summary>
        /// saves the config to a xml file.
        /// </summary>
        /// <param name="path">file to save level config</param>
        public void SaveLevel(string path)
        {
            // FileMode.Create overwrites an existing file.
            using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xs = new XmlSerializer(typeof(LevelConfig));
                xs.Serialize(stream, this);
            }
        }
    }
}
