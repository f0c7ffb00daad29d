using System;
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

    protected static int Exec(string sql) => new BaseDAL().Execute(sql);

    protected static int Count(string table) => Convert.ToInt32(new BaseDAL().Get("select count(1) from " + table));

    public virtual void Dispose()
    {
      BaseUtil.ini.SetValue("DB", "PATH", null);
      File.Delete(Db);
    }
  }
}
