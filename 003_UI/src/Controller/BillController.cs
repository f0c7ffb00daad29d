using System;

namespace UI
{
    /// <summary>
    /// 结账时新单据的 id 与单号：每次读取给出新值
    /// </summary>
    public static class BillController
    {
        public static string id => Guid.NewGuid().ToString();

        public static string dh => DateTime.Now.ToString("yyyyMMddHHmmssfff");
    }
}
