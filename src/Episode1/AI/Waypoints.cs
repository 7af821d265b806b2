/*
 * Holds a named graph of waypoint nodes, read from and written to XML as a list of
 * SerializableWPNode. Sibling names are resolved into node links only after every node is
 * registered. Find walks the graph breadth-first from the first dictionary node and keeps the
 * nearest roughly level edge, reporting it only when it lies within MaxCharacterDistance. Dijkstra
 * fills each node's Distance and DijkstraPredcessor from a start node. Both searches write their
 * state into the nodes themselves and BFS reuses one queue field, so searches on one graph must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using System.Xml.Serialization;
using ExternalClasses.Util;


namespace BrariTro.Episode1.Controller.AI
{
    public class Waypoints : IEnumerable<WPNode>
    {
        private Queue<WPNode> queue;
        public Dictionary<string, WPNode> AllWaypoints { get; private set; }
        /// <summary>
        /// Largest distance from a position to an edge that Find still reports, in the same units
        /// as node positions; only nearer edges produce non-null bounds.
        /// </summary>
        public float MaxCharacterDistance = 0.3f;

        /// <summary>
        /// Loads waypoints from a given stream
        /// </summary>
        /// <param name="input">input stream</param>
        public Waypoints(Stream input)
        {
            // Load the Waypoint-Graph into memory
            queue = new Queue<WPNode>();
            AllWaypoints = new Dictionary<string, WPNode>();
            var nodes = this.Load(input);

            // Load only deserializes the list; this call is what fills AllWaypoints and links the
            // nodes.
            ReconstructGraph(nodes);
        }

        /// <summary>
        /// Loads waypoints from the content file given by its path
        /// </summary>
        /// <param name="waypointPath">path of waypoint file</param>
        public Waypoints(string waypointPath)
            : this(TitleContainer.OpenStream(waypointPath))
        {
        }


        /// <summary>
        /// Creates an empty waypoint graph
        /// </summary>
        public Waypoints()
        {
            queue = new Queue<WPNode>();
            AllWaypoints = new Dictionary<string, WPNode>();
        }

        /// <summary>
        /// reconstructs the graph based on the serializable nodes
        /// </summary>
        public void ReconstructGraph(List<SerializableWPNode> nodes)
        {
            //Recunstruct nodes
            foreach (var node in nodes)
            {
                try
                {
                    // On a duplicate name, Add throws and the error is printed; the first node
                    // with that name stays in the dictionary.
                    this.AllWaypoints.Add(node.Node.Name, node.Node);
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc);
                }
            }


            //Recunstruct connections
            foreach (var node in nodes)
            {
                foreach (var siblingName in node.SiblingNames)
                {
                    // Links are made only after the first loop, so a sibling may appear later in
                    // the list; a sibling name that is not in the dictionary throws
                    // KeyNotFoundException.
                    node.Node.ConnectTo(this.AllWaypoints[siblingName]);
                }
            }
        }

        /// <summary>
        /// remove a node which is represented by its name from the graph.
        /// </summary>
        public void Remove(string name)
        {
            // The indexer throws on an unknown name before any node is changed.
            WPNode removed = AllWaypoints[name];
            //disconnect every node
            foreach (WPNode node in AllWaypoints.Values)
            {
                // Every node in the graph, the removed one included, drops its link to the removed
                // node before the entry is taken out of the dictionary.
                node.Disconnect(removed);
            }
            AllWaypoints.Remove(name);
        }

        /// <summary>
        /// clears visits and sets state to fresh
        /// </summary>
        public void ClearVisits()
        {
            foreach (var node in this)
            {
                node.Visited = TraversalState.Fresh;
                // int.MinValue marks the depth as unset until BFS assigns one.
                node.Depth = int.MinValue;
                node.Predcessor = null;
            }
        }

        public void Find(Vector2 position, out WPNode bound1, out WPNode bound2)
        {


            ClearVisits();
            var root = AllWaypoints.Values.First();

            bound1 = null;
            bound2 = null;
            // bound1 and bound2 stay null when no qualifying edge lies within
            // MaxCharacterDistance.
            BFS(position, ref bound1, ref bound2);
        }

        /// <summary>
        /// Tests against the infinite line through start and end, because LinePointDistance
        /// measures to the whole line, not to the segment between them.
        /// </summary>
        public static bool LineIntersectsCircle(Vector2 start, Vector2 end, Vector2 S, float radius)
        {
            float space = LinePointDistance(start, end, S);
            return space <= radius;
        }

        /// <summary>
        /// Cross-product magnitude divided by line length; e.g. start (0,0), end (2,0), S (1,1):
        /// sub = |2*(0-1) - (0-1)*0| = 2, length sqrt(4) = 2, result 1. When start equals end the
        /// divisor is zero, giving NaN or infinity.
        /// </summary>
        public static float LinePointDistance(Vector2 start, Vector2 end, Vector2 S)
        {
            var sub = Math.Abs((end.X - start.X) * (start.Y - S.Y) - (start.X - S.X) * (end.Y - start.Y));

            var d1 = end.X - start.X;
            d1 *= d1;

            var d2 = end.Y - start.Y;
            d2 *= d2;

            return sub / (float)Math.Sqrt(d1 + d2);
        }



        /// <summary>
        /// Only nodes reachable from the first dictionary node are visited, and each edge is
        /// measured only when it discovers a fresh node, so edges leading to already-seen nodes are
        /// never compared. An empty graph makes First throw InvalidOperationException.
        /// </summary>
        private void BFS(Vector2 chPos, ref WPNode start, ref WPNode end)
        {
            ClearVisits();
            var visiting = AllWaypoints.Values.First();
            visiting.Visited = TraversalState.Open;
            visiting.Depth = 0;
            queue.Enqueue(visiting);

            // Starting at float.MaxValue lets the first qualifying edge always replace this
            // placeholder.
            Incidention min = new Incidention()
            {
                end = null,
                start = null,
                distance = float.MaxValue
            };

            while (queue.Count > 0)
            {
                visiting = queue.Dequeue();
                foreach (var sibling in visiting.Siblings)
                {
                    if (sibling.Visited == TraversalState.Fresh)
                    {
                        sibling.Visited = TraversalState.Open;
                        sibling.Depth = visiting.Depth + 1;
                        sibling.Predcessor = visiting;
                        queue.Enqueue(sibling);

                        var inc = new Incidention(visiting, sibling, chPos);
                        // Only edges whose ends differ by less than 0.4 in Y qualify; e.g. ends at
                        // Y 1.0 and 1.5 differ by 0.5, so that edge is skipped even if it is the
                        // nearest.
                        if (inc.distance < min.distance && Math.Abs(visiting.Position.Y - sibling.Position.Y) < 0.4f)
                        {
                            min = inc;
                        }

                    }
                }

                visiting.Visited = TraversalState.Closed;
            }

            // The comparison is strict: an edge at exactly MaxCharacterDistance leaves both bounds
            // null.
            if (min.distance < MaxCharacterDistance)
            {
                start = min.start;
                end = min.end;
            }

        }

        /// <summary>
        /// Resets every node to an infinite distance with no predecessor before Dijkstra starts.
        /// </summary>
        private void InitPaths()
        {
            foreach (var item in this)
            {
                item.DijkstraPredcessor = null;
                item.Distance = float.PositiveInfinity;
            }
        }

        /// <summary>
        /// relax the node v
        /// </summary>
        private void Relax(WPNode u, WPNode v)
        {
            // Example: u.Distance 2, edge length 3, v.Distance 10 gives 5 < 10, so v becomes 5
            // with u as its predecessor. Because infinity plus any length is not less than
            // infinity, an unreached u never changes v.
            var dist = Vector2.Distance(u.Position, v.Position);
            if (v.Distance > u.Distance + dist)
            {
                v.Distance = u.Distance + dist;
                v.DijkstraPredcessor = u;
            }
        }


        /// <summary>
        /// Dijkstra
        /// </summary>
        /// <param name="first">start to travelling</param>
        public void Dijkstra(WPNode first)
        {
            InitPaths();


            first.Distance = 0;

            // Every node is enqueued once, after first is set to 0 and the rest to infinity; nodes
            // leave in the comparer's order, and each relaxes its siblings. Nodes with no path
            // from first keep an infinite Distance and a null DijkstraPredcessor.
            PriorityQueue<WPNode> nodes = new PriorityQueue<WPNode>(this.AllWaypoints.Count, new WPNodeDistanceComparer());

            nodes.EnqueueRange(this);

            while (nodes.Count > 0)
            {
                WPNode min = nodes.DequeueMin();

                foreach (var sibling in min.Siblings)
                {
                    this.Relax(min, sibling);
                }
            }
        }


        /// <summary>
        /// Returns the raw list without touching AllWaypoints; pass it to ReconstructGraph to build
        /// the graph.
        /// </summary>
        public List<SerializableWPNode> Load(Stream input)
        {
            XmlSerializer sr = new XmlSerializer(typeof(List<SerializableWPNode>));
            return (List<SerializableWPNode>)sr.Deserialize(input);
        }

        public void Save(string waypointPath)
        {
            // FileMode.Create replaces any existing file at this path.
            using (Stream stream = new FileStream(waypointPath, FileMode.Create, FileAccess.Write))
            {
                Save(stream);
            }

        }


        public void Save(Stream output)
        {
            XmlSerializer sr = new XmlSerializer(typeof(List<SerializableWPNode>));
            var nodes = new List<SerializableWPNode>();
            foreach (var waypoint in AllWaypoints.Values)
            {
                // Each node is wrapped in the same SerializableWPNode form that Load reads back.
                nodes.Add(new SerializableWPNode(waypoint));
            }
            sr.Serialize(output, nodes);
        }

        #region IEnumerable<WPNode> Members

        public IEnumerator<WPNode> GetEnumerator()
        {
            return AllWaypoints.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return AllWaypoints.Values.GetEnumerator();
        }

        #endregion
    }
}
