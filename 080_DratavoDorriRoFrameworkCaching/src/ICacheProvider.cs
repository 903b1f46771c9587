/*
 * Contract shared by the caches: reading all items, keyed lookup and removal, reacting to
 * data-source change messages, clearing, and disposal.
 */
using System;
using System.Collections.Generic;
using Dratavo.DorriRo.Framework.Messaging;

namespace Dratavo.DorriRo.Framework.Caching
{
    public interface ICacheProvider<TKey, TValue> : IDisposable
    {
        IDictionary<TKey, TValue> GetItems();
        bool Remove(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        void HandleDataSourceChanged(IMessage message);
        void Clear();
    }
}
