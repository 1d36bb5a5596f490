/*
 * Wraps the grid in ogrdMain with helpers for adding, deleting and numbering rows.
 * BuildAllowEditCols stores a comma-joined list of column numbers, which FindAllowEditCol splits
 * on chr and searches. Sub_AddRow and Sub_DelRow change the rows and then call RefreshNoCol to
 * rewrite the running number in column NoCol. Sub_AddRow also consults GetNullRows, which counts
 * blank rows marked "*" in column 0.
 */
using System;
using System.Windows.Forms;

namespace Pub_Class
{
    public class ClsGridViewFun
    {
        public DataGridView ogrdMain = new DataGridView();
        public char chr = ',';


        /// <summary>
        /// Comma-joined column numbers set by BuildAllowEditCols; null until then, which
        /// FindAllowEditCol treats as no editable columns.
        /// </summary>
        private string sAllowEdit;

        public bool EditStatus;

        public bool DisplayNoCol;
        public int NoCol;

        public bool Changelock;

        public string KeyItem;

        public bool NotAllowADDRow;
        public bool NotAllowDELRow;

        public ClsGridViewFun()
        { }

        /// <summary>
        /// Joins the entries in order, e.g. {"2","5"} gives "2,5"; an empty array gives "", so
        /// every lookup then returns false.
        /// </summary>
        public void BuildAllowEditCols(string[] Cols)
        {
            long i;
            string sTmp = "";
            for (i = 0; i < Cols.Length; i++)
            {
                if (i == 0)
                {
                    sTmp =Cols[i];
                }
                else
                {
                    sTmp = sTmp + "," + Cols[i];
                }
            }
            sAllowEdit = sTmp ;
        }

        /// <summary>
        /// Returns true on the first entry whose ClsPub.isInt value equals Col.
        /// </summary>
        public bool FindAllowEditCol(long Col)
        {
            long i;
            string[] sAllowEditCol;

            if (sAllowEdit == null || sAllowEdit.Trim ()=="")
                return false;

            sAllowEditCol = sAllowEdit.Split(chr);

            for (i = 0; i <= sAllowEditCol.Length - 1; i++)
            {
                if (Col == ClsPub.isInt(sAllowEditCol[i]))
                    return true;
            }
            return false;
        }

        public void Sub_AddRow()
        {
            if (ogrdMain.CurrentRow == null)
            {//以空表格添加一行
                ogrdMain.Rows.Add();
            }
            else
            {
                // Only inserts when no blank marked row exists, so repeated add calls do not stack
                // empty rows.
                if (GetNullRows() < 1)
                { 
                    ogrdMain.Rows.Insert(ogrdMain.CurrentRow.Index, 1);
                    if (ogrdMain.CurrentRow.Index != ogrdMain.RowCount - 1)
                    {
                        DisplayCurRow();
                        RefreshNoCol();
                    }
                    
                }
            }
        }

        /// <summary>
        /// A row counts when column 0 reads "*" and each later scanned cell reads empty through
        /// ClsPub.isStrNull.
        /// </summary>
        public long GetNullRows()
        {
            int iRow, i;
            int iCount = 0;

            for (iRow = 0; iRow < ogrdMain.RowCount; iRow++)
            {
                if (ClsPub.isStrNull(ogrdMain.Rows[iRow].Cells[0].Value) == "*")
                {
                    if (DisplayNoCol)
                    {
                        // With a row number column, scanning starts after NoCol so the number
                        // never makes a row look filled.
                        for (i = NoCol + 1; i < ogrdMain.ColumnCount; i++)
                        {

                            if (ClsPub.isStrNull(ogrdMain.Rows[iRow].Cells[i].Value) != "")
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (i = 1; i < ogrdMain.ColumnCount ; i++)
                        {

                            if (ClsPub.isStrNull(ogrdMain.Rows[iRow].Cells[i].Value) != "")
                            {
                                break;
                            }
                          
                        }
            
                    }
                    // The loop reaches ColumnCount only when no break fired, that is when every
                    // scanned cell was empty.
                    if (i == ogrdMain.ColumnCount)
                        iCount++;
                }
            }

            return iCount;
        }

        public void Sub_DelRow()
        {
            if (ogrdMain.CurrentRow == null) return;

            DisplayCurRow();

            // Red marks the row while deletion awaits confirmation; cancel restores white.
            ogrdMain.CurrentRow.DefaultCellStyle.BackColor = System.Drawing.Color.Red;
            if (MessageBox.Show("确定要删除当前记录？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                ogrdMain.CurrentRow.DefaultCellStyle.BackColor = System.Drawing.Color.White;
            }
            else
            {

                    // The removed row is replaced by a new row at the end, so the grid keeps the
                    // same row count.
                    ogrdMain.Rows.RemoveAt(ogrdMain.CurrentRow.Index);
                    ogrdMain.Rows.Add();

                    RefreshNoCol();

                    EditStatus = false;
                

                


            }


        }

        public void DisplayCurRow()
        {
        }

        //按最后一条记录数实际的行数不一致，调整显示的没列

        public void RefreshNoCol()
        {
            // Numbers are 1-based: a grid of three rows gets "1", "2", "3" in column NoCol.
            int i = 0;
            int iNo=0;

            for (i = 0; i < ogrdMain.RowCount;i++)
            {
                iNo ++;
                ogrdMain.Rows[i].Cells[NoCol].Value = iNo.ToString().Trim();

            }
            ogrdMain.Columns[NoCol].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

        }
    }
}
