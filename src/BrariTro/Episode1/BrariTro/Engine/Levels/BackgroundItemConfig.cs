/*
 * Editor-facing level configuration for visible components. An abstract base holds a content model
 * path and a transform set, with attributes that control XML serialization and property-grid
 * editing. A background item adds alpha and texturing flags and clones itself through
 * ObjectCopier.Clone.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace BrariTro.Episode1.Levels
{
    [Serializable]
    public abstract class AVisibleComponentConfig : ITransformable
    {
        /// <summary>
        /// Path for content, such as models.
        /// </summary>
        [XmlAttribute]
        [Category("Path")]
        [Editor(typeof(ContentPathEditor), typeof(UITypeEditor))]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string ModelPath { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public BrariTro.Util.MatrixTransforms Transforms { set; get; }

       

        public override string ToString()
        {
            // The result is the runtime type name, then the translation as X;Y;Z in brackets, then
            // the model path, e.g. "BackgroundItemConfig [1;0;2] models\tree".
            return 
                String.Format("{0} [{1};{2};{3}] {4}",
                GetType().Name, Transforms.Translation.X, Transforms.Translation.Y, Transforms.Translation.Z, ModelPath);
        }

        public abstract object Clone();
    }

    [Serializable]
    public class BackgroundItemConfig : AVisibleComponentConfig
    {
        public float Alpha { get; set; }
        public bool NotTextured { get; set; }

        public override object Clone()
        {
            return BrariTro.Util.ObjectCopier.Clone(this);
        }
    }
}
