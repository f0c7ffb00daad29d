using System;

namespace Utility
{
    public static class ReflectUtil
    {
        /// <summary>
        /// 创建 T 所在命名空间中名为 name 的类的实例（该类派生自 T）
        /// </summary>
        public static T Create<T>(string name)
        {
            return (T)Activator.CreateInstance(typeof(T).Assembly.GetType(typeof(T).Namespace + "." + name, true));
        }
    }
}
