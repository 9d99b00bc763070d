namespace myPlayer.Player
{
    /// <summary>
    /// Binding source for the main window's track info, as AudioEngine.GetInfo reads it.
    /// </summary>
    public class PlayInfo
    {
        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Genre { get; set; }

        public string Year { get; set; }

        public byte[] AlbumArt { get; set; }
    }
}
