using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace ExternalClasses.Sounds
{
    /// <summary>
    /// The game's sound effects by name, loaded from Content\sounds.
    /// </summary>
    public class SoundEffectsCollection : Dictionary<string, SoundEffect>
    {
        /// <summary>
        /// Every sound that the game plays by name.
        /// </summary>
        public static readonly string[] Names = { "Prepare", "5", "4", "3", "2", "1", "0", "Splash", "FirstBlood",
            "DoubleKill", "TripleKill", "MultiKill", "UltraKill", "MonsterKill", "Rampage", "Impact", "Punch" };

        public SoundEffectsCollection(ContentManager content)
        {
            foreach (string name in Names)
            {
                Add(name, content.Load<SoundEffect>(@"sounds\" + name));
            }
        }
    }
}
