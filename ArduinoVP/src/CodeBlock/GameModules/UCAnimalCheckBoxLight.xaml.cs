/*
 * Keeps four animal checkboxes in step with an integer bit mask: elephant 1, cat 2, mouse 4 and
 * gorilla 8. SelectAnimal rebuilds the mask from the boxes and raises animalIsChecked.
 * SetGameResult pushes a mask back onto the boxes. SetGorillaFree controls whether the gorilla box
 * may be chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.GameModules
{
    /// <summary>
    /// Both animal checkbox controls implement this, so callers can read or set the mask and lock
    /// the gorilla without knowing which control they hold.
    /// </summary>
    interface IAnimalGameResult
    {
        int GetGameResult();
        void SetGameResult(int val);
        void SetGorillaFree(bool isFree);
    }
    /// <summary>
    /// Interaction logic for UCAnimalCheckBoxLight.xaml
    /// </summary>
    public partial class UCAnimalCheckBoxLight : UserControl, IAnimalGameResult
    {
        private int mAnimalGameResult = 0;
        private bool mIsGorillaFree = true;

        public UCAnimalCheckBoxLight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For example, elephant and mouse checked gives 1 + 4 = 5, and adding a free gorilla gives
        /// 13.
        /// </summary>
        private void SelectAnimal(object sender, RoutedEventArgs e)
        {
            int temp = 0;

            if (gorilla.IsChecked == true)
            {
                if (mIsGorillaFree == true)
                    temp += 0x8;
                else
                {
                    // A locked gorilla undoes the click by reapplying the last accepted mask, then
                    // returns without raising the event.
                    SetGameResult(mAnimalGameResult);
                    return;
                }
            }
            if (elephant.IsChecked == true)
            {
                temp += 0x1;
            }
            if (cat.IsChecked == true)
            {
                temp += 0x2;
            }
            if (mouse.IsChecked == true)
            {
                temp += 0x4;
            }

            mAnimalGameResult = temp;
            animalIsChecked(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Every box is set explicitly, both checked and unchecked, so any bit missing from val
        /// clears its box.
        /// </summary>
        public void SetGameResult(int val)
        {
            if ((val & 0x1) == 0x1)
                elephant.IsChecked = true;
            else
                elephant.IsChecked = false;

            if ((val & 0x2) == 0x2)
                cat.IsChecked = true;
            else
                cat.IsChecked = false;

            if ((val & 0x4) == 0x4)
                mouse.IsChecked = true;
            else
                mouse.IsChecked = false;

            if ((val & 0x8) == 0x8)
                gorilla.IsChecked = true;
            else
                gorilla.IsChecked = false;

            mAnimalGameResult = val;
        }

        public int GetGameResult()
        {
            return mAnimalGameResult;
        }

        public void SetGorillaFree(bool isFree)
        {
            mIsGorillaFree = isFree;
        }

        /// <summary>
        /// On load the control starts with only the elephant chosen, mask 1.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mAnimalGameResult = 0x01;
            elephant.IsChecked = true;
        }

        public event RoutedEventHandler animalIsChecked;
    }
}
