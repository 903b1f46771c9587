/*
 * Keeps one Rx Subject per name, by default the type's full name. Subscribers obtained from
 * CreateObservable receive the values that EmitValue later sends under the same name and type.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Reactive
{
public class ObservableHelper
{

    private readonly Dictionary<string, object> _mCache = new();
    
    public IObservable<T> CreateObservable<T>()
    {
        return CreateObservable<T>(typeof(T).FullName);
    }
    
    public IObservable<T> CreateObservable<T>(string payloadName)
    {
        // Reuse needs both the name and T to match; a name held by a Subject of another type gets
        // a new Subject, so earlier subscribers no longer receive values.
        if (_mCache.TryGetValue(payloadName, out var existing) && existing is Subject<T> existingSubject)
        {
            return existingSubject;
        }

        Subject<T> subject = new ();
        _mCache[payloadName] = subject;
        return subject;
    }

    public bool EmitValue<T>(T value)
    {
        var typeName = typeof(T).FullName;
        return EmitValue(typeName, value);
    }
    public bool EmitValue<T>(string typeName, T value)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            throw new InvalidOperationException($"Provider Type {typeof(T)} doesn't have proper FullName");
        }

        // Returns false without emitting when nothing was created for the name, or when its
        // Subject is for another T. T is the static type, so a derived value sent as its base
        // reaches base-type subscribers.
        if (!_mCache.TryGetValue(typeName, out var obs) || obs is not Subject<T> subj)
        {
            return false;
        }
        
        subj.OnNext(value);
         return true;

    }

    public void Clear()
    {
        _mCache.Clear();
    }
}
}
