/*
 * Drives an instrument over a serial port with text commands. InitConnect opens the port, sends
 * fixed sensor settings, applies the stored SBW mode and reads it back, stopping if the two
 * differ. ReadLxy sends a measure command and collects the reply through ReadAll. ReadAll waits on
 * EventReceive, which the DataReceived handler sets, then reads until an end marker, a byte cap or
 * a timeout. The SBW mode is kept in m_sbw while disconnected and sent to the device while
 * connected.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using CommonLib.LOG;

namespace CommonLib.Inst
{
    public class Hyperion : CAnalyseDevice

    {
        /// <summary>
        /// The stored mode: the setter keeps it even while disconnected, and InitConnect sends it
        /// on connect.
        /// </summary>
        private SBW m_sbw = SBW.user1;
        public SBW sbw
        {
            // While connected, the getter queries the device, which writes to the port and blocks
            // on ReadLine.
            get { return Connected ? getSBW() : m_sbw; }
            set
            {
                if (Connected)
                { setSBW( value); }
                m_sbw = value;
            }

        }

        /// <summary>
        /// Starts unsignaled. SerPort_DataReceived sets it, and it is reset before each command and
        /// after each read in ReadAll.
        /// </summary>
        private ManualResetEvent EventReceive = new ManualResetEvent(false);
        /// <summary>
        /// Member order fixes the int values used by setSBW(int): off is 0, factory 1, user1 2, up
        /// to user30 at 31. Member names are sent as they are in commands.
        /// </summary>
        public enum SBW
        {
            off,
            factory,
            user1,
            user2,
            user3,
            user4,
            user5,
            user6,
            user7,
            user8,
            user9,
            user10,
            user11,
            user12,
            user13,
            user14,
            user15,
            user16,
            user17,
            user18,
            user19,
            user20,
            user21,
            user22,
            user23,
            user24,
            user25,
            user26,
            user27,
            user28,
            user29,
            user30
        }

        private SerialPort serPort = null;


        public Hyperion(int comPort)
        {
            port = "Com" + comPort;
        }


        public override bool InitConnect()
        {
            serPort = new SerialPort();
            try
            {
                serPort.PortName = port;
                serPort.Parity = Parity.None;
                serPort.StopBits = StopBits.One;
                serPort.Handshake = Handshake.None;
                serPort.BaudRate = 115200;
                serPort.DataBits = 8;
                // ReadLine in getSBW and Read in ReadAll give up after 2000 ms with
                // TimeoutException.
                serPort.ReadTimeout = 2000;
               
                serPort.Open();
                // Connected becomes true here, so the property assignment below sends the mode
                // instead of only storing it.
                Connected = serPort.IsOpen;
                SetAppState(AppState.Started);
                // Each setting command is followed by a 100 ms pause before the next write.
                serPort.Write(":sens:autorange 1 \n");
                Thread.Sleep(100);
                serPort.Write(":sens:aver 1 \n");
                Thread.Sleep(100);
                serPort.Write(":sens:int 16666 \n");
                Thread.Sleep(100);
                serPort.Write(":sens:gain 1 \n");
                Thread.Sleep(100);
                // Assigning through the property sends m_sbw to the device, because Connected is
                // already true.
                sbw = m_sbw;
                SBW currSBW = getSBW();
                // The handler is attached only after the synchronous readback, so that reply does
                // not set EventReceive.
                serPort.DataReceived += SerPort_DataReceived;
                // A mismatch stops the port, so the method returns false. This includes a failed
                // readback, which reports factory, when the stored mode is not factory.
                if (currSBW != m_sbw)
                {
                    LogStorage.Logs.Add(LogLevel.Warning, "Hyperion " + Tag + " " + m_sbw.ToString() + "设置 模式错误!");
                    Stop(); 
                } 
            }
            catch(Exception ex)
            {
                SetAppState(AppState.Error);
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);
                string msg = "Hyperion " + Tag + "\n" + ex.Message + "\n" + ex.StackTrace;
                AddMsg(msg, ERROR);
            }
            
            // Returns Connected as last set, so an exception thrown after the port opened leaves
            // it true.
            return Connected;

        }


        /// <summary>
        /// Falls back to factory if the read times out or throws, or if the reply does not parse.
        /// </summary>
        private SBW getSBW()
        {
            string tmp = string.Empty;
            SBW sbw = SBW.factory;
            try
            {
               
                    
                serPort.Write(":sens:sbw? \n");
                Thread.Sleep(10);
                tmp = serPort.ReadLine();
                Thread.Sleep(10);
                // The trimmed reply must match a member name exactly, case included, because of
                // the default TryParse overload. A failed parse keeps factory.
                SBW parsed;
                if (Enum.TryParse<SBW>(tmp.Trim(), out parsed)) sbw = parsed;
            
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Warning, ex.Message + ex.StackTrace);

            }
            return sbw;
        }


        public override void setSBW( int SBWIndex)
        {
            // Example: 2 casts to user1 and sends ":sens:sbw user1 \n". An int outside 0..31
            // becomes an unnamed value that is sent as its number.
            SBW sbw = (SBW)SBWIndex;
            setSBW(sbw);
        }

        private void setSBW(SBW value)
        {
            string tmp = value.ToString();
            string sendstr = string.Format(":sens:sbw {0} \n", value.ToString());
            // Calls made while disconnected send nothing, and only the property setter stores the
            // value.
            if(serPort!=null && Connected)
            { 
            serPort.Write(sendstr);
                
                Thread.Sleep(100);
                string msg = string.Format("Hyperion " + Tag + "设置SBW模式  {0} ", tmp);
                AddMsg(msg, 2);
            }
        }

        /// <summary>
        /// Can be called when no port was ever opened, and Connected is cleared either way.
        /// </summary>
        public override void Stop()
        {
            if(serPort != null)
            {
                serPort.Close();
                serPort.DataReceived -= SerPort_DataReceived;
            }
           
            Connected = false;
            SetAppState(AppState.Stoped);
        }

        public override bool ReadLxy(ref double[] Lxy)
        {
            string tmp = string.Empty;
            bool bResult = false;
            try
            {
                if (Connected)
                {
                    string sendstr = ":meas:yxy\n";

                    // Reset before writing, so a signal from earlier data cannot end the wait in
                    // ReadAll before this reply arrives.
                    EventReceive.Reset();
                    serPort.Write(sendstr);
                    string reply = ReadAll();

                    string[] strArr = reply.Split(',');
                    // The reply needs more than three comma fields, and Lxy at least three slots.
                    // Example: "120.5,0.31,0.33,0,0" gives Lxy = {0.31, 0.33, 120.5}, with field 0
                    // stored last. A failed current-culture conversion is logged and returns
                    // false, and any entries written before it stay changed.
                    if (strArr.Count() > 3)
                    {

                        Lxy[0] = Convert.ToDouble(strArr[1]);
                        Lxy[1] = Convert.ToDouble(strArr[2]);
                        Lxy[2] = Convert.ToDouble(strArr[0]);

                        bResult = true;
                        tmp = string.Format("Hyperion " + Tag + "读取色度坐标 L:{0} Lx:{1} Ly:{2}", Lxy[2], Lxy[0], Lxy[1]);
                        AddMsg(tmp, 2);
                    }
                }
                else
                {

                }
                  
                
              
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);

                tmp = "Hyperion " + Tag + "\n" + ex.Message + "\n" + ex.StackTrace;
                AddMsg(tmp, ERROR);
            }
            return bResult;
        }

        /// <summary>
        /// Hyperion 只有色度模式：只记下模式
        /// </summary>
        public override void SetMode(InstMode mode)
        {
            m_mode = mode;
            OnPropertyChanged(nameof(Instmode));
        }

        /// <summary>
        /// No waveform reading: always returns false and leaves waveForm untouched.
        /// </summary>
        public override bool ReadWaveForm(int points, ref double[] waveForm)
        {
            return false;
        }

        public override void SetSWBbyAngel(InstAngel instAngel)
        {
        }

        /// <summary>
        /// Runs on the serial port's event thread and only signals, leaving the reading to ReadAll.
        /// </summary>
        void SerPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            EventReceive.Set();
        }

         public string ReadAll()
        {
            Byte[] data = new Byte[200];
            String output = "";
            int bytesRead = 0;
            int readBytes = 0;
            bool waitExit = true;
            try
            {

                // Wait for the DataReceived event to be signaled to indicate that data is received.
                // Then read the data.
                if (EventReceive.WaitOne(5000))
                {
                    // Each pass decodes the whole buffer and trims NULs. Example: after reads of
                    // 30 and then 40 bytes, bytesRead is 70 and the next request is min(50, 130) =
                    // 50.
                    while (waitExit)
                    {
                        // Each call asks for up to 50 bytes at offset bytesRead, and never past the
                        // end of the 200-byte buffer.
                        readBytes = serPort.Read(data, bytesRead, Math.Min(50, data.Length - bytesRead));
                        bytesRead += readBytes;
                        // Past 180 bytes the loop stops before decoding, so output keeps the text
                        // from the previous pass.
                        if (bytesRead > data.Count() - 20)
                        {
                            break;
                        }
                        output = System.Text.Encoding.Default.GetString(data);
                        output = output.Trim('\0');
                        // The text ",0,0" ends the read as the end of the reply.
                        if (output.Contains(",0,0"))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    LogStorage.Logs.Add(LogLevel.Error, "色度分析仪读出超时");
                }
            }
            catch (Exception ex)
            {

                // A read timeout is not logged, and output keeps what was decoded before it.
                if (!(ex is TimeoutException))
                    LogStorage.Logs.Add(LogLevel.Error, Tag + "色度分析仪读出错误:" + ex.ToString());

            }
            finally
            {
                // Reset the wait signal.
                EventReceive.Reset();
            }

            return output;
        }
    }
}
