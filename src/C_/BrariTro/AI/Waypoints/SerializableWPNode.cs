using System.Collections.Generic;
using System.Linq;

namespace BrariTro.Episode1.Controller.AI
{
    /// <summary>
    /// Provides serializable WPNodes. 
    /// Since WPNodes cannot be serialized in total because of circular references, siblings have to be serialized as strings.
    /// </summary>
    public class SerializableWPNode
    {
        public WPNode Node { get; set; }
        [System.Xml.Serialization.XmlArray]
        public List<string> SiblingNames { get; set; }

        /// <summary>
        /// Parameterless constructor for XML deserialization.
        /// </summary>
        public SerializableWPNode() { }
        public SerializableWPNode(WPNode node)
        {
            this.Node = node;
            // Names are copied at construction, so later link changes are not reflected, and
            // same-named siblings cannot be told apart.
            this.SiblingNames = node.Siblings.Select(itm => itm.Name).ToList();
            
        }
    }
}
