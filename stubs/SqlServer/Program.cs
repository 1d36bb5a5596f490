// Stand-in for Microsoft SQL Server, so that Pub_Class's ClsSqlHelper can run where SQL Server cannot.
// It speaks the part of TDS 7.4 that SqlClient uses for ClsSqlHelper's calls (PRELOGIN without encryption,
// LOGIN7, SQL batch, RPC sp_executesql, transaction manager requests) and hands every statement to SQLite,
// one SQLite file per database name (<name>.db) in the data folder.
// Start: dotnet run --project stubs/SqlServer -- <port> <data folder> <user> <password>
// It listens on 127.0.0.1 only and prints the port (0 takes a free one).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

class Program
{
	public static string Folder, User, Password;

	static void Main(string[] args)
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		Folder = args[1]; User = args[2]; Password = args[3];
		Directory.CreateDirectory(Folder);
		var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine(((IPEndPoint)listener.LocalEndpoint).Port);
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
		}
	}
}

class Session
{
	// Chinese_PRC_CI_AS: LCID 0x0804, ignore case; varchar goes as code page 936
	static readonly byte[] Collation = { 0x04, 0x08, 0x10, 0x00, 0x00 };
	static readonly Encoding Ansi = Encoding.GetEncoding(936);
	readonly Stream net;
	readonly MemoryStream o = new MemoryStream();
	readonly BinaryWriter w;
	SqliteConnection db;
	SqliteTransaction tx;
	long txId;
	bool rpc;

	public Session(Stream net) { this.net = net; w = new BinaryWriter(o); }

	public void Run()
	{
		try
		{
			for (byte[] h = new byte[8], next = new byte[8]; Fill(h);)
			{
				// a message: packets up to the one marked end of message
				var m = new MemoryStream();
				for (byte[] p = h; ; p = next)
				{
					var d = new byte[(p[2] << 8 | p[3]) - 8];
					Fill(d);
					m.Write(d);
					if ((p[1] & 1) == 1 || !Fill(next)) break;
				}
				if ((h[1] & 8) != 0) { tx?.Dispose(); tx = null; } // a pooled connection's reset
				if (!Handle(h[0], m.ToArray())) break;
			}
		}
		catch (IOException) { }
		finally { tx?.Dispose(); db?.Dispose(); net.Dispose(); }
	}

	bool Fill(byte[] b)
	{
		for (int n = 0, r; n < b.Length; n += r)
			if ((r = net.Read(b, n, b.Length - n)) == 0) return false;
		return true;
	}

	// Sends what is in o as one response message, in packets of at most 4096 bytes.
	void Send()
	{
		byte[] d = o.ToArray();
		byte id = 1;
		int n = 0;
		do
		{
			int len = Math.Min(4088, d.Length - n);
			net.Write(new byte[] { 4, (byte)(n + len == d.Length ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, id++, 0 });
			net.Write(d, n, len);
			n += len;
		} while (n < d.Length);
		o.SetLength(0);
	}

	bool Handle(byte type, byte[] m)
	{
		int p = type == 1 || type == 3 || type == 14 ? BitConverter.ToInt32(m, 0) : 0; // past ALL_HEADERS
		rpc = type == 3;
		try
		{
			switch (type)
			{
				case 18: // PRELOGIN: version 16.0, encryption not supported
					w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
					break;
				case 16:
					if (!Login(m)) { Send(); return false; }
					break;
				case 1:
					Execute(Encoding.Unicode.GetString(m, p, m.Length - p), new List<SqliteParameter>());
					break;
				case 3:
					Rpc(m, p);
					break;
				case 14:
					int request = BitConverter.ToUInt16(m, p);
					if (request == 5)
					{
						tx = db.BeginTransaction();
						txId++;
						Token(0xE3, () => { w.Write((byte)8); w.Write((byte)8); w.Write(txId); w.Write((byte)0); });
					}
					else EndTran(request == 7);
					Done(0xFD, 0, 0);
					break;
			}
		}
		catch (Exception e)
		{
			// Errors carry SQLite's error code, or 50000 for any other exception, as their number,
			// unlike SQL Server, whose own numbers (such as 2627 for a duplicate key) callers may
			// test.
			Error(e is SqliteException s ? s.SqliteErrorCode : 50000, 16, e.Message);
			Done(rpc ? (byte)0xFE : (byte)0xFD, 2, 0);
		}
		Send();
		return true;
	}

	void EndTran(bool commit)
	{
		if (commit) tx.Commit(); else tx.Rollback();
		tx.Dispose();
		tx = null;
		Token(0xE3, () => { w.Write((byte)(commit ? 9 : 10)); w.Write((byte)0); w.Write((byte)8); w.Write(txId); });
	}

	bool Login(byte[] m)
	{
		string Text(int at, int n) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), n * 2);
		int Count(int at) => BitConverter.ToUInt16(m, at + 2);
		string user = Text(40, Count(40)), database = Text(68, Count(68));
		var pw = new byte[Count(44) * 2];
		for (int i = 0; i < pw.Length; i++)
		{
			int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
			pw[i] = (byte)(b << 4 | b >> 4);
		}
		// Only the one user and password given on the command line are accepted, unlike SQL
		// Server's own logins and Windows authentication.
		if (user != Program.User || Encoding.Unicode.GetString(pw) != Program.Password)
		{
			Error(18456, 14, "Login failed for user '" + user + "'.");
			Done(0xFD, 2, 0);
			return false;
		}
		// An empty database name opens master.db here, while SQL Server would use the login's
		// default database.
		if (database == "") database = "master";
		db = new SqliteConnection("Data Source=" + Path.Combine(Program.Folder, database + ".db"));
		db.Open();
		Token(0xE3, () => { w.Write((byte)1); BVarChar(database); BVarChar("master"); });
		Token(0xE3, () => { w.Write((byte)4); BVarChar(BitConverter.ToInt32(m, 8).ToString()); BVarChar("4096"); });
		Token(0xE3, () => { w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0); });
		Token(0xAD, () => { w.Write(new byte[] { 1, 0x74, 0, 0, 4 }); BVarChar("SqlServer stand-in"); w.Write(new byte[] { 16, 0, 0, 0 }); });
		Done(0xFD, 0, 0);
		return true;
	}

	// RPC: sp_executesql with @stmt, @params and the parameters themselves.
	void Rpc(byte[] m, int p)
	{
		int nameLength = BitConverter.ToUInt16(m, p);
		p += (nameLength == 0xFFFF ? 4 : 2 + nameLength * 2) + 2;
		string sql = null;
		var ps = new List<SqliteParameter>();
		for (int i = 0; p < m.Length; i++)
		{
			string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
			p += 2 + m[p] * 2;
			object v = Value(m, ref p);
			if (i == 0) sql = (string)v;
			else if (i > 1) ps.Add(new SqliteParameter(name, v ?? DBNull.Value));
		}
		Execute(sql, ps);
	}

	// Reads a parameter's TYPE_INFO and value.
	static object Value(byte[] m, ref int p)
	{
		byte t = m[p++];
		if (t == 0x26 || t == 0x68 || t == 0x6D || t == 0x6F || t == 0x6A || t == 0x6C)
		{
			int scale = t == 0x6A || t == 0x6C ? m[p += 2] : 0;
			int n = m[++p], at = ++p;
			p += n;
			if (n == 0) return null;
			switch (t)
			{
				case 0x26: return n == 8 ? BitConverter.ToInt64(m, at) : BitConverter.ToInt32(m, at);
				case 0x68: return m[at] != 0;
				case 0x6D: return BitConverter.ToDouble(m, at);
				case 0x6F: return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(BitConverter.ToUInt32(m, at + 4) * 10 / 3.0);
			}
			var b = new byte[16];
			Array.Copy(m, at + 1, b, 0, n - 1);
			// Decimal and numeric parameters are bound as double, so values can lose precision,
			// unlike SQL Server, which keeps them exact.
			return (double)new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), m[at] == 0, (byte)scale);
		}
		bool binary = t == 0xA5 || t == 0xAD, unicode = t == 0xE7 || t == 0xEF;
		// Parameter types not handled above, such as uniqueidentifier or datetime2, are refused
		// here, though SQL Server accepts them.
		if (!binary && !unicode && t != 0xA7 && t != 0xAF) throw new NotSupportedException("TDS type 0x" + t.ToString("X2"));
		int max = BitConverter.ToUInt16(m, p);
		p += binary ? 2 : 7;
		var data = new MemoryStream();
		if (max == 0xFFFF)
		{
			p += 8;
			if (BitConverter.ToInt64(m, p - 8) == -1) return null;
			for (int c; (c = BitConverter.ToInt32(m, p)) != 0; p += 4 + c) data.Write(m, p + 4, c);
			p += 4;
		}
		else
		{
			int n = BitConverter.ToUInt16(m, p);
			p += 2;
			if (n == 0xFFFF) return null;
			data.Write(m, p, n);
			p += n;
		}
		return binary ? data.ToArray() : (unicode ? Encoding.Unicode : Ansi).GetString(data.ToArray());
	}

	void Execute(string sql, List<SqliteParameter> ps)
	{
		using var cmd = db.CreateCommand();
		cmd.CommandText = sql;
		cmd.Transaction = tx;
		cmd.Parameters.AddRange(ps);
		using var r = cmd.ExecuteReader();
		do if (r.FieldCount > 0) Result(r); while (r.NextResult());
		int count = r.RecordsAffected;
		if (rpc)
		{
			w.Write((byte)0x79); // RETURNSTATUS
			w.Write(0);
		}
		Done(rpc ? (byte)0xFE : (byte)0xFD, count < 0 ? 0 : 0x10, Math.Max(count, 0));
	}

	// One result set: COLMETADATA typed from the values SQLite returns, ROWs, DONE.
	void Result(SqliteDataReader r)
	{
		int n = r.FieldCount;
		var kinds = new char[n];
		for (int i = 0; i < n; i++) kinds[i] = Kind(r.GetDataTypeName(i).ToUpperInvariant());
		var rows = new List<object[]>();
		var seen = new char[n];
		while (r.Read())
		{
			var v = new object[n];
			r.GetValues(v);
			rows.Add(v);
			for (int i = 0; i < n; i++)
			{
				char c = v[i] is long ? 'i' : v[i] is double ? 'f' : v[i] is string ? 's' : v[i] is byte[] ? 'b' : seen[i];
				seen[i] = seen[i] == 0 || seen[i] == c ? c : "if".Contains(seen[i]) && "if".Contains(c) ? 'f' : 's';
			}
		}
		w.Write((byte)0x81);
		w.Write((short)n);
		for (int i = 0; i < n; i++)
		{
			if (seen[i] != 0) kinds[i] = seen[i];
			w.Write(0);
			w.Write((short)1);
			// Columns are reported only as bigint, float, nvarchar(max) or varbinary(max), chosen
			// from the values SQLite returns (integers mixed with reals give float, other mixes
			// give nvarchar). Readers therefore get long and double where SQL Server would report
			// the declared type, such as int or decimal.
			switch (kinds[i])
			{
				case 'i': w.Write(new byte[] { 0x26, 8 }); break;
				case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
				case 's': w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(Collation); break;
				default: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
			}
			BVarChar(r.GetName(i));
		}
		foreach (var v in rows)
		{
			w.Write((byte)0xD1);
			for (int i = 0; i < n; i++)
			{
				bool isNull = v[i] is DBNull;
				switch (kinds[i])
				{
					case 'i': w.Write((byte)(isNull ? 0 : 8)); if (!isNull) w.Write(Convert.ToInt64(v[i])); break;
					case 'f': w.Write((byte)(isNull ? 0 : 8)); if (!isNull) w.Write(Convert.ToDouble(v[i])); break;
					default:
						// PLP: total length, one chunk, terminator
						byte[] b = isNull ? null : v[i] as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v[i], System.Globalization.CultureInfo.InvariantCulture));
						w.Write(b == null ? -1L : b.Length);
						if (b != null && b.Length > 0) { w.Write(b.Length); w.Write(b); }
						if (b != null) w.Write(0);
						break;
				}
			}
		}
		Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, rows.Count);
	}

	// SQLite's type affinity of a declared type, for a column that has no value to go by.
	static char Kind(string t) =>
		t.Contains("INT") ? 'i' : t.Contains("CHAR") || t.Contains("CLOB") || t.Contains("TEXT") ? 's' :
		t.Contains("BLOB") ? 'b' : t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB") ? 'f' : 's';

	void Token(byte type, Action body)
	{
		w.Write(type);
		long at = o.Position;
		w.Write((short)0);
		body();
		long end = o.Position;
		o.Position = at;
		w.Write((short)(end - at - 2));
		o.Position = end;
	}

	void BVarChar(string s)
	{
		w.Write((byte)s.Length);
		w.Write(Encoding.Unicode.GetBytes(s));
	}

	void Error(int number, byte level, string message) => Token(0xAA, () =>
	{
		w.Write(number);
		w.Write((byte)1);
		w.Write(level);
		w.Write((short)message.Length);
		w.Write(Encoding.Unicode.GetBytes(message));
		BVarChar("SqlServer stand-in");
		BVarChar("");
		w.Write(1);
	});

	void Done(byte token, int status, long rows)
	{
		w.Write(token);
		w.Write((short)status);
		w.Write((short)0);
		w.Write(rows);
	}
}
