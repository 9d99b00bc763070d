/*
 * Plain data holder that pairs a PlayItem with a thumbnail image and four text fields, with no
 * behaviour.
 */
using System.Windows.Media.Imaging;

namespace myPlayer.Player
{
    public class ComplexPlayItem
    {
        public PlayItem Item { get; set; }

        public BitmapSource Thumbnail { get; set; }

        public string Info1 { get; set; }

        public string Info2 { get; set; }

        public string Info3 { get; set; }

        public string Info4 { get; set; }
    }
}
