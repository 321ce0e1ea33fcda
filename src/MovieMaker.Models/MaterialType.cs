namespace MovieMaker.Models
{
    /// <summary>
    /// Kinds of material. Names that two generations of the code give one kind share a value, so
    /// a material maps back to its own resource type whichever name it was made with.
    /// </summary>
    public enum MaterialType
    {
        Template,
        Animation,
        Audio,
        Effect,
        Filter,
        Motion,
        Text,
        Transition,
        UserElement,
        CommonMusic,
        SoundReference,
        Gif = Animation,
        Music = Audio,
        Word = Text,
        VisualEffect = Effect
    }
}
