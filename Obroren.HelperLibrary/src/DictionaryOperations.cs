/*
 * Stores a value under a key, replacing any existing value, through the dictionary indexer.
 */
namespace Obroren.HelperLibrary;

public static class DictionaryOperations
{
    public static void AddOrUpdateDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, TValue value) =>
        dictionary[key] = value;
}
