/*
 * One step of a wave script: a voltage held for RunTime.
 */
namespace CommonLib.Common_PG
{
    /// <summary>
    /// 波形脚本的一步：电压与持续时间
    /// </summary>
    public class WaveScript
    {
        public float Voltage;
        public float RunTime;
    }
}
