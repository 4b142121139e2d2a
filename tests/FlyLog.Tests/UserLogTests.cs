/*
 * Integration tests for Fly.Log. SysLogManager writes JSON lines to a dated file. UserLogManager
 * inserts User_Log rows, with an optional User_Log_Data row holding JSON of the current and
 * original objects. It reads them back through GetLog filters and writes to user.log when the
 * database write fails. The Database fixture is shared by the class; it runs a helper server under
 * mono on port 14339 over a new database file seeded from User_Log.sql. It can be stopped and
 * restarted to simulate an outage, and its Execute runs raw SQL with the connection string from
 * the log configuration section.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fly.Log;
using Xunit;

public class UserLogTests : IClassFixture<UserLogTests.Database>
{
    /// <summary>The SQL Server stand-in on the port the configuration names, over a new SQLite file.</summary>
    public class Database : IDisposable
    {
        public readonly string File = Path.Combine(Path.GetTempPath(), "flylog-" + Guid.NewGuid().ToString("N") + ".db");
        private Process process;

        public Database() { Start(); }

        public void Start()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "SqlServer.exe") + " 14339 " + File + " " + Path.Combine(dir, "User_Log.sql"))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so no test connects before the server
            // is ready.
            process.StandardOutput.ReadLine();
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public int Execute(string sql)
        {
            var section = (LogConfigurationSection)ConfigurationManager.GetSection("logConfigurationSectionGroup/logConfigurationSection");
            using (var connection = new SqlConnection(section.DbConnectionSetting.ConnectionString))
            {
                connection.Open();
                // ExecuteScalar gives the first column of the first row, for example a count(1),
                // converted to int.
                return Convert.ToInt32(new SqlCommand(sql, connection).ExecuteScalar());
            }
        }

        public void Dispose()
        {
            Stop();
            // The process is stopped first so the database file is no longer held when it is
            // deleted.
            System.IO.File.Delete(File);
        }
    }

    private readonly Database db;

    public UserLogTests(Database db) { this.db = db; }

    static string LogFile(string name)
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        // A missing file gives an empty string, so Contains and DoesNotContain still work before
        // any log was written.
        if (!File.Exists(path)) return "";
        // FileShare.ReadWrite lets the file be read while the logger may still hold it open for
        // writing.
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    static User_Log NewLog(string objectId, string app = "APP", string function = "F1", string type = "edit", string user = "u1", string area = "North")
    {
        // IsrtDate is set to the year 2000, but the next test finds a stored date close to now.
        // The manager stamps its own date.
        return new User_Log { ObjectId = objectId, AppId = app, FunctionId = function, FunctionType = type, IsrtUser = user, IsrtUserArea = area, Content = "changed", IsrtDate = new DateTime(2000, 1, 1) };
    }

    [Fact]
    public void WritesASystemLogLineToTheDatedFile()
    {
        string first = Guid.NewGuid().ToString("N"), second = Guid.NewGuid().ToString("N");
        SysLogManager.Log(new Sys_Log { ErrorCode = "E1", ErrorMessage = first, LogDate = DateTime.Now });
        SysLogManager.Log(new Sys_Log { ErrorCode = "E2", ErrorMessage = second, LogDate = DateTime.Now });
        string text = LogFile("sys_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        Assert.Contains("\"ErrorMessage\":\"" + first + "\"", text);
        // The second message appears on exactly one line, so each entry is written as a line of
        // its own.
        Assert.Single(text.Split('\n'), line => line.Contains(second));
        // System log messages do not reach the user log file.
        Assert.DoesNotContain(first, LogFile("user.log"));
    }

    [Fact]
    public void AddsAUserLogRowWithItsStampedDate()
    {
        DateTime before = DateTime.Now.AddSeconds(-1);
        UserLogManager.Log(NewLog("single"));
        var row = UserLogManager.GetLog("APP", "F1", "edit", "single", "u1", "", "", "").Single();
        Assert.Equal("changed", row.Content);
        Assert.True(row.IsrtDate >= before && row.IsrtDate <= DateTime.Now.AddSeconds(1));
    }

    [Fact]
    public void AddsTheLogAndItsDataInOneTransaction()
    {
        UserLogManager.Log(NewLog("with-data"), new { Name = "new" }, new { Name = "old" });
        int id = UserLogManager.GetLog("APP", "", "", "with-data", "", "", "").Single().Id;
        // The data row is found by its log Id, with the JSON of the new and old objects matched
        // through LIKE.
        Assert.Equal(1, db.Execute("select count(1) from User_Log_Data where LogId = " + id + " and CurrentData like '%\"new\"%' and OriginalData like '%\"old\"%'"));

        UserLogManager.Log(NewLog("no-original"), new { Name = "only" });
        int second = UserLogManager.GetLog("APP", "", "", "no-original", "", "", "").Single().Id;
        // With no original object given, OriginalData is stored as an empty string, not null.
        Assert.Equal(1, db.Execute("select count(1) from User_Log_Data where LogId = " + second + " and OriginalData = ''"));
    }

    [Fact]
    public void RollsBackAndWritesTheFileWhenTheDataInsertFails()
    {
        // Renaming the table makes the data insert fail after the log row insert. "select 0" gives
        // Execute a scalar to return. The finally block restores the table for later tests.
        db.Execute("alter table User_Log_Data rename to User_Log_Data_Away; select 0");
        try
        {
            UserLogManager.Log(NewLog("rolled-back"), new { Name = "lost" });
        }
        finally
        {
            db.Execute("alter table User_Log_Data_Away rename to User_Log_Data; select 0");
        }
        // The log row is absent, so both inserts were rolled back together. The file then holds
        // the log JSON and the data after a "DATA:" prefix.
        Assert.Empty(UserLogManager.GetLog("APP", "", "", "rolled-back", "", "", ""));
        Assert.Contains("\"ObjectId\":\"rolled-back\"", LogFile("user.log"));
        Assert.Contains("DATA:{\"Name\":\"lost\"}", LogFile("user.log"));
    }

    [Fact]
    public void FallsBackToTheFileWhenTheDatabaseIsDown()
    {
        db.Stop();
        try
        {
            UserLogManager.Log(NewLog("offline"));
        }
        finally
        {
            // The shared server is restarted in finally so the remaining tests in the class still
            // have a database.
            db.Start();
        }
        Assert.Contains("\"ObjectId\":\"offline\"", LogFile("user.log"));
        // Nothing was stored while the server was down.
        Assert.Empty(UserLogManager.GetLog("APP", "", "", "offline", "", "", ""));
    }

    [Fact]
    public void WritesTheFileWhenTheDatabaseGoesDownAfterACommittedLog()
    {
        UserLogManager.Log(NewLog("committed"), new { Name = "first" });
        db.Stop();
        try
        {
            UserLogManager.Log(NewLog("after-commit"), new { Name = "second" });
        }
        finally
        {
            db.Start();
        }
        Assert.Contains("\"ObjectId\":\"after-commit\"", LogFile("user.log"));
    }

    [Fact]
    public void GetLogSelectsTheRowsOfEachFilter()
    {
        // The database is shared across the class, so a random app id keeps these rows apart from
        // other tests.
        string app = "Q" + Guid.NewGuid().ToString("N").Substring(0, 8);
        UserLogManager.Log(NewLog("a", app, "F1", "edit", "u1", "NorthEast"));
        UserLogManager.Log(NewLog("b", app, "F2", "edit", "u2", "South"));
        UserLogManager.Log(NewLog("c", app, "F1", "delete", "u2", "North"));
        Func<System.Collections.Generic.IList<User_Log>, string> ids = rows => string.Join(",", rows.Select(r => r.ObjectId).OrderBy(o => o));

        // Empty filter strings match every row.
        Assert.Equal("a,b,c", ids(UserLogManager.GetLog(app, "")));
        Assert.Equal("a,c", ids(UserLogManager.GetLog(app, "F1")));
        Assert.Equal("c", ids(UserLogManager.GetLog(app, "", "delete")));
        Assert.Equal("b", ids(UserLogManager.GetLog(app, "", "", "b", "", "", "")));
        Assert.Equal("b,c", ids(UserLogManager.GetLog(app, "", "", "", "u2", "", "")));
        // "North" matches both North and NorthEast but not South, so the area filter is not an
        // exact comparison.
        Assert.Equal("a,c", ids(UserLogManager.GetLog(app, "", "", "", "", "", "", "North")));
        string today = DateTime.Today.ToString("yyyy-MM-dd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        // Rows are stamped with the current time, so a range from today to tomorrow holds all
        // three. An end of today's date excludes them, since they were stamped after midnight.
        Assert.Equal("a,b,c", ids(UserLogManager.GetLog(app, "", "", "", "", today, tomorrow)));
        Assert.Empty(UserLogManager.GetLog(app, "", "", "", "", "", today));
    }
}
