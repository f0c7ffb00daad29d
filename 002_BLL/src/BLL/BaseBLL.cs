/*
 * Gives business classes their local settings: the constructor loads ts_local once, then reads
 * shop, terminal, shift and decimal places from it by code. Shared static configuration lives here
 * too, along with a transaction helper that commits on success and rolls back and rethrows on any
 * exception.
 */
using DAL;
using log4net;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Utility;

namespace BLL
{
    /// <summary>
    /// 业务基类：门店、终端、交班与小数位取自 ts_local，用户为当前登录用户
    /// </summary>
    public partial class BaseBLL
    {
        public static ILog Log = LogManager.GetLogger("SYSLOG");

        /// <summary>
        /// 资料（协同数据）所在的库
        /// </summary>
        public static FlagDbType dbType = FlagDbType.Self_SQLite;

        /// <summary>
        /// "1"：开启特殊业务（按“未上传交易”设置记下不上传的单据）
        /// </summary>
        public static string flag_special_business = "0";

        /// <summary>
        /// "1"：支付时带上第三方会员信息
        /// </summary>
        public static string flag_payment_use_hyid = "0";

        /// <summary>
        /// 总部地址（appSettings 的 ApiUrl）
        /// </summary>
        public static string ApiUrl = ConfigurationManager.AppSettings["ApiUrl"] ?? "http://127.0.0.1:18080/";

        protected List<Ts_Local> ts_locals;
        protected string id_shop;
        protected string id_lszd;
        protected string id_lsjb;
        protected string id_user;
        protected int je_digit;
        protected int dj_digit;
        protected int sl_digit;

        public BaseBLL()
        {
            // Each instance reads ts_local at construction, so later setting changes are not seen
            // by an existing object.
            ts_locals = new Ts_LocalDAL(dbType).Get();
            id_shop = Local("id_shop", "");
            id_lszd = Local("id_lszd", "");
            id_lsjb = Local("id_lsjb", "");
            // With no logged-in user, the id is empty rather than null.
            id_user = LogonModel.user?.id ?? "";
            je_digit = Digit("je_digit", 2);
            dj_digit = Digit("dj_digit", 2);
            sl_digit = Digit("sl_digit", 3);
        }

        protected string Local(string bm, string defaultValue)
        {
            // The first row with a matching code wins; a missing row or a null value both return
            // the default.
            return ts_locals.FirstOrDefault(t => t.bm == bm)?.value ?? defaultValue;
        }

        private int Digit(string bm, int defaultValue)
        {
            // A non-numeric or empty setting falls back to the default; for example, a missing
            // sl_digit gives 3.
            return int.TryParse(Local(bm, ""), out int digit) ? digit : defaultValue;
        }

        /// <summary>
        /// 在一个事务中执行：成功提交，出错回滚并抛出
        /// </summary>
        public T Transaction<T>(Func<IDbConnection, IDbTransaction, T> func, FlagDbType dbType, IsolationLevel isolationLevel = IsolationLevel.Serializable)
        {
            // Opens its own connection, so work done through other connections is outside this
            // transaction.
            using (var conn = DbHelper.Open(dbType))
            using (var tran = conn.BeginTransaction(isolationLevel))
            {
                try
                {
                    T result = func(conn, tran);
                    tran.Commit();
                    return result;
                }
                catch
                {
                    // Rolling back and then using a bare rethrow keeps the exception's stack trace
                    // for the caller.
                    tran.Rollback();
                    throw;
                }
            }
        }

        public void Transaction(Action<IDbConnection, IDbTransaction> action, FlagDbType dbType, IsolationLevel isolationLevel = IsolationLevel.Serializable)
        {
            Transaction((conn, tran) =>
            {
                action(conn, tran);
                // The dummy return lets the void overload reuse the generic transaction path.
                return true;
            }, dbType, isolationLevel);
        }
    }
}
