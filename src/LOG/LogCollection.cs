/*
 * Keeps log messages in memory and routes them to their outputs. When Common.LogTypeIsCommonLib is
 * set, Add builds a LogElement and writes it through CLog4NetParser; a SECURIT message is instead
 * appended to SecuritLogPath and not stored. Each stored message goes into one ring of all
 * messages and into a ring for its level, and EventAdd is raised afterwards. When the flag is off,
 * messages go to Log.WriteLog and nothing is stored. Adding, resizing, Fetch and WriteToStream
 * lock the all-messages ring; LogView reads through Count, Fetch and ElementCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using CommonX;

namespace CommonLib.LOG
{
    public class LogCollection
    {
        /// <summary>
        /// Numbers stored messages from 0 and grows only when a message reaches the rings, so
        /// SECURIT messages sent to the file do not count. LogView compares it between timer ticks
        /// to notice new entries.
        /// </summary>
        private uint elementCount;
        /// <summary>
        /// Once set, messages are no longer written to log4net or the SECURIT file, but storing in
        /// the rings goes on.
        /// </summary>
        private bool bInitError = false;

        private RingList<LogElement> logRingList = new RingList<LogElement>();
        /// <summary>
        /// A ring per level is created on the first message of that level. The 10 is only the
        /// dictionary's starting capacity.
        /// </summary>
        private Dictionary<LogLevel, RingList<LogElement>> classifiedLogRingList =
            new Dictionary<LogLevel, RingList<LogElement>>(10);
        public string SecuritLogPath = "InnerInfo.xBin";
        public LogCollection(int maxSize)
        {
            lock (this.logRingList)
            {
                MaxSize = maxSize;
            }
        }

        public LogCollection()
        {

        }
        public int MaxSize
        {
            get { return this.logRingList.MaxSize; }
            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                lock (this.logRingList)
                {
                    // Each ring keeps its newest messages that fit. Shrinking from 40000 to 100
                    // leaves the last 100 overall and up to the last 100 of each level.
                    this.logRingList.MaxSize = value;
                    foreach (var item in this.classifiedLogRingList)
                    {
                        item.Value.MaxSize = value;
                    }
                }

            }
        }
        public int Count(LogLevel type)
        {
            RingList<LogElement> m_LogRingList;
            if ((int)type < 0) // 设置非法log类型时的处理：获取全部log
            {
                m_LogRingList = logRingList;
            }
            else
            {
                try
                {
                    lock (this.logRingList)
                    {
                        // A level that has not been logged yet has no ring, so it counts 0 instead
                        // of throwing as Fetch does.
                        if (!this.classifiedLogRingList.TryGetValue(type, out m_LogRingList))
                        {
                            return 0;
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    return 0;
                }
            }

            return m_LogRingList.Count;
        }
        public uint ElementCount
        {
            get { return this.elementCount; }
        }
        public void Add(LogLevel level, string format, object arg0)
        {
            // Formatting happens under the lock, and the inner Add takes the same lock again,
            // which the reentrant monitor allows.
            if (Common.LogTypeIsCommonLib)
            {
                lock (this.logRingList)
                {
                    Add(level, string.Format(format, arg0));
                }
            }
            else
            {
                // Warning and Error keep their kind. Every other level, Trace and SECURIT
                // included, becomes Information.
                MsgType mt = MsgType.Information;
                if (level == LogLevel.Warning)
                {
                    mt = MsgType.Warning;
                }
                else if (level == LogLevel.Error)
                {
                    mt = MsgType.Error;
                }
                else
                {
                    mt = MsgType.Information;
                }

                Log.WriteLog(mt, string.Format(format, arg0), true);
            }
        }
        public void Add(LogLevel level, string format, params object[] args)
        {
            if (Common.LogTypeIsCommonLib)
            {
                lock (this.logRingList)
                {
                    Add(level, string.Format(format, args));
                }
            }
            else
            {
                MsgType mt = MsgType.Information;
                if (level == LogLevel.Warning)
                {
                    mt = MsgType.Warning;
                }
                else if (level == LogLevel.Error)
                {
                    mt = MsgType.Error;
                }
                else
                {
                    mt = MsgType.Information;
                }
                Log.WriteLog(mt, string.Format(format, args), true);
            }
        }
        event EventHandler<LogElement> m_EventAdd;
        public event EventHandler<LogElement> EventAdd
        {
            add
            {
                // A handler already in the invocation list is not added again, so subscribing the
                // same handler twice still runs it once per message.
                if (m_EventAdd == null || !m_EventAdd.GetInvocationList().Contains(value))
                {
                    m_EventAdd += value;
                }
            }
            remove
            {
                m_EventAdd -= value;
            }
        }
        public void Add(LogLevel level, string message)
        {
            if (Common.LogTypeIsCommonLib)
            {
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();

                RingList<LogElement> m_LogRingList;
                string error = null;

                lock (this.logRingList)
                {
                    LogElement logElement = new LogElement(this.elementCount, level, message);
                    try
                    {
                        try
                        {
                            var tid = System.Threading.Thread.CurrentThread.ManagedThreadId;
                            // For level Warning on thread 7 with message disk full, outString is
                            // [Warning],[7],[disk full].
                            string outString = string.Format("[{0}],[{1}],[{2}]", level, tid, message);
                            if (!bInitError)
                            {
                                try
                                {
                                    if (level == LogLevel.SECURIT)
                                    {
                                        System.IO.File.AppendAllText(SecuritLogPath, outString + "\n");
                                        // A SECURIT message goes only to the file: it gets no
                                        // number, is not stored and does not raise EventAdd. Once
                                        // bInitError is set, SECURIT messages skip this branch and
                                        // are stored like any other.
                                        return;
                                    }
                                    else
                                    {
                                        CLog4NetParser.WriteLine(outString);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    // After one failure, file logging stops for good, but messages
                                    // are still stored in the rings, this one too. The box waits
                                    // until the lock is released.
                                    bInitError = true;
                                    error = e.Message + e.StackTrace + message;
                                }
                            }

                            // The element took its number from elementCount before this increment,
                            // so the first message is 0 and numbers follow the order of adding.
                            this.elementCount++;
                            this.logRingList.Add(logElement);

                            if (this.classifiedLogRingList.TryGetValue(level, out m_LogRingList))
                            {
                                m_LogRingList.Add(logElement);
                            }
                            else
                            {
                                m_LogRingList = new RingList<LogElement>();
                                // A new level ring gets the all-messages ring's current size, and
                                // later MaxSize changes keep the two equal.
                                m_LogRingList.Capacity = logRingList.MaxSize;
                                m_LogRingList.Add(logElement);
                                this.classifiedLogRingList.Add(level, m_LogRingList);
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            m_LogRingList = new RingList<LogElement>();
                            m_LogRingList.Capacity = logRingList.MaxSize;
                            m_LogRingList.Add(logElement);
                            this.classifiedLogRingList.Add(level, m_LogRingList);
                        }
                        catch (System.Exception e)
                        {
                            bInitError = true;
                            // Unlike the log4net failure above, this box is shown while the lock
                            // is held, so every other Add waits until it closes. The message may
                            // be missing from the rings, yet EventAdd still fires.
                            System.Windows.Forms.MessageBox.Show(e.Message + e.StackTrace + message);
                        }
                    }
                    finally
                    {
                        watch.Stop();
                    }
                    if (m_EventAdd != null)
                    {
                        // Handlers run on the adding thread while the lock is held, so a slow
                        // handler delays every other Add and Fetch.
                        m_EventAdd.Invoke(this, logElement);
                    }
                }
                if (error != null)
                {
                    System.Windows.Forms.MessageBox.Show(error);
                }
            }
            else
            {
                MsgType mt = MsgType.Information;
                if (level == LogLevel.Warning)
                {
                    mt = MsgType.Warning;
                }
                else if (level == LogLevel.Error)
                {
                    mt = MsgType.Error;
                }
                else
                {
                    mt = MsgType.Information;
                }
                Log.WriteLog(mt, message, true);
            }
        }
        public void HookAllCtrlLogHandler(System.Windows.Forms.Control ParentCtrl)
        {
            // Hooks every descendant recursively, but only the controls present now. Calling it
            // twice on the same tree subscribes twice, so each press is logged twice.
            foreach (var item in ParentCtrl.Controls)
            {
                var ctrl = item as System.Windows.Forms.Control;
                ctrl.MouseDown += new System.Windows.Forms.MouseEventHandler(BtnClickHandler);
                HookAllCtrlLogHandler(ctrl);
            }
        }
        private void BtnClickHandler(object sender, System.EventArgs e)
        {
            if (sender is System.Windows.Forms.Control)
            {
                var ctrl = (sender as System.Windows.Forms.Control);
                // Fires on any mouse button. A control named btnOk showing OK logs btnOk[Caption:
                // OK]Clicked at Trace.
                this.Add(LogLevel.Trace, ctrl.Name + "[Caption: " + ctrl.Text + "]Clicked");
            }
        }
        public LogElement Fetch(int type, int index)
        {
            lock (this.logRingList)
            {
                RingList<LogElement> m_LogRingList;

                // A negative type reads all messages. A level with no ring yet throws
                // KeyNotFoundException here, unlike Count.
                if (type < 0)
                {
                    m_LogRingList = logRingList;
                }
                else
                {
                    m_LogRingList = this.classifiedLogRingList[(LogLevel)type];
                }
                if (index < 0 || index >= m_LogRingList.Count)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                return m_LogRingList.Get(index);
            }
        }
        public void WriteToStream(StreamWriter stream)
        {
            lock (this.logRingList)
            {
                for (int i = 0; i < this.logRingList.Count; i++)
                {
                    var ele = this.logRingList.Get(i);
                    // Writes only the all-messages ring, oldest first, as number, timestamp and
                    // message. Commas inside a message are written as they are.
                    stream.WriteLine("{0},{1},{2}", ele.Number.ToString(), ele.TimeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff"), ele.Message);
                }
            }
        }
    }

    /// <summary>
    /// One stored message, with the managed thread id of the thread that called Add.
    /// </summary>
    public class LogElement
    {
        private int _MaxSize;

        public int MaxSize
        {
            get { return this._MaxSize; }
            set { this._MaxSize = value; }
        }
        public DateTime TimeStamp { get; } = DateTime.Now;
        public string Message { get; } = string.Empty;
        public int ThreadID;

        public LogElement(uint number, LogLevel level, string message)
        {
            this.Number = number;
            this.Level = level;
            this.TimeStamp = DateTime.Now;
            this.Message = message;
            this.ThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
        public uint Number { get; }
        public LogLevel Level { get; }
    }

    /// <summary>
    /// A fixed-size ring built on List. Once full, the oldest slot is overwritten. Setting MaxSize
    /// keeps the newest items that fit, in order.
    /// </summary>
    public class RingList<T> : System.Collections.Generic.List<T>
    {
        /// <summary>
        /// last is the slot the next Add writes. Once the ring is full, that slot also holds the
        /// oldest item, which is where Get starts counting.
        /// </summary>
        private int first;
        private int last;
        private int validSize;
        public int MaxSize
        {
            get { return this.Capacity; }
            set
            {
                var items = new List<T>();
                for (int i = 0; i < this.Count; i++)
                {
                    items.Add(Get(i));
                }
                base.Clear();
                this.first = this.last = this.validSize = 0;
                this.Capacity = value;
                // Skips the oldest items so that the newest value items remain; for 5 items and
                // value 3, the last 3 are added back in order.
                foreach (var item in items.Skip(Math.Max(0, items.Count - value)))
                {
                    Add(item);
                }
            }
        }
        public void Add(T item)
        {
            // The list grows until Count reaches Capacity. After that, Add overwrites in place, so
            // the list never grows past Capacity.
            if (this.Count < this.Capacity)
            {
                base.Add(item);
            }
            else
            {
                this[last] = item;
            }
            this.last = (this.last + 1) % this.Capacity;
            if (this.first == this.last)
            {
                this.first = (this.first + 1) % this.Capacity;
            }
            else
            {
                this.validSize++;
            }
        }
        public T Get(int Index)
        {
            // Offsets by last so that index 0 is the oldest item. With capacity 3, adding A, B, C,
            // D leaves the list as D, B, C with last 1, so Get(0), Get(1) and Get(2) return B, C
            // and D.
            var realIndex = (Index + last) % Count;
            return this[realIndex];
        }
        public void Remove()
        {
            if (this.first == this.last)
            {
                throw new System.InvalidOperationException();
            }
            // Clears the slot with default(T) but leaves it in the list, so Count and Get still
            // see it.
            this[this.first] = default(T);
            this.first = (this.first + 1) % this.Capacity;
            this.validSize--;
        }
        public void Clear()
        {
            if (this.validSize > 0)
            {
                // The ring starts over from its first slot.
                base.Clear();
                this.validSize = 0;
                this.first = this.last = 0;
            }
        }
    }

    public class LogStorage
    {
        public LogStorage(int maxSize)
        {
            // Resizes the one shared static collection, so each new LogStorage changes the size
            // for every user of Logs. Sizes of zero or less throw.
            Logs.MaxSize = maxSize;
        }
        /// <summary>
        /// Created once, when the type is first used. It holds up to 40000 messages before the
        /// oldest are overwritten.
        /// </summary>
        private static LogCollection m_Logs = new LogCollection(40000);
        public static LogCollection Logs
        {
            get { return m_Logs; }
        }
    }
}
