/*
 * Shows the goods table in an editable grid, with a totals grid docked beneath it. The constructor
 * reads name, quantity and amount from the database and fills the main grid; if that read fails,
 * it first creates and seeds the table. It then hands both grids to one ClsGridViewSum, which
 * numbers the rows, styles the columns and totals columns 2 and 3 into the lower grid. Later grid
 * events call back into that same object to retotal, add or delete rows and keep the totals grid
 * scrolled in step.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Pub_Class;

namespace Example
{
	/// <summary>
	/// 商品明细：ClsGridViewSum的用法，数据从HXErp.ini指定的数据库读取。
	/// </summary>
	public class FrmGoods : Form
	{
		DataGridView grdMain = new DataGridView();
		DataGridView grdSum = new DataGridView();
		ClsGridViewSum oGrid = new ClsGridViewSum();

		public FrmGoods()
		{
			Text = "商品明细";
			Width = 520;
			grdMain.Dock = DockStyle.Fill;
			grdMain.AllowUserToAddRows = false;
			grdMain.RowHeadersVisible = false;
			grdSum.Dock = DockStyle.Bottom;
			grdSum.AllowUserToAddRows = false;
			Controls.Add(grdMain);
			Controls.Add(grdSum);
			grdMain.ColumnCount = 4;
			grdMain.Columns[0].HeaderText = "行号";
			grdMain.Columns[1].HeaderText = "品名";
			grdMain.Columns[2].HeaderText = "数量";
			grdMain.Columns[3].HeaderText = "金额";

			//从数据库读取，没有表时建表
			string sErr = "";
			using (ClsSqlHelper oSql = new ClsSqlHelper())
			{
				// The ref overload reports a failed read by returning null with the message in
				// sErr, not by throwing, so a missing table leads into the create branch below.
				DataSet ds = oSql.RunProcReturn("select name, qty, amount from goods order by id", "goods", ref sErr);
				if (ds == null)
				{
					oSql.BeginTran();
					try
					{
						oSql.RunProc("create table goods(id int, name nvarchar(20), qty float, amount float)");
						oSql.RunProc("insert into goods values(1, '螺丝', 100, 25.5), (2, '螺母', 80, 12), (3, '垫片', 50, 4.25)");
					}
					catch
					{
						//表在而读不出时建表失败：回滚，显示读取时的错误
						oSql.RollBack();
						MessageBox.Show(sErr, "提示");
						return;
					}
					oSql.Commit();
					// This read has no error argument, so a failure here throws instead of
					// returning null.
					ds = oSql.RunProcReturn("select name, qty, amount from goods order by id", "goods");
				}
				foreach (DataRow dr in ds.Tables["goods"].Rows)
					grdMain.Rows.Add("", dr["name"], dr["qty"], dr["amount"]);
			}

			// Rows were added with an empty first cell; with NoCol 0 and DisplayNoCol set, the
			// grid object writes row numbers there.
			oGrid.NoCol = 0;
			oGrid.DisplayNoCol = true;
			oGrid.KeyItem = "name/品名";
			oGrid.ogrdMain = grdMain;
			oGrid.oGridsum = grdSum;
			oGrid.BuildAllowEditCols(new string[] { "1", "2", "3" });
			oGrid.BuildTotalCols(new string[] { "2", "3" });
			oGrid.SetGridMain();
			oGrid.SetGridsum();
			oGrid.Total();

			grdMain.CellValidated += (s, e) => oGrid.Total();
			//Mono在提交编辑值之前触发CellValidated，编辑结束后再合计一次
			grdMain.CellEndEdit += (s, e) => oGrid.Total();
			grdMain.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) oGrid.Sub_DelRow(); };
			grdMain.LostFocus += (s, e) => oGrid.Sub_AddRow();
			grdMain.CurrentCellDirtyStateChanged += (s, e) => oGrid.LeaveCell();
			grdMain.Scroll += (s, e) => oGrid.DisplayCurCol();
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new FrmGoods());
		}
	}
}
