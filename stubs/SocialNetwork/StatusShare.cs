// Stand-in for the social network that the end game's share button (imageItemSocial) posts to,
// which is not rebuilt here: it keeps each shared status and prints it.

using System;
using System.Collections.Generic;

namespace SocialNetwork
{
    /// <summary>
    /// Receives the statuses that the game shares.
    /// </summary>
    public static class StatusShare
    {
        /// <summary>
        /// Every status shared, oldest first.
        /// </summary>
        public static List<string> Shared = new List<string>();

        /// <summary>
        /// Posts status.
        /// </summary>
        public static void Share(string status)
        {
            Shared.Add(status);
            Console.WriteLine("Shared: " + status);
        }
    }
}
