/*
 * Declares SecuritLog, an internal class with no members.
 */
using System.Windows.Forms;

namespace CommonLib.LOG
{
    class SecuritLog
    {
    }
}
