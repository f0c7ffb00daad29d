/*
 * Shapes for an online order: a Td_Ls_Dd_1 header and Td_Ls_Dd_2 lines, where several amounts and
 * flag_type are nullable. Td_Ls_Dd_1_Print groups a Td_Pos_1 head, its Td_Pos_2 lines and its
 * Td_Pos_Sk payments, so an order turned into POS form travels as one object.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 线上订单单头
    /// </summary>
    public class Td_Ls_Dd_1
    {
        public string id { get; set; }
        public string dh { get; set; }
        public DateTime rq { get; set; }
        public string bm_djlx { get; set; }
        /// <summary>
        /// flag_type is int?, so an absent value is null rather than 0. Readers must check HasValue
        /// before using it.
        /// </summary>
        public int? flag_type { get; set; }
        public string id_hy { get; set; }
        public string id_jbr { get; set; }
        public decimal? je_mxtotal { get; set; }
        public decimal? je_ys { get; set; }
        public decimal? je_yh { get; set; }
        /// <summary>
        /// 实付金额，负数为退款
        /// </summary>
        public decimal je_pay { get; set; }
        /// <summary>
        /// 配送费
        /// </summary>
        public decimal je_fy_ps { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// 收货人、电话、地址，配送方式
        /// </summary>
        public string shr { get; set; }
        public string shr_phone { get; set; }
        public string shr_address { get; set; }
        public string fs_wl_mc { get; set; }
    }

    /// <summary>
    /// 线上订单明细
    /// </summary>
    public class Td_Ls_Dd_2
    {
        public string id_shopsp { get; set; }
        public string id_sp { get; set; }
        public string dw { get; set; }
        public decimal sl { get; set; }
        public decimal dj { get; set; }
        /// <summary>
        /// zk and the promotion quantities and amounts are nullable here, so a line may carry no
        /// discount at all instead of 0.
        /// </summary>
        public decimal? zk { get; set; }
        public decimal je { get; set; }
        public decimal je_yh_fp { get; set; }
        public decimal? sl_cx { get; set; }
        public string id_billcx { get; set; }
        public string rulename_cx { get; set; }
        public decimal? je_yh_cx { get; set; }
        public decimal? sl_cx_zsz { get; set; }
        public string id_billcx_zsz { get; set; }
        public decimal? je_yh_cx_zsz { get; set; }
        public string rulename_cx_zsz { get; set; }
        public string bz { get; set; }
    }

    /// <summary>
    /// 线上订单转成的 POS 单据（供打印）
    /// </summary>
    public class Td_Ls_Dd_1_Print
    {
        /// <summary>
        /// head, body and sks have no initializers, so each stays null until assigned. Code that
        /// prints must check them or fill all three.
        /// </summary>
        public Td_Pos_1 head { get; set; }
        public List<Td_Pos_2> body { get; set; }
        public List<Td_Pos_Sk> sks { get; set; }
    }
}
