/*
 * Gives a ClsSqlHelper that connects to the master database while taking server and credentials
 * from the same INI settings.
 */
using System.Data.SqlClient;

namespace Pub_Class
{
	/// <summary>
	/// Summary description for SqlHelperMaster.
	/// </summary>
	class ClsSqlHelperMaster:ClsSqlHelper
	{
		public ClsSqlHelperMaster()
		{
			sServer=ClsIni.ReadIni("Erp","Server",ClsPub.AppPath +"\\HXErp.ini");   
			// The base constructor has already run, so only the database differs from a plain
			// ClsSqlHelper.
			sDataBase="master"; 
			sUser=ClsIni.ReadIni("Erp","UserName",ClsPub.AppPath +"\\HXErp.ini"); 
			sPassword=ClsIni.ReadIni("Erp","PassWord",ClsPub.AppPath +"\\HXErp.ini"); 
		}
	}
}
