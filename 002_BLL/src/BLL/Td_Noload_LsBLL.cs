/*
 * Decides whether a finished bill is held back from upload. It checks the bill's amount, today's
 * date, the time of day and the payment methods against local settings. A bill that passes is
 * inserted into td_noload_ls, up to a daily limit. UploadBLL skips every bill listed there.
 */
using DAL;
using Model;
using Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BLL
{
    /// <summary>
    /// 特殊业务：不上传的零售单（td_noload_ls）
    /// </summary>
    public class Td_Noload_LsBLL : BaseBLL
    {
        /// <summary>
        /// 单据符合“未上传交易”设置时记入 td_noload_ls：应收在 noupload_min_je～noupload_max_je 之间，
        /// 今天在 noupload_begin_date～noupload_end_date 之间、此刻在 noupload_begin_time～noupload_end_time 之间，
        /// 收款方式都在 noupload_pays 中（未设置则不限），且今天记下的不到 noupload_bs 笔
        /// </summary>
        public void check_isload(string id_bill, Td_Pos_1 pos_1, List<Td_Pos_2> pos_2, List<Td_Pos_Sk> pos_sk)
        {
            // A missing head or payment list ends the check without recording anything.
            if (pos_1 == null || pos_sk == null)
            {
                return;
            }
            // An unparsable setting leaves its value at 0. With both amount bounds at their
            // default of 0, only a bill whose je_ys is exactly 0 passes.
            decimal.TryParse(Local("noupload_min_je", "0"), out decimal min_je);
            decimal.TryParse(Local("noupload_max_je", "0"), out decimal max_je);
            int.TryParse(Local("noupload_bs", "0"), out int bs);
            // An unparsable date becomes DateTime.MinValue. With the default dates, today is after
            // end_date, so nothing is recorded until the dates are set.
            DateTime.TryParse(Local("noupload_begin_date", "1990-01-01"), out DateTime begin_date);
            DateTime.TryParse(Local("noupload_end_date", "1990-01-01"), out DateTime end_date);
            // Times are compared as zero-padded HH:mm strings, so ordinal order equals clock
            // order. For example, a begin of 09:00 and an end of 18:00 match 12:30, because
            // "09:00" <= "12:30" <= "18:00".
            string now = DateTime.Now.ToString("HH:mm");
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // If noupload_pays is empty, any payment passes. Otherwise every payment line's id_pay
            // must appear in the list.
            var pays = Local("noupload_pays", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (pos_1.je_ys < min_je || pos_1.je_ys > max_je
                || DateTime.Today < begin_date || DateTime.Today > end_date
                || string.CompareOrdinal(now, Local("noupload_begin_time", "00:00")) < 0
                || string.CompareOrdinal(now, Local("noupload_end_time", "00:00")) > 0
                || (pays.Length > 0 && pos_sk.Any(t => !pays.Contains(t.id_pay))))
            {
                return;
            }
            Transaction((conn, tran) =>
            {
                // The daily count and the insert run inside one Transaction call on the local
                // SQLite database. Today's rows are found by the "yyyy-MM-dd%" prefix of rq. With
                // bs at 0 the count is never below it, so nothing is inserted.
                if (conn.Count("select count(0) from td_noload_ls where rq like @rq", new { rq = today + "%" }, tran) < bs)
                {
                    conn.Insert(new Td_Noload_Ls { id = id_bill, dh = pos_1.dh, rq = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), bz = "特殊业务不上传" }, tran);
                    Log.Info("特殊业务不上传单据：" + pos_1.dh);
                }
            }, FlagDbType.Self_SQLite);
        }
    }
}
