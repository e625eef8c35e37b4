/*
 * Copies one sheet row into a DataRow as formatted text, with formulas evaluated through the
 * supplied evaluator.
 */
using System;
using System.Data;
using NPOI.SS.UserModel;

namespace CommonLib.IO
{
    public static partial class ExcelFileHelper
    {
        /// <summary>
        /// 把Sheet的一行按列写入DataRow(文本),公式单元格取计算值;空行、空单元格留空,超出表列数的单元格不读
        /// </summary>
        static private void FillDataRowByRow(IRow row, IFormulaEvaluator evaluator, ref DataRow dataRow)
        {
            if (row == null)
            {
                return;
            }
            DataFormatter formatter = new DataFormatter();
            // LastCellNum is one past the last cell index, or -1 for a row with no cells, which
            // skips the loop. A five-cell row in a three-column table fills columns 0 to 2.
            int cellCount = Math.Min(row.LastCellNum, dataRow.Table.Columns.Count);
            for (int j = 0; j < cellCount; ++j)
            {
                ICell cell = row.GetCell(j);
                if (cell != null)
                {
                    dataRow[j] = formatter.FormatCellValue(cell, evaluator);
                }
            }
        }
    }
}
