/*
 * Controls a colour analyser over a serial port using comma-separated text commands that end in
 * CRLF. InitConnect opens the port at 9600 baud, 8N1, and then calls SetMode, which sends setup
 * commands and attaches the DataReceived handler. ReadLxy sends a measure command and then a data
 * request, and parses three numbers from the reply. ReadAll waits on EventReceive, which the
 * handler sets, and then reads until a CRLF arrives. checkACK reads setup replies by polling,
 * because the handler is detached while setup runs.
 */
using CommonLib.LOG;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace CommonLib.Inst
{
    public class CA2000A : CAnalyseDevice
    {
        /// <summary>
        /// InitConnect replaces this instance every time it runs while not connected; Stop closes
        /// it and detaches the handler.
        /// </summary>
        SerialPort serPort = new SerialPort();
        /// <summary>
        /// Manual-reset event. SerPort_DataReceived sets it; ReadLxy resets it before writing a
        /// command and ReadAll resets it when done, so ReadAll waits for data that follows the
        /// command.
        /// </summary>
        ManualResetEvent EventReceive = new ManualResetEvent(false);


        int[] m_SBWS = null;
        /// <summary>
        /// Setting this raises change notification; nothing else in this class reads the value.
        /// </summary>
        public int[] SBWS
        {
            get => m_SBWS;
            set
            {
                m_SBWS = value;
                OnPropertyChanged(nameof(SBWS));
            }
        }

        /// <summary>
        /// For example, comPort 3 gives the name "Com3". Nothing is opened until InitConnect.
        /// </summary>
        public  CA2000A(int comPort)
        {
            port = "Com" + comPort;
        }

        public override bool InitConnect()
        {
            try
            {
                // Returns early so an open port is not recreated.
                if (Connected)
                    return Connected;

                serPort = new SerialPort();
                serPort.PortName = port;//设置串口名；
                serPort.BaudRate = 9600;//设置串口的波特率；
                serPort.DataBits = 8;//设置 数据位；
                serPort.StopBits = StopBits.One;//设置停止位；
                serPort.Parity = Parity.None;//设置奇偶检验位；
                serPort.Handshake = Handshake.None;
                serPort.ReadTimeout = 2000;//设置超时
                serPort.NewLine = "\r\n";

                serPort.Open();//打开串口

                //初始化成功
                Connected = serPort.IsOpen;
                if (!Connected)
                    return Connected;

                // Setup order matters: SetMode writes its commands on the open port, and
                // DiscardInBuffer then drops any leftover setup bytes so the first measurement
                // reply starts clean.
                SetAppState(AppState.Started);

                SetMode(Instmode);

                serPort.DiscardInBuffer();

                LogStorage.Logs.Add(LogLevel.Trace, Tag + "色度分析仪初始化完成");

            }
            catch (System.Exception ex)
            {
                // If the failure comes after Open succeeded, for example inside SetMode, Connected
                // is already true and is returned as true.
                SetAppState(AppState.Error);
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);

                string msg = "CA2000A " + Tag + "\n" + ex.Message + "\n" + ex.StackTrace;
                AddMsg(msg, ERROR);
            }

            return Connected;
        }

        /// <summary>
        /// One buffer is shared by every ReadAll call; each read writes a 0 right after the bytes
        /// it received.
        /// </summary>
        private byte[] byteReceives = new byte[2048];

        /// <summary>
        /// 读取colour(色度分析仪)
        /// </summary>
        /// <param name="Lxy">测量值结果</param>
        /// <returns>读取颜色</returns>
        public override bool ReadLxy(ref double[] Lxy)
        {
            string msg = string.Empty;

            bool result = false;
            string data = string.Empty;
            try
            {
                if (Connected)
                {
                    EventReceive.Reset();

                    //指令
                    serPort.Write("MEAS,1\r\n");
                    data = ReadAll();
                    string[] receRet = data.Split(',');
                    // The first reply must contain a field that is exactly "OK00". Otherwise the
                    // method returns false without a message.
                    if (receRet.Contains("OK00"))
                    {
                        Thread.Sleep(1);
                        serPort.Write("MEDR,2,0,00\r\n");
                        data = ReadAll();
                        string[] dataArray = data.Split(',');
                        // The reply "OK00,a,b,0.3127,0.3290,120.5" passes this check and gives Lxy
                        // = {0.3127, 0.3290, 120.5}. Lxy needs at least three elements; an index
                        // or parse error falls to the catch below with result still false.
                        if (data.Contains("OK0") && dataArray.Count() > 5)
                        {
                            Lxy[0] = Double.Parse(dataArray[3]);//x
                            Lxy[1] = Double.Parse(dataArray[4]);//y
                            Lxy[2] = Double.Parse(dataArray[5]);//Y;

                            result = true;

                            msg = string.Format("CA2000A " + Tag + "读取色度坐标 L:{0} Lx:{1} Ly:{2}", Lxy[2], Lxy[0], Lxy[1]);
                            AddMsg(msg,2);
                        }
                        else
                        {
                            msg = string.Format("CA2000A " + Tag + " 读取错误信息{0}", data);
                            AddMsg(msg, ERROR);
                        }
                    }
                }
                else
                {
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);
                msg = "CA2000A " + Tag + string.Format("接收内容:{0}", data) + "\n" + ex.Message + "\n" + ex.StackTrace;
                AddMsg(msg, ERROR);
            }

            return result;
        }


        public override void setSBW(int SBWIndex)
        {
        }

        public override void SetSWBbyAngel(InstAngel instAngel)
        {
        }

        public override void Stop()
        {
            if (serPort != null)
            {
                serPort.Close();
                // The handler is detached after closing so that a later InitConnect and SetMode
                // attach it only once.
                serPort.DataReceived -= SerPort_DataReceived;
            }
            Connected = false;
            SetAppState(AppState.Stoped);
        }

        /// <summary>
        /// Reads up to 20 bytes at a time into a 200-byte buffer and stops at CRLF, after more than
        /// 180 bytes, or after 1000 passes of 5 ms. Each Read can block for the 2000 ms
        /// ReadTimeout. Any exception returns false, but only non-timeout exceptions are logged.
        /// The reply text is never checked, so any other outcome returns true.
        /// </summary>
        protected bool checkACK()
        {
            bool result = true;
            byte[] data = new byte[200];
            String ret = "";
            int alreadyReceiveLen = 0;
            int receiveLen = 0;
            int totalWaitTime = 0;
            try
            {
                while (totalWaitTime < 5000)
                {
                    // The offset is at most 180 when Read is called, so a 20-byte read ends within
                    // the 200-byte buffer.
                    receiveLen = serPort.Read(data, alreadyReceiveLen, 20);
                    alreadyReceiveLen += receiveLen;
                    if (alreadyReceiveLen > 180)
                    {
                        break;
                    }
                    ret = System.Text.Encoding.Default.GetString(data);
                    if (ret.Contains("\r\n"))
                    {
                        break;
                    }
                    totalWaitTime += 5;
                    Thread.Sleep(5);
                }
            }
            catch (Exception e)
            {
                if (!(e is TimeoutException))
                    LogStorage.Logs.Add(LogLevel.Error, Tag + "色度分析仪读出错误:" + e.ToString());
                return false;
            }
            return result;
        }

        void SerPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            EventReceive.Set();
        }

        /// <summary>
        /// Waits up to 5 s for DataReceived; if nothing arrives it returns "" and logs a timeout.
        /// </summary>
        string ReadAll()
        {
            string receivedData = "";
            int alreadyReceiveLen = 0;
            int receiveLen = 0;
            bool isNeedWait = true;
            try
            {
                if (EventReceive.WaitOne(5000))
                {
                    while (isNeedWait)
                    {
                        receiveLen = serPort.Read(byteReceives, alreadyReceiveLen, 20);
                        alreadyReceiveLen += receiveLen;
                        // This zero lets the split below cut off stale bytes from an earlier,
                        // longer reply. For example, after a 30-byte reply, a 12-byte reply ends
                        // at index 12.
                        byteReceives[alreadyReceiveLen] = 0;
                        // Stops with 20 bytes spare, so the next Read of up to 20 bytes and the
                        // terminator write stay inside the 2048-byte buffer. For example, at 2028
                        // bytes the loop ends without a CRLF.
                        if (alreadyReceiveLen >= byteReceives.Count() - 20)
                        {
                            break;
                        }
                        receivedData = System.Text.Encoding.ASCII.GetString(byteReceives);
                        receivedData = receivedData.Split(new char[1] { '\0' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        if (receivedData.Contains("\r\n"))
                        {
                            isNeedWait = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A timeout is not logged here, but isNeedWait stays true, so the check below logs
                // the partial text.
                if (!(e is TimeoutException))
                    LogStorage.Logs.Add(LogLevel.Error, Tag + "色度分析仪读出错误:" + e.ToString());
            }
            finally
            {
                // Reset in finally so the next call waits for fresh DataReceived events.
                EventReceive.Reset();
            }

            if (isNeedWait)
            {
                LogStorage.Logs.Add(LogLevel.Error, string.Format("色度分析仪读出超时：{0}", receivedData));
            }
            return receivedData;

        }

        public override void SetMode(InstMode _mode)
        {
            // The handler is detached while setup runs so that setup replies, which checkACK reads
            // directly, do not set EventReceive. There is a 100 ms pause before it is reattached.
            serPort.DataReceived -= SerPort_DataReceived;
            switch (_mode)
            {
                case InstMode.Mode_Color:
                    setInstMode_Color();
                    break;
                case InstMode.Mode_Waveform:
                    setInstMode_Waveform();
                    break;
            }
            // The mode is stored even if it matches neither case, in which case no commands are
            // sent.
            m_mode = _mode;

            System.Threading.Thread.Sleep(100);
            serPort.DataReceived += SerPort_DataReceived;

            OnPropertyChanged(nameof(Instmode));
        }

        /// <summary>
        /// Both sub-steps are empty, so choosing waveform mode sends nothing to the device.
        /// </summary>
        void setInstMode_Waveform()
        {
            //进图形模式
            change2WaveForm();

            //设置当前的图形模式
            changeWaveFormSetting();
        }

        //进入谱图模式
        void change2WaveForm()
        { }

        //谱图设置
        void changeWaveFormSetting()
        { }

        /// <summary>
        /// Enters remote mode and then sets the measurement condition, reading one reply after each
        /// command; the checkACK results are ignored.
        /// </summary>
        void setInstMode_Color()
        {
            //进入远端模式
            serPort.Write("RMTS,1\r\n");
            checkACK();

            //量测条件设定
            serPort.Write("MSWE,1\r\n");
            checkACK();
        }

        /// <summary>
        /// The try block is empty, so the method returns false and leaves waveForm unchanged.
        /// </summary>
        public override bool ReadWaveForm(int points, ref double[] waveForm)
        {
            bool result = false;
            try
            {

            }
            catch (System.Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, string.Format("  Error {0} {1}", ex.Message, ex.StackTrace));
            }
            return result;
        }
    }
}
