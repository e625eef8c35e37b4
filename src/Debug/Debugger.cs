/*
 * Debug-mode check whose isInDebug always returns false.
 */
using System.Diagnostics;

namespace CommonLib.Debug
{
    public class Debugger
    {
        public static bool isInDebug()
        {
            return false;
        }

    }
}
