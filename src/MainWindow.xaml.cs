/*
 * Drives a music player window by wiring buttons, sliders and lists to an AudioEngine, the
 * playlist held in MediaList, and a LastFM image fetcher for the slideshow. Playback goes through
 * Load(PlayItem), which marks and selects the item, then Load(string), which loads the file and
 * refreshes the seek slider, the info panels and the slideshow. Engine events are marshalled onto
 * the dispatcher: position updates feed SliderSeek unless the user is dragging it, and the end of
 * a track picks the next one by repeat, shuffle or list order. Files and folders are read on
 * worker threads that post each found item back to the UI thread. The background colour lives in
 * one animated brush driven by the Background setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using Un4seen.Bass.AddOn.Tags;
using myPlayer.Player;
using System.Windows.Interop;
using System.Windows.Input;

namespace myPlayer
{
    public partial class MainWindow : Window
    {
        #region VARIABLES
        /// <summary>
        /// Single brush used as the window background; ChangeColor animates its Color, so every
        /// colour change recolours the window without replacing the brush.
        /// </summary>
        SolidColorBrush _background = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// True while the seek thumb is being dragged, so engine position updates leave the slider
        /// alone and don't pull the thumb away from the user.
        /// </summary>
        bool _isSeeking = false;
        /// <summary>
        /// Chooses the position text: true shows elapsed time, false shows time remaining with a
        /// leading minus.
        /// </summary>
        bool _normalPosition = true;

        LastFM _lastFM;
        AudioEngine _audioEngine;
        #endregion

        #region CONSTRUCTOR
        public MainWindow()
        {
            // The engine must exist before InitializeComponent, because XAML-wired handlers such
            // as SliderVolume_ValueChanged dereference _audioEngine and can fire while the markup
            // loads; LoadSettings comes after because it uses named elements like MusicList.
            LoadEngines();
            InitializeComponent();
            LoadSettings();
        }
        #endregion

        #region EVENTS
        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {

            // A minimized window is left unchanged.
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;
            else
                if (this.WindowState == System.Windows.WindowState.Normal)
                    this.WindowState = System.Windows.WindowState.Maximized;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The button shows the restore icon while maximized and the maximize icon while
            // normal; minimizing keeps the current icon.
            if (this.WindowState == System.Windows.WindowState.Maximized)
                ImageMaximize.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/myPlayer;component/Images/restore.png", UriKind.Relative));
            else
                if (this.WindowState == System.Windows.WindowState.Normal)
                    ImageMaximize.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/myPlayer;component/Images/maximize.png", UriKind.Relative));
        }

        private void ButtonTextPosition_Click(object sender, RoutedEventArgs e)
        {
            // Only flips the mode; the text switches at the next slider value change.
            this._normalPosition = !_normalPosition;
        }

        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this._audioEngine.Volume = e.NewValue;
        }

        private void SliderSeek_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _isSeeking = true;
        }

        private void SliderSeek_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _isSeeking = false;
            // The seek is applied once, when the drag ends, using the thumb's final value;
            // dragging alone only moves the slider.
            this._audioEngine.Position = SliderSeek.Value;
        }

        private void SliderSeek_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Example: with Maximum 200 and value 50 this shows GetTime(50) elapsed, or "-"
            // followed by GetTime(150) remaining.
            if (_normalPosition)
                TextPosition.Text = AudioEngine.GetTime(e.NewValue);
            else
                TextPosition.Text = "-" + AudioEngine.GetTime(SliderSeek.Maximum - e.NewValue);
        }

        private void ButtonPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // The icon changes only when the engine reports that the pause or play succeeded, so a
            // failure leaves it matching the actual state.
            if (this._audioEngine.IsPlaying)
            {
                if (this._audioEngine.Pause())
                    ImagePlayPause.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/myPlayer;component/Images/play.png", UriKind.Relative));
            }
            else
                if (this._audioEngine.Play())
                    ImagePlayPause.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/myPlayer;component/Images/pause.png", UriKind.Relative));
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Steps one back from the current item; at the first item the index becomes -1 and
            // nothing loads.
            int index = MediaList.Items.IndexOf(MediaList.CurrentItem) - 1;
            if (index >= 0)
                Load(MediaList.Items[index]);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // At the last item the index equals Count and nothing loads; if IndexOf reports -1 for
            // a current item not in the list, this starts at the first item.
            int index = MediaList.Items.IndexOf(MediaList.CurrentItem) + 1;
            if (index < MediaList.Items.Count)
                Load(MediaList.Items[index]);
        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Music files|*.mp3;*.wav;*.wma;*.ogg;*.aiff;*.flac;*.aac";

            // Opens the file directly by path, without adding it to the playlist.
            if (dlg.ShowDialog() == true)
                Load(dlg.FileName);
        }

        private void ListItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Elements inside an item's template inherit the PlayItem as DataContext;
            // double-clicks elsewhere in the list give null and are ignored.
            PlayItem listItem = (e.OriginalSource as FrameworkElement).DataContext as PlayItem;
            if (listItem != null)
                Load(listItem);
        }

        private void MusicList_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; other dropped data is ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                AddFiles(files);
            }
        }

        private void ButtonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Music files|*.mp3;*.wav;*.wma;*.ogg;*.aiff;*.flac;*.aac";
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == true)
                AddFiles(dlg.FileNames);
        }

        private void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filters on every keystroke with the box's current text.
            MediaList.Search(((TextBox)sender).Text);
        }

        private void ButtonAddFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dir = new System.Windows.Forms.FolderBrowserDialog();
            dir.Description = "Scan a folder";
            if (dir.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                AddFolder(dir.SelectedPath);
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // Selected items are copied first because removing them from the bound list also
            // changes SelectedItems, which must not change while it is being enumerated.
            List<PlayItem> itemsToRemove=new List<PlayItem>();
            
            foreach (PlayItem i in MusicList.SelectedItems)
                itemsToRemove.Add(i);

            for(int i=0; i<itemsToRemove.Count;i++)
                MediaList.Items.Remove(itemsToRemove[i]);
            
        }

        private void ButtonMore_Click(object sender, RoutedEventArgs e)
        {
            // Anchors the popup to the button that opened it.
            this.PopupMore.PlacementTarget = sender as UIElement;
            this.PopupMore.IsOpen = true;
        }

        private void ButtonSortBy_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button buttonSortBy = (sender as System.Windows.Controls.Button);
            // The sort key is the label text of the clicked button, so changing a label in the
            // markup changes what MediaList.SortBy receives.
            string sortBy = (buttonSortBy.Content as System.Windows.Controls.TextBlock).Text;
            MediaList.SortBy = sortBy;
            MediaList.Sort();
        }

        private void ButtonSortDirection_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button buttonSortDirection = (sender as System.Windows.Controls.Button);
            string sortDirection = (buttonSortDirection.Content as System.Windows.Controls.TextBlock).Text;
            // Any label other than exactly "Ascendent" sorts descending.
            MediaList.SortDirection = (sortDirection == "Ascendent") ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
            MediaList.Sort();
        }

        private void ListBoxColors_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A deselection raises the event with no added items, and that case is skipped.
            if (e.AddedItems.Count > 0)
            {
                Rectangle rec = e.AddedItems[0] as Rectangle;
                // Only the setting is written here; Default_PropertyChanged picks up the change
                // and animates the background, so colours chosen here and at startup take the same
                // path.
                Properties.Settings.Default.Background = rec.Fill.ToString();
            }
        }
        #endregion

        #region METHODS
        private void LoadEngines()
        {
            _audioEngine = new AudioEngine(new WindowInteropHelper(this).Handle);
            // The engine handlers below marshal onto the UI thread before touching any control.
            _audioEngine.PositionChanged += new AudioEngine.PositionChangedHandler(AudioEngine_PositionChanged);
            _audioEngine.MediaEnded += new EventHandler(AudioEngine_MediaEnded);
            _audioEngine.MediaStarted += new EventHandler(AudioEngine_MediaStarted);

            _lastFM = new myPlayer.Player.LastFM();
        }

        private void LoadSettings()
        {
            // Assigned before ChangeColor so the animation runs on the brush the window actually
            // shows.
            this.Background = _background;

            //Load background color
            ChangeColor(Properties.Settings.Default.Background);
            // Subscribed after the first ChangeColor so that later setting changes, such as a pick
            // in ListBoxColors, reach the window.
            Properties.Settings.Default.PropertyChanged += new PropertyChangedEventHandler(Default_PropertyChanged);

            // Binds the list control to MediaList.Items, the collection that the add, remove and
            // navigation code all work on.
            MusicList.ItemsSource = MediaList.Items;
        }

        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("Background"):
                    ChangeColor(myPlayer.Properties.Settings.Default.Background);
                    break;

                case ("Slideshow"):
                    // Turning the slideshow off clears its images; turning it back on fetches
                    // images only when Load sees a new artist, since _lastFM.Artist still holds
                    // the last one requested.
                    if (Properties.Settings.Default.Slideshow == false)
                        this.SlideShow.Images = null;
                    break;
                default: 
                    break;
            }
        }

        public void Load(string path)
        {
            _audioEngine.Load(path);

            // The text is written directly because setting Value to 0 when it is already 0 raises
            // no ValueChanged.
            SliderSeek.Value = 0;
            TextPosition.Text = AudioEngine.GetTime(SliderSeek.Value);

            // The slider range uses the same units as the engine's Length and Position, which
            // GetTime formats.
            SliderSeek.Maximum = _audioEngine.Length;
            TextTotal.Text = AudioEngine.GetTime(SliderSeek.Maximum);

            // The info object goes to GridInfo and is copied field by field into a ComplexPlayItem
            // for the now-playing page.
            PlayInfo playInfo = _audioEngine.GetInfo(path);
            GridInfo.DataContext = playInfo;

            // The now-playing page shows the same info; it hides the thumbnail while there is none.
            ComplexPlayItem itemInfo = new ComplexPlayItem();
            // Load(PlayItem) sets CurrentItem before calling here; when this overload is called
            // with a bare path, CurrentItem keeps its previous value.
            itemInfo.Item = MediaList.CurrentItem;
            if (playInfo.AlbumArt != null)
                itemInfo.Thumbnail = BitmapFrame.Create(new MemoryStream(playInfo.AlbumArt), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            itemInfo.Info1 = playInfo.Title;
            itemInfo.Info2 = playInfo.Artist;
            itemInfo.Info3 = playInfo.Album;
            itemInfo.Info4 = playInfo.Year;
            MediaList.CurrentItemInfo = itemInfo;
            Pages.NowPlaying nowPlaying = FramePages.Content as Pages.NowPlaying;
            // Refreshed only when that page is the one currently shown in the frame.
            if (nowPlaying != null)
                nowPlaying.RefreshData();

            if (Properties.Settings.Default.Slideshow)
            {
                TAG_INFO info = _audioEngine.Tags;
                // Images are fetched only when the tagged artist differs from the last one
                // requested, so consecutive tracks by one artist keep the current slideshow.
                if (info != null && _lastFM.Artist != info.artist)
                {
                    SlideShow.Images = null;
                    // Set on the UI thread before the worker starts; it is both the request and
                    // the marker the worker compares against.
                    _lastFM.Artist = info.artist;
                    ThreadStart del = () =>
                    {
                        string artist = _lastFM.Artist;
                        var imgs = _lastFM.getImages();
                        // Results are dropped if another Load changed the artist meanwhile: a
                        // fetch for A that finishes after a B track has loaded sees A unequal to B
                        // and leaves the slideshow alone.
                        if (artist == _lastFM.Artist)
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
                            {
                                // Controls may only be set from the dispatcher thread, hence
                                // BeginInvoke.
                                SlideShow.Images = imgs;
                            }));
                    };
                    Thread thread = new Thread(del);
                    thread.Start();
                }

            }
            // A random colour overrides the stored background for each loaded track, without
            // changing the setting.
            if (myPlayer.Properties.Settings.Default.RandomColor)
                ChangeColor(RandomColor());
        }

        public void Load(PlayItem item)
        {
            // Repeat with no current item passes null here, and that case is ignored.
            if (item == null)
                return;

            // CurrentItem must be set before Load(string), which reads it to build the now-playing
            // info.
            MediaList.CurrentItem = item;
            this.MusicList.SelectedItem = item;
            this.MusicList.ScrollIntoView(item);
            // Keeps the playlist page's own selection in step when that page is displayed.
            Pages.Playlist playlist = FramePages.Content as Pages.Playlist;
            if (playlist != null)
                playlist.SelectItem(item);
            Load(item.Path);
        }

        /// <summary>
        /// Shows a page of the Pages folder, such as "Playlist.xaml", in the animated frame.
        /// </summary>
        public void NavigateToPage(string page)
        {
            // Callers pass a file name relative to the Pages folder; Load checks
            // FramePages.Content with as-casts, so any page may be shown.
            FramePages.Navigate(new Uri("/Pages/" + page, UriKind.Relative));
        }

        private void Stop()
        {
            // Resets only the display; the engine itself is not told anything here.
            SliderSeek.Value = 0;
            SliderSeek.Maximum = 0;
            TextPosition.Text = string.Empty;
            TextTotal.Text = string.Empty;
            ImagePlayPause.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/myPlayer;component/Images/play.png", UriKind.Relative));
        }

        public string RandomColor()
        {
            System.Random rnd = new System.Random();

            // Each channel is 0 to 149 with full alpha, which keeps backgrounds dark; for example
            // 16, 32, 64 gives "#FF102040", the form ChangeColor parses.
            Color rndColor = Color.FromArgb(255, (byte)rnd.Next(0, 150), (byte)rnd.Next(0, 150), (byte)rnd.Next(0, 150));

            return rndColor.ToString();
        }

        public void ChangeColor(string color)
        {
            ColorAnimation colorAnim = new ColorAnimation();
            colorAnim.Duration = new Duration(TimeSpan.FromSeconds(1));
            // The animation has no From, so it starts from the brush's current colour; a new call
            // during an animation replaces the running one and continues from where it is.
            colorAnim.To = (Color)ColorConverter.ConvertFromString(color);

            _background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
        }

        private void AddFolder(string dir)
        {
            // Scanning runs off the UI thread so large folders don't block the window.
            Thread thread = new Thread(() =>
                {
                    ScanFolder(dir);
                });

            thread.Start();
        }

        private void ScanFolder(string dir)
        {
            // Files in each folder are added before recursing into subfolders, so folder contents
            // stay grouped. A folder that cannot be read is skipped, and the scan goes on.
            try
            {
                foreach (string file in Directory.GetFiles(dir))
                {
                    // GetItem returns null for a file the engine cannot use, and that file is
                    // skipped.
                    PlayItem item = AudioEngine.GetItem(file);
                    if (item != null)
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)(() =>
                        {
                            // Each lambda captures its own item, since item is declared inside the
                            // loop; adds are queued at Background priority so input stays
                            // responsive.
                            MediaList.Items.Add(item);
                        }));
                }

                // The try wraps both loops, so a folder whose files cannot be listed also skips
                // its subfolders, while a failing subfolder is caught inside its own recursive
                // call.
                foreach (string folder in Directory.GetDirectories(dir))
                {
                    ScanFolder(folder);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
        }

        private void AddFiles(string[] files)
        {
            // Shared by drag-and-drop and the multi-select dialog; items are read in the order
            // given, and each is posted to the UI thread as soon as it is read.
            Thread thread = new Thread(() =>
            {
                foreach (string file in files)
                {
                    PlayItem item = AudioEngine.GetItem(file);
                    if (item != null)
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (ThreadStart)(() =>
                        {
                            MediaList.Items.Add(item);
                        }));
                }
            });

            thread.Start();
        }
        #endregion




        #region AUDIO ENGINE

        private void AudioEngine_MediaStarted(object sender, EventArgs e)
        {
            // Engine events are marshalled with BeginInvoke so these handlers work whichever
            // thread raises them.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                ImagePlayPause.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/myPlayer;component/Images/pause.png", UriKind.Relative));
            }));
        }

        private void AudioEngine_PositionChanged(double position)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                // Skipped while dragging, so the thumb follows the user; DragCompleted then sends
                // the final value back to the engine.
                if (!_isSeeking)
                    SliderSeek.Value = position;
            }));
        }

        private void AudioEngine_MediaEnded(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                // Repeat takes priority over shuffle, which takes priority over playing the next
                // item in order.
                if (ButtonRepeat.IsChecked == true)
                    Load(MediaList.CurrentItem);
                else
                    if (ButtonShuffle.IsChecked == true)
                    {
                        Random random = new Random();
                        // An empty list makes this 0, and the player stops; shuffle may also pick
                        // the same track again.
                        int index = random.Next(0, MediaList.Items.Count);
                        if (index < MediaList.Items.Count)
                            this.Load(MediaList.Items[index]);
                        else
                            Stop();
                    }
                    else
                    {


                        // Example: with five items and the current one at index 4 this gives 5,
                        // which is not below Count, so Stop clears the display.
                        int index = MediaList.Items.IndexOf(MediaList.CurrentItem) + 1;
                        if (index < MediaList.Items.Count)
                            Load(MediaList.Items[index]);
                        else
                            Stop();
                    }
            }));
        }
        #endregion
    }
}
