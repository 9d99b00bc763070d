/*
 * Views and edits the shared MediaList.Items collection through a list box bound directly to it,
 * so removals and reorders made here act on that collection. Files and folders picked in dialogs
 * are scanned on new threads, and each accepted item is added back on the UI thread through the
 * dispatcher. A search box filters the collection's default view. Return in the search box or in
 * the list, or a double-click on a row, hands a PlayItem to the main window's Load. Items can be
 * reordered by dragging within the list, which scrolls when the pointer nears its top or bottom
 * edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Dialogs;
using myPlayer.Player;

namespace myPlayer.Pages
{
    /// <summary>
    /// Interaction logic for Playlist.xaml
    /// </summary>
    public partial class Playlist : Page
    {
        public Playlist()
        {
            InitializeComponent();

            // The list shows MediaList.Items itself; removal, drag reordering and filtering below
            // all act on this collection or its default view.
            ListItems.ItemsSource = MediaList.Items;
            // Opens with the current item selected and scrolled into view; SelectItem ignores
            // null.
            SelectItem(MediaList.CurrentItem);
        }

        private void ListItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element actually clicked, and inside a row its DataContext is
            // that row's item. A click on anything without a PlayItem context gives null, and
            // nothing loads.
            var item = (e.OriginalSource as FrameworkElement).DataContext as PlayItem;
            if (item != null)
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                    mainWindow.Load(item);
            }
        }

        #region Buttons

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.Multiselect = true;

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    AddFiles(dialog.FileNames.ToArray());
            }
        }

        private void ButtonAddFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.IsFolderPicker = true;

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    AddFolder(dialog.FileName);
            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing an item from MediaList.Items also
            // changes SelectedItems, and enumerating a collection while it changes would fail.
            var itemsList = new List<PlayItem>();
            foreach (PlayItem item in ListItems.SelectedItems)
                itemsList.Add(item);

            for (int i = 0; i < itemsList.Count; i++)
                MediaList.Items.Remove(itemsList[i]);
        }
        #endregion

        #region Search

        private void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = sender as TextBox;
            if (text != null)
            {
                var view = CollectionViewSource.GetDefaultView(ListItems.ItemsSource);

                // An empty box removes the filter so every item shows again.
                if (text.Text == string.Empty)
                    view.Filter = null;
                else
                    view.Filter = obj =>
                        {
                            // Case-insensitive substring match on the item's ToString; for
                            // example, typing "beat" keeps an item whose text is "The Beatles -
                            // Help". The box's current text is read each time the filter runs.
                            var item = obj as PlayItem;
                            string itemText = item.ToString().ToLower();
                            if (itemText.Contains(text.Text.ToLower()))
                                return true;

                            return false;
                        };
            }
        }

        private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        // ListItems.Items reflects the active filter, so Items[0] is the first
                        // item that passed the search; with no matches, Return does nothing.
                        if (ListItems.Items.Count > 0)
                        {
                            e.Handled = true;
                            var mainWindow = Application.Current.MainWindow as MainWindow;
                            if (mainWindow != null)
                                mainWindow.Load(ListItems.Items[0] as PlayItem);
                        }
                    }
                    break;
                case Key.Down:
                    // Down moves keyboard focus from the search box into the list.
                    e.Handled = true;
                    ListItems.Focus();
                    break;
                default:
                    break;
            }
        }

        private void ListItems_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (ListItems.SelectedItem != null)
                    {
                        e.Handled = true;
                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow != null)
                            mainWindow.Load(ListItems.SelectedItem as PlayItem);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion Search

        #region Drag N Drop
        private void ListItems_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts on any move with the left button held over an item. DoDragDrop does
            // not return until the drop ends.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBox source = sender as ListBox;

                PlayItem item = GetObjectDataFromPoint(source, e.GetPosition(source)) as PlayItem;
                if (item != null)
                {
                    DragDrop.DoDragDrop(source, item, DragDropEffects.Move);
                    e.Handled = true;
                }
            }
        }

        private void ListItems_Drop(object sender, DragEventArgs e)
        {
            ListBox source = sender as ListBox;

            // Data that is not a PlayItem, or a drop outside any row, leaves one side null, and
            // nothing moves.
            PlayItem item = e.Data.GetData(typeof(PlayItem)) as PlayItem;
            PlayItem target = GetObjectDataFromPoint(source, e.GetPosition(source)) as PlayItem;
            if ((item != null) && (target != null))
            {
                // The index is read before removal. Dragging the item at 1 onto the one at 4
                // inserts at 4, after the target, which shifted to 3. Dragging from 4 onto 1
                // inserts at 1, before the target. Dropping an item on itself leaves the order
                // unchanged.
                int insertIndex = MediaList.Items.IndexOf(target);
                MediaList.Items.Remove(item);
                MediaList.Items.Insert(insertIndex, item);
                // Selection is restored to the moved item.
                ListItems.SelectedItem = item;
            }
        }

        private void ListItems_DragOver(object sender, DragEventArgs e)
        {
            ListBox lb = sender as ListBox;
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(ListItems);
            // Position is relative to the list box. Within 10 units of its top or bottom, each
            // DragOver event scrolls the viewer by 3.
            double verticalPos = e.GetPosition(lb).Y;
            double offset = 3;

            const double THRESHOLD = 10.0;
            if (verticalPos < THRESHOLD)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
            else if (verticalPos > lb.ActualHeight - THRESHOLD)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
        }

        /// <summary>
        /// Depth-first search in child order that searches each child's subtree before moving to
        /// the next sibling. Returns the first element of the requested type, or null when there is
        /// none.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            // The hit test yields the deepest element under the point, such as a text block inside
            // a row template.
            UIElement element = source.InputHitTest(point) as UIElement;
            {
                if (element != null)
                {
                    object data = DependencyProperty.UnsetValue;
                    // Walks up the visual parents until ItemFromContainer recognises one as a row
                    // container and returns its item. Reaching the list box itself means the point
                    // lies outside any row, so null is returned.
                    while (data == DependencyProperty.UnsetValue)
                    {
                        data = source.ItemContainerGenerator.ItemFromContainer(element);

                        if (data == DependencyProperty.UnsetValue)
                            element = VisualTreeHelper.GetParent(element) as UIElement;

                        if (element == source)
                            return null;
                    }

                    if (data != DependencyProperty.UnsetValue)
                        return data;
                }
            }
            return null;
        }
        #endregion

        #region SelectItem
        public void SelectItem(PlayItem item)
        {
            // Skips null and an item that is already selected; otherwise it selects the item and
            // scrolls the list so the item shows.
            if (item != null && ListItems.SelectedItem != item)
            {
                ListItems.SelectedItem = item;
                ListItems.ScrollIntoView(item);
            }
        }
        #endregion

        #region Add media
        private void AddFolder(string dir)
        {
            // Scanning runs on a new thread so the click handler returns without waiting for the
            // folder walk.
            new System.Threading.Thread(() => 
            {
                ScanFolder(dir);
            }).Start();
        }

        private void ScanFolder(string dir)
        {
            try
            {
                foreach (var file in System.IO.Directory.GetFiles(dir))
                {
                    PlayItem item = null;
                    // ScanMediaFile decides whether a file becomes an item; only accepted files
                    // are added.
                    if (MediaList.ScanMediaFile(file, out item))
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            MediaList.Items.Add(item);
                        }));
                }

                // Recurses into every subfolder; a folder that cannot be read, or whose path is
                // too long, is skipped and the scan goes on.
                foreach (var subdir in System.IO.Directory.GetDirectories(dir))
                    ScanFolder(subdir);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.IO.IOException)
            {
            }
        }

        private void AddFiles(string[] files)
        {
            // A single thread scans all selected files in order. Its adds are queued at the same
            // dispatcher priority, so they run in that same order.
            new System.Threading.Thread(() =>
            {
                foreach (var file in files)
                {
                    PlayItem item = null;
                    if (MediaList.ScanMediaFile(file, out item))
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                        {
                            MediaList.Items.Add(item);
                        }));
                }
            }).Start();
        }
        #endregion Add media
    }
}
