using System.Collections.Concurrent;

namespace Dratavo.DorriRo.LiveSupport.Share.Collections;

/// <summary>
/// Thread-safe unordered collection: items can be added from several threads at once, and it can
/// be initialised with a collection expression (<c>[]</c>).
/// </summary>
/// <typeparam name="T"></typeparam>
public class ConcurrentCollection<T> : ConcurrentBag<T>
{
}
