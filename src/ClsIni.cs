/*
 * Reads and writes INI file entries through the Win32 private profile functions in kernel32.
 * ReadIni returns a fixed sentinel string when a key is missing, and ClsSqlHelper checks for that
 * sentinel.
 */
using System.Runtime.InteropServices;
using System.Text;


namespace Pub_Class
{
	/// <summary>
	/// Summary description for clsIni.
	/// </summary>
	public class ClsIni
	{

		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section,
			string Key, string Val, string filePath);

		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section,
			string key, string def, StringBuilder retVal, int size,
			string filePath);

		public static bool WriteIni(string section,string key, string keyvalue,string FileName)
		{
			// Any nonzero result from the API is reported as true.
			return WritePrivateProfileString(section, key,keyvalue,FileName)!=0;
		}
		public static string ReadIni(string section,string key ,string FileName) 
		{
			StringBuilder sb = new StringBuilder(255);
			// The sentinel string comes back when the section or key is missing. Values longer
			// than the 255-character buffer are cut off.
			GetPrivateProfileString(section, key,"没有找到！", sb, 255,FileName);
			
			return sb.ToString();
			
		}



	}
}
