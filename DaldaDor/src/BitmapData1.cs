/*
 * Holds a bitmap as a flat BitArray of dots together with its height and width; nothing in the
 * class links the three values or checks their sizes.
 */
using System.Collections;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace DaldaDor
{
    public class BitmapData1
    {
        public BitmapData1()
        {

        }

        public BitArray Dots
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public int Width
        {
            get;
            set;
        }
    }
}
