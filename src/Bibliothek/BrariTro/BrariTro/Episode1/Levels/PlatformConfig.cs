/*
 * Serializable settings for one platform: its size and display name, on top of the transforms and
 * model path it inherits. The Category attributes group the properties in a property grid, and
 * Clone copies the object through ObjectCopier.
 */
using BrariTro.Util;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BrariTro.Episode1.Levels
{
    [Serializable()]
    public class PlatformConfig : AVisibleComponentConfig
    {
        [Category("Size")]
        public float Width { get; set; }
        [Category("Size")]
        public float Height { get; set; }
        [Category("Design")]
        public String Name { get; set; }

        public PlatformConfig() : base() { }

        public PlatformConfig(MatrixTransforms transforms)
            : base()
        {
            Transforms = transforms;
        }

        override public String ToString()
        {
            // With Name "Ledge", translation (2, 3), Width 4, Height 1 and ModelPath
            // "Models/Tile", this gives "Ledge [2;3] w=4 h=1 Models/Tile".
            return String.Format("{5} [{0};{1}] w={2} h={3} {4}", Transforms.Translation.X, Transforms.Translation.Y, Width, Height, ModelPath, Name);
        }

        override public object Clone()
        {
            return ObjectCopier.Clone(this);
        }
    }
}
