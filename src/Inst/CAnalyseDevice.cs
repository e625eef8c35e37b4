/*
 * Defines the common base for colour-analyser devices. It declares the operations each device
 * implements (connect, stop, mode switch, colour and waveform reads) and holds shared state and
 * notifications. Connected and Instmode raise PropertyChanged for bound views, SetAppState raises
 * OnEventStageChange, and AddMsg forwards text to OnAddMsgEvent. CreateDevice builds a subclass
 * from its class name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommonLib.LOG;
using System.IO.Ports;

namespace CommonLib.Inst
{
    public abstract class CAnalyseDevice:IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Message levels passed to AddMsg and ShowMsg. AddMsg itself defaults to 2 when no level
        /// is given.
        /// </summary>
        public const int ERROR = 0;    //Error
        public const int WARNING = 1;  //Warning

        public String port = String.Empty;

        public string Tag = string.Empty;
        
        bool m_Connected = false;
        
        ////Stage manage  状态机的状态
        public enum AppState
        {
            Starting,
            Started,
            Stoping,
            Stoped,
            Error,
        }

        /// <summary>
        /// 设备
        /// </summary>
        public enum InstMode
        {
            Mode_Color,//设备模式什么模式
            Mode_Waveform//Waveform模式什么模式
            
        }

        /// <summary>
        /// 读取色坐标
        /// </summary>
        /// <param name="Lxy">返回L，x,y</param>
        /// <returns></returns>
        public abstract bool ReadLxy(ref double[] Lxy);

        public abstract bool ReadWaveForm(int points,ref double[] waveForm);
        //连接测量设备
        public abstract bool InitConnect();

        public abstract void setSBW(int SBWIndex);

        //Stop测量设备
        public abstract void Stop();

        /// <summary>
        /// 设置设备的模式 包括相机
        /// </summary>
        /// <param name="mode"></param>
        public abstract void SetMode(InstMode mode);
        


        public abstract void SetSWBbyAngel(InstAngel instAngel);


        //输出数据
        public delegate void ShowMsg(string msg, int msgLevel = WARNING);
        
        public event ShowMsg OnAddMsgEvent;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool Connected
        {
            get
            {
                return m_Connected;
            }
            protected set
            {
                //Connevted=false 自动抛出去属性发生变化
                m_Connected = value;
                this.OnPropertyChanged("Connected");
            }
        }

        //设备模式
        protected InstMode m_mode = InstMode.Mode_Color;

        /// <summary>
        /// Writing goes through the subclass's SetMode, which is responsible for updating m_mode
        /// and raising the change notification.
        /// </summary>
        public InstMode Instmode
        {
            get
            {
                return m_mode;
            }
            set
            {
                this.SetMode(value);
            }
        }



        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void AddMsg(string msg, int MsgLevel = 2)
        {
            if (OnAddMsgEvent != null)
                OnAddMsgEvent(msg, MsgLevel);
        }

        #region 状态管理
        /// <summary>
        /// Carries the state passed to SetAppState. The constructor always overwrites the field's
        /// initial Stoped value.
        /// </summary>
        public  class StateEventArgs : EventArgs
        {
            public AppState connectState = AppState.Stoped;
            public StateEventArgs(AppState stage)
            {
                connectState = stage;
            }
        }

        public event EventHandler<StateEventArgs> OnEventStageChange;
        /// <summary>
        /// Starts as Stoped; only SetAppState changes it.
        /// </summary>
        AppState appState = AppState.Stoped;
        /// <summary>
        /// Stores the state, sends a status message at the default level, then raises
        /// OnEventStageChange with the new state.
        /// </summary>
        protected void SetAppState(AppState state)
        {
            appState = state;
            string msg = "色度分析仪 " + this.Tag + "色度分析仪网络连接状态为" + appState.ToString() ;
            AddMsg(msg);
            var eve = new StateEventArgs(appState);
            
            //设置状态。又写入一个类型是StateEventArgs
            if (OnEventStageChange != null)
                OnEventStageChange(this,eve);
            //触发这个，告诉前端
        }
        #endregion 状态管理

        #region 关联页面
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The classes shown pass the property name explicitly; CallerMemberName fills it in only
        /// when the argument is omitted.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Resolves "CommonLib.Inst." plus the given name and passes PortName as the single
        /// constructor argument; for example, "CA410" with an int port uses CA410(int). An unknown
        /// name, a non-matching argument type or a constructor exception is logged and returns
        /// null. A type that is not a CAnalyseDevice also yields null.
        /// </summary>
        public static CAnalyseDevice CreateDevice(string DeviceType,object PortName)
        {
            CAnalyseDevice analyseDevice = null;
            try
            {
                Type type = Type.GetType("CommonLib.Inst." + DeviceType);
                var obj = Activator.CreateInstance(type, PortName);
                analyseDevice = obj as CAnalyseDevice;
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + ex.StackTrace);
            }
            return analyseDevice;
        }

        /// <summary>
        /// Empty, so disposing releases nothing; in CA410 the serial port is closed only through
        /// Stop.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
