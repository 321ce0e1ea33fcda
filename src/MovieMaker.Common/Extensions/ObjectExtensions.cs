using Newtonsoft.Json;

namespace MovieMaker.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// A full copy, made through JSON: the copy shares no object with the original.
        /// </summary>
        public static T DeepCopy<T>(this T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
