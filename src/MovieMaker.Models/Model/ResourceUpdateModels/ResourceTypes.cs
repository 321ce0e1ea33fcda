namespace MovieMaker.Models.Model.ResourceUpdateModels
{
    /// <summary>
    /// The catalogue kinds; the version list names them in each entry's Type.
    /// </summary>
    public enum ResourceTypes
    {
        Sound,
        SoundReference,
        Transition,
        Filter,
        Text,
        Motion,
        Template,
        Animation,
        VisualEffect
    }
}
