/*
 * Tests the tool's helpers: ini reads and writes that ignore case, request signing over sorted
 * non-empty parameters, IPv4 checks, and JSON parsing that returns a default on bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.CcTool
{
  public class UtilityTests
  {
    [Fact]
    public void IniValueWrittenIsReadBackAndMissingKeyGivesDefault()
    {
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
      // Sections and keys differ in case from the lookups below, and one line has spaces around
      // '='.
      File.WriteAllText(file, "[Remember]\r\nlang = en_us\r\n[Other]\r\nKey=x\r\n");
      try
      {
        var ini = new IniUtil(file);
        Assert.Equal("en_us", ini.GetValue("remember", "Lang"));
        ini.SetValue("Remember", "Lang", "zh_cn");
        // Writing into a missing section adds that section.
        ini.SetValue("Product", "Url", "http://127.0.0.1:8080");
        Assert.Equal("zh_cn", ini.GetValue("REMEMBER", "LANG"));
        Assert.Equal("http://127.0.0.1:8080", ini.GetValue("product", "url"));
        Assert.Equal("x", ini.GetValue("Other", "Key"));
        // Missing keys and missing sections both read as empty strings, not null.
        Assert.Equal(string.Empty, ini.GetValue("Other", "Missing"));
        Assert.Equal(string.Empty, ini.GetValue("NoSection", "Key"));
        // A null value removes the key, so it then reads as empty.
        ini.SetValue("Other", "Key", null);
        Assert.Equal(string.Empty, ini.GetValue("Other", "Key"));
      }
      finally
      {
        File.Delete(file);
      }
    }

    [Fact]
    public void SignatureCoversSortedNonEmptyParameters()
    {
      // c is empty and left out; a and b are sorted and the secret is appended as key, giving
      // a=1&b=2&key=s.
      var sign = SignUtil.SignRequest(new Dictionary<string, string> { { "b", "2" }, { "a", "1" }, { "c", "" } }, "s");
      using (var md5 = System.Security.Cryptography.MD5.Create())
      {
        // The MD5 of that string in uppercase hex without dashes.
        var expected = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("a=1&b=2&key=s"))).Replace("-", "");
        Assert.Equal(expected, sign);
      }
    }

    [Fact]
    public void IpCheckAcceptsOnlyFourPartsUpTo255()
    {
      Assert.True(VerifyUtil.CheckIPValid("127.0.0.1"));
      Assert.False(VerifyUtil.CheckIPValid("127.0.0"));
      Assert.False(VerifyUtil.CheckIPValid("127.0.0.256"));
      Assert.False(VerifyUtil.CheckIPValid("a.b.c.d"));
      Assert.False(VerifyUtil.CheckIPValid(""));
    }

    [Fact]
    public void TolerantDeserializeGivesDefaultOnBadJson()
    {
      // Malformed JSON yields null rather than an exception.
      Assert.Null(JsonConvert.DeserializeObject<List<int>>("{not json"));
      Assert.Equal(new List<int> { 1, 2 }, JsonConvert.DeserializeObject<List<int>>("[1,2]"));
    }
  }
}
