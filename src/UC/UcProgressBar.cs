/*
 * Code-behind for a user control; its constructor only loads the markup.
 */
namespace CytaRa.UC
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class UCProgressBar : System.Windows.Controls.UserControl
    {
        public UCProgressBar()
        {
            this.InitializeComponent();
        }
    }
}
