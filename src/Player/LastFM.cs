/*
 * Fetches the image URLs Last.fm lists for Artist as an enumerator.
 */
using System.Collections.Generic;
using System.Xml.XPath;
namespace myPlayer.Player
{
  class LastFM
  {
    public string Artist { get; set; }
    public string Title { get; set; }

    public LastFM()
    {
    }

    public IEnumerator<string> getImages()
    {
      try
      {
        string u = string.Format("http://ws.audioscrobbler.com/2.0/?method=artist.getimages&artist={0}&api_key=YOUR_LASTFM_API_KEY", System.Uri.EscapeDataString(Artist));
        XPathDocument doc = new System.Xml.XPath.XPathDocument(u);
        XPathNavigator nav = doc.CreateNavigator();
        // Only original-size images from a response with status ok are taken, so an error response
        // gives an empty list.
        XPathNodeIterator it = nav.Select("lfm[@status='ok']/images/image/sizes/size[@name='original']");
        List<string> l = new List<string>();
        while (it.MoveNext())
        {
          l.Add(it.Current.Value);
        }
        return l.GetEnumerator();
      }
      catch
      {
        // Any failure, such as no network, yields null rather than an exception.
        return null;
      }
    }
  }
}
