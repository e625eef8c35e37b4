/*
 * Measures user idleness. The static constructor registers a message filter on the first thread
 * that touches the class. The filter stamps the time on every keyboard or mouse message reaching
 * that thread's Application loop, and GetIdleTime subtracts that stamp from now.
 */
using System;
using System.Windows.Forms;

namespace CommonLib.IO
{
    /// <summary>
    /// 记录本程序最后一次键盘/鼠标输入的时间。输入过滤器装在第一次用到本类的线程上(界面线程)。
    /// </summary>
    public static class ManIO
    {
        private static long lastInputTicks = DateTime.Now.Ticks;

        static ManIO()
        {
            Application.AddMessageFilter(new InputFilter());
        }

        /// <summary>
        /// 距最后一次键盘/鼠标输入的时间
        /// </summary>
        public static TimeSpan GetIdleTime()
        {
            // Interlocked keeps the 64-bit tick value whole while the filter writes it on the UI
            // thread and another thread may be reading it.
            return new TimeSpan(DateTime.Now.Ticks - System.Threading.Interlocked.Read(ref lastInputTicks));
        }

        private class InputFilter : IMessageFilter
        {
            const int WM_KEYFIRST = 0x0100, WM_KEYLAST = 0x0109;
            const int WM_MOUSEFIRST = 0x0200, WM_MOUSELAST = 0x020E;

            public bool PreFilterMessage(ref Message m)
            {
                if ((m.Msg >= WM_KEYFIRST && m.Msg <= WM_KEYLAST) || (m.Msg >= WM_MOUSEFIRST && m.Msg <= WM_MOUSELAST))
                {
                    System.Threading.Interlocked.Exchange(ref lastInputTicks, DateTime.Now.Ticks);
                }
                // Returning false lets every message go on to its normal handling.
                return false;
            }
        }
    }
}
