using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Ida.Server.Utils;

/// <summary>
/// FIFO thread safe ordered dictionary implementation
/// </summary>
/// <typeparam name="TKey"></typeparam>
/// <typeparam name="TValue"></typeparam>
public sealed class FifoPool<TKey, TValue>
{
    private readonly OrderedDictionary _dictionary;
    private readonly object _syncRoot;

    /// <summary>
    /// Default constructor
    /// </summary>
    public FifoPool()
        : this(null, null)
    {
    }

    /// <summary>
    /// Creates new instance of the cache with specified parameters
    /// </summary>
    /// <param name="syncRoot"></param>
    public FifoPool(object syncRoot)
        : this(null, syncRoot)
    {
    }

    /// <summary>
    /// Creates new instance of the cache with specified parameters
    /// </summary>
    /// <param name="comparer"></param>
    public FifoPool(IEqualityComparer comparer)
        : this(comparer, null)
    {
    }

    /// <summary>
    /// Creates new instance of the cache with specified parameters
    /// </summary>
    /// <param name="comparer"></param>
    /// <param name="syncRoot"></param>
    public FifoPool(IEqualityComparer comparer, object syncRoot)
    {
        _syncRoot = syncRoot ?? new object();
        _dictionary = new OrderedDictionary(comparer);
    }

    /// <summary>
    /// Capacity of the cache
    /// </summary>
    public int Capacity { get; set; }

    /// <summary>
    /// Callback used to clean up evicted items
    /// </summary>
    public Action<TKey, TValue> PostEvictionCallback { get; set; }

    /// <summary>
    /// User count of items in the cache
    /// </summary>
    public int Count => _dictionary.Count;

    /// <summary>
    /// Inserts new item in the queue
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void Push(TKey key, TValue value)
    {
        lock (_syncRoot)
        {
            if (Capacity > 0 && _dictionary.Count >= Capacity && _dictionary[key] == null)
            {
                Trim();
            }

            _dictionary[key] = value;
        }
    }

    /// <summary>
    /// Returns first item in the queue without removing it from the collection
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool Peek(out TKey key, out TValue value)
    {
        return GetFirstEntry(out key, out value, false);
    }

    /// <summary>
    /// Returns first item in the queue and removes it from the collection
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool Pop(out TKey key, out TValue value)
    {
        return GetFirstEntry(out key, out value, true);
    }

    /// <summary>
    /// Removes first item in the queue without returning it
    /// </summary>
    public void Pop()
    {
        lock (_syncRoot)
        {
            if (_dictionary.Count > 0)
            {
                _dictionary.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Removes item from the queue by key
    /// </summary>
    /// <param name="key"></param>
    public void Remove(TKey key)
    {
        lock (_syncRoot)
        {
            _dictionary.Remove(key);
        }
    }

    /// <summary>
    /// Locates item in the queue by key
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public TValue Find(TKey key)
    {
        lock (_syncRoot)
        {
            var value = _dictionary[key];
            return value == null ? default(TValue) : (TValue)value;
        }
    }

    /// <summary>
    /// Returns all items in the queue
    /// </summary>
    /// <returns></returns>
    public IEnumerable<KeyValuePair<TKey, TValue>> GetAll()
    {
        var all = new List<KeyValuePair<TKey, TValue>>(_dictionary.Count);

        lock (_syncRoot)
        {
            foreach (DictionaryEntry entry in _dictionary)
            {
                all.Add(new KeyValuePair<TKey, TValue>((TKey)entry.Key, (TValue)entry.Value));
            }
        }

        return all;
    }

    /// <summary>
    /// Clears the collection
    /// </summary>
    public void Clear()
    {
        lock (_syncRoot)
        {
            _dictionary.Clear();
        }
    }

    /// <summary>
    /// Removes items in the queue until capacity constraints are met
    /// </summary>
    public void Trim()
    {
        lock (_syncRoot)
        {
            while (Capacity > 0 && _dictionary.Count >= Capacity)
            {
                GetFirstEntry(out var key, out var value, true);
                PostEvictionCallback?.Invoke(key, value);
            }
        }
    }

    /// <summary>
    /// Locates first item in the queue and optionally removes it from the collection
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <param name="remove"></param>
    /// <returns></returns>
    private bool GetFirstEntry(out TKey key, out TValue value, bool remove)
    {
        lock (_syncRoot)
        {
            if (_dictionary.Count > 0)
            {
                key = _dictionary.Keys.Cast<TKey>().ElementAt(0);
                value = (TValue)_dictionary[0];

                if (remove)
                {
                    _dictionary.RemoveAt(0);
                }

                return true;
            }

            key = default;
            value = default;

            return false;
        }
    }
}
