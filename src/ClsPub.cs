/*
 * Converts database values to strings or numbers and restores DataGridView column widths saved in
 * HXErp.ini. isInt and isDoule pass the value through isStrNull and then TryParse the trimmed
 * text, so null, DBNull and non-numeric input all give 0 (" 12 " gives 12, "abc" gives 0).
 */
using System;
using System.Windows.Forms;

namespace Pub_Class
{
	/// <summary>
	/// 公共变量和函数。
	/// </summary>
	public class ClsPub
	{
		//HXErp.ini所在目录
		public static string AppPath;
		//最后的错误
		public static string sErrInfo;
		//最后运行的SQL语句
		public static string sSQLInfo;

		/// <summary>
		/// 空值转为""，使用时调用。
		/// </summary>
		public static string isStrNull(object o)
		{
			if (o==null || o==DBNull.Value) return "";
			return o.ToString();
		}
		/// <summary>
		/// 转为整数，不是数字时为0。
		/// </summary>
		public static int isInt(object o)
		{
			int i;
			if (int.TryParse(isStrNull(o).Trim(),out i)) return i;
			return 0;
		}
		/// <summary>
		/// 转为小数，不是数字时为0。
		/// </summary>
		public static double isDoule(object o)
		{
			double d;
			if (double.TryParse(isStrNull(o).Trim(),out d)) return d;
			return 0;
		}
		/// <summary>
		/// 取回保存的列宽，使用时调用。
		/// </summary>
		public static void GetGridView(DataGridView grid,string Name,string AppPath)
		{
			for (int i=0;i<grid.Columns.Count;i++)
			{
				int w=isInt(ClsIni.ReadIni(Name,grid.Columns[i].Name,AppPath +"\\HXErp.ini"));
				// A stored width that isInt reads as 0 or less, including a missing or non-numeric
				// one, leaves the column's current width unchanged.
				if (w>0) grid.Columns[i].Width=w;
			}
		}
	}
}
