namespace MovieMaker.Models.Model
{
    /// <summary>
    /// What a clip holds, read from its ".property" file or probed by the host. Audio is null when
    /// the clip has no sound.
    /// </summary>
    public class PropertiesInfo
    {
        public VideoInfo Video { get; set; }
        public AudioInfo Audio { get; set; }
    }

    public class VideoInfo
    {
        public int Length { get; set; }
        public double FrameRate { get; set; }
        public string Time { get; set; }
    }

    public class AudioInfo
    {
    }
}
