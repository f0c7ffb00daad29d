/*
 * Forces a full collection, runs pending finalizers, then collects again to reclaim what they
 * released.
 */
using System;

namespace JalriMex.AI
{
    /// <summary>
    /// 内存回收
    /// </summary>
    public class RecycleUtil
    {
        /// <summary>回收已不用的内存（如识别用过的图片）</summary>
        public static void ClearMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
