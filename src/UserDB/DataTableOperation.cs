/*
 * Static helpers for DataTable and DataSet work behind a DataGridView: moving the selection,
 * moving or deleting bound rows, renumbering, change tracking, empty-table checks and duplicate
 * prompts. The row moves cast the grid's DataSource to a DataTable and use the grid row index
 * directly as the table row index, so they expect a grid that shows the table's rows in table
 * order. Change tracking goes through GetChanges and AcceptChanges, so the clearing helpers also
 * reset the state that DataTableIsModify and DatasetIsModify read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommonLib.IO;
using CommonLib.LOG;
using System.Windows.Forms;
using System.IO;

namespace CommonLib.UserDB
{
    public class DataTableOperation
    {
      
        public static void ClearDataset(DataSet ds)
        {
            // Calling AcceptChanges right after Clear leaves each table with no pending changes,
            // so DatasetIsModify reports false afterwards.
            foreach (DataTable  table in ds.Tables)
            {
                table.Rows.Clear();
                table.AcceptChanges();
            }
        }
        public static int DataViewScrollRowDown(DataGridView dView)
        {

            // With no current row the move starts from row 0, so the first call selects row 1. At
            // the last row nothing changes and -1 is returned.
            int nRowNum = (dView.CurrentRow != null) ? dView.CurrentRow.Index : 0;
            if (nRowNum >= dView.Rows.Count - 1) return -1;
            nRowNum++;
            dView.ClearSelection();
            
            dView.Rows[nRowNum].Selected = true;
            // Setting CurrentCell also moves the grid's current row, which is what the next call
            // reads.
            dView.CurrentCell = dView.Rows[nRowNum].Cells[0];
            return nRowNum;
            
        }
        public static int DataViewScrollRowUp(DataGridView dView)
        {

            // Mirror of the downward move: -1 at the first row, or when no row is current.
            int nRowNum = dView.CurrentRow != null ? dView.CurrentRow.Index : 0;
            if (nRowNum <= 0) return -1;
            nRowNum--;
            dView.ClearSelection();
            dView.Rows[nRowNum].Selected = true;
            dView.CurrentCell = dView.Rows[nRowNum].Cells[0];
            return nRowNum;

        }
        public static int DataRowUp(System.Windows.Forms.DataGridView dView)
        {
            DataTable  dt = (DataTable)dView.DataSource;
            int nRowNum = dView.CurrentRow != null ? dView.CurrentRow.Index : 0;
            if (nRowNum <= 0) return -1;

            System.Data.DataRow dr = dt.NewRow();
            // Example: moving row 3 up inserts its copy at 2, which pushes the original to 4, and
            // removing index 4 leaves the copy at 2. The ItemArray is cloned so the new row gets
            // its own value array.
            dr.ItemArray = (object[])dt.Rows[nRowNum].ItemArray.Clone();
            dt.Rows.InsertAt(dr, nRowNum - 1);
            dt.Rows.RemoveAt(nRowNum + 1);

            dView.ClearSelection();
            dView.Rows[nRowNum - 1].Selected = true;
            dView.CurrentCell = dView.Rows[nRowNum - 1].Cells[0];
            return nRowNum - 1;

        }

        public static void DeleteSelectDataRow(DataGridView dView)
        {
            try
            {

                System.Data.DataTable dt = dView.DataSource as System.Data.DataTable;
                if (dView.SelectedRows != null)
                    foreach (DataGridViewRow item in dView.SelectedRows)
                    {
                        // The grid's order may differ from the table's, and the new-row
                        // placeholder has no row.
                        DataRowView view = item.DataBoundItem as DataRowView;
                        if (view != null)
                            dt.Rows.Remove(view.Row);
                    }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller is not told when a removal
                // fails.
                LogStorage.Logs.Add(LogLevel.Error, ex.ToString()); 
            }
        }
        public static int DataRowDown(System.Windows.Forms.DataGridView dView)
        {
            System.Data.DataTable dt = (System.Data.DataTable)dView.DataSource;
            int nRowNum = dView.CurrentRow != null ? dView.CurrentRow.Index : 0;
            if (nRowNum >= dView.Rows.Count - 1) return -1;
          

            System.Data.DataRow dr = dt.NewRow();
            dr.ItemArray = (object[])dt.Rows[nRowNum].ItemArray.Clone();

            
            // Example: moving row 1 down inserts the copy at 3. Removing index 1 then shifts the
            // copy to 2, one below where it started, and 2 is returned.
            dt.Rows.InsertAt(dr, nRowNum + 2);
            dt.Rows.RemoveAt(nRowNum);

            dView.ClearSelection();
            dView.Rows[nRowNum + 1].Selected = true;
            dView.CurrentCell = dView.Rows[nRowNum + 1].Cells[0];

            return nRowNum + 1;
        }

        /// <summary>
        /// Writes 1, 2, 3 and so on into RowName in table order, overwriting any values already
        /// there. A table without that column is left unchanged.
        /// </summary>
        public static void DataTableSortIndex(System.Data.DataTable dt, string RowName = "No.")
        {
            if (dt.Columns.Contains(RowName))
            {
                int end = dt.Rows.Count;
                for (int i = 0; i < end; i++)
                {
                    dt.Rows[i][RowName] = i + 1;
                }
            }
        }
        public static void DataTableSortIndex(System.Windows.Forms.DataGridView dview, string RowName = "No.")
        {

            // The grid's DataSource must be a DataTable for this cast to succeed.
            System.Data.DataTable dt = (System.Data.DataTable)dview.DataSource;
            DataTableSortIndex(dt, RowName);
        }
        
        public static bool DataTableIsModify(DataTable dt)
        {
            // GetChanges returns null when no row has been added, modified or deleted since the
            // last AcceptChanges.
            return dt.GetChanges() != null;
        }
        //将DataTable对象转为一个XML字符串
        public string DataTable2Xml(System.Data.DataTable dt)
        {
            // Unlike the other helpers, this is an instance method. A table that had no DataSet
            // stays in the one created here afterwards, and when dt already belongs to a DataSet,
            // WriteXml writes every table of that DataSet, not only dt.
            StringWriter stringwriter = new StringWriter();
            System.Data.DataSet ds = dt.DataSet;
            if (ds == null) //如果DataTable未加到某个DataSet中,需转为DataSet,否则WriteXml会出错
            {
                ds = new DataSet();
                ds.Tables.Add(dt);
            }
            ds.WriteXml(stringwriter);
            string strinXml = stringwriter.ToString();
            stringwriter.Close();
            return strinXml;
            
        }

        public static void ClearDatasetModifyFlag(System.Data.DataSet ds)
        {
            foreach (DataTable  Table in ds.Tables)
            {
                ClearDataTableModifyFlag(Table);
            }
        }
        public static void ClearDataTableModifyFlag(DataTable dt)
        {
            try
            {
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                // The message is shown and the exception is rethrown, so callers still see the
                // failure.
                MessageBox.Show(ex.Message);
                throw;
            }
        }
        public static void DeleteRow(DataTable dt, string SQL)
        {
            // The argument is a DataTable.Select filter expression, not SQL sent to a database.
            // Select returns a separate array, so removing its rows inside the loop is allowed.
            DataRow[] dr = dt.Select(SQL);
            foreach (DataRow item in dr)
            {
                dt.Rows.Remove(item);
            }
            
        }
        /// <summary>
        /// 判断数据库中是否有空表，防止数据库损坏
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static bool DatasetHasEmptyTable(DataSet ds)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                DataTable table = ds.Tables[i];
                if (table.Rows.Count == 0)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool DatasetHasEmptyTable(DataSet ds,ref string EmptyTabName ,ref int index)
        {
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                DataTable table = ds.Tables[i];
                if (table.Rows.Count == 0)
                {
                    // Both ref values are set only for the first empty table; when no table is
                    // empty they keep the caller's values.
                    EmptyTabName = ds.Tables[i].TableName;
                    index = i;
                    return true;
                }
            }
            return false;
        }
        public static bool DatasetHasEmptyTable(DataSet ds, out string TableName)
        {
            // Set to an empty string first so the out value is defined when no table is empty.
            TableName = "";
            foreach (DataTable  dt in ds.Tables)
            {
                if (dt.Rows.Count == 0)
                {
                    TableName= dt.TableName;
                    return true;
                }
            }
            return false;
        }
        public static bool DatasetIsModify(DataSet ds)
        {
            foreach (DataTable dt in ds.Tables)
            {
                // Stops at the first table that has pending changes.
                if (DataTableIsModify(dt)) return true;

            }
            return false;
        }

        public static bool isDuplicatePattern(DataTable dt,string ColName, string PatternName)
        {
            bool result = false;
            foreach (System.Data.DataRow item in dt.Rows)
            {
                // Cells are compared as strings, so a DBNull cell matches an empty PatternName.
                // Cancel stops the scan and returns true. OK keeps scanning and asks again at each
                // further match, and the method returns false when the scan ends.
                if (item[ColName].ToString()== PatternName )
                {
                    if (MessageBox.Show("不要重复添加Pattern文件,确认要重复添加吗?", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public static bool isDuplicatePattern(DataTable dt, int ColIndex, string PatternName)
        {
            bool result = false;
            foreach (System.Data.DataRow item in dt.Rows)
            {
                // Same rule as the column-name overload, with the column chosen by position.
                if (item[ColIndex].ToString() == PatternName)
                {
                    if (MessageBox.Show("不要重复添加Pattern文件,确认要重复添加吗?", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public static string DataRowToString(DataRow dr)
        {
            string s = string.Empty;
            int ColumnsCount = dr.Table.Columns.Count;
            for (int i = 0; i < ColumnsCount; i++)
            {
                // Every value gets a trailing comma and the last comma is removed afterwards, so a
                // row holding 5 and "A" gives "5,A".
                s = s + dr[i].ToString() + ",";
            }
            s = s.Remove(s.Length-1); //remove "," at the end
            return s;
        }
        
        
    }
}
