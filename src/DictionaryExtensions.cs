using System.Collections.Generic;

public static class DictionaryExtensions
{
	// The value under key, or fallback when the key is absent.
	public static V GetOrElse<K, V>(this IDictionary<K, V> d, K key, V fallback)
	{
		V value;
		return d.TryGetValue(key, out value) ? value : fallback;
	}
}
