/*
 * Backs a certificate password dialog. It holds the entered password and a visibility flag, and
 * the OK command marks the dialog as confirmed and closes it through the CloseCurrentWindow
 * callback assigned from outside. Callers read IsOkButtonClicked after the window closes to tell a
 * confirmation apart from any other close.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Prism.Commands;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

[ExportViewModel]
public class CertificatePasswordWindowViewModel : BaseViewModel, IDisposable
{
    private string _title;
    private string _password;
    private bool _isPasswordVisible;

    public CertificatePasswordWindowViewModel()
    {
        IsOkButtonClicked = false;
        // The title is read from resources once, when the view model is constructed.
        _title = Resources.CertificatePasswordWindowTitle;

        OkButtonCommand = new DelegateCommand(SavePassword);
        _isPasswordVisible = false;
    }

    public string Title => _title;

    public bool IsPasswordVisible
    {
        get
        {
            return _isPasswordVisible;
        }

        set
        {
            _isPasswordVisible = value;
            NotifyPropertyChanged(nameof(IsPasswordVisible));
        }
    }

    public bool IsOkButtonClicked { get; private set; }

    public string Password
    {
        get
        {
            return _password;
        }

        set
        {
            _password = value;
            NotifyPropertyChanged(nameof(Password));
        }
    }

    public DelegateCommandBase OkButtonCommand { get; private set; }
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Binding is set in the xaml.")]
    public Action CloseCurrentWindow { get; set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    private void SavePassword()
    {
        // After OK, Password is never null: an empty entry gives an empty string.
        if(Password == null)
        {
            Password = string.Empty;
        }

        IsOkButtonClicked = true;
        // Without a callback, the flag is still set but the window stays open.
        if(CloseCurrentWindow != null)
        {
            CloseCurrentWindow();
        }
    }
}
