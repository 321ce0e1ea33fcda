using System.Windows;

namespace MovieMaker.DependencyInjection
{
    /// <summary>
    /// The WPF host registers each service in its Application's Properties under the service type.
    /// </summary>
    public static class ApplicationServiceExtensions
    {
        public static T GetService<T>(this Application application)
        {
            return (T)application.Properties[typeof(T)];
        }
    }
}
