using System.Collections.Generic;

namespace Landevio.eBinder.Utilities
{
    /// <summary>
    /// Lets <c>foreach (var (key, value) in dictionary)</c> compile on .NET Framework.
    /// </summary>
    internal static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
