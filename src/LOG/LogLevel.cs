/*
 * Log categories numbered upward from Error = 0, each member one higher than the last, ending at
 * SECURIT = 7.
 */
namespace CommonLib.LOG
{
    public enum LogLevel
    {
        Error = 0,
        Warning,
        Trace,
        DIO,
        Network,
        Ports,
        PLC,
        SECURIT
    }
}
