/*
 * Checks that the store upgrade builds a complete database from nothing. It also checks that a
 * second run over its own result keeps the expected seed counts, leaves a changed setting alone
 * and logs no error. log4net events from the business-layer assembly are captured in memory for
 * the whole run and checked at the end.
 */
using BLL;
using DAL;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Model.Enums;
using System.Linq;
using Xunit;

namespace JalriMex.Tests.Pos
{
    public class DbUpdateTests : PosStore
    {
        [Fact]
        public void UpdateUpgradesANewStoreAndRunsAgainOnTheUpgradedOneWithoutError()
        {
            var appender = new MemoryAppender();
            var repository = log4net.LogManager.GetRepository(typeof(BaseBLL).Assembly);
            BasicConfigurator.Configure(repository, appender);
            // A fresh subfolder inside the one PosStore already upgraded, so Update starts from an
            // empty store and is still deleted with the test folder.
            DbHelper.Folder = folder + "/new";

            new DbUpdateBLL().Update();
            using (var conn = DbHelper.Open(FlagDbType.Self_SQLite))
            {
                Assert.Equal(1, conn.Count("select count(0) from sqlite_master where name='td_pos_2' and sql like '%je_payyh_fp%'"));
                Assert.Equal(1, conn.Count("select count(0) from sqlite_master where name='tb_pay' and sql like '%flag_nojf%'"));
                Assert.Equal(1, conn.Count("select count(0) from sqlite_master where name='td_noload_ls'"));
                // The first run writes the default of 7.
                Assert.Equal("7", conn.ExecuteScalar("select value from ts_local where bm='delete_fordays'"));
            }
            // Changed so the second run can show it keeps existing values.
            Sql("update ts_local set value='30' where bm='delete_fordays'");

            new DbUpdateBLL().Update();
            using (var conn = DbHelper.Open(FlagDbType.Self_SQLite))
            {
                Assert.Equal(10, conn.Count("select count(0) from ts_key"));
                Assert.Equal(3, conn.Count("select count(0) from ts_print_config"));
                Assert.Equal("30", conn.ExecuteScalar("select value from ts_local where bm='delete_fordays'"));
            }
            // Reset before reading, so later tests do not log into this appender.
            repository.ResetConfiguration();
            Assert.DoesNotContain(appender.GetEvents(), e => e.Level >= Level.Error);
        }
    }
}
