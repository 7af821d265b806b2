using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// Config of the fluid under the platforms: a fighter below its line dies.
    /// </summary>
    public class FluidDeathConfig
    {
        /// <summary>
        /// Position of the fluid; its Y is the line of death.
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// Wave period, and milliseconds between two textures.
        /// </summary>
        public float Period { get; set; }

        public List<ContentPath> TexturePaths { get; set; }

        /// <summary>
        /// Model of the fluid surface; empty draws no fluid.
        /// </summary>
        [Category("Path"), Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string WaterPath { get; set; }

        public FluidDeathConfig()
        {
            TexturePaths = new List<ContentPath>();
        }
    }

    /// <summary>
    /// A content path as an item of a list.
    /// </summary>
    public class ContentPath
    {
        [XmlAttribute]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        public string Path { get; set; }
    }
}
