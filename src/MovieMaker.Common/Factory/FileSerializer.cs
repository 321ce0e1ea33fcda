/*
 * Splits file serialization into two layers. The abstract base wraps every read and write in a
 * try/catch that logs the error and answers default(T) or false. The XML and JSON subclasses only
 * do the raw file I/O and may throw freely, since callers reach them only through DeSerialize and
 * Serialize.
 */
using MovieMaker.Common.Model;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml.Serialization;

namespace MovieMaker.Common.Factory
{
    /// <summary>
    /// Reads and writes one object per file; a failure is logged and reported, never thrown.
    /// </summary>
    internal abstract class FileSerializer : ISerializer
    {
        private ILog m_logger;

        protected FileSerializer(ILog in_logger)
        {
            m_logger = in_logger;
        }

        protected abstract T Read<T>(string path);

        protected abstract void Write<T>(T data, string path);

        /// <summary>
        /// Any exception, from a missing file to bad content, gives default(T): null for a class
        /// type. A caller therefore can't tell a failed read from a file that holds null.
        /// </summary>
        public T DeSerialize<T>(string path)
        {
            try
            {
                return Read<T>(path);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Error, "DeSerialize [" + path + "] error.", ex);
                return default(T);
            }
        }

        public bool Serialize<T>(T data, string path)
        {
            try
            {
                Write(data, path);
                return true;
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Error, "Serialize [" + path + "] error.", ex);
                return false;
            }
        }
    }

    internal class XmlFileSerializer : FileSerializer
    {
        public XmlFileSerializer(ILog in_logger) : base(in_logger)
        {
        }

        protected override T Read<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // A new XmlSerializer is built per call for typeof(T), which is why the cast back
                // to T holds.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        protected override void Write<T>(T data, string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
            }
        }
    }

    internal class JsonFileSerializer : FileSerializer
    {
        public JsonFileSerializer(ILog in_logger) : base(in_logger)
        {
        }

        protected override T Read<T>(string path)
        {
            // Default Json.NET settings are used on both sides, so Write and Read round-trip each
            // other.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        protected override void Write<T>(T data, string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(data));
        }
    }
}
