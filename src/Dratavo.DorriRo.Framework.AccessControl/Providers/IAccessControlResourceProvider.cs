namespace Dratavo.DorriRo.Framework.AccessControl.Providers
{
    /// <summary>
    /// Gives access control the resource an id names, and optionally that resource with extra data.
    /// </summary>
    public interface IAccessControlResourceProvider<T>
        where T : class
    {
        bool HasExtendedData { get; set; }

        T GetResource(string id);

        T GetExtendedResource(T entity);
    }
}
