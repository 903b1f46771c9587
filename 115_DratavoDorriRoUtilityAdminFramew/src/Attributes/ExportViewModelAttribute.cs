namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Marks a view model class for ViewModelLocator.RegisterAssembly.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ExportViewModelAttribute : Attribute
{
}
