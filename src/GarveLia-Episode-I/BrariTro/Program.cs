namespace BrariTro
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Episode1.GameBrariTro game = new Episode1.GameBrariTro())
            {
                game.Run();
            }
        }
    }
#endif
}
