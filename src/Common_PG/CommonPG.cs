using CommonLib.Inst;
using System.IO.Ports;
using System.Management;

namespace CommonLib.Common_PG
{
    /// <summary>
    ///  RGB颜色值，BALANCE校正的时候会用到这个颜色
    /// </summary>
    public enum BalanceColor
    {
        /// <summary>
        /// Values follow declaration order from 0, so inserting a member shifts the values of those
        /// after it.
        /// </summary>
        RED = 0,
        GREEN,
        BLUE,
        WHITE,
    }

    /// <summary>
    /// 综定 PG 设备
    /// </summary>
    public interface IPG
    {
        /// <summary>
        /// 连接GenPG
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="lport"></param>
        /// <returns></returns>
        bool PGPortOpen(string IP, int lport);

        /// <summary>
        /// 断开PG连接
        /// </summary>
        void PGPortClose();

        /// <summary>
        /// 解锁综定超流设备,Vision PG 专用
        /// </summary>
        /// <returns></returns>
        bool ResetOCP();

        /// <summary>
        /// 输出电压
        /// </summary>
        /// <returns></returns>
        bool Power_on();

        /// <summary>
        /// 关闭电压输出
        /// </summary>
        /// <returns></returns>
        bool Power_off();

        /// <summary>
        /// 图案变更
        /// </summary>
        /// <param name="PatternIndex"></param>
        /// <returns></returns>
        bool Pattern_select(uint PatternIndex);

        /// <summary>
        /// 设置屏现实的颜色
        /// </summary>
        /// <param name="Vred"></param>
        /// <param name="Vgreen"></param>
        /// <param name="Vblue"></param>
        /// <returns></returns>
        bool Set_RGB_V(float Vred, float Vgreen, float Vblue);

        /// <summary>
        /// 获取屏当前设置RGB的值
        /// </summary>
        /// <param name="Vred"></param>
        /// <param name="Vgreen"></param>
        /// <param name="VBlue"></param>
        /// <returns></returns>
        bool Get_RGB_V(ref float Vred, ref float Vgreen, ref float VBlue);

        /// <summary>
        /// 图案设置到下一个图案
        /// </summary>
        /// <returns></returns>
        bool Pattern_next();

        /// <summary>
        /// 图案设置到前一个图案
        /// </summary>
        /// <returns></returns>
        bool Pattern_pre();

        /// <summary>
        /// 向PG的内存上写入数据 该名称会在PC软件中显示
        /// </summary>
        /// <param name="RecipeName"></param>
        /// <returns></returns>
        bool WriteRecipeName(string RecipeName);

        /// <summary>
        /// 读取PG固件储存的数据名称
        /// </summary>
        /// <returns></returns>
        string ReadRecipeName();

        /// <summary>
        /// 保存图案表格到PG的记忆体上，图案保存不作调试使用 当使用V、V+ PG时候不能用此方式保存图案
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="strFullDir"></param>
        /// <returns></returns>
        bool SavePattern(System.Data.DataTable dt, string strFullDir);

        /// <summary>
        /// Returns one value per colour channel, in red, green, blue order as in Set_RGB_V.
        /// </summary>
        float[] GetCurrentRGB();

        float GetCurrent();

        string[] ReadPatternName();

        uint Get_pattern_num();

        uint GetCurrentPatternNo();

        /// <summary>
        /// Paired with WriteRecipeCRC32 to store and read back a checksum in the device memory.
        /// </summary>
        uint ReadRecipeCRC32();

        bool WriteRecipeCRC32(uint value);

        /// <summary>
        /// 综正设备本地缺省配置文件路径名
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        int DeviceGetLocalCfgFileName(out string filename);

        /// <summary>
        /// 显示综正设备的本地设置窗体
        /// </summary>
        void DeviceShowDlgConfig();

    }


    
    /// <summary>
    /// Layout for exchange with unmanaged code. Field order and types set the memory layout, so
    /// they must not be reordered.
    /// </summary>
    public struct PowerInfo_NewPG
    {
        public uint FPGA_Cnt;
        /// <summary>
        /// The marshaller expects exactly 24 elements; an array of any other length does not match
        /// the unmanaged layout.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 24, ArraySubType = System.Runtime.InteropServices.UnmanagedType.Struct)]
        public Vol_Cur[] vol_cur;
    };
}
