/*
 * Byte codes naming the kinds of game-state packets, numbered from one.
 */
namespace BrariTro.Episode1.Controller.Net
{
    public enum GameStatePacketType : byte
    {
        NextCharacterRespawn = 1,
        CharacterStateL = 2,
        CharacterStateR = 3,
        PowerupReset = 4,
        CharacterStatistics = 5,
    }
}
