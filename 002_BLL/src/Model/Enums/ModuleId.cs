/*
 * Names the online print template module that holds order information.
 */
namespace Model.Enums
{
    /// <summary>
    /// 在线打印模板的模块（PrintTemplateOnlineAttr.moduleId）
    /// </summary>
    public enum ModuleId
    {
        订单信息 = 2,
    }
}
