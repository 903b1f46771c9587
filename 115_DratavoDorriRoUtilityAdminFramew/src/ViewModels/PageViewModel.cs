using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Prism.Events;
using Prism.Regions;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Base of the admin pages' view models: validates properties by their validation attributes,
/// reports validity and input changes to the shell, and is told when its page is shown
/// (Prism calls OnNavigatedTo on the view's DataContext).
/// </summary>
public abstract class PageViewModel : BaseViewModel, IDataErrorInfo, INavigationAware
{
    protected PageViewModel(IEventAggregator eventAggregator)
    {
        EventAggregator = eventAggregator;
        EventAggregator.GetEvent<ModelReloadedEvent>().Subscribe(OnModelReloaded);
    }

    protected IEventAggregator EventAggregator { get; }

    /// <summary>Pages with a higher priority are validated and applied first.</summary>
    public virtual int SavePriority => 0;

    public bool IsValid => GetValidationErrors(null).Count == 0;

    public string Error => string.Join(Environment.NewLine, GetValidationErrors(null).Select(r => r.ErrorMessage));

    public string this[string columnName] => GetValidationErrors(columnName).FirstOrDefault()?.ErrorMessage;

    public virtual bool ApplyChanges()
    {
        return true;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        OnPageLoad();
    }

    protected virtual void OnPageLoad()
    {
        EventAggregator.GetEvent<ValidationParameterEvent>().Publish(IsValid);
    }

    protected virtual void OnModelReloaded(bool eventParameter)
    {
        NotifyAllPropertiesChanged();
    }

    protected bool IsPropertyValid(string propertyName)
    {
        return GetValidationErrors(propertyName).Count == 0;
    }

    protected override void NotifyPropertyChanged(string propertyName = null)
    {
        base.NotifyPropertyChanged(propertyName);
        if (string.IsNullOrEmpty(propertyName))
        {
            return;
        }

        OnPropertyChangedCompleted(propertyName);
    }

    /// <summary>
    /// Runs after a property changed: tells the shell that input changed and whether the page
    /// is still valid.
    /// </summary>
    protected virtual void OnPropertyChangedCompleted(string propertyName)
    {
        EventAggregator.GetEvent<InputChangeEvent>().Publish(true);
        EventAggregator.GetEvent<ValidationParameterEvent>().Publish(IsValid);
    }

    protected static object GetResource(string name)
    {
        return Application.Current?.TryFindResource(name);
    }

    /// <summary>
    /// Validation results of one property, or of every property when propertyName is null.
    /// </summary>
    private List<ValidationResult> GetValidationErrors(string propertyName)
    {
        var results = new List<ValidationResult>();
        var properties = propertyName == null
            ? GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
            : new[] { GetType().GetProperty(propertyName) }.Where(p => p != null);
        foreach (var property in properties)
        {
            var attributes = property.GetCustomAttributes(typeof(ValidationAttribute), true).Cast<ValidationAttribute>().ToArray();
            if (attributes.Length == 0)
            {
                continue;
            }

            var context = new ValidationContext(this) { MemberName = property.Name };
            Validator.TryValidateValue(property.GetValue(this), context, results, attributes);
        }

        return results;
    }
}
