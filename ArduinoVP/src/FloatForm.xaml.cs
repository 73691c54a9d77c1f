/*
 * A WPF window that hosts brivetorWin, turns off its IsShowTitile once loaded, and forwards any
 * element given to SetContent into it.
 */
using System.Windows;

namespace ArduinoVP
{
    /// <summary>
    /// FloatForm.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatForm : Window
    {
        public FloatForm()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set in the Loaded handler rather than the constructor.
            brivetorWin.IsShowTitile = false;
        }
        public void SetContent(UIElement uiElm)
        {
            // Delegates to brivetorWin.
            brivetorWin.SetContent(uiElm);
        }

    }
}
