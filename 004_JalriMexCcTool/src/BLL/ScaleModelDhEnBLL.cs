/*
 * Adds Lang = en-US to the parameters, then sends them through the base DH scale logic.
 */
using JalriMex.CcTool.Model;
using System.Collections;

namespace JalriMex.CcTool.BLL
{
  public class ScaleModelDhEnBLL : ScaleModelDhBLL
  {
    public override BaseResult Send(Hashtable ht)
    {
      ht.Add("Lang", "en-US");
      return base.Send(ht);
    }
  }
}
