/*
 * Expands one WAVE_INC or WAVE_DEC slice into a staircase of chart points that ends at the slice
 * voltage. It advances the caller's AllTime counter, so the next slice continues where this one
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.DataVisualization.Charting;

namespace CommonLib.PatternFile
{
    public partial class PatternAnyWaveFile
    {
        /// <summary>
        /// 固定递增/递减切片的输出列表: LoopCount 步,每步持续 Time,最后一步为切片电压
        /// </summary>
        /// <param name="listWaveSlice"></param>
        /// <param name="startPos"></param>
        /// <param name="AllTime">相对零时间的</param>
        /// <param name="cycleCount">步数</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private List<DataPoint> GetChildStep(List<WaveSlice> listWaveSlice, int startPos, ref int AllTime, out int cycleCount)
        {
            WaveSlice waveSlice = listWaveSlice[startPos];
            List<DataPoint> dataPoints = new List<DataPoint>();
            float direction;
            switch (waveSlice.waveType)
            {
                case eWaveSliceType.WAVE_INC:
                    direction = 1;
                    break;
                case eWaveSliceType.WAVE_DEC:
                    direction = -1;
                    break;
                case eWaveSliceType.WAVE_COFF_INC:
                case eWaveSliceType.WAVE_COFF_DEC:
                    // Coefficient slices and unknown types throw before any point is added or
                    // AllTime changes.
                    throw (new Exception("比例上升下降尚未实现"));
                default:
                    throw (new Exception("切片类型未定义"));
            }
            cycleCount = (int)waveSlice.LoopCount;
            // The start sits LoopCount steps behind the target. For voltage 5, K_Step 0.5,
            // LoopCount 3 and WAVE_INC it is 3.5, and the steps give 4.0, 4.5 and 5.0.
            float startVoltage = waveSlice.voltage - direction * waveSlice.K_Step * cycleCount;
            // Step length is kept in whole Timebase units, and Math.Round sends halves to the even
            // neighbour.
            int time = (int)(Math.Round(waveSlice.Time * Timebase));
            for (int step = 1; step <= cycleCount; step++)
            {
                float voltage = startVoltage + direction * waveSlice.K_Step * step;
                // Each step adds a point at its start and one at its end with the same voltage,
                // which draws flat treads. A LoopCount of 0 returns an empty list and leaves
                // AllTime unchanged.
                dataPoints.Add(new DataPoint(AllTime / Timebase, voltage));
                AllTime = AllTime + time;
                dataPoints.Add(new DataPoint(AllTime / Timebase, voltage));
            }
            return dataPoints;
        }
    }
}
