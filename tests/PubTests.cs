/*
 * Tests the INI reader and writer and list item sorting. NewFolder gives each caller a fresh
 * temporary directory, so ini files from different tests stay apart. Parallel test runs are turned
 * off for the whole assembly.
 */
using System;
using System.IO;
using Pub_Class;
using Xunit;

// ClsPub.AppPath is shared by every test, and the grids share one display: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PubTests
{
	public static string NewFolder()
	{
		// A GUID in "N" form has no dashes, giving a unique plain folder name.
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	[Fact]
	public void IniKeepsKeysInTheirSections()
	{
		string dir = NewFolder();
		string file = dir + "\\HXErp.ini";
		ClsIni.WriteIni("Erp", "Server", "127.0.0.1", file);
		ClsIni.WriteIni("Grid", "客户", "合计", file);
		ClsIni.WriteIni("Erp", "DataBase", "HXErp", file);
		// Section and key names match regardless of case.
		Assert.Equal("127.0.0.1", ClsIni.ReadIni("erp", "SERVER", file));
		Assert.Equal("合计", ClsIni.ReadIni("Grid", "客户", file));
		ClsIni.WriteIni("Erp", "Server", "localhost", file);
		Assert.Equal("localhost", ClsIni.ReadIni("Erp", "Server", file));
		// A missing key and a missing file both return "没有找到！" rather than throwing.
		Assert.Equal("没有找到！", ClsIni.ReadIni("Erp", "UserName", file));
		Assert.Equal("没有找到！", ClsIni.ReadIni("Erp", "Server", dir + "\\none.ini"));
		// Rewriting a key replaces its line in place; sections keep the order in which they were
		// first written, lines end in "\n", and no blank line separates sections.
		Assert.Equal("[Erp]\nServer=localhost\nDataBase=HXErp\n[Grid]\n客户=合计\n", File.ReadAllText(Path.Combine(dir, "HXErp.ini")));
	}

	[Fact]
	public void IniReadsAFileWrittenByHand()
	{
		string dir = NewFolder();
		File.WriteAllText(Path.Combine(dir, "HXErp.ini"), "; ERP\n[Other]\nServer=x\n\n[ Erp ]\n  Server  =  db1  \n\n[Grid]\n");
		// Comment lines, blank lines and spaces around section names, keys and values are skipped
		// when reading.
		Assert.Equal("db1", ClsIni.ReadIni("Erp", "Server", dir + "\\HXErp.ini"));
		ClsIni.WriteIni("Erp", "DataBase", "HXErp", dir + "\\HXErp.ini");
		// A new key goes after the last key of its section, before the blank line, and the rest of
		// the file is left as it was.
		Assert.Equal("; ERP\n[Other]\nServer=x\n\n[ Erp ]\n  Server  =  db1  \nDataBase=HXErp\n\n[Grid]\n", File.ReadAllText(Path.Combine(dir, "HXErp.ini")));
	}

	[Fact]
	public void ListItemsSortByTabIndex()
	{
		var items = new[] { new ClsListItem(3, "c", "3"), new ClsListItem(1, "a", "1"), new ClsListItem(2, "b", "2") };
		Array.Sort(items);
		// Items sort by their first constructor argument; comparing an item with anything else
		// throws.
		Assert.Equal("abc", items[0].Text + items[1].Text + items[2].Text);
		Assert.Throws<NotImplementedException>(() => items[0].CompareTo("a"));
	}
}
