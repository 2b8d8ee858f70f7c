using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
	// A map that holds at most a fixed number of entries. When an Add finds it full, the entry
	// used least recently (added or found by TryGetValue) is dropped to make room, and
	// CacheEntryErased tells the owner which one went.
	public class Cache<K, V>
	{
		public delegate void CacheEntryErasedHandler(K key, V value);

		public event CacheEntryErasedHandler CacheEntryErased;

		private int mMaxSize;
		private Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> mEntries;
		// Most recently used first.
		private LinkedList<KeyValuePair<K, V>> mUseOrder;

		public Cache(int maxSize)
		{
			mMaxSize = maxSize;
			mEntries = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
			mUseOrder = new LinkedList<KeyValuePair<K, V>>();
		}

		// Adding a key that is already held replaces its value.
		public void Add(K key, V value)
		{
			LinkedListNode<KeyValuePair<K, V>> node;
			if (mEntries.TryGetValue(key, out node))
			{
				mUseOrder.Remove(node);
				mEntries.Remove(key);
			}
			else if (mEntries.Count >= mMaxSize)
			{
				LinkedListNode<KeyValuePair<K, V>> oldest = mUseOrder.Last;
				mUseOrder.RemoveLast();
				mEntries.Remove(oldest.Value.Key);
				if (CacheEntryErased != null)
				{
					CacheEntryErased(oldest.Value.Key, oldest.Value.Value);
				}
			}
			mEntries[key] = mUseOrder.AddFirst(new KeyValuePair<K, V>(key, value));
		}

		public bool TryGetValue(K key, out V value)
		{
			LinkedListNode<KeyValuePair<K, V>> node;
			if (mEntries.TryGetValue(key, out node))
			{
				mUseOrder.Remove(node);
				mUseOrder.AddFirst(node);
				value = node.Value.Value;
				return true;
			}
			value = default(V);
			return false;
		}

		public bool ContainsKey(K key)
		{
			return mEntries.ContainsKey(key);
		}

		public void Remove(K key)
		{
			LinkedListNode<KeyValuePair<K, V>> node;
			if (mEntries.TryGetValue(key, out node))
			{
				mUseOrder.Remove(node);
				mEntries.Remove(key);
			}
		}

		public void Clear()
		{
			mEntries.Clear();
			mUseOrder.Clear();
		}
	}
}
