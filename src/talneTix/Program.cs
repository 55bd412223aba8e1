namespace talneTix
{
    /// <summary>
    /// The main class for the game.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the engine once Run returns.
            using (GameEngine game = new GameEngine())
            {
                game.Run();
            }
        }
    }
}
