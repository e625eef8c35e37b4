/*
 * Checks DataTableOperation helpers on a bound DataGridView and on plain tables. It covers moving,
 * scrolling and deleting rows, renumbering, empty-table and modification checks, filter deletion,
 * text and XML output, and the duplicate-name prompt.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonLib.UserDB;
using Xunit;

namespace CommonLib.Tests
{
    public class DataTableOperationTests
    {
        static DataTable Table(params string[] names)
        {
            var dt = new DataTable("Patterns");
            dt.Columns.Add("No.", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            foreach (string name in names)
            {
                dt.Rows.Add(0, name);
            }
            return dt;
        }

        static string[] Names(DataTable dt) => dt.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray();

        [Fact]
        public void GridRowsMoveScrollAndDelete()
        {
            var dt = Table("a", "b", "c", "d");
            using (var form = new Form())
            {
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
                form.Controls.Add(grid);
                grid.DataSource = dt;
                // Showing the form and pumping messages lets the grid build its rows from the
                // bound table before the test uses them.
                form.Show();
                Application.DoEvents();

                grid.CurrentCell = grid.Rows[1].Cells[0];
                // DataRowDown swaps the current row with the next one in the table and returns its
                // new index. At either end a move returns -1 and changes nothing.
                Assert.Equal(2, DataTableOperation.DataRowDown(grid));
                Assert.Equal(new[] { "a", "c", "b", "d" }, Names(dt));
                Assert.Equal(1, DataTableOperation.DataRowUp(grid));
                Assert.Equal(0, DataTableOperation.DataRowUp(grid));
                Assert.Equal(new[] { "b", "a", "c", "d" }, Names(dt));
                Assert.Equal(-1, DataTableOperation.DataRowUp(grid));

                // The scroll helpers only move the selection and leave the table order alone.
                Assert.Equal(1, DataTableOperation.DataViewScrollRowDown(grid));
                Assert.True(grid.Rows[1].Selected);
                Assert.Equal(0, DataTableOperation.DataViewScrollRowUp(grid));
                Assert.Equal(-1, DataTableOperation.DataViewScrollRowUp(grid));
                grid.CurrentCell = grid.Rows[3].Cells[0];
                Assert.Equal(-1, DataTableOperation.DataViewScrollRowDown(grid));
                Assert.Equal(-1, DataTableOperation.DataRowDown(grid));

                grid.ClearSelection();
                grid.Rows[1].Selected = true;
                grid.Rows[3].Selected = true;
                // Rows 1 and 3 hold a and d, so both are deleted and b and c remain.
                DataTableOperation.DeleteSelectDataRow(grid);
                Assert.Equal(new[] { "b", "c" }, Names(dt));

                // Renumbering writes 1 and 2 into No. following the current row order.
                DataTableOperation.DataTableSortIndex(grid);
                Assert.Equal(new[] { 1, 2 }, dt.Rows.Cast<DataRow>().Select(r => (int)r["No."]));

                // After a descending sort the grid shows c first, so deleting grid row 0 removes
                // c, which is the table's second row.
                grid.Sort(grid.Columns["Name"], System.ComponentModel.ListSortDirection.Descending);
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                DataTableOperation.DeleteSelectDataRow(grid);
                Assert.Equal(new[] { "b" }, Names(dt));
            }
        }

        [Fact]
        public void DataSetChecksAndModifyFlags()
        {
            var ds = new DataSet();
            ds.Tables.Add(Table("a"));
            var empty = Table();
            empty.TableName = "Empty";
            ds.Tables.Add(empty);
            string name = null;
            int index = -1;

            Assert.True(DataTableOperation.DatasetHasEmptyTable(ds));
            // The ref overload also reports the empty table's name and its position in the set.
            Assert.True(DataTableOperation.DatasetHasEmptyTable(ds, ref name, ref index));
            Assert.Equal("Empty", name);
            Assert.Equal(1, index);
            Assert.True(DataTableOperation.DatasetHasEmptyTable(ds, out name));
            Assert.Equal("Empty", name);
            empty.Rows.Add(0, "x");
            Assert.False(DataTableOperation.DatasetHasEmptyTable(ds, out name));

            // Rows added since creation count as modifications until the flag is cleared. An edit
            // after that marks only the table it touched.
            Assert.True(DataTableOperation.DatasetIsModify(ds));
            DataTableOperation.ClearDatasetModifyFlag(ds);
            Assert.False(DataTableOperation.DatasetIsModify(ds));
            empty.Rows[0]["Name"] = "y";
            Assert.True(DataTableOperation.DataTableIsModify(empty));
            Assert.False(DataTableOperation.DataTableIsModify(ds.Tables[0]));
        }

        [Fact]
        public void RowsByFilterStringAndXml()
        {
            var dt = Table("a", "b", "a");
            DataTableOperation.DataTableSortIndex(dt);

            // DataTableSortIndex numbered the rows 1 to 3, so after the filter removes both a
            // rows, the b row keeps number 2.
            DataTableOperation.DeleteRow(dt, "Name = 'a'");

            Assert.Equal(new[] { "b" }, Names(dt));
            Assert.Equal("2,b", DataTableOperation.DataRowToString(dt.Rows[0]));
            string xml = new DataTableOperation().DataTable2Xml(dt);
            Assert.Contains("<Patterns>", xml);
            Assert.Contains("<Name>b</Name>", xml);
            // Element names come from the table and column names, and No. is kept as it is.
            Assert.Contains("<No.>2</No.>", xml);
        }

        [Fact]
        public void DuplicatePatternAsksAndCancelMeansDuplicate()
        {
            var dt = Table("p1", "p2");

            Assert.False(DataTableOperation.isDuplicatePattern(dt, "Name", "p3"));
            Assert.False(DataTableOperation.isDuplicatePattern(dt, 1, "p3"));
            bool result = false;
            // A match raises a prompt. Answering Cancel makes the method report a duplicate, and
            // answering OK lets the name through. Matching works by column name or by index.
            Assert.Equal(1, Dialogs.Answer(DialogResult.Cancel, () => result = DataTableOperation.isDuplicatePattern(dt, "Name", "p2")));
            Assert.True(result);
            Assert.Equal(1, Dialogs.Answer(DialogResult.Cancel, () => result = DataTableOperation.isDuplicatePattern(dt, 1, "p1")));
            Assert.True(result);
            Assert.Equal(1, Dialogs.Answer(DialogResult.OK, () => result = DataTableOperation.isDuplicatePattern(dt, "Name", "p2")));
            Assert.False(result);
        }
    }
}
