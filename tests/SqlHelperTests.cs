/*
 * Tests ClsSqlHelper against a live server, configured only through the HXErp.ini that the
 * constructor writes under a fresh ClsPub.AppPath. Each test gets a new database name, which keeps
 * its tables apart from those of other tests. The tests cover connection checks and login errors,
 * plain and parameterised queries, and error reporting with and without an error argument. They
 * also cover transactions, data readers, binary parameters and queries after closing.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Pub_Class;
using Xunit;

// Runs against the SQL Server stand-in that run.sh starts (its port in SQL_PORT, login sa / HXErp).
// Each test works in a database of its own.
public class SqlHelperTests
{
	readonly string ini;

	public SqlHelperTests()
	{
		ClsPub.AppPath = PubTests.NewFolder();
		ini = ClsPub.AppPath + "\\HXErp.ini";
		// SQL Server connection strings name a port after a comma following the host; the port
		// comes from SQL_PORT.
		ClsIni.WriteIni("Erp", "Server", "127.0.0.1," + Environment.GetEnvironmentVariable("SQL_PORT"), ini);
		ClsIni.WriteIni("Erp", "DataBase", "t" + Guid.NewGuid().ToString("N"), ini);
		ClsIni.WriteIni("Erp", "UserName", "sa", ini);
		ClsIni.WriteIni("Erp", "PassWord", "HXErp", ini);
	}

	static ClsSqlHelper WithGoods()
	{
		var h = new ClsSqlHelper();
		// Two of the three names start with "客户", which the LIKE query below relies on.
		h.RunProc("create table goods(id int, name nvarchar(20), qty float); insert into goods values(1,'客户甲',2.5),(2,'合计乙',4),(3,'客户丙',1)");
		return h;
	}

	[Fact]
	public void ChecksTheServerThroughMaster()
	{
		Assert.True(new ClsSqlHelper().CheckOpen());
		// The table made through ClsSqlHelperMaster is found there but not by ClsSqlHelper, whose
		// ref overload returns null for the failed count; count(*) comes back as a long.
		new ClsSqlHelperMaster().RunProc("create table if not exists erp_check(x int)");
		Assert.Equal(0L, new ClsSqlHelperMaster().RunProcReturn("select count(*) from erp_check", "c").Tables[0].Rows[0][0]);
		string sErr = "";
		Assert.Null(new ClsSqlHelper().RunProcReturn("select count(*) from erp_check", "c", ref sErr));
	}

	[Fact]
	public void RefusesAWrongLoginOrAMissingServerName()
	{
		ClsIni.WriteIni("Erp", "PassWord", "wrong", ini);
		var e = Assert.Throws<Exception>(() => new ClsSqlHelper().CheckOpen());
		Assert.Contains("Login failed for user 'sa'.", e.Message);
		// Besides throwing, a failed login leaves the server's message in ClsPub.sErrInfo.
		Assert.Contains("Login failed", ClsPub.sErrInfo);
		Assert.Throws<Exception>(() => new ClsSqlHelper().RunProc("select 1"));
		ClsIni.WriteIni("Erp", "Server", "", ini);
		// An empty server name, or no ini file at all, fails with a message starting "错误的服务器名".
		Assert.StartsWith("错误的服务器名", Assert.Throws<Exception>(() => new ClsSqlHelper().CheckOpen()).Message);
		File.Delete(Path.Combine(ClsPub.AppPath, "HXErp.ini"));
		Assert.StartsWith("错误的服务器名", Assert.Throws<Exception>(() => new ClsSqlHelper().RunProc("select 1")).Message);
	}

	[Fact]
	public void RunsStatementsAndReportsTheServersError()
	{
		var h = WithGoods();
		Assert.Equal(3L, h.RunProcReturn("select count(*) from goods", "c").Tables[0].Rows[0][0]);
		string sErr = "";
		// The ref overload of RunProc still throws, and it also fills sErr with the server's
		// message.
		Assert.ThrowsAny<Exception>(() => h.RunProc("insert into nosuch values(1)", ref sErr));
		Assert.Contains("no such table: nosuch", sErr);
		Assert.Contains("no such table: nosuch", Assert.ThrowsAny<Exception>(() => h.RunProc("select * from nosuch")).Message);
		// The statement that failed is kept in ClsPub.sSQLInfo.
		Assert.Equal("select * from nosuch", ClsPub.sSQLInfo);
	}

	[Fact]
	public void ReturnsDataSetsWithAndWithoutParameters()
	{
		var h = WithGoods();
		DataTable t = h.RunProcReturn("select id, name, qty from goods where name like @name order by id",
			new[] { h.MakeInParam("@name", SqlDbType.VarChar, 20, "客户%") }, "goods").Tables["goods"];
		Assert.Equal(2, t.Rows.Count);
		Assert.Equal("客户甲", t.Rows[0]["name"]);
		Assert.Equal(2.5, t.Rows[0]["qty"]);
		Assert.Equal(3L, t.Rows[1]["id"]);
		t = h.RunProcReturn("select name from goods where qty > @qty and id <> @id",
			new[] { h.MakeInParam("@qty", SqlDbType.Float, 0, 2.0), h.MakeInParam("@id", SqlDbType.Int, 0, 1) }, "goods").Tables[0];
		Assert.Equal("合计乙", Assert.Single(t.Rows.Cast<DataRow>())["name"]);
		string sErr = "";
		Assert.Null(h.RunProcReturn("select * from nosuch", "goods", ref sErr));
		Assert.Contains("no such table", sErr);
		// Without an error argument, the failed query throws SqlException instead of returning
		// null.
		Assert.Throws<System.Data.SqlClient.SqlException>(() => h.RunProcReturn("select * from nosuch", "goods"));
	}

	[Fact]
	public void KeepsStatementsOnCommitOnly()
	{
		var h = WithGoods();
		h.BeginTran();
		h.RunProc("delete from goods");
		h.RollBack();
		Assert.Equal(3L, h.RunProcReturn("select count(*) from goods", "c").Tables[0].Rows[0][0]);
		h.BeginTran();
		h.RunProc("delete from goods where id = 1");
		// Inside the transaction the same helper already sees the delete; a new helper sees it
		// only after Commit.
		Assert.Equal(2L, h.RunProcReturn("select count(*) from goods", "c").Tables[0].Rows[0][0]);
		h.Commit();
		Assert.Equal(2L, new ClsSqlHelper().RunProcReturn("select count(*) from goods", "c").Tables[0].Rows[0][0]);
	}

	[Fact]
	public void ReadsRowsWithADataReader()
	{
		var h = WithGoods();
		string sErr = "";
		var names = "";
		using (var r = h.RunReader("select name from goods order by id", "goods", ref sErr))
			while (r.Read()) names += r.GetString(0) + ",";
		Assert.Equal("客户甲,合计乙,客户丙,", names);
		Assert.Null(h.RunReader("select * from nosuch", "goods", ref sErr));
		Assert.Contains("no such table", sErr);
		h.BeginTran();
		h.RunProc("delete from goods where id = 2");
		names = "";
		// This reader runs inside the open transaction and already misses row 2; it is disposed
		// before RollBack.
		using (var r = h.RunReader("select name from goods order by id", "goods", ref sErr))
			while (r.Read()) names += r.GetString(0) + ",";
		h.RollBack();
		Assert.Equal("客户甲,客户丙,", names);
	}

	[Fact]
	public void StoresAFilesBytes()
	{
		var h = new ClsSqlHelper();
		h.RunProc("create table files(data varbinary)");
		// 100 KiB from a seeded Random repeat between runs; CreateCommand binds them to @FileList
		// and reports failure by returning false with the message in sErr.
		var bytes = new byte[100 * 1024];
		new Random(7).NextBytes(bytes);
		string sErr = "";
		Assert.True(h.CreateCommand("insert into files values(@FileList)", bytes, ref sErr), sErr);
		Assert.Equal(bytes, (byte[])h.RunProcReturn("select data from files", "files").Tables[0].Rows[0][0]);
		Assert.False(h.CreateCommand("insert into nosuch values(@FileList)", bytes, ref sErr));
		Assert.Contains("no such table", sErr);
		h.BeginTran();
		Assert.True(h.CreateCommand("insert into files values(@FileList)", bytes, ref sErr), sErr);
		h.RollBack();
		// The rolled-back insert leaves only the first row.
		Assert.Equal(1, h.RunProcReturn("select data from files", "files").Tables[0].Rows.Count);
	}

	[Fact]
	public void ClosesAndReleasesTheConnection()
	{
		using (var h = WithGoods())
		{
			h.CnClose();
			// After CnClose, and even after CnDispose, the same helper still answers queries.
			Assert.Equal(3, h.RunProcReturn("select * from goods", "goods").Tables[0].Rows.Count);
			h.CnDispose();
			Assert.Equal(3, h.RunProcReturn("select * from goods", "goods").Tables[0].Rows.Count);
		}
	}
}
