namespace ExternalClasses
{
    /// <summary>
    /// Indices of the buttons in a VirtualGamepadState, in the order of the control keys.
    /// </summary>
    public static class ControllerState
    {
        public const int UP = 0;
        public const int LEFT = 1;
        public const int DOWN = 2;
        public const int RIGHT = 3;
        public const int ATTACK = 4;
        public const int DEFENCE = 5;
    }
}
