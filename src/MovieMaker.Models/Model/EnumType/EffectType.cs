namespace MovieMaker.Models.Model.EnumType
{
    /// <summary>
    /// The effect kind that a catalogue element names; None when it names none.
    /// </summary>
    public enum EffectType
    {
        None
    }
}
