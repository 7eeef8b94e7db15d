/*
 * Holds one entry for barcode printing: a Product, a count to print and a WPF BitmapImage. Each is
 * stored through SetWithNotif, so listeners are told when it changes. AmountToPrint is not
 * range-checked.
 */
using System.Windows.Media.Imaging;

namespace QuateFen.Model
{
    public class BarcodeCartItem : NotifyBase
    {
        private Product m_Product;
        public Product Product
        {
            get => m_Product;
            set => SetWithNotif(ref m_Product, value);
        }

        private int m_AmountToPrint;
        public int AmountToPrint
        {
            get => m_AmountToPrint;
            set => SetWithNotif(ref m_AmountToPrint, value);
        }
        private BitmapImage m_Image;

        public BitmapImage Image
        {
            get => m_Image;
            set => SetWithNotif(ref m_Image, value);
        }



    }
}
