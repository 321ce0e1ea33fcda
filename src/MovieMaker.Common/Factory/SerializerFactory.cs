/*
 * JSongProvider gives JSON. Every other value gives XML, including any number outside the named
 * members.
 */
using MovieMaker.Common.Model;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.Common.Factory
{
    public static class SerializerFactory
    {
        public static ISerializer GetSerilizer(SerializerProviderType type, ILog in_logger)
        {
            if (type == SerializerProviderType.JSongProvider)
                return new JsonFileSerializer(in_logger);
            return new XmlFileSerializer(in_logger);
        }
    }
}
