/*
 * Three levels. WARNING and ERROR are aliases that equal Warning and Error.
 */
namespace MovieMaker.LogFactory
{
    public enum LogType
    {
        Info,
        Warning,
        Error,
        WARNING = Warning,
        ERROR = Error
    }
}
