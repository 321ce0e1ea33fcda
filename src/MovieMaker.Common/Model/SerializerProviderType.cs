namespace MovieMaker.Common.Model
{
    /// <summary>
    /// XmlSerializer, Xml and MDProvider all read and write the same XML; JSongProvider is JSON.
    /// </summary>
    public enum SerializerProviderType
    {
        XmlSerializer,
        Xml,
        MDProvider,
        JSongProvider
    }
}
