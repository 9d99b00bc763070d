/*
 * Shows the details of the current media item by making Player.MediaList.CurrentItemInfo the
 * page's data context. RefreshData runs once in the constructor, is public, and rebinds on every
 * call. The playlist button asks the main window to navigate to the playlist page.
 */
using System.Windows;
using System.Windows.Controls;

namespace myPlayer.Pages
{
    /// <summary>
    /// Interaction logic for NowPlaying.xaml
    /// </summary>
    public partial class NowPlaying : Page
    {
        public NowPlaying()
        {
            InitializeComponent();
            RefreshData();
        }

        public void RefreshData()
        {   
            this.DataContext = Player.MediaList.CurrentItemInfo;

            // With no current item the whole info panel collapses. The thumbnail image is checked
            // only after that null guard and is hidden when the item has no thumbnail.
            StackInfo.Visibility = Player.MediaList.CurrentItemInfo == null ? Visibility.Collapsed : Visibility.Visible;
                if (Player.MediaList.CurrentItemInfo != null)
                    ImageThumbnail.Visibility = Player.MediaList.CurrentItemInfo.Thumbnail == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ButtonPlaylist_Click(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
                mainWindow.NavigateToPage("Playlist.xaml");
        }
    }
}
