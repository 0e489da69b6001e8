using System.Collections.ObjectModel;

namespace DG.EA.BL
{
    /// <summary>The business objects' collections: Count, this[int], Add, foreach, and Remove by index.</summary>
    public class CoCollection<T> : Collection<T>
    {
        /// <summary>Removes the item at the index.</summary>
        public void Remove(int index)
        {
            RemoveAt(index);
        }
    }
}
