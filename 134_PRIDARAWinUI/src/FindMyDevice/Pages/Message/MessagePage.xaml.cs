/*
 * Hosts the message view: it resolves the MessageViewModel from the app's service container as its
 * data context, gives it the Device passed during navigation as the current session, and sends the
 * typed text when Enter is pressed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;

using PRIDARA.WinUI.FindMyDevice.Models;

namespace PRIDARA.WinUI.FindMyDevice.Pages.Message;
public sealed partial class MessagePage : Page
{
    private readonly MessageViewModel _vm;

    public MessagePage()
    {
        InitializeComponent();
        _vm = App.Services.GetRequiredService<MessageViewModel>();
        DataContext = _vm;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        if (DataContext is MessageViewModel vm)
        {
            // Only a Device parameter changes the session; a null or other parameter leaves the
            // current session and its log as they are.
            if (e.Parameter is Device model)
                _vm.UpdateCurrentSession(model);
        }
    }

    private void MessageBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            // The text box pushes its text to InputMessage on LostFocus, so copy it here first.
            if (sender is TextBox textBox)
                _vm.InputMessage = textBox.Text;
            _vm.SendMessageCommand.Execute(null);
        }
    }
}
