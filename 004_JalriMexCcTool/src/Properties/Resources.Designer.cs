namespace JalriMex.CcTool.UI.Properties
{
  using System.Resources;

  /// <summary>
  /// 强类型资源类（Properties\Resources.resx）
  /// </summary>
  internal class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("JalriMex.CcTool.UI.Properties.Resources", typeof(Resources).Assembly);
        }

        return resourceMan;
      }
    }

    /// <summary>
    /// 系统字体压缩包
    /// </summary>
    internal static byte[] SysFont => (byte[])ResourceManager.GetObject("SysFont");
  }
}
