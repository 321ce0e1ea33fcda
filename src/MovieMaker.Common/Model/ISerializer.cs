namespace MovieMaker.Common.Model
{
    public interface ISerializer
    {
        /// <summary>
        /// default(T), with the error logged, when the file is missing or can't be read.
        /// </summary>
        T DeSerialize<T>(string path);

        bool Serialize<T>(T data, string path);
    }
}
