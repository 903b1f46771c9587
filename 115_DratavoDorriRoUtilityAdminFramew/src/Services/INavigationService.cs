using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services;

public delegate void PageModuleEventHandler(PagesModule module);

public interface INavigationService
{
    event PageModuleEventHandler PageModuleLoaded;
    event PageModuleEventHandler PageModuleActivated;
    PagesModule CurrentModule { get; }
    PageViewModel CurrentPageViewModel { get; }
    void Activate(string pagesModule);
}
