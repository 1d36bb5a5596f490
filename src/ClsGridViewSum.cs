/*
 * Drives an editable main grid and a one-row totals grid. The column lists from BuildTotalCols and
 * BuildAllowEditCols decide which columns are totalled and which are coloured white as editable.
 * The NoCol column carries running row numbers, and a "*" in cell 0 marks a row as completed. Row
 * handling keeps a pool of blank rows: DisplayCurRow adds a row while fewer than 20 rows lack the
 * mark, Sub_AddRow inserts a row when no marked-but-empty row exists, and Sub_DelRow removes the
 * current row after confirmation and appends a blank one. NoCol and the column lists must be set
 * before SetGridMain, and SetGridsum must run before Total.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Pub_Class
{
	/// <summary>
	/// 可编辑的DataGridView
	/// <example> 如何使用
	/// 
	/// 定义对象
	/// ClsGridViewSum oGrid=new ClsGridViewSum();
	/// SetMainGrid()，设置必须编辑的列
	/// oGrid.NoCol = 1; 
	/// oGrid.DisplayNoCol=true;
	/// oGrid.KeyItem="Icode/客户代码";
	/// oGrid.ogrdMain=grdMain;
	/// oGrid.oGridsum=grdSum;
	/// oGrid.BuildTotalCols(new string[]{"sl","je"});
	/// 
	/// 在grdMain.EditStatus赋值，添加或删除行
	/// oGrid.EditStatus=true;  (or false)
	/// 
	/// 在grdMain.DataSource=XX赋值后，调用
	/// oGrid.SetGridMain();
	/// 　grdMain设置，以下和合计表做为一个统一处理，尽量使用函数调用
	/// 　s合计行
	/// oGrid.SetGridsum(); 
	/// oGrid.Total(); 
	///
	/// 在grdMain的 MouseUp 调用
	/// oGrid.Sub_DelRow();
	/// 在grdMain的 CellValidated 调用
	/// oGrid.Total(); 
	/// 在grdMain的 LostFocus 调用
	/// oGrid.Sub_AddRow();
	/// in grdMain的 CurrentCellDirtyStateChanged 调用
	/// oGrid.LeaveCell(); 
	/// in grdSum 的 Scroll 调用
	/// oGrid.DisplayCurRow();  
	/// 　self DisplayNoCol方法　（显示行号）
	/// in grdSum 的 Scroll 调用
	/// oGrid.DisplayCurCol();
	/// 
	/// </example>
	/// 创建时间：2005-07-30
	/// </summary>
	public class ClsGridViewSum
	{
		/// <summary>
		/// Comma-joined entries; each goes through ClsPub.isInt and is used as a column index when
		/// totalling.
		/// </summary>
		private string sTotalCols;
		/// <summary>
		/// Comma-joined editable column entries, matched against a column index by
		/// FindAllowEditCol.
		/// </summary>
		private string sAllowEdit;
		public bool Changelock;
		public bool Gdtlock;
		/// <summary>
		/// Cleared by Sub_DelRow after a confirmed delete.
		/// </summary>
		public bool EditStatus;
		public bool DisplayNoCol;
		/// <summary>
		/// Index of the row-number column. SetGridMain, SetGridRedMain and RefreshNoCol index
		/// Columns and Cells with it, so it must lie inside the grid's column range.
		/// </summary>
		public int NoCol;
		public string KeyItem;
		public bool NotAllowADDRow;
		public bool NotAllowDELRow;
		public char chr=',';
		

		public DataGridView ogrdMain=new DataGridView() ;
		public DataGridView oGridsum=new DataGridView();
		/// <summary>
		/// Last cell position recorded by LeaveCell.
		/// </summary>
		public Cell OldCell=new Cell();

		//--------计算合计是用到的分割符号
		/// <summary>
		/// 指定那些列型做合计，使用时调用。
		/// </summary>
		public void BuildTotalCols(string[] Cols)
		{
			long i;
			string s="";

			for(i=0;i<Cols.Length;i++)
			{
				if(i==0)
				{
					s=Cols[i];
				}
				else
				{
					s=s+","+Cols[i];
				}

			}
			sTotalCols=s;

		}
		/// <summary>
		/// 指定那些列可编辑，使用时调用。
		/// </summary>
		public void BuildAllowEditCols(string[] Cols)
		{
			long i;
			string s="";

			// Same joining as BuildTotalCols. For example, {"3","5"} becomes "3,5", which makes
			// columns 3 and 5 editable-coloured.
			for(i=0;i<Cols.Length;i++)
			{
				if(i==0)
				{
					s=Cols[i];
				}
				else
				{
					s=s+","+Cols[i];
				}

			}
			sAllowEdit=s;

		}
		/// <summary>
		/// 设置网格样式，使用时调用。
		/// </summary>
		public void SetGridMain() 
		{
			//设置可编辑列的颜色，使用AllowEdit可以自动实现。
			for (int i=0;i<ogrdMain.Columns.Count;i++) 
			{
				// With no editable list built, FindAllowEditCol returns false for every column, so
				// all columns get WhiteSmoke.
				if (FindAllowEditCol(i))
				{
					ogrdMain.Columns[i].DefaultCellStyle.BackColor = Color.White;
				}
				else
				{
					ogrdMain.Columns[i].DefaultCellStyle.BackColor = Color.WhiteSmoke;
				}	

			}
			//设置列标题



			ogrdMain.EnableHeadersVisualStyles=false;
			ogrdMain.ColumnHeadersHeight =40;
			ogrdMain.ColumnHeadersDefaultCellStyle.BackColor = Color.LightSteelBlue;

			// Gives the row-number column the header colour, even when selected, so it reads as
			// part of the frame.
			ogrdMain.Columns[NoCol].DefaultCellStyle.BackColor = Color.LightSteelBlue;
			ogrdMain.Columns[NoCol].DefaultCellStyle.SelectionBackColor  = Color.LightSteelBlue;
			ogrdMain.Columns[NoCol].DefaultCellStyle.Alignment =DataGridViewContentAlignment.MiddleCenter;


		}
		/// <summary>
		/// 设置单据退货时网格显示颜色
		/// </summary>
		public void SetGridRedMain() 
		{
			//设置可编辑列的颜色，使用AllowEdit可以自动实现。
			for (int i=0;i<ogrdMain.Columns.Count;i++) 
			{
				if (FindAllowEditCol(i))
				{
					ogrdMain.Columns[i].DefaultCellStyle.BackColor = Color.White;
				}
				else
				{
					ogrdMain.Columns[i].DefaultCellStyle.BackColor = Color.WhiteSmoke;
				}	
			}
			//设置列标题

			ogrdMain.EnableHeadersVisualStyles=false;
			ogrdMain.ColumnHeadersHeight =40;
			// Identical to SetGridMain except that pink replaces LightSteelBlue for the header and
			// the row-number column.
			ogrdMain.ColumnHeadersDefaultCellStyle.BackColor = Color.LightPink;

			ogrdMain.Columns[NoCol].DefaultCellStyle.BackColor = Color.LightPink;
			ogrdMain.Columns[NoCol].DefaultCellStyle.SelectionBackColor  = Color.LightPink;
			ogrdMain.Columns[NoCol].DefaultCellStyle.Alignment =DataGridViewContentAlignment.MiddleCenter;


		}


		/// <summary>
		/// 设置合计表的样式，使用时调用。
		/// </summary>
		public void SetGridsum()
		{
			oGridsum.Enabled = false;
			oGridsum.Width =ogrdMain.Width ;

			oGridsum.RowHeadersVisible=false;
			oGridsum.ColumnHeadersVisible=false;
			oGridsum.RowCount =1;
			oGridsum.ColumnCount=this.ogrdMain.ColumnCount;

			oGridsum.HorizontalScrollingOffset= ogrdMain.HorizontalScrollingOffset;

			oGridsum.Rows[0].Height = 20;
			oGridsum.Height =20;

			// Starts at 1 because cell 0 receives the label just below.
			for(int i=1;i<oGridsum.ColumnCount ;i++)
			{
				oGridsum.Rows[0].Cells[i].Value ="";
			}
			oGridsum.Rows[0].Cells[0].Value = "合计";
			oGridsum.Rows[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			oGridsum.Rows[0].DefaultCellStyle.BackColor = Color.Khaki;	

			for(int i=0;i<this.ogrdMain.ColumnCount ;i++)
			{
				oGridsum.Columns[i].Visible=ogrdMain.Columns[i].Visible;
				oGridsum.Columns[i].Width =ogrdMain.Columns[i].Width;
			}
	
			oGridsum.Width =ogrdMain.Width ;
			// Renumbers the main grid's NoCol column as well, so every row shows its number once
			// the totals grid is set up.
			this.RefreshNoCol();
		}

		/// <summary>
		/// 表格合计
		/// </summary>
		public void Total()
		{
			string[] Cols;
			int j,i,n;
			double Sl;

			if(ClsPub.isStrNull(sTotalCols).Trim()=="") return;

			//去指定要合计的列
			Cols=sTotalCols.Split(chr);
			n=Cols.Length ;

			// Blanks each target cell first, so a column the loop never reaches does not keep a
			// stale sum.
			for(i=0;i<n;i++)
			{
				//清除合计
				oGridsum.Rows[0].Cells[ClsPub.isInt(Cols[i])].Value="";
			}
			try
			{
				for(i=0;i<n;i++)
				{
					Sl=0;
					//累加 不相合计值
					for(j=0;j<ogrdMain.RowCount ;j++)
					{
						// Uses RowCount, so blank pool rows are included. For example, cells
						// yielding 4, 0 and 6 through ClsPub.isDoule give "10".
						Sl=Sl+ClsPub.isDoule(this.ogrdMain.Rows[j].Cells[ClsPub.isInt(Cols[i])].Value);							
					}
					//保存到合计Grid
					oGridsum.Rows[0].Cells[ClsPub.isInt(Cols[i])].Value=Sl.ToString();	
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// 离开当前单元格，保存当前单元格，使用时能够调用。
		/// </summary>
		public void LeaveCell()
		{
			// While Changelock is set, OldCell keeps its previous position.
			if (this.Changelock) return;
			// Needs a current cell and row. With none, CurrentCell is null and this line throws.
			OldCell.Col=this.ogrdMain.CurrentCell.ColumnIndex ;
			OldCell.Row=this.ogrdMain.CurrentRow.Index ;

		
		}
		/// <summary>
		/// 查找某列是否可编辑，内部调用。
		/// </summary>
		public bool FindAllowEditCol(long Col) 
		{
			long i;
			string[] AllowEdit;

			// A null or blank list means no column is editable.
			if(sAllowEdit==null || sAllowEdit.Trim()=="") return false;
			AllowEdit=sAllowEdit.Split(chr);
			for(i=0;i<=AllowEdit.Length -1;i++)
			{
				// For example, with the list "3,5", Col 5 matches the second entry and returns
				// true, while Col 4 falls through to false.
				if(Col==ClsPub.isInt(AllowEdit[i]))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 添加行控制，使用时调用。
		/// </summary>
		public void Sub_AddRow()
		{

			// Without a current row there is no place to insert, so nothing happens.
			if (this.ogrdMain.CurrentRow==null) return;
			// A row is inserted only when no row is both marked "*" and otherwise empty. An
			// existing empty completed row is reused instead.
			if(GetNullRows()<1)
			{
				//添加一行
				this.ogrdMain.Rows.Insert(this.ogrdMain.CurrentRow.Index,1);

				//移下一行
				if(this.ogrdMain.CurrentRow.Index!=(this.ogrdMain.RowCount -1))
				{
					// Tops up the blank pool and renumbers, so the inserted row and the rows below
					// it get correct numbers.
					DisplayCurRow();
					RefreshNoCol();
				}
			}

		}
		/// <summary>
		/// 删除当前行，使用时调用。
		/// </summary>
		public void Sub_DelRow()
		{
			// Without a current row there is nothing to delete.
			if (this.ogrdMain.CurrentRow==null) return;
			
			//显示必须的行
			this.DisplayCurRow();
			//提示是否删除当前行
			this.ogrdMain.CurrentRow.DefaultCellStyle.BackColor  =Color.Red;
			// The row is tinted red first so the user can see which row the prompt refers to.
			if (MessageBox.Show("确定要删除当前记录？","提示",MessageBoxButtons.OKCancel,MessageBoxIcon.Question)==DialogResult.Cancel)
			{
				// On Cancel the red tint is replaced by plain white, not by the column's own
				// colour.
				ogrdMain.CurrentRow.DefaultCellStyle.BackColor=Color.White;

			}
			else
			{
				// After the removal a blank row is appended, so the row count is unchanged and the
				// numbers are rewritten from 1.
				this.ogrdMain.Rows.RemoveAt(this.ogrdMain.CurrentRow.Index );
				this.ogrdMain.Rows.Add();

			
				RefreshNoCol();
			
				this.EditStatus=false;
			}

		}
		/// <summary>
		/// 得到空行数，内部调用。
		/// </summary>
		public long GetNullRows()
		{
			int i,j;
			int RNum=0;

			//检查空行数
			//Complete为*时，为编辑好
			for(i=0;i<ogrdMain.RowCount;i++) 
			{			
				// Only rows whose cell 0 holds "*" are counted.
				if(ClsPub.isStrNull(ogrdMain.Rows[i].Cells[0].Value ) =="*")
				{
					//原编辑好,不显示行号做判断
					if(this.DisplayNoCol )
					{

						// When the row number is shown, the scan starts after NoCol so the number
						// itself does not count as content. For example, with NoCol 1 and 5
						// columns, cells 2 to 4 are checked.
						for(j=NoCol+1;j<this.ogrdMain .ColumnCount ;j++)
						
						{
							if(ClsPub.isStrNull(ogrdMain.Rows[i].Cells[j].Value  )!="")
							{
								break;
							}
						}
					}
					else
					{

						for(j=1;j<this.ogrdMain .ColumnCount ;j++)
						
						{
							if(ClsPub.isStrNull(ogrdMain.Rows[i].Cells[j].Value  )!="")
							{
								break;
							}
						}
					}
					// j reaches ColumnCount only when the loop found no non-empty cell. A break
					// leaves j below it.
					if(j==this.ogrdMain.ColumnCount)
						RNum=RNum+1;
				}
			}

			return RNum;
			

		}
		/// <summary>
		/// 显示当前行，使用时调用。
		/// </summary>
		public void DisplayCurRow()
		{
			//空白行少于20行时，增加一行
			if(this.CountNullRows()<20)
				this.ogrdMain.Rows.Add();

		}
		/// <summary>
		/// Counts rows whose cell 0 is anything other than "*", including blank rows and rows still
		/// being edited.
		/// </summary>
		public long CountNullRows()
		{
			int i;
			//计算空白行数
			int RNum=0;
			for(i=0;i<this.ogrdMain.RowCount ;i++)
			{
				if(ClsPub.isStrNull(this.ogrdMain.Rows[i].Cells[0].Value)!="*")
					RNum=RNum+1;
			}

			return RNum;



		}
		/// <summary>
		/// 滚动列，使用时调用。
		/// </summary>
		public void DisplayCurCol()
		{
			// Call from the main grid's scroll handling so the totals grid follows sideways
			// scrolling.
			oGridsum.HorizontalScrollingOffset= ogrdMain.HorizontalScrollingOffset;
		}
		/// <summary>
		/// 设置行号，使用时调用。
		/// </summary>
		public void RefreshNoCol()
		{
			int i,j; 
			j=0;
			for (i=0;i<this.ogrdMain.RowCount ;i++)
			{
				j=j+1;
				// Numbers are 1-based. For example, rows 0, 1 and 2 get "1", "2" and "3",
				// overwriting whatever the column held.
				ogrdMain.Rows[i].Cells[NoCol].Value=j.ToString().Trim();
			}

			ogrdMain.Columns[NoCol].DefaultCellStyle.Alignment =DataGridViewContentAlignment.MiddleCenter;

		}

	}

}
