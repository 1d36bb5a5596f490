/*
 * Exercises the grid helpers on a live form. The constructor builds a four-column grid with three
 * rows; the last cell of the third row holds the non-numeric "x". Each test wires ClsGridViewSum,
 * ClsGridListSum or ClsGridViewFun to it and checks numbering, colours, totals, added and deleted
 * rows, and scroll syncing. Deleting raises a modal confirmation box, so Answer is armed first to
 * close it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Pub_Class;
using Xunit;

// The grids on a shown form, as an ERP form uses them (run under Xvfb).
public class GridTests : IDisposable
{
	readonly Form form = new Form();
	readonly DataGridView grdMain = new DataGridView { AllowUserToAddRows = false, Width = 300 };
	readonly DataGridView grdSum = new DataGridView { AllowUserToAddRows = false, Top = 200 };

	public GridTests()
	{
		form.Controls.Add(grdMain);
		form.Controls.Add(grdSum);
		// 行号, 名称, 数量, 单价
		grdMain.ColumnCount = 4;
		grdMain.Columns[1].Name = "name";
		grdMain.Columns[2].Name = "qty";
		grdMain.Rows.Add("", "a", "1", "2.5");
		grdMain.Rows.Add("", "b", "2", "3");
		grdMain.Rows.Add("", "c", "4", "x");
		form.Show();
	}

	public void Dispose() => form.Dispose();

	// Answers the 确定要删除当前记录？ box once it is up.
	static void Answer(DialogResult result)
	{
		// The box blocks the caller, so Answer must run before Sub_DelRow; this timer ticks from
		// the message loop the box pumps, sets DialogResult to close it and disposes itself so it
		// acts once.
		var timer = new Timer { Interval = 100 };
		timer.Tick += (s, e) =>
		{
			foreach (Form f in Application.OpenForms)
				if (f.Text == "提示")
				{
					timer.Dispose();
					f.DialogResult = result;
					return;
				}
		};
		timer.Start();
	}

	ClsGridViewSum SumGrid()
	{
		// Column 0 holds row numbers, columns 1 and 2 are editable and columns 2 and 3 are
		// totalled.
		var oGrid = new ClsGridViewSum { NoCol = 0, DisplayNoCol = true, ogrdMain = grdMain, oGridsum = grdSum };
		oGrid.BuildAllowEditCols(new[] { "1", "2" });
		oGrid.BuildTotalCols(new[] { "2", "3" });
		oGrid.SetGridMain();
		oGrid.SetGridsum();
		return oGrid;
	}

	[Fact]
	public void SumGridColoursTheEditColumns()
	{
		var oGrid = SumGrid();
		// The number column is LightSteelBlue, editable columns White and the remaining one
		// WhiteSmoke.
		Assert.Equal(Color.LightSteelBlue, grdMain.Columns[0].DefaultCellStyle.BackColor);
		Assert.Equal(Color.White, grdMain.Columns[1].DefaultCellStyle.BackColor);
		Assert.Equal(Color.White, grdMain.Columns[2].DefaultCellStyle.BackColor);
		Assert.Equal(Color.WhiteSmoke, grdMain.Columns[3].DefaultCellStyle.BackColor);
		oGrid.SetGridRedMain();
		Assert.Equal(Color.LightPink, grdMain.ColumnHeadersDefaultCellStyle.BackColor);
		Assert.Equal(Color.White, grdMain.Columns[2].DefaultCellStyle.BackColor);
	}

	[Fact]
	public void SumGridTotalsFollowTheRows()
	{
		var oGrid = SumGrid();
		oGrid.Total();
		// Quantities give 1 + 2 + 4 = 7; the "x" is passed over, so the last column is 2.5 + 3 =
		// 5.5.
		Assert.Equal(new object[] { "合计", "", "7", "5.5" }, new[] { grdSum.Rows[0].Cells[0].Value, grdSum.Rows[0].Cells[1].Value, grdSum.Rows[0].Cells[2].Value, grdSum.Rows[0].Cells[3].Value });
		grdMain.Rows[0].Cells[2].Value = "10";
		oGrid.Total();
		// With row 0's quantity at 10 the total becomes 10 + 2 + 4 = 16.
		Assert.Equal("16", grdSum.Rows[0].Cells[2].Value);
		Assert.Equal("合计", grdSum.Rows[0].Cells[0].Value);
	}

	[Fact]
	public void SumGridNumbersAddsAndDeletesRows()
	{
		var oGrid = SumGrid();
		Assert.Equal("123", "" + grdMain.Rows[0].Cells[0].Value + grdMain.Rows[1].Cells[0].Value + grdMain.Rows[2].Cells[0].Value);
		grdMain.CurrentCell = grdMain.Rows[1].Cells[2];
		oGrid.LeaveCell();
		Assert.Equal(1, oGrid.OldCell.Row);
		Assert.Equal(2, oGrid.OldCell.Col);
		// Three rows become five: one inserted at row 1, pushing "b" to row 2, and one blank row
		// at the end, numbered 5.
		oGrid.Sub_AddRow();
		// a row is inserted at the current row, a blank row padded at the end
		Assert.Equal(5, grdMain.RowCount);
		Assert.Null(grdMain.Rows[1].Cells[1].Value);
		Assert.Equal("5", grdMain.Rows[4].Cells[0].Value);
		grdMain.CurrentCell = grdMain.Rows[2].Cells[1];
		Answer(DialogResult.Cancel);
		oGrid.Sub_DelRow();
		Assert.Equal("b", grdMain.Rows[2].Cells[1].Value);
		Assert.Equal(Color.White, grdMain.Rows[2].DefaultCellStyle.BackColor);
		Answer(DialogResult.OK);
		oGrid.Sub_DelRow();
		// After "b" is deleted, "c" moves up to row 2 and is renumbered 3; cancelling before that
		// left "b" in place.
		Assert.Equal("c", grdMain.Rows[2].Cells[1].Value);
		Assert.Equal("3", grdMain.Rows[2].Cells[0].Value);
		// a right click on an empty grid has no row to delete
		grdMain.Rows.Clear();
		oGrid.Sub_DelRow();
	}

	[Fact]
	public void SumGridScrollsTheTotalsWithTheGrid()
	{
		for (int i = 0; i < 4; i++) grdMain.Columns[i].Width = 200;
		var oGrid = SumGrid();
		// Four 200-pixel columns overflow the 300-pixel grid, which makes an offset of 150
		// possible; DisplayCurCol copies it to the totals grid.
		grdMain.HorizontalScrollingOffset = 150;
		oGrid.DisplayCurCol();
		Assert.Equal(150, grdSum.HorizontalScrollingOffset);
	}

	[Fact]
	public void ListGridUsesSavedWidthsAndTotals()
	{
		ClsPub.AppPath = PubTests.NewFolder();
		// The saved width for "qty" under "GoodsList" is applied, while "name" has no entry and
		// keeps its width.
		ClsIni.WriteIni("GoodsList", "qty", "123", ClsPub.AppPath + "\\HXErp.ini");
		int width = grdMain.Columns["name"].Width;
		var oList = new ClsGridListSum { ogrdMain = grdMain, oGridsum = grdSum };
		oList.SetGridMain("GoodsList");
		Assert.Equal(123, grdMain.Columns["qty"].Width);
		Assert.Equal(width, grdMain.Columns["name"].Width);
		oList.BuildTotalCols(new[] { "2", "3" });
		oList.SetGridsum();
		grdMain.ClearSelection();
		grdMain.Rows[0].Selected = true;
		grdMain.Rows[2].Selected = true;
		// Total adds only the selected rows 0 and 2, giving 1 + 4 = 5 and 2.5 with "x" skipped;
		// TotalAll then covers all three rows.
		oList.Total();
		Assert.Equal(new object[] { "合计", "5", "2.5" }, new[] { grdSum.Rows[0].Cells[0].Value, grdSum.Rows[0].Cells[2].Value, grdSum.Rows[0].Cells[3].Value });
		oList.TotalAll();
		Assert.Equal("7", grdSum.Rows[0].Cells[2].Value);
	}

	[Fact]
	public void FunGridEditsAddsAndDeletesRows()
	{
		var oGrid = new ClsGridViewFun { NoCol = 0, DisplayNoCol = true, ogrdMain = grdMain };
		oGrid.BuildAllowEditCols(new[] { "1", "2" });
		Assert.True(oGrid.FindAllowEditCol(2));
		Assert.False(oGrid.FindAllowEditCol(3));
		grdMain.Rows[1].Cells[0].Value = "*";
		// The "*" in column 0 is ignored; a row counts as empty only once columns 1 to 3 are all
		// null.
		Assert.Equal(0, oGrid.GetNullRows());
		grdMain.Rows[1].Cells[1].Value = grdMain.Rows[1].Cells[2].Value = grdMain.Rows[1].Cells[3].Value = null;
		Assert.Equal(1, oGrid.GetNullRows());
		grdMain.CurrentCell = grdMain.Rows[0].Cells[1];
		Answer(DialogResult.OK);
		oGrid.Sub_DelRow();
		// Deleting row 0 still leaves three rows, with "c" at row 1 and the last row numbered 3.
		Assert.Equal(3, grdMain.RowCount);
		Assert.Equal("c", grdMain.Rows[1].Cells[1].Value);
		Assert.Equal("3", grdMain.Rows[2].Cells[0].Value);
		grdMain.Rows.Clear();
		// Delete on an empty grid does nothing, and add then gives it a single row.
		oGrid.Sub_DelRow();
		oGrid.Sub_AddRow();
		Assert.Equal(1, grdMain.RowCount);
	}
}
