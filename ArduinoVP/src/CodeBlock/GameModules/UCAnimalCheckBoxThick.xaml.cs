/*
 * Same mask logic as UCAnimalCheckBoxLight with a different layout: elephant 1, cat 2, mouse 4 and
 * gorilla 8. SelectAnimal rebuilds the mask and raises animalIsChecked. SetGameResult applies a
 * mask to the boxes. SetGorillaFree locks or unlocks the gorilla.
 */
using System.Windows;
using System.Windows.Controls;

namespace ArduinoVP.CodeBlock.GameModules
{
    /// <summary>
    /// Interaction logic for UCAnimalCheckBoxThick.xaml
    /// </summary>
    public partial class UCAnimalCheckBoxThick : UserControl, IAnimalGameResult
    {
        private int mAnimalGameResult = 0;
        private bool mIsGorillaFree = true;

        public UCAnimalCheckBoxThick()
        {
            InitializeComponent();         
        }

        /// <summary>
        /// For example, cat and a free gorilla checked gives 2 + 8 = 10.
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
                    // When the gorilla is locked, reapplying the previous mask reverts the boxes.
                    // The early return leaves the mask unchanged and raises no event.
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
        /// Each bit both sets and clears its box, so a val of 0 unchecks all four.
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
        /// Loading resets the control to elephant only, mask 1, whatever was set earlier.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mAnimalGameResult = 0x01;
            elephant.IsChecked = true;
        }

        public event RoutedEventHandler animalIsChecked;
    }
}
