using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using JalriMex.CcTool.DAL;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.CcTool
{
  /// <summary>
  /// Tests that use the tool's settings file and store run one at a time.
  /// </summary>
  [CollectionDefinition("CcStore", DisableParallelization = true)]
  public class CcStoreCollection
  {
  }

  /// <summary>
  /// Points the tool's store ([DB] PATH) at a fresh file for each test.
  /// </summary>
  [Collection("CcStore")]
  public abstract class StoreTest : IDisposable
  {
    protected readonly string Db = Path.Combine(Path.GetTempPath(), "cc-" + Guid.NewGuid() + ".db");

    static StoreTest()
    {
      // A program's BaseDirectory ends with a separator, and the tool joins file names onto it;
      // the test host's has none (Mono), so it is put back here.
      if (typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(AppDomain.CurrentDomain) is AppDomainSetup setup)
      {
        setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
      }
    }

    protected StoreTest()
    {
      BaseUtil.ini.SetValue("DB", "PATH", Db);
    }

    /// <summary>Runs the SQL with its ? parameters given in order.</summary>
    protected static int Exec(string sql, params object[] args)
    {
      using (var conn = BaseDAL.Open())
      using (var cmd = new SQLiteCommand(sql, conn))
      {
        foreach (var arg in args) cmd.Parameters.AddWithValue(null, arg);
        return cmd.ExecuteNonQuery();
      }
    }

    protected static int Count(string table) => Convert.ToInt32(new BaseDAL().Get("select count(1) from " + table));

    public virtual void Dispose()
    {
      BaseUtil.ini.SetValue("DB", "PATH", null);
      File.Delete(Db);
    }
  }
}
