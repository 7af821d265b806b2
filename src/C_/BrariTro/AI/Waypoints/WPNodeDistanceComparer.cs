/*
 * Orders waypoint nodes by their Distance field, smallest first.
 */
using System;
using System.Collections.Generic;

namespace BrariTro.Episode1.Controller.AI
{
    public class WPNodeDistanceComparer : IComparer<WPNode>
    {
        public int Compare(WPNode x, WPNode y)
        {
            return x.Distance.CompareTo(y.Distance);
        }
    }
}
