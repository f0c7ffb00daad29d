namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; issue 16's.
    public class RecycleUtil
    {
        public static void ClearMemory() { }
    }
}
