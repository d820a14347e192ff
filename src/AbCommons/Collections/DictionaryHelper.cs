using System.Collections.Generic;

namespace AbCommons.Collections
{
    public static class DictionaryHelper<TKey, TValue>
    {
        /// <summary>
        /// Copies each entry of source into target
        /// </summary>
        public static void Merge(Dictionary<TKey, TValue> source, ref Dictionary<TKey, TValue> target)
        {
            foreach (KeyValuePair<TKey, TValue> entry in source)
                target[entry.Key] = entry.Value;
        }
    }
}
