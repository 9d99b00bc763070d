// Stand-in for the BASS tags add-on (Un4seen.Bass.AddOn.Tags): it hands the reading of tags,
// duration and pictures on to TagLibSharp.
using System;
using System.Collections.Generic;

namespace Un4seen.Bass.AddOn.Tags
{
    public class TagPicture
    {
        public TagPicture(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// A missing tag is an empty string.
    /// </summary>
    public class TAG_INFO
    {
        public string title = string.Empty;
        public string artist = string.Empty;
        public string album = string.Empty;
        public string genre = string.Empty;
        public string year = string.Empty;
        public double duration;

        List<TagPicture> _pictures = new List<TagPicture>();

        public int PictureCount
        {
            get { return _pictures.Count; }
        }

        public TagPicture PictureGet(int i)
        {
            return _pictures[i];
        }

        internal void Fill(TagLib.File file)
        {
            TagLib.Tag tag = file.Tag;
            title = tag.Title ?? string.Empty;
            artist = tag.JoinedPerformers ?? string.Empty;
            album = tag.Album ?? string.Empty;
            genre = tag.JoinedGenres ?? string.Empty;
            year = tag.Year > 0 ? tag.Year.ToString() : string.Empty;
            duration = file.Properties.Duration.TotalSeconds;
            _pictures.Clear();
            foreach (TagLib.IPicture picture in tag.Pictures)
                _pictures.Add(new TagPicture(picture.Data.Data));
        }
    }

    public static class BassTags
    {
        /// <summary>
        /// Gives null for a file with no audio.
        /// </summary>
        public static TAG_INFO BASS_TAG_GetFromFile(string file)
        {
            TagLib.File f = OpenAudio(file);
            if (f == null)
                return null;
            TAG_INFO tags = new TAG_INFO();
            tags.Fill(f);
            return tags;
        }

        /// <summary>
        /// Fills the given tags from the file that the stream plays.
        /// </summary>
        public static bool BASS_TAG_GetFromFile(int stream, TAG_INFO tags)
        {
            string file = Bass.GetFile(stream);
            TagLib.File f = file == null ? null : OpenAudio(file);
            if (f == null)
                return false;
            tags.Fill(f);
            return true;
        }

        /// <summary>
        /// Null where TagLib cannot read the file or it holds no audio, such as a cover picture.
        /// </summary>
        internal static TagLib.File OpenAudio(string file)
        {
            try
            {
                TagLib.File f = TagLib.File.Create(file);
                if (f.Properties != null && (f.Properties.MediaTypes & TagLib.MediaTypes.Audio) != 0)
                    return f;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
