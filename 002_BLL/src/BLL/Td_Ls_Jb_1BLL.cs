namespace BLL
{
    /// <summary>
    /// 交班
    /// </summary>
    public class Td_Ls_Jb_1BLL : BaseBLL
    {
        /// <summary>
        /// 1：交班单上不显示现金金额（参数 jb_noshow_je）
        /// </summary>
        public int GetNoShowJe()
        {
            return int.TryParse(new Ts_ParmBLL().Get("jb_noshow_je"), out int value) ? value : 0;
        }
    }
}
