/*
 * Entry point: creates Game1, runs it, and disposes it once Run returns.
 */
namespace TnaguTetris
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
