/*
 * Entry point: creates the IonBall360 game, runs it until Run returns, then disposes it through
 * the using block.
 */
namespace IonBall
{
    static class Program
    {
        static void Main()
        {
            using (IonBall360 game = new IonBall360())
            {
                game.Run();
            }
        }
    }
}
