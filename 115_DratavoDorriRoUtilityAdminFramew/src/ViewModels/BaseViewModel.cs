/*
 * Common base for the admin view models; it adds nothing to NotifyPropertyChangedBase.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.Data;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

public abstract class BaseViewModel : NotifyPropertyChangedBase
{
}
