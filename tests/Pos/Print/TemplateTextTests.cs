using BLL;
using Model;
using System.Collections.Generic;
using Xunit;

namespace JalriMex.Tests.Pos.Print
{
    /// <summary>
    /// 结账单模板项的取值：模板文字含 "*" 时会员资料打码
    /// </summary>
    public class TemplateTextTests : PrintStore
    {
        private static string Value(string field, string text, string name = "欧阳明", string phone = "13812345678", string card = "12345678")
        {
            var member = new Member { baseinfo = new Baseinfo { name = name, phone = phone, membercard = card } };
            var attr = new TemplateAttribute { Field = field, Text = text };
            return new PrinterBLL().GetTemplateTextValue(new Td_Pos_1 { dh = "D1" }, new List<Line>(), new List<Td_Pos_Sk>(), attr, member, false);
        }

        [Fact]
        public void Member_fields_are_masked_only_when_the_text_has_a_star()
        {
            Assert.Equal("会员姓名:欧*明", Value("head_hy_mc", "会员姓名:李*四"));
            Assert.Equal("会员姓名:欧阳明", Value("head_hy_mc", "会员姓名:李三四"));
            Assert.Equal("会员姓名:张*", Value("head_hy_mc", "会员姓名:*", "张三"));
            Assert.Equal("会员姓名:", Value("head_hy_mc", "会员姓名:李*四", null));
            Assert.Equal("会员手机:138****5678", Value("head_hy_phone", "会员手机:1***"));
            Assert.Equal("会员手机:1381234", Value("head_hy_phone", "会员手机:1***", phone: "1381234"));
            Assert.Equal("卡号:****5678", Value("head_hy_card", "卡号:**"));
            Assert.Equal("卡号:5678", Value("head_hy_card", "卡号:**", card: "5678"));
        }
    }
}
