/*
 * Keeps a one-row totals grid lined up with a read-only main grid. BuildTotalCols stores the
 * chosen column entries as one comma-joined string. SetGridMain styles the main grid and then
 * passes it to ClsPub.GetGridView with a name and ClsPub.AppPath. SetGridsum builds the totals row
 * to mirror the main grid's columns, and then Total or TotalAll fill it: Total sums only the
 * selected rows, while TotalAll sums every row. BuildTotalCols and SetGridsum must run before
 * either total method, because both read the stored list and write into row 0 of oGridsum.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Pub_Class
{
	/// <summary>
	/// Summary description for ClsGridListSum.
	/// </summary>
	public class ClsGridListSum
	{

		/// <summary>
		/// Comma-joined column entries to total. Each entry is later passed through ClsPub.isInt
		/// and used as a column index into both grids.
		/// </summary>
		private string sTotalCols;

		public bool Changelock;
		public bool DisplayNoCol;
		public char chr=',';
		

		/// <summary>
		/// Every method acts on whatever grids these fields hold when it is called, so assign the
		/// form's grids here before any setup call.
		/// </summary>
		public DataGridView ogrdMain=new DataGridView() ;
		public DataGridView oGridsum=new DataGridView();
		//--------计算合计是用到的分割符号
		/// <summary>
		/// 指定那些列型做合计，使用时调用。
		/// </summary>
		public void BuildTotalCols(string[] Cols)
		{
			long i;
			string s="";

			// Joins the entries with commas. For example, {"2","4"} becomes "2,4". An empty array
			// leaves the string empty, which makes Total and TotalAll return at once.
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
		/// 设置网格样式，使用时调用。
		/// </summary>
		public void SetGridMain(string Name) 
		{
			//设置行样式
			ogrdMain.RowTemplate.Height = 18;
			ogrdMain.RowTemplate.MinimumHeight =18;
			//--------
			ogrdMain.ColumnHeadersHeight =40;

			//隐藏行头
			ogrdMain.RowHeadersVisible=false;
			ogrdMain.ColumnHeadersVisible=true;
			//设置选择行的颜色
			ogrdMain.RowsDefaultCellStyle.SelectionForeColor=Color.White;
			ogrdMain.RowsDefaultCellStyle.SelectionBackColor =Color.DarkCyan;
			ogrdMain.DefaultCellStyle.SelectionBackColor =Color.DarkCyan;
			ogrdMain.DefaultCellStyle.SelectionForeColor =Color.White;
			//设置主表行字体右不能含行号
			ogrdMain.RowsDefaultCellStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
			//设置主表列标题居中
			ogrdMain.ColumnHeadersDefaultCellStyle.Alignment =DataGridViewContentAlignment.MiddleCenter;
			//多列选择
			ogrdMain.SelectionMode=DataGridViewSelectionMode.FullRowSelect;
			//表格只读
			ogrdMain.ReadOnly  =true;
			//列标题大小不可自定义
			ogrdMain.ColumnHeadersHeightSizeMode=DataGridViewColumnHeadersHeightSizeMode.DisableResizing ;

			//禁用自定义可视
			ogrdMain.EnableHeadersVisualStyles =false;
			//不可添加行
			ogrdMain.AllowUserToAddRows =false;
			//不可删除行
			ogrdMain.AllowUserToDeleteRows=false;
			//列宽可自定义
			ogrdMain.AllowUserToResizeColumns=true;
			//不可改变行高
			ogrdMain.AllowUserToResizeRows =false;
			//列可拖动排列
			ogrdMain.AllowUserToOrderColumns =true;
			//表格没有数据时，表格的颜色

			ogrdMain.BackgroundColor =Color.White;
			//网格线的颜色
			ogrdMain.GridColor=Color.LightGray;
			//长度不够时显示
			ogrdMain.ShowCellToolTips =true;

			ogrdMain.CellBorderStyle=DataGridViewCellBorderStyle.RaisedVertical;
			ogrdMain.ColumnHeadersDefaultCellStyle.BackColor=Color.LightGray;


			// Runs after the local styling, so anything ClsPub.GetGridView sets for this name is
			// applied last.
			ClsPub.GetGridView(ogrdMain,Name,ClsPub.AppPath);	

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
			// Matching the column count puts cell i of the totals row under column i of the main
			// grid.
			oGridsum.ColumnCount=this.ogrdMain.ColumnCount;

			// Copying the offset keeps the totals under their columns when the main grid is
			// already scrolled sideways.
			oGridsum.HorizontalScrollingOffset= ogrdMain.HorizontalScrollingOffset;

			oGridsum.Rows[0].Height = 20;
			oGridsum.Height =20;
			oGridsum.Rows[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			oGridsum.Rows[0].DefaultCellStyle.BackColor = Color.Khaki;	
			for(int i=0;i<this.ogrdMain.ColumnCount ;i++)
			{
				// Visibility and width are copied per column, so a hidden or resized main column
				// hides or resizes its total as well.
				oGridsum.Columns[i].Visible=ogrdMain.Columns[i].Visible;
				oGridsum.Columns[i].Width =ogrdMain.Columns[i].Width;
				oGridsum.Rows[0].Cells[i].Value ="";
			}
			// The label goes into cell 0 after the loop; otherwise the loop's blanking would wipe
			// it.
			oGridsum.Rows[0].Cells[0].Value = "合计";

			oGridsum.Width =ogrdMain.Width ;
			this.RefreshNoCol();

		}

		/// <summary>
		/// 表格选择合计
		/// </summary>
		public void Total()
		{
			string[] Cols;
			int j,i,n;
			double Sl;

			if(ClsPub.isStrNull(sTotalCols).Trim()=="") return;
			// Returns early when the stored list is empty, so calling Total before BuildTotalCols
			// does nothing.
			if(this.ogrdMain .SelectedRows ==null) return ;
			//去指定要合计的列
			Cols=sTotalCols.Split(chr);
			n=Cols.Length ;


			// Clears every target cell first. If a later sum throws, the columns not yet reached
			// show blank instead of an old total.
			for(i=0;i<n;i++)
			{
				//清除合计
				oGridsum.Rows[0].Cells[ClsPub.isInt(Cols[i])].Value="";
			}
			// Any exception stops the totalling without a message. Columns already summed keep
			// their new values.
			try
			{
				for(i=0;i<n;i++)
				{
					Sl=0;
					//累加 不相合计值
					for(j=0;j<ogrdMain.SelectedRows .Count;j++)
					{
						// For example, if ClsPub.isDoule yields 2 and 3.5 for the two selected
						// rows, Sl becomes 5.5 and "5.5" is written.
						Sl=Sl+ClsPub.isDoule(this.ogrdMain.SelectedRows[j].Cells[ClsPub.isInt(Cols[i])].Value);							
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
		/// 表格合计
		/// </summary>
		public void TotalAll()
		{
			string[] Cols;
			int j,i,n;
			double Sl;

			if(ClsPub.isStrNull(sTotalCols).Trim()=="") return;
			//去指定要合计的列
			Cols=sTotalCols.Split(chr);
			n=Cols.Length ;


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
					for(j=0;j<ogrdMain.Rows.Count;j++)
					{
						// Same as Total, except that every row in ogrdMain.Rows counts, whether or
						// not it is selected.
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
		/// 设置行号，使用时调用。
		/// </summary>
		public void RefreshNoCol()
		{
			
		}

	}


}
