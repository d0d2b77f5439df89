/*
 * Exit codes returned by Main; Status never yields UNKNOWN.
 */
namespace mem_usage_windows
{
    public enum StatusCode
    {
        OK = 0,
        WARNING = 1,
        CRITICAL = 2,
        UNKNOWN = 3
    }
}
