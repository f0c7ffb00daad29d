/*
 * Base for the POS tests. Each instance gets its own temp folder, points DbHelper.Folder at it,
 * builds the store by running the real upgrade and then writes the shop and register keys into
 * ts_local. The static helpers open a new SQLite connection per call against whatever folder is
 * current. Bill builds in-memory bill rows whose amounts agree with each other.
 */
using BLL;
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utility;
using Xunit;

namespace JalriMex.Tests.Pos
{
    /// <summary>
    /// 每个测试一个新的本机库（由代码自己建立并升级），测试依次运行（DbHelper.Folder 为静态）
    /// </summary>
    [Collection("Pos")]
    public abstract class PosStore : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "pos-" + Guid.NewGuid().ToString("N"));

        protected PosStore()
        {
            DbHelper.Folder = folder;
            // user1 is the logged-in user; checkout records it as id_jbr.
            LogonModel.user = new Tb_User { id = "user1", name = "收银员" };
            new DbUpdateBLL().Update();
            Local("id_shop", "shop1");
            Local("id_lszd", "lszd1");
            Local("id_lsjb", "lsjb1");
        }

        public void Dispose()
        {
            // 结账的小票在后台打印（PrinterBLL.JZ_Print），打印时读库会在删到一半的目录里重建库：删不净时稍等再删
            for (int i = 0; ; i++)
            {
                // Up to 50 IOExceptions are absorbed with 100 ms waits, about five seconds in all;
                // the next one propagates.
                try
                {
                    Directory.Delete(folder, true);
                    return;
                }
                catch (IOException) when (i < 50)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        protected static void Local(string bm, string value)
        {
            // insert or replace overwrites the earlier value of a repeated bm only if bm is under
            // a unique constraint.
            Sql("insert or replace into ts_local (bm, value) values (@bm, @value)", new { bm, value });
        }

        protected static void Sql(string sql, object param = null)
        {
            using (var conn = DbHelper.Open(FlagDbType.Self_SQLite))
            {
                conn.Execute(sql, param: param);
            }
        }

        protected static List<T> Rows<T>(string where, object param = null) where T : new()
        {
            using (var conn = DbHelper.Open(FlagDbType.Self_SQLite))
            {
                // where is pasted into the SQL as is, and values are bound from param's @names.
                return conn.Query<T>("select * from " + DbExtension.Table<T>() + " where " + where, param);
            }
        }

        /// <summary>
        /// 一张算对了的单据：每行 (单价, 数量)，无折扣，现金一笔收齐
        /// </summary>
        protected static (Td_Pos_1 head, List<Td_Pos_2> body, List<Td_Pos_Sk> sks) Bill(string dh, params (decimal dj, decimal sl)[] lines)
        {
            // Example: lines (10, 2) and (3, 1) give body je of 20 and 3, a total of 23, and one
            // cash row of 23 with dh_pay "P" + dh; item ids follow the line index: sp0, sp1.
            string id = Guid.NewGuid().ToString();
            var body = lines.Select((l, i) => new Td_Pos_2
            {
                id = Guid.NewGuid().ToString(), id_bill = id, id_shopsp = "sp" + i, id_sp = "sp" + i, dj = l.dj, dj_ls = l.dj, dj_hy = l.dj,
                sl = l.sl, zk = 1, je = l.dj * l.sl, je_zk = l.dj * l.sl, je_ys = l.dj * l.sl, id_timecard = "", rq_create = "2025-06-01 10:00:00"
            }).ToList();
            decimal total = body.Sum(t => t.je);
            var head = new Td_Pos_1
            {
                id = id, dh = dh, rq = "2025-06-01 10:00:00", zk = 1, je_mxtotal = total, je_ys_mxtotal = total, je_ys = total, je_ss = total,
                bm_djlx = "", bz = "", paihao = ""
            };
            var sks = new List<Td_Pos_Sk>
            {
                new Td_Pos_Sk { id = Guid.NewGuid().ToString(), id_bill = id, xh = 1, id_pay = "cash", je = total, flag_sk = 1, dh_pay = "P" + dh, rq_create = head.rq }
            };
            return (head, body, sks);
        }
    }

    /// <summary>
    /// Ties the Pos name to a definition, so xUnit puts every PosStore subclass in one collection
    /// and runs them one at a time.
    /// </summary>
    [CollectionDefinition("Pos")]
    public class PosCollection
    {
    }
}
