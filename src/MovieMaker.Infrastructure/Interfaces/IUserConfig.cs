namespace MovieMaker.Infrastructure.Interfaces
{
    /// <summary>
    /// The user's settings, kept by the host program.
    /// </summary>
    public interface IUserConfig
    {
        T Get<T>(string key);
        void Set(string key, object value);
    }
}
