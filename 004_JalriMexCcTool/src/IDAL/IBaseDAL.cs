/*
 * Declares the data access calls: SQL execution and scalar reads, typed list queries by SQL or by
 * Hashtable conditions, one-row lookup by a string PrimaryKey, batched insert, and a callback
 * given a connection and a transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using JalriMex.CcTool.Model;

namespace JalriMex.CcTool.IDAL
{
    /// <summary>
    /// 数据访问：实体按 [Table] 对应表，属性按同名列读写
    /// </summary>
    public interface IBaseDAL
    {
        int Execute(string sql, IDbTransaction tran = null);

        object Get(string sql);

        List<T> QueryList<T>(string sql) where T : new();

        List<T> QueryList<T>(Hashtable ht = null) where T : new();

        T GetItem<T>(PrimaryKey<string> key) where T : new();

        int BatchInsert<T>(List<T> list, int size = 500, IDbTransaction tran = null);

        void ExecTransaction(Action<IDbConnection, IDbTransaction> action);
    }
}
