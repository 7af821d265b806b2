/*
 * A node of a waypoint graph: a named position with a behaviour and a list of adjacent nodes. XML
 * serialization keeps the name, behaviour and position. Sibling links and the traversal fields are
 * excluded, because nodes refer to each other in cycles. Connect makes an edge in both directions,
 * while ConnectTo and Disconnect change only one direction. Incidention pairs an edge with a
 * point's distance to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BrariTro.Episode1.Controller.AI
{
    public class WPNode
    {
        public WPNode()
        {
            this.siblings = new List<WPNode>();
        }

        /// <summary>
        /// Created in the constructor, so it is never null; Siblings exposes this same list rather
        /// than a copy.
        /// </summary>
        private List<WPNode> siblings;

        [XmlAttribute]
        public NodeBahaviour Behaviour { get; set; }

        [ReadOnly(true)]
        [XmlAttribute]
        public string Name { get; set; }
        public Vector2 Position { get; set; }

        [XmlIgnore]
        public int SiblingsCount { get { return this.siblings.Count; } }

        [XmlIgnore]
        public IList<WPNode> Siblings { get { return this.siblings; } }


        /// <summary>
        /// Per-node working values for graph traversal; Distance is the key that
        /// WPNodeDistanceComparer sorts on.
        /// </summary>
        [XmlIgnore]
        public TraversalState Visited;

        [XmlIgnore]
        public WPNode Predcessor;

        [XmlIgnore]
        public WPNode DijkstraPredcessor;

        [XmlIgnore]
        public int Depth;

        [XmlIgnore]
        public float Distance;

        public void ConnectTo(WPNode other)
        {
            // Self-links and duplicate links are ignored, so repeated connect calls leave one
            // edge.
            if (this != other && !this.siblings.Contains(other))            
                this.siblings.Add(other);
                
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}; {2}]", Name, Position.X, Position.Y);
        }

        public void Disconnect(WPNode node)
        {
            // Removes only the link from this node; a two-way edge also needs Disconnect on the
            // other node.
            this.siblings.Remove(node);
        }

        public static void Connect(WPNode node1, WPNode node2)
        {
            node1.ConnectTo(node2);
            node2.ConnectTo(node1);
        }
        

    }

    public struct Incidention
    {
        public WPNode start;
        public WPNode end;
        public float distance;

        /// <summary>
        /// The distance comes from Waypoints.LinePointDistance, using the edge's endpoint positions
        /// and the given point.
        /// </summary>
        public Incidention(WPNode start, WPNode end, Vector2 point)
        {
            this.distance = Waypoints.LinePointDistance(start.Position, end.Position, point);
            this.end = end;
            this.start = start;
        }
    }
   
}
