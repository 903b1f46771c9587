namespace Dratavo.DependencyInjection.Abstractions
{
    /// <summary>
    /// Resolves implementations of <typeparamref name="T"/> registered under a name.
    /// </summary>
    public interface INamedDependencyProvider<T>
    {
        T Get(string name);

        IEnumerable<T> GetAll();
    }
}
