using Microsoft.Xna.Framework;

namespace ExternalClasses.Sounds
{
    /// <summary>
    /// Plays the sound effects of a collection, panned by where they happen
    /// as heard from the listener (the camera).
    /// </summary>
    public class SoundEffectsPlayer
    {
        SoundEffectsCollection collection;
        Vector3 listenerPosition;

        /// <summary>
        /// True when the sound effects are switched off.
        /// </summary>
        public bool Muted { get; set; }

        public SoundEffectsPlayer(SoundEffectsCollection collection, Vector3 listenerPosition)
        {
            this.collection = collection;
            this.listenerPosition = listenerPosition;
        }

        /// <summary>
        /// Plays the named sound at a position of the level; returns whether it plays.
        /// </summary>
        public bool PlaySoundEffect(string name, Vector2 position)
        {
            if (Muted)
            {
                return false;
            }
            float pan = MathHelper.Clamp((position.X - listenerPosition.X) / listenerPosition.Z, -1, 1);
            return collection[name].Play(1f, 0f, pan);
        }
    }
}
