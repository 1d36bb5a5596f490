/*
 * Wraps a single SQL Server connection and an optional transaction. Server, database, user and
 * password are read from an INI file under ClsPub.AppPath. CnOpen creates the connection lazily
 * and opens it when closed, and every command or adapter built here attaches MainTran. As a
 * result, statements run after BeginTran belong to that transaction until Commit or RollBack, both
 * of which close the connection. The executed text is stored in ClsPub.sSQLInfo, and failures are
 * stored in ClsPub.sErrInfo, before they are rethrown or returned through sErr.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Pub_Class
{
	/// <summary>
	/// Summary description for clsSqlHelper.
	/// </summary>
	public class ClsSqlHelper:IDisposable 
	{
		/// <summary>
		/// Created on the first CnOpen and reused until CnDispose sets it back to null.
		/// </summary>
		private SqlConnection MainCn;
		public string strCon;
		/// <summary>
		/// Attached to every command. While it is null, commands run outside any transaction.
		/// </summary>
		private	SqlTransaction MainTran;
		public string sServer;
		public string sDataBase;
		public string sUser;
		public string sPassword;
		//初始化
		/// <summary>
		/// 开启事务，使用时调用。
		/// </summary>
		public void BeginTran()
		{
			// Opens the connection first, because BeginTransaction needs an open connection.
			if (!this.CnOpen()) return;
			MainTran=MainCn.BeginTransaction();
		}

		/// <summary>
		/// 保存事务，使用时调用。
		/// </summary>
		public void Commit ()
		{
			//---------------------------
			MainTran.Commit();
			//关闭连接，单机模式不需关闭才使用.如果不关闭，智能启用一次事务。
			//同时如果不关闭，将会在本机提交SQL语句执行成功后自动保存，不能回滚，单机时不允许保存的语句是事物。
			CnClose();
		}
		/// <summary>
		/// 回滚事务，使用时调用。
		/// </summary>
		public void RollBack()
		{
			// Rolls back, then closes the connection. A later call opens it again through CnOpen.
			MainTran.Rollback();	
			//----------------------------
			//关闭连接，单机模式不需关闭才使用.如果不关闭，智能启用一次事务。
			//同时如果不关闭，将会在本机提交SQL语句执行成功后自动保存，不能回滚，单机时不允许保存的语句是事物。
			CnClose();
		
		}
		public ClsSqlHelper()
		{
			// An empty AppPath is replaced by the working directory before the INI path is built
			// from it.
			if (ClsPub.isStrNull(ClsPub.AppPath)=="")
			{
				ClsPub.AppPath=System.Environment.CurrentDirectory ;
			}
			
			
			// A missing key yields ReadIni's sentinel text, which CheckOpen and CnOpen reject for
			// server and database.
			sServer=ClsIni.ReadIni("Erp","Server",ClsPub.AppPath +"\\HXErp.ini");   
			sDataBase=ClsIni.ReadIni("Erp","DataBase",ClsPub.AppPath +"\\HXErp.ini"); 
			sUser=ClsIni.ReadIni("Erp","UserName",ClsPub.AppPath +"\\HXErp.ini"); 
			sPassword=ClsIni.ReadIni("Erp","PassWord",ClsPub.AppPath +"\\HXErp.ini"); 
		}
		
		//检测数据库是否有连接
		/// <summary>
		/// 打开主数据库，内部调用。
		/// </summary>
		public bool CheckOpen()
		{
			// Checks that the server can be reached with the configured credentials, using the
			// master database, so a missing application database does not fail this test.
			if (sServer=="" || sServer=="没有找到！" )
			{
				throw  new Exception("错误的服务器名!!"+System.Environment.CurrentDirectory );
			}

			if (sDataBase=="" || sDataBase=="没有找到！" )
			{
				throw  new Exception("错误的数据库名!!"+System.Environment.CurrentDirectory );
			}	
			// Opens and closes a throwaway connection. Success returns true, and any failure is
			// rethrown with the server and database appended.
			SqlConnection cn=new SqlConnection("Data Source=" +sServer +";DataBase=master" 
				+ ";User ID="+sUser+";PWD="+sPassword+";max pool size=512" );
			try
			{
				cn.Open();
				cn.Close();
				return true;
			}
			catch(Exception ee)
			{
                    ClsPub.sErrInfo = ee.Message + "," + this.sServer + "," + this.sDataBase;
                    throw new Exception(ee.Message + "," + this.sServer + "," + this.sDataBase);
			}
		}

		/// <summary>
		/// 打开主数据库，内部调用。
		/// </summary>
		bool  CnOpen()
		{	//检查服务器名

			// Either returns true or throws. A bad configuration throws before any connection is
			// made, and a failed Open throws after recording the message in ClsPub.sErrInfo.
			if (sServer=="" || sServer=="没有找到！" )
			{
				throw  new Exception("错误的服务器名!"+System.Environment.CurrentDirectory );
			}
			//检查主数据库名
			if (sDataBase=="" || sDataBase=="没有找到！" )
			{
				throw  new Exception("错误的数据库名!");
			}
			//如果Connections不存在，
			if (MainCn==null)
			{
			
				// The connection string is built once. Changing sServer or the other settings
				// later has no effect until CnDispose clears MainCn.
				this.MainCn =new SqlConnection("Data Source=" +this.sServer +";DataBase=" 
					+ this.sDataBase +";User ID="+sUser+";PWD="+sPassword+";max pool size=512" );
			}
			
			// Only a closed connection is opened. Any other state returns true as it is.
			if (this.MainCn.State ==ConnectionState.Closed )
			{
				try
				{
					MainCn.Open();
					return true;
				}
                catch (Exception ee)
                {
                    ClsPub.sErrInfo = ee.Message + "," + this.sServer + "," + this.sDataBase;
                    throw new Exception(ee.Message + "," + this.sServer + "," + this.sDataBase);
                }

			}
			else
				return true;
		}
		/// <summary>
		/// 关闭主数据库，使用时调用。
		/// <remarks>
		/// 
		/// 仅仅关闭数据库，释放[使用的资源]，不释放[SqlConnection的资源]，
		/// 使用在窗体开始时有效。
		/// 
		/// 非常重要，所有打开的窗体必须有此函数，不可以调用CloseMain()
		/// 关闭时针对已经分配的数据库进行关闭
		/// 判断分配的数据的状态是否为为打开。
		/// </remarks>
		/// </summary>
		public void CnClose()
		{
	
			// Closes the connection but keeps the object, so CnOpen can reopen it with the same
			// settings.
			if (this.MainCn !=null) this.MainCn.Close();
			

		}
		/// <summary>
		/// 释放数据库连接，使用时调用。
		/// <remarks>
		/// 仅仅释放[SqlConnection的资源]，不关闭Connection，
		/// 使用在窗体结束时有效。
		/// 
		/// 非常重要，所有打开的窗体必须有此函数，不可以调用CloseMain()
		/// 关闭时针对已经分配的数据库进行关闭
		/// 判断分配的数据的状态是否为为打开。
		/// 
		/// 如果本机开启事务后，而未做提交或回滚，则会报：
		/// “不能释放,不完整的事务仍在进行中”的异常
		/// 
		/// 所有针对本机事务错误的要素为：
		/// 
		/// 1、必须在提交(Commit)还是回滚(Rollback)事务之间开启Connection,
		///    如果不做Commit(Rollback)直接关闭Connection，会导致，
		///    Connection关闭，Update数据没有保存。
		/// 
		/// 2、应用事务保存后重新获取Connection。
		/// 
		/// 3、在事物处理事进行提交或回滚前不能关闭Connection。
		/// 
		/// </remarks>
		/// </summary>
		public void CnDispose()
		{
			
			if (this.MainCn !=null) 
			{
				// Nulling the field makes the next CnOpen build a new connection from the current
				// settings.
				this.MainCn.Dispose ();
				MainCn=null;
			}
		}
		/// <summary>
		/// 获取输入参数，内部调用。
		/// </summary>
		public SqlParameter MakeInParam(string ParamName,SqlDbType DbType,int Size,object Value)
		{
			return	MakeParam(ParamName,DbType,Size,ParameterDirection.Input,Value);	
		}
		/// <summary>
		/// 获取一个参数，内部调用。
		/// </summary>
		SqlParameter   MakeParam(string ParamName,SqlDbType DbType,int Size,ParameterDirection Direction,object Value)
		{
			SqlParameter param;
			// A size of 0 or less uses the constructor without a size. For example, Size 50 with
			// NVarChar gives a 50-character parameter.
			if( Size >0)
				param=new SqlParameter(ParamName,DbType,Size);
			else
				param=new SqlParameter(ParamName,DbType);
			param.Direction=Direction;
			// The value is skipped only for an output parameter given null. Every other
			// combination assigns Value.
			if(!(Direction==ParameterDirection.Output && Value==null))
				param.Value=Value;
			return param;
		}

		/// <summary>
		/// 运行SQL语句，无返回，使用时调用。 RunProc(SQL语句）
		/// </summary>
		public void RunProc(string procName)
		{ 
			if (!this.CnOpen()) return;
			else
			{
				//----------------------
				try
				{
					//执行保存到SQL
					ClsPub.sSQLInfo=procName;
					// Runs the text within MainTran when one is active, with a 300-second timeout,
					// after recording the text in ClsPub.sSQLInfo.
					SqlCommand cmd=new SqlCommand(procName,this.MainCn);
					cmd.CommandTimeout =300;
					cmd.Transaction=MainTran;

					cmd.ExecuteNonQuery();
				}
				catch (Exception ee)
				{
					ClsPub.sErrInfo=ee.Message;
					throw ee;
				}
			}
		}
		/// <summary>
		/// 运行SQL语句，无返回，使用时调用。 RunProc(SQL语句，错误）
		/// </summary>
		public void RunProc(string procName,ref string sErr)
		{ 
			if (!this.CnOpen()) 
			{
				sErr="连接数据库失败！";
				return;
			}
			else
			{
				//----------------------
				try
				{
					//执行保存到SQL
					ClsPub.sSQLInfo=procName;
					SqlCommand cmd=new SqlCommand(procName,this.MainCn);
					cmd.CommandTimeout =300;
					cmd.Transaction=MainTran;

					cmd.ExecuteNonQuery();
				}
				catch (Exception ee)
				{
					sErr=ee.Message;
					ClsPub.sErrInfo=ee.Message;
					throw ee;
				}
			}
		}
		/// <summary>
		/// 运行SQL语句，返回DataSet，使用时调用。 RunProcReturn=(SQL语句，参数，表名）
		/// </summary>
		public DataSet RunProcReturn(string procName , SqlParameter[] prams,string tbName)
		{
			// The adapter already holds the opened connection and MainTran, so Fill runs in the
			// current transaction and leaves the connection open.
			SqlDataAdapter sqlDa = CreateDataAdapter(procName,prams);

			if (sqlDa == null )return null;

			DataSet dataSet=new DataSet();
			//
			try
			{
				ClsPub.sSQLInfo=procName;
				sqlDa.Fill(dataSet,tbName);
				return dataSet;
			}
			catch(Exception ee)
			{
				ClsPub.sErrInfo=ee.Message;
				throw ee;
			}

		}
		/// <summary>
		/// 运行SQL语句，返回DataSet，使用时调用。 RunProcReturn=(SQL语句，表名）
		/// </summary>
		public DataSet RunProcReturn(string procName ,string tbName)
		{
			// Same as the overload above but without caller parameters. Failures are rethrown.
			SqlDataAdapter sqlDa = CreateDataAdapter(procName,null);		
			DataSet dataSet=new DataSet();
			//
			try
			{
				ClsPub.sSQLInfo=procName;
				sqlDa.Fill(dataSet,tbName);
				return dataSet;
			}
			catch(Exception ee)
			{
				ClsPub.sErrInfo=ee.Message;
				throw ee;
			}

		}
		/// <summary>
		/// 运行SQL语句，返回DataSet，使用时调用。 RunProcReturn=(SQL语句，表名，错误）
		/// </summary>
		public DataSet RunProcReturn(string procName ,string tbName , ref string sErr)
		{
			// A Fill failure returns null with the message in sErr instead of throwing. Errors
			// thrown by CnOpen still propagate, because that call comes before the try.
			SqlDataAdapter sqlDa = CreateDataAdapter(procName,null);
			DataSet dataSet=new DataSet();
			//
			try
			{
				ClsPub.sSQLInfo=procName;
				sqlDa.Fill(dataSet,tbName);
				return dataSet;
			}
			catch(Exception ee)
			{
				sErr=ee.Message;
				ClsPub.sErrInfo=ee.Message;
				return null;
			}

		}
		/// <summary>
		/// 建立Adapter，内部调用。 
		/// </summary>
		private SqlDataAdapter CreateDataAdapter(string procName,SqlParameter[] prams)
		{
			if (!this.CnOpen()) return null;
			
			// Sets the command text, CommandType.Text and a 300-second timeout, then attaches
			// MainTran.
			SqlDataAdapter sda=new SqlDataAdapter(procName,this.MainCn); 
			
			sda.SelectCommand.CommandType=CommandType.Text;
			sda.SelectCommand.CommandTimeout =300;
			sda.SelectCommand.Transaction=MainTran;
			if (prams != null)
			{
				//将参数添加到sda的参数
				foreach (SqlParameter parameter in prams)
					sda.SelectCommand.Parameters.Add(parameter);			
			}			
			// Every adapter also carries an integer ReturnValue parameter after the caller's
			// parameters.
			sda.SelectCommand.Parameters.Add (
				new SqlParameter("ReturnValue", SqlDbType.Int, 4,
				ParameterDirection.ReturnValue, false, 0,0,string.Empty, DataRowVersion.Default, null)); 
			return sda;			
		}
		/// <summary>
		/// 建立SqlCommand，内部调用。 
		/// </summary>
		private SqlCommand CreateCommand(string procName,SqlParameter[] prams)
		{
			if (!this.CnOpen()) return null;

			// Builds the same command setup as CreateDataAdapter, including the ReturnValue
			// parameter.
			SqlCommand cmd = new SqlCommand(procName,MainCn);
			cmd.CommandType=CommandType.Text;
			cmd.CommandTimeout =300;
			cmd.Transaction=MainTran;
			if (prams!=null)
			{
				//将参数添加到cmd的参数
				foreach (SqlParameter parameter in prams)
					cmd.Parameters.Add(parameter);
			}
			// Add return value parameter
			cmd.Parameters.Add (
				new SqlParameter("ReturnValue", SqlDbType.Int, 4,
					ParameterDirection.ReturnValue, false, 0,0,string.Empty, DataRowVersion.Default, null));
			return cmd;
			
		}
		/// <summary>
		/// 大文件打包，使用时调用。 
		/// </summary>
		public bool CreateCommand(string procName,  byte[] FileList ,ref string sErr)
		{
			// Configuration or open errors raised by CnOpen are caught here too, so the result is
			// false with sErr set instead of an exception.
			try
			{
				if (!this.CnOpen())
				{
					sErr="连接失败！";
					return false;
				}

				SqlCommand cmd = new SqlCommand (procName,MainCn);
				cmd.CommandTimeout =300;
				cmd.Transaction=MainTran;
				// The byte array is passed as the @FileList parameter, so the statement text must
				// refer to that name.
				cmd.Parameters.AddWithValue ("@FileList",FileList);
				cmd.ExecuteNonQuery();
				return true;
			}
            catch (Exception ee)
            {
                sErr = ee.Message;
                return false;
            }
            

		}
		
		/// <summary>
		/// 运行SQL语句，取回DataReader。
		/// </summary>
		public SqlDataReader RunReader(string sSQL ,string tbName , ref string sErr)
		{
			if (!this.CnOpen())
			{
				sErr="连接数据库失败！";
				return null;
			}

			// CnOpen sits outside this try, so configuration or connection errors throw, while
			// execution errors return null with sErr set.
			try
			{
				ClsPub.sSQLInfo=sSQL;

				SqlCommand cmd=new SqlCommand(sSQL,this.MainCn);
				cmd.CommandTimeout =300;
				cmd.Transaction=MainTran;

				// The returned reader keeps MainCn busy, and the caller must close it before the
				// next command on this helper.
				return cmd.ExecuteReader();
			}
			catch(Exception ee)
			{
				ClsPub.sErrInfo=ee.Message;
				sErr=ee.Message;
				return null;
			}

		}
		#region IDisposable Members

		public void Dispose()
		{
			// Disposing releases the connection through CnDispose. The helper can still be used
			// afterward, because CnOpen will build a new connection.
			CnDispose();
		}

		#endregion
	}

	
}
