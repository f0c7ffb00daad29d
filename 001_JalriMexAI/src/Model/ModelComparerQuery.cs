using System.Collections.Generic;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; issue 16's.
    public class ModelComparerQuery : IEqualityComparer<AIItem>
    {
        public bool Equals(AIItem x, AIItem y) => ReferenceEquals(x, y);

        public int GetHashCode(AIItem obj) => obj.GetHashCode();
    }
}
