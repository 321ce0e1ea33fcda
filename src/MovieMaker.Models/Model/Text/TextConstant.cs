namespace MovieMaker.Models.Model.Text
{
    /// <summary>
    /// The textType values of the head and tail texts in a text material's XML.
    /// </summary>
    public static class TextConstant
    {
        public const string _VideoHead = "VideoHead";
        public const string _VideoTail = "VideoTail";
    }
}
