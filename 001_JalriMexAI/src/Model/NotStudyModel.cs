namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; issue 16's.
    public class NotStudyModel
    {
        /// <summary>名称</summary>
        public string mc { get; set; }
    }
}
