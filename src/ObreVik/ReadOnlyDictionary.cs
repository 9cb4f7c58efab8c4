using System.Collections.Generic;

namespace ObreVik
{
    /// <summary>
    /// A read-only view of a dictionary: it follows later changes to the wrapped dictionary, and
    /// cannot change it.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }
    }
}
