/*
 * A WPF window base that keeps a reference to the main window for subclasses and exposes its
 * loaded state and a focus call to outside callers.
 */
using System.Windows;

namespace ArduinoVP.CodeBlock.GameModules
{
    public class GameBaseWindow : Window
    {
        protected MainWindow mWin;

        public void SetMainWindow(MainWindow win)
        {
            this.mWin = win;
        }
        public bool IsGameWindowLoaded()
        {
            return this.IsLoaded;
        }

        public void GameWinFocus()
        {
            this.Focus();
        }
    }
}
