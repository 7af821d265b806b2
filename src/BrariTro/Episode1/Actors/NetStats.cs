using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller.Net;

namespace BrariTro.Episode1.Actors
{
    /// <summary>
    /// What the multiplayer controller keeps of one member's fighter: its player, its character and its last sequence.
    /// </summary>
    public class NetStats
    {
        public byte ID { get; set; }
        public NetPlayer Player { get; set; }
        public PlayableCharacter Character { get; set; }
        public int LastSequence { get; set; }
    }
}
