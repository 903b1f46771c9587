using System.Reflection;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

public interface IViewModelLocator
{
    object this[string name] { get; }
    void RegisterAssembly(Assembly assembly);
}
