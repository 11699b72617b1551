/*
 * TextBox with extra public fields: an int array, an int and isFilled, which starts false.
 */
using System.Windows.Controls;

namespace DIEP_GUI
{
    public class myTextBox : TextBox
    {
        public int[] intBitfield;
        public int bitFieldNb;
        public bool isFilled = false;
    }
}
