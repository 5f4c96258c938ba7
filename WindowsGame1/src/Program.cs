/*
 * Entry point: creates the game, runs it, then disposes it.
 */
namespace WindowsGame1
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
