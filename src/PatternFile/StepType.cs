using CommonLib.IO;

namespace CommonLib.PatternFile
{
    internal enum StepType
    {
        /// <summary>
        /// FixStep changes the voltage by a fixed step each time.
        /// </summary>
        FixStep = 0,    //固定调压步长
        /// <summary>
        /// CoFFStep sets each step to a coefficient times the current error.
        /// </summary>
        CoFFStep = 1,//根据系数乘以Error 值
    }
}
