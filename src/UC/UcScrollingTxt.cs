/*
 * Code-behind for another user control; its constructor only loads the markup.
 */
namespace CytaRa.UC
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class UCScrollingTxt : System.Windows.Controls.UserControl
    {
        public UCScrollingTxt()
        {
            this.InitializeComponent();
        }
    }
}
