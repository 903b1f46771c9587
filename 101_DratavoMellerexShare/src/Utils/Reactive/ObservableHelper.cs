/*
 * Keeps one Rx Subject per name, by default the type's full name, so producers can push values to
 * anyone subscribed under the same name and element type.
 */
using System.Reactive.Subjects;

namespace Dratavo.Mellerex.Share.Utils.Reactive;

public class ObservableHelper
{
    private readonly Dictionary<string, object> _subjectCollection = new();

    public IObservable<T> CreateObservable<T>()
    {
        return CreateObservable<T>(typeof(T).FullName);
    }

    public IObservable<T> CreateObservable<T>(string payloadName)
    {
        // A name already held by a Subject of another element type is overwritten, which cuts off
        // that earlier subject.
        if (_subjectCollection.TryGetValue(payloadName, out var existing)
            && existing is Subject<T> existingSubject)
        {
            return existingSubject;
        }

        var subject = new Subject<T>();
        _subjectCollection[payloadName] = subject;

        return subject;
    }

    public bool EmitValue<T>(T value)
    {
        var fullName = typeof(T).FullName; 
        
        return EmitValue(fullName, value);
    }

    public bool EmitValue<T>(string typeName, T value)
    {
        if (string.IsNullOrEmpty(typeName))
        {
            throw new InvalidOperationException(
               $"Provider Type {typeof(T)} doesn't have proper FullName");
        }
        // Returns false and emits nothing when no subject exists under the name or its element
        // type differs.
        if (!_subjectCollection.TryGetValue(typeName, out var subject)
            || subject is not Subject<T> target)
        {
           return false;
        }

        target.OnNext(value);

        return true;
    }

    public void Clear()
    {
        // Drops subjects without completing them; later emits return false until CreateObservable
        // runs again.
        _subjectCollection.Clear();
    }
}
