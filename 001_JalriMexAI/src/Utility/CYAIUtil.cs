namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; issue 16's.
    public class CYAIUtil
    {
        /// <summary>纯云端模式</summary>
        public static bool _IsCYAI;
    }
}
