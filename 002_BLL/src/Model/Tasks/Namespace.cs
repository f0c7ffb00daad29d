// 打印文件引用的命名空间（其中尚无打印所需的类型）
namespace Model.Tasks
{
}
