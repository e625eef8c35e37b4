/*
 * Drives a colour analyser over a serial port using text commands that each end in a carriage
 * return. InitConnect opens the port and calls SetMode, which sends a long fixed command sequence
 * for colour or waveform measurement. Each command is followed by checkACK, which reads and
 * discards its reply. ReadLxy and ReadWaveForm read differently: they write a command and call
 * ReadAll, which waits for the DataReceived handler to signal EventReceive and then reads until
 * the port's 20 ms read timeout ends the reply. SetMode detaches that handler while it configures
 * the device, so configuration replies are consumed only by checkACK.
 */
using CommonLib.LOG;
using System;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;

namespace CommonLib.Inst
{
    /// <summary>
    /// Implements the abstract device operations for this analyser. The fast-mode flag is kept here
    /// so that it can be sent again whenever the colour configuration is rerun.
    /// </summary>
    public class CA410 : CAnalyseDevice
    {
        /// <summary>
        /// Created up front so that Stop and SetMode always have a port object, even before
        /// InitConnect runs. InitConnect replaces it with a freshly configured instance.
        /// </summary>
        SerialPort serPort = new SerialPort();
        bool m_IsFast410 = false;
        /// <summary>
        /// Manual-reset, so once DataReceived sets it the signal stays on until ReadLxy or
        /// ReadAll's finally block resets it.
        /// </summary>
        ManualResetEvent EventReceive = new ManualResetEvent(false);

        /// <summary>
        /// Setting the property stores the flag, sends the matching command if connected, and then
        /// raises PropertyChanged. Reading it never touches the device.
        /// </summary>
        public bool IsFast410
        {
            get { return m_IsFast410; }
            set
            {
                SetFastMode(value);
                OnPropertyChanged("IsFast410");
            }
        }

        /// <summary>
        /// The flag is stored even when disconnected. A value set before connecting is therefore
        /// applied later, when a connect or mode switch runs setInstMode_Color. Only two commands
        /// are used: FSC,1 when fast and FSC,3 otherwise, each followed by checkACK to consume the
        /// reply.
        /// </summary>
        void SetFastMode(bool bFast)
        {
            m_IsFast410 = bFast;
            if (Connected)
            {
                if (bFast)
                {
                    serPort.Write("FSC,1\r");
                    checkACK();
                }
                else
                {
                    serPort.Write("FSC,3\r");
                    checkACK();
                }
            }
        }
        int[] m_SBWS = null;
        /// <summary>
        /// Stores the array as given and raises PropertyChanged on every set.
        /// </summary>
        public int[] SBWS
        {
            get
            {
                return m_SBWS;
            }
            set
            {
                m_SBWS = value;
                OnPropertyChanged("SBWS");
            }
        }



        /// <summary>
        /// Builds the port name from the number alone, so 3 becomes "Com3". Nothing is opened until
        /// InitConnect.
        /// </summary>
        public CA410(int comPort)
        {
            port = "Com" + comPort;
        }


        //初始化 serialport
        public override bool InitConnect()
        {
            try
            {
                // Returns early when already connected, so a repeated call neither reopens the
                // port nor resends the mode sequence.
                if (Connected)
                    return Connected;
                serPort = new SerialPort();
                serPort.PortName = port;
                // The line settings (38400 baud, 7 data bits, even parity, two stop bits,
                // XON/XOFF) must match the instrument. The 20 ms ReadTimeout is what ends the read
                // loops in checkACK and ReadAll: they keep reading until a read finds no data and
                // throws TimeoutException.
                serPort.Parity = Parity.Even;
                serPort.StopBits = StopBits.Two;
                serPort.Handshake = Handshake.XOnXOff;
                serPort.BaudRate = 38400;
                serPort.DataBits = 7;
                serPort.ReadTimeout = 20;
                // NewLine affects only ReadLine and WriteLine. Every Write in this class appends
                // "\r" itself.
                serPort.NewLine = "\r";              
                serPort.Open();
                

                // Connected is set, raising PropertyChanged, before SetMode runs. If the mode
                // sequence then throws, the catch sets the Error state but the method still
                // returns true.
                Connected = serPort.IsOpen;
                if (!Connected)
                    return Connected;
                SetAppState(AppState.Started);

                // Sends the full command sequence for the current mode. In the default colour mode
                // this also reapplies the fast-mode flag.
                SetMode(Instmode);

                // Drops bytes still unread after configuration, so leftover configuration replies
                // are not read as part of the first measurement reply.
                serPort.DiscardInBuffer();

                // Logged only after the mode sequence finished without an exception.
                LogStorage.Logs.Add(LogLevel.Trace, this.Tag + "色度分析仪初始化完成");
            }
            catch (Exception ex)
            {
                // Any failure while opening or configuring ends up here. The state becomes Error,
                // the exception goes to the log and to message subscribers at ERROR level, and the
                // current Connected value is returned.
                SetAppState(AppState.Error);
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);
                string msg = "CA410 " + this.Tag + "\n" + ex.Message + "\n" + ex.StackTrace;
                this.AddMsg(msg, ERROR);
            }
            return Connected;
        }

        /// <summary>
        /// 读取色坐标
        /// </summary>
        /// <param name="Lxy">返回L，x,y</param>
        /// <returns></returns>
        public override bool ReadLxy(ref double[] Lxy)
        {
            string sMsg = string.Empty;
            bool bRead = false;
            string rete = string.Empty;
            try
            {
                // When not connected, nothing is sent and false is returned with Lxy left
                // unchanged.
                if (Connected)
                {
                    // Clearing the event before writing makes ReadAll wait for data arriving after
                    // this command, not for a signal left over from earlier traffic.
                    EventReceive.Reset();
                    serPort.Write("MES,1\r");
                    rete = ReadAll();
                    var arret = rete.Split(',');
                    // The reply must contain "OK0" and have at least six comma-separated fields.
                    // Fields 3, 4 and 5 go into Lxy[0], Lxy[1] and Lxy[2]. For example, a reply
                    // with six fields gives a count of 6 and passes the check. Lxy must already
                    // hold at least three elements; an index or parse error is caught below and
                    // reported with the raw reply.
                    if (rete.Contains("OK0") && arret.Count() > 5)
                    {
                        Lxy[0] = double.Parse(arret[3]);
                        Lxy[1] = double.Parse(arret[4]);
                        Lxy[2] = double.Parse(arret[5]);
                        bRead = true;
                        sMsg = string.Format("CA410 " + this.Tag + "读取色度坐标 L:{0} Lx:{1} Ly:{2}", Lxy[2], Lxy[0], Lxy[1]);
                        // Level 2 is AddMsg's default, distinct from ERROR (0) and WARNING (1).
                        AddMsg(sMsg, 2);
                    }
                    else
                    {
                        sMsg = string.Format("CA410 " + this.Tag + " 读取错误信息{0}", rete);
                        AddMsg(sMsg, ERROR);
                    }



                }
                else
                {
                   
                }
            }
            catch (Exception ex)
            {

                // Errors are logged and reported but not rethrown, so the caller sees only a false
                // return.
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);
                sMsg = "CA410 " + this.Tag + string.Format("接收内容:{0}", rete ) + "\n" + ex.Message + "\n" + ex.StackTrace ;
                AddMsg(sMsg, ERROR);
            }
            

            return bRead;
        }

        public override void setSBW(int SBWIndex)
        {
            
        }

        public override void SetSWBbyAngel(InstAngel instAngel)
        {
            
        }

        /// <summary>
        /// 断开设备连接，退出程序需要调用
        /// </summary>
        public override void Stop()
        {
            if (serPort != null)
            {
                serPort.Close();
                // Removing a newly created delegate works because delegate equality compares
                // target and method, so this detaches the handler that SetMode attached. Removing
                // a handler that is not attached does nothing.
                serPort.DataReceived -= new SerialDataReceivedEventHandler(SerPort_DataReceived);
            }
            // Both steps run even if the port was never opened: Connected raises PropertyChanged
            // and SetAppState raises the state event.
            Connected = false;
            SetAppState(AppState.Stoped);
        }

        /// <summary>
        /// Reads one reply after a configuration command into a local 200-byte buffer, up to 20
        /// bytes per Read. It stops when the decoded text contains "\r", when more than 180 bytes
        /// have arrived, or after 1000 passes of 5 ms sleep (totalTime counts only sleep time). A
        /// Read that finds no data within the 20 ms ReadTimeout throws TimeoutException, which
        /// returns false without logging. Any other exception is logged and also returns false.
        /// </summary>
        protected bool checkACK()
        {
            bool ret = true;
            byte[] buffer = new byte[200];
            string recMsg = "";
            int totalReceived = 0;  // 读取数据计数

            int oneReceived = 0;
            int totalTime = 0;
            try
            {
                while (totalTime < 5 * 1000)
                {
                    oneReceived = serPort.Read(buffer, totalReceived, 20);
                    totalReceived += oneReceived;

                    // Past 180 bytes the next 20-byte Read could exceed the 200-byte buffer, so
                    // the loop stops here.
                    if (totalReceived > 180)  // 读取超界退出
                    {
                        break;
                    }
                    // Decodes the whole 200-byte buffer, including unused zero bytes; these do not
                    // affect the "\r" search.
                    recMsg = Encoding.Default.GetString(buffer);
                    if (recMsg.Contains("\r"))
                        break;
                    totalTime += 5;
                    Thread.Sleep(5);
                }
            }

            catch (Exception ex)
            {
                if (!(ex is TimeoutException))
                    LogStorage.Logs.Add(LogLevel.Error, this.Tag + "色度分析仪读出错误:" + ex.ToString());
                return false;
            }
            return ret;
        }

        /// <summary>
        /// SerialPort raises this on a background thread. It only signals EventReceive, and ReadAll
        /// does the actual reading on the calling thread.
        /// </summary>
        void SerPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            EventReceive.Set();
        }

        /// <summary>
        /// Receive buffer shared by every ReadAll call. ReadAll writes a zero after the received
        /// bytes and trims zeros when decoding.
        /// </summary>
        byte[] byteReceives = new byte[2048];
        /// <summary>
        /// Returns one reply as ASCII text. It first waits up to 5 s for EventReceive; if nothing
        /// arrives, it logs a timeout and returns an empty string. Otherwise it reads chunks of up
        /// to 20 bytes until a Read hits the 20 ms ReadTimeout, which is the normal end of a reply.
        /// The catch then decodes the bytes received so far and clears loop. For example, chunks of
        /// 20, 20 and 7 bytes followed by a timeout return a 47-byte string.
        /// </summary>
        private string ReadAll()
        {
            string rete = "";
            int totalRecv = 0;  //已接受的字符
            int recv = 0;//此次接受的字符
            bool loop = true;
            try
            {
               

                if (EventReceive.WaitOne(5000))
                {
                    while (loop)
                    {
                        recv = serPort.Read(byteReceives, totalRecv, 20);
                        totalRecv += recv;
                        byteReceives[totalRecv] = 0;
                        // Breaks once more than 2028 bytes are held. In that case loop stays true,
                        // so the timeout message is logged and an empty string is returned.
                        if (totalRecv > (byteReceives.Count() - 20))
                            break;

                    }
                }

               
            }
            catch (Exception ex)
            {
                // A non-timeout exception is logged and leaves loop true, so the method still
                // returns an empty string and adds a timeout log entry.
                if (!(ex is TimeoutException))
                    LogStorage.Logs.Add(LogLevel.Error, this.Tag + "色度分析仪读出错误:" + ex.ToString());
                else
                {
                    rete = Encoding.ASCII.GetString(byteReceives, 0, totalRecv).Trim('\0');
                    loop = false;
                }
            }
            finally
            {
                // Resetting here means the next call waits for fresh data, whether or not this
                // read succeeded.
                EventReceive.Reset();
            }

            if (loop)
            {
                LogStorage.Logs.Add(LogLevel.Error, string.Format("色度分析仪读出超时：{0}", rete));
            }
            return rete;
        }


        /// <summary>
        /// Detaches the DataReceived handler while configuring, so the many replies consumed by
        /// checkACK do not set EventReceive. After a 100 ms pause the handler is reattached and
        /// "Instmode" is raised. Both mode branches write to the port, and SerialPort.Write throws
        /// if the port is closed.
        /// </summary>
        public override void SetMode(InstMode _mode)
        {
            serPort.DataReceived -= new SerialDataReceivedEventHandler(SerPort_DataReceived);
            switch (_mode)
            {
                case InstMode.Mode_Color:
                    setInstMode_Color();
                    break;
                case InstMode.Mode_Waveform:
                    setInstMode_Waveform();
                    break;
            }
            // m_mode changes only after the command sequence returns. If a write throws, the
            // stored mode keeps its old value.
            m_mode = _mode;
            Thread.Sleep(100);
            serPort.DataReceived += new SerialDataReceivedEventHandler(SerPort_DataReceived);
            this.OnPropertyChanged("Instmode");
        }

        /// <summary>
        /// Runs two sequences back to back. changeWaveFormSetting begins with the same commands as
        /// change2WaveForm and then adds the waveform-specific ones.
        /// </summary>
        private void setInstMode_Waveform()
        {
            change2WaveForm();

            changeWaveFormSetting();
        }

        /// <summary>
        /// Sends a fixed list of commands one at a time, each followed by checkACK. The sequence
        /// continues whatever checkACK returns, so a command with no reply costs about one 20 ms
        /// read timeout rather than stopping the switch. The order, including repeated commands, is
        /// sent exactly as written.
        /// </summary>
        private void change2WaveForm()
        {
            serPort.Write("COM,1\r");
            checkACK();
            serPort.Write("IDP\r");
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();
            serPort.Write("COM,0\r");
            checkACK();
            serPort.Write("COM,1\r");
            checkACK();
            serPort.Write("IDP\r");
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();
            serPort.Write("COM,2\r");
            checkACK();
            serPort.Write("IDP\r");
            checkACK();//INTIAL DEALING CONDITION PRIVETE (EASY MODE?)

            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("STR,18\r");//MEASURING APERTURE
            checkACK();
            serPort.Write("TMR\r");//REFRESH MEASUREMENT MODE
            checkACK();
            serPort.Write("CAL,0\r");//SHIEDLD CALIBRATION MODE
            checkACK();
            serPort.Write("UCS,0\r");//UV CUT SETTING 0=OFF
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();
            serPort.Write("FCR\r");
            checkACK();
            serPort.Write("STR,20\r");
            checkACK();
            serPort.Write("STR,0\r");
            checkACK();
            serPort.Write("STR,1\r");//LIGHT/AUTO
            checkACK();
            serPort.Write("STR,28\r");//SYNC SOURCE MODE
            checkACK();
            serPort.Write("STR,10\r");//SYNC SOURCE CYCLES PER SEC-INT
            checkACK();
            serPort.Write("STR,11\r");
            checkACK();
            serPort.Write("STR,3\r");
            checkACK();
            serPort.Write("STR,4\r");
            checkACK();
            serPort.Write("STR,5\r");
            checkACK();
            serPort.Write("STR,6\r");
            checkACK();
            serPort.Write("STR,7\r");
            checkACK();
            serPort.Write("STR,8\r");//DATA OUTPUT FORMAT
            checkACK();
            serPort.Write("MCH,00\r");//TWO MEASUREMENT CHAINELS
            checkACK();
            serPort.Write("STR,9\r");
            checkACK();
            serPort.Write("MCH, 2\r");
            checkACK();
            serPort.Write("STR,12\r");//slave countrol of the SOLDT-PD-V inverter
            checkACK();
            serPort.Write("STR,17\r");
            checkACK();
            serPort.Write("STR,19\r");//speciall digital source cotrol 1
            checkACK();
            serPort.Write("STR,21\r");
            checkACK();
            serPort.Write("STR,22\r");
            checkACK();
            serPort.Write("STR,29\r");//SYNC MODE FROM TRIGGER INPUTTERMINAL
            checkACK();
            serPort.Write("STR,30\r");//TWELVE VERTICAL SELECTOIN
            checkACK();
            serPort.Write("WCR,0\r");//CLEAR THE WAVE FORM MEND
            checkACK();
            serPort.Write("WCR,1\r");//CLEAR TEE WAVEFROM D FORM
            checkACK();
            serPort.Write("STR,24\r");
            checkACK();
            serPort.Write("STR,25\r");
            checkACK();
            serPort.Write("STR,26\r");//WAVEF FORM START WAVE
            checkACK();
            serPort.Write("STR,27\r");
            checkACK();

            serPort.Write("DPR,1\r");//DETAIL PARAMETER RESET
            checkACK();

            serPort.Write("STR,1,3\r");
            checkACK();
            serPort.Write("STR,1,4\r");//DATA OUTPUT INTENSITY
            checkACK();
            serPort.Write("STR,1,24\r");
            checkACK();

            serPort.Write("STR,1,25\r");//CIE 1931 XYZ COLORIMETRIC SYSTEM
            checkACK();
            serPort.Write("ACS,1,10.0,7\r");//AUTO EXPOSURE CHAINELE IRIAL?
            checkACK();
            serPort.Write("JCS,1,10.0,6\r");
            checkACK();
            serPort.Write("OPR,1\r");//OUTPUT RESET
            checkACK();
            serPort.Write("AID,1\r");//AUTO INTIAL DEALING
            checkACK();
            serPort.Write("STR,0\r");//EXTRAL OUTPUT FREQUENCY
            checkACK();
            serPort.Write("OPR,1\r");
            checkACK();
            serPort.Write("TDR,2,1,0\r");//DATA AT TRIGGER INPUT
            checkACK();
            serPort.Write("OPR,1\r");
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();

            // The calendar values are fixed in the string rather than taken from the clock, unlike
            // the ZRC command sent in colour mode.
            serPort.Write("CDS,2021,9,22\r");//CALENDAR SETTING
            checkACK();
            serPort.Write("STR,1,23\r");
            checkACK();
            serPort.Write("DMT,1,1\r");//decode uputut mode
            checkACK();
            serPort.Write("DPR,1\r");//detail parameter reset
            checkACK();
            serPort.Write("MDS,0\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("SNF,0\r");//Synchlonmous frequency
            checkACK();
            serPort.Write("IDO,1\r");
            checkACK();
            serPort.Write("IDP,1\r");
            checkACK();
            serPort.Write("STR,0\r");
            checkACK();
            serPort.Write("STR,20\r");
            checkACK();
            serPort.Write("FCR\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,1\r");
            checkACK();
            serPort.Write("MMS,2\r");//mode control only set
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,1,1\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("MDS,0\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("MMS,1\r");//sigle display
            checkACK();
            serPort.Write("IDO,1\r");
            checkACK();
            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("MDS,0\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("MMS,1\r");
            checkACK();
            serPort.Write("JCS,10.0,6\r");
            checkACK();
            serPort.Write("STR,1,23\r");
            checkACK();
            serPort.Write("STR,1,23\r");
            checkACK();

        }

        /// <summary>
        /// 切换到波形模式
        /// </summary>
        private void changeWaveFormSetting()
        {
            // Repeats change2WaveForm's sequence up to the two STR,1,23 commands, then continues
            // with the waveform commands that follow.
            serPort.Write("COM,1\r");
            checkACK();
            serPort.Write("IDP\r");
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();
            serPort.Write("COM,0\r");
            checkACK();
            serPort.Write("COM,1\r");
            checkACK();
            serPort.Write("IDP\r");
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();
            serPort.Write("COM,2\r");
            checkACK();
            serPort.Write("IDP\r");
            checkACK();//INTIAL DEALING CONDITION PRIVETE (EASY MODE?)

            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("STR,18\r");//MEASURING APERTURE
            checkACK();
            serPort.Write("TMR\r");//REFRESH MEASUREMENT MODE
            checkACK();
            serPort.Write("CAL,0\r");//SHIEDLD CALIBRATION MODE
            checkACK();
            serPort.Write("UCS,0\r");//UV CUT SETTING 0=OFF
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();
            serPort.Write("FCR\r");
            checkACK();
            serPort.Write("STR,20\r");
            checkACK();
            serPort.Write("STR,0\r");
            checkACK();
            serPort.Write("STR,1\r");//LIGHT/AUTO
            checkACK();
            serPort.Write("STR,28\r");//SYNC SOURCE MODE
            checkACK();
            serPort.Write("STR,10\r");//SYNC SOURCE CYCLES PER SEC-INT
            checkACK();
            serPort.Write("STR,11\r");
            checkACK();
            serPort.Write("STR,3\r");
            checkACK();
            serPort.Write("STR,4\r");
            checkACK();
            serPort.Write("STR,5\r");
            checkACK();
            serPort.Write("STR,6\r");
            checkACK();
            serPort.Write("STR,7\r");
            checkACK();
            serPort.Write("STR,8\r");//DATA OUTPUT FORMAT
            checkACK();
            serPort.Write("MCH,00\r");//TWO MEASUREMENT CHAINELS
            checkACK();
            serPort.Write("STR,9\r");
            checkACK();
            serPort.Write("MCH, 2\r");
            checkACK();
            serPort.Write("STR,12\r");//slave countrol of the SOLDT-PD-V inverter
            checkACK();
            serPort.Write("STR,17\r");
            checkACK();
            serPort.Write("STR,19\r");//speciall digital source cotrol 1
            checkACK();
            serPort.Write("STR,21\r");
            checkACK();
            serPort.Write("STR,22\r");
            checkACK();
            serPort.Write("STR,29\r");//SYNC MODE FROM TRIGGER INPUTTERMINAL
            checkACK();
            serPort.Write("STR,30\r");//TWELVE VERTICAL SELECTOIN
            checkACK();
            serPort.Write("WCR,0\r");//CLEAR THE WAVE FORM MEND
            checkACK();
            serPort.Write("WCR,1\r");//CLEAR TEE WAVEFROM D FORM
            checkACK();
            serPort.Write("STR,24\r");
            checkACK();
            serPort.Write("STR,25\r");
            checkACK();
            serPort.Write("STR,26\r");//WAVEF FORM START WAVE
            checkACK();
            serPort.Write("STR,27\r");
            checkACK();

            serPort.Write("DPR,1\r");//DETAIL PARAMETER RESET
            checkACK();

            serPort.Write("STR,1,3\r");
            checkACK();
            serPort.Write("STR,1,4\r");//DATA OUTPUT INTENSITY
            checkACK();
            serPort.Write("STR,1,24\r");
            checkACK();

            serPort.Write("STR,1,25\r");//CIE 1931 XYZ COLORIMETRIC SYSTEM
            checkACK();
            serPort.Write("ACS,1,10.0,7\r");//AUTO EXPOSURE CHAINELE IRIAL?
            checkACK();
            serPort.Write("JCS,1,10.0,6\r");
            checkACK();
            serPort.Write("OPR,1\r");//OUTPUT RESET
            checkACK();
            serPort.Write("AID,1\r");//AUTO INTIAL DEALING
            checkACK();
            serPort.Write("STR,0\r");//EXTRAL OUTPUT FREQUENCY
            checkACK();
            serPort.Write("OPR,1\r");
            checkACK();
            serPort.Write("TDR,2,1,0\r");//DATA AT TRIGGER INPUT
            checkACK();
            serPort.Write("OPR,1\r");
            checkACK();
            serPort.Write("IDO,1\r");//INTIAL DEALING CONDITION OUTPUT
            checkACK();

             serPort.Write("CDS,2021,9,22\r");//CALENDAR SETTING
            checkACK();
            serPort.Write("STR,1,23\r");
            checkACK();
            serPort.Write("DMT,1,1\r");//decode uputut mode
            checkACK();
            serPort.Write("DPR,1\r");//detail parameter reset
            checkACK();
            serPort.Write("MDS,0\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("SNF,0\r");//Synchlonmous frequency
            checkACK();
            serPort.Write("IDO,1\r");
            checkACK();
            serPort.Write("IDP,1\r");
            checkACK();
            serPort.Write("STR,0\r");
            checkACK();
            serPort.Write("STR,20\r");
            checkACK();
            serPort.Write("FCR\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,1\r");
            checkACK();
            serPort.Write("MMS,2\r");//mode control only set
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,1,1\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("MDS,0\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("MMS,1\r");//sigle display
            checkACK();
            serPort.Write("IDO,1\r");
            checkACK();
            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("MDS,0\r");
            checkACK();
            serPort.Write("FCS,0,1\r");
            checkACK();
            serPort.Write("MMS,1\r");
            checkACK();
            serPort.Write("JCS,10.0,6\r");
            checkACK();

            serPort.Write("STR,1,23\r");
            checkACK();
            serPort.Write("STR,1,23\r");
            checkACK();

            //wavefrom
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,0\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("SCS,0,4,10.00\r");
            checkACK();
            // Sends the same command SetFastMode uses for fast mode, but does not change
            // m_IsFast410.
            serPort.Write("FSC,1\r");
            checkACK();


            serPort.Write("MTS,1,1\r");
            checkACK();
            serPort.Write("MCH, 0\r");
            checkACK();
            serPort.Write("LUS,1\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,1\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("IDO,1\r");
            checkACK();
            serPort.Write("STR,0\r");
            checkACK();
            serPort.Write("STR,20\r");
            checkACK();
            serPort.Write("FCR\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,0\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,1,0\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,0,0\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,1\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MDS,6\r");
            checkACK();
            serPort.Write("FCS,2,0\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            serPort.Write("MMS,2\r");
            checkACK();
            // This block uses WCS,0,0,11,1,1, while ReadWaveForm sends WCS,0,0,13,1,1 before each
            // measurement.
            serPort.Write("WCS,0,0,11,1,1\r");
            checkACK();
            serPort.Write("FCS,2,0\r");
            checkACK();
            serPort.Write("WCS,0,0,11,1,1\r");
            checkACK();
            serPort.Write("FCS,2,0\r");
            checkACK();
            serPort.Write("IDO,1\r");
            checkACK();
            serPort.Write("RPR\r");
            checkACK();
            serPort.Write("RPR\r");
            checkACK();
        }

        /// <summary>
        /// 切换到测色模式
        /// </summary>
        private void setInstMode_Color()
        {
            // Uses the same write-then-checkACK pattern as the waveform sequences, kept as an
            // array. Each entry gets "\r" appended and is sent in array order.
            string[] colorCommands = new string[]
            {
                "COM,1", "IDP", "IDO,1", "COM,0", "COM,1", "IDP", "IDO,1", "COM,2", "IDP",
                "RPR", "STR,18", "CAL,0", "UCS,0", "IDO,1", "FCR",
                "STR,0", "STR,1", "STR,28", "STR,10", "STR,11",
                "STR,3", "STR,4", "STR,5", "STR,6", "STR,7", "STR,8",
                "MCH,00", "STR,9", "MCH, 0",
                "STR,12", "STR,17", "STR,19", "STR,21", "STR,22", "STR,29", "STR,30",
                "STR,24", "STR,25", "STR,26", "STR,27",
                "DPR,1", "STR,1,3", "STR,1,4", "STR,1,24", "STR,1,25",
                "ACS,1,1.0,10", "JCS,1,1.0,10", "OPR,1", "AID,1", "IDO,1",
                "CDS,2020,3,6", "STR,1,23", "DPR,1", "MDS,0", "FCS,0,1", "RPR",
                "SNF,0", "IDO,1", "IDP,1", "STR,0", "STR,20", "FCR",
                "MDS,6", "FCS,2,0", "MMS,2",
                "MDS,6", "FCS,1,0", "MMS,2",
                "MDS,6", "FCS,0,0", "MMS,2",
                "MDS,0", "FCS,0,1", "MMS,1",
                "IDO,1", "RPR,1",
                "MDS,0", "FCS,0,1", "MMS,1",
                "ACS,1.0,10", "STR,1,23", "STR,1,23"
            };
            foreach (string command in colorCommands)
            {
                serPort.Write(command + "\r");
                checkACK();
            }

            //同步设备时钟
            DateTime now = DateTime.Now;
            // Sets the device clock from local time with unpadded fields, so 9:05:07 is sent as
            // 9,5,7 in the hour, minute and second positions.
            string zrc = string.Format("ZRC,1,{0},{1},{2},{3},{4},{5}\r", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            serPort.Write(zrc);
            checkACK();
            serPort.Write("STR,1,23\r");
            checkACK();

            // Reapplies the stored fast-mode flag; this is why SetFastMode keeps the value while
            // disconnected. During InitConnect, Connected is already true at this point, so the
            // command is actually sent.
            SetFastMode(IsFast410);
            serPort.Write("SCS,0\r");
            checkACK();
        }

        /// <summary>
        /// Reads a waveform in 64-value blocks. points is rounded down to a multiple of 64, and
        /// waveForm is replaced by a new array of that length rather than filled in place. Setup
        /// commands and a MES,1 measurement are sent first, and their replies are read and
        /// discarded. Then WDR,1,n is sent for n from 0 to subTimes: block 0's reply is skipped,
        /// and blocks 1 to subTimes fill the array.
        /// </summary>
        public override bool ReadWaveForm(int points, ref double[] waveForm)
        {
            int pointsPerBlock = 64;
            bool bread = false;
            string rete = string.Empty;
            int subTimes = 0;
            int iCountRead = 0;
            int iIndex = 0;
            string[] ArrStr = null;
            try
            {
                serPort.Write("WCS,0,0,13,1,1\r");

                rete = ReadAll();

                serPort.Write("FCS,2,0\r");
                rete = ReadAll();

                serPort.Write("WCS,0,0,13,1,1\r");

                rete = ReadAll();

                serPort.Write("FCS,2,0\r");

                rete = ReadAll();

                serPort.Write("STR,1,23\r");
                rete = ReadAll();
                serPort.Write("STR,1,23\r");
                rete = ReadAll();

                serPort.Write("MES,1\r");
                rete = ReadAll();

                // For points = 200, subTimes is 3 and waveForm has 192 entries. Four WDR requests
                // are sent, and blocks 1, 2 and 3 supply up to 64 values each. With points below
                // 64 the array is empty and only the skipped block 0 is requested.
                subTimes = points / pointsPerBlock;
                waveForm = new double[subTimes * pointsPerBlock];
                int iWaveCount = 0;
                iCountRead = 0;
                while (iCountRead < subTimes + 1)
                {
                    string wdr = string.Format("WDR,1,{0}\r", iCountRead);
                    serPort.Write(wdr);
                    rete = ReadAll();
                    // Strips the reply prefix so that the remaining comma-separated fields are the
                    // values.
                    rete = rete.Replace("OK00,P1,", "");
                    if (iCountRead == 0)
                    {

                    }
                    else
                    {
                        ArrStr = rete.Split(',');
                        int totalCount = ArrStr.Count();
                        // Capping at 64 keeps each block within its slot, so the copies never run
                        // past subTimes * 64 values.
                        if (totalCount > pointsPerBlock)
                            totalCount = pointsPerBlock;
                        var arrdata = new double[totalCount];

                        for (iIndex = 0; iIndex < totalCount; iIndex++)
                        {
                            arrdata[iIndex] = Convert.ToDouble(ArrStr[iIndex]);
                        }
                        Array.Copy(arrdata, 0, waveForm, iWaveCount, totalCount);
                        // The position advances by the number of values actually parsed. A short
                        // block therefore leaves zeros at the end of waveForm rather than gaps in
                        // the middle.
                        iWaveCount += totalCount;
                    }
                    iCountRead++;
                }
                // Reached only when every block parsed without an exception; the two IDO commands
                // are sent afterwards.
                bread = true;

                serPort.Write("IDO,1,1\r");
                rete = ReadAll();
                
                serPort.Write("IDO,1\r");
                rete = ReadAll();

            }
            catch (Exception ex)
            {
                // On a parse failure, iIndex still points at the field that failed, so the log
                // shows the offending text. For other failures it may show an unrelated field or
                // nothing.
                string badValue = (ArrStr != null && iIndex < ArrStr.Length) ? ArrStr[iIndex] : string.Empty;
                LogStorage.Logs.Add(LogLevel.Error, string.Format("{0} Error {1} {2}", badValue, ex.Message, ex.StackTrace));
            }

            return bread;
        }
    }

}
