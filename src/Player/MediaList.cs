/*
 * Keeps the shared playlist in one static observable collection, saves and loads it with
 * DataContractSerializer, and filters and sorts it through the collection's default view.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Runtime.Serialization;
using System.ComponentModel;
namespace myPlayer.Player
{
  class MediaList
  {
    static ObservableCollection<PlayItem> _items = new ObservableCollection<PlayItem>();
    public static ObservableCollection<PlayItem> Items
    {
      get { return _items; }
    }

    static PlayItem _currentItem;
    public static PlayItem CurrentItem
    {
      get { return _currentItem; }
      set
      {
        _currentItem = value;
        // Choosing an item clears any active search filter.
        if (CollectionViewSource.GetDefaultView(_items).Filter != null)
        {
          CollectionViewSource.GetDefaultView(_items).Filter = null;
        }
      }
    }

    /// <summary>
    /// The now-playing page's view of the playing track; null while nothing plays.
    /// </summary>
    public static ComplexPlayItem CurrentItemInfo
    {
      get;
      set;
    }

    /// <summary>
    /// True, with the item, where the audio engine can read the file.
    /// </summary>
    public static bool ScanMediaFile(string path, out PlayItem item)
    {
      item = AudioEngine.GetItem(path);
      return item != null;
    }

    public static void Save(string path)
    {
      DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<PlayItem>));
      // FileMode.Create overwrites an existing playlist file.
      using (FileStream fs = new FileStream(path, FileMode.Create))
      {
        serializer.WriteObject(fs, _items);
      }
    }
    public static void Load(string path)
    {
      // A missing file leaves the current collection as is.
      if (!File.Exists(path)) return;
      DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<PlayItem>));
      using (FileStream fs = File.OpenRead(path))
      {
        try
        {
          // Assigns a new collection instance, so references taken from Items before this keep the
          // old one.
          _items = (ObservableCollection<PlayItem>)serializer.ReadObject(fs);
        }
        catch
        {
          // An unreadable file yields an empty playlist instead of an error.
          _items = new ObservableCollection<PlayItem>();
        }
      }
    }

    /// <summary>
    /// An empty string removes the filter; case is ignored.
    /// </summary>
    public static void Search(string search)
    {
      // Both the query and each item's ToString text are lower-cased, so Beat matches an item
      // whose text contains BEAT.
      search = search.ToLower();
      var view = CollectionViewSource.GetDefaultView(_items);
      if (search == string.Empty)
      {
        view.Filter = null;
      }
      else
      {
        // The filter captures search from this call, so each call installs a new predicate.
        view.Filter =
          obj =>
          {
            PlayItem item = obj as PlayItem;
            return item.ToString().ToLower().Contains(search);
          };
      }
    }

    public static string SortBy
    {
      get;
      set;
    }

    public static ListSortDirection SortDirection
    {
      get;
      set;
    }

    public static void Sort()
    {
      var view = CollectionViewSource.GetDefaultView(_items);
      // SortBy names the property to sort on.
      SortDescription sd = new SortDescription(SortBy, SortDirection);
      // Clearing first keeps a single sort key, replacing any earlier one.
      view.SortDescriptions.Clear();
      view.SortDescriptions.Add(sd);
    }
  }
}
