/*
 * Lets the user pick a colour from a list of rectangles and writes the chosen rectangle's fill, as
 * a string, into the Background application setting. Only the first newly added selection is used.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace myPlayer.Pages
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void ListBoxColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Rectangle item = e.AddedItems[0] as Rectangle;
                Properties.Settings.Default.Background = item.Fill.ToString();
            }
        }
    }
}
