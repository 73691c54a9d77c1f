namespace ArduinoVP.CodeBlock.GameModules
{
    /// <summary>
    /// The mini-quidditch challenge: the same DC-motor preset (game_002.fco) and controls as
    /// PushEggGame.
    /// </summary>
    public class QuidditchGame : PushEggGame
    {
        public QuidditchGame(MainWindow win) : base(win)
        {
        }
    }
}
