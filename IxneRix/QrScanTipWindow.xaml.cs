using System.Windows;

namespace IxneRix
{
    /// <summary>
    /// Tip shown beside the login window's QR code; LoginWindow places, shows and closes it.
    /// </summary>
    public partial class QrScanTipWindow : Window
    {
        public QrScanTipWindow()
        {
            InitializeComponent();
        }
    }
}
