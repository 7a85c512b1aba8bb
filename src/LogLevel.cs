/// <summary>
/// Log levels declared in the order OFF, ERROR, WARNING, INFO, ALL.
/// </summary>
public enum LogLevel
{
    OFF,
    ERROR,
    WARNING,
    INFO,
    ALL
}
