namespace myPlayer.Player
{
    /// <summary>
    /// A playlist entry as AudioEngine.GetItem reads it; MediaList saves and loads it with a
    /// DataContractSerializer.
    /// </summary>
    public class PlayItem
    {
        public string Path { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Duration { get; set; }

        /// <summary>
        /// The line the lists show and search matches.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} - {1}", Artist, Title);
        }
    }
}
