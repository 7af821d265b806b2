/*
 * Enums for AI path nodes: a short behaviour code for each node, and a byte state for traversal.
 */
namespace BrariTro.Episode1.Controller.AI
{
    public enum NodeBahaviour : short
    {
        TurnBack = 0,
        /// <summary>
        /// Each value is 256 times a high byte plus a low byte; for example, PassLeft is 256*15+16
        /// = 3856.
        /// </summary>
        Jump = 256 * 0 + 15,
        JumpLeft = 256 * 0 + 31,
        JumpRight = 256 * 0 + 63,
        JumpLeftPass = 256 * 0 + 95,
        JumpRightPass = 256 * 0 + 127,
        Pass = 256 * 15,
        PassLeft = 256 * 15 + 16,
        PassRight = 256 * 15 + 48,
    }

    public enum TraversalState : byte
    {
        Fresh,
        Open,
        Closed
    }
}
