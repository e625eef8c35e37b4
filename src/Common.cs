/*
 * Holds a single process-wide flag, LogTypeIsCommonLib, which starts as true.
 */
namespace CommonLib
{
    public class Common
    {
        public static bool LogTypeIsCommonLib { get; set; } = true;

    }
   
}
