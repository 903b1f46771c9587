/*
 * A tappable tile that runs a bound command when tapped and switches its label colour and picture
 * between an active and an inactive look. The command and the active flag are dependency
 * properties, so they can be bound, while the two images and the header are plain properties. The
 * header text is looked up through the ResourceManager taken from the app's service container.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using System.Windows.Input;

using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.FindMyDevice.Components;

public sealed partial class ActionTile : UserControl
{
    public static readonly DependencyProperty ACTION_COMMAND_PROPERTY =
        DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(ActionTile), new PropertyMetadata(default));

    public static readonly DependencyProperty IS_INACTIVE_PROPERTY =
        DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(ActionTile), new PropertyMetadata(default(bool)));

    private readonly ResourceManager _resourceManager;

    public ICommand ActionCommand
    {
        get => (ICommand)GetValue(ACTION_COMMAND_PROPERTY);
        set => SetValue(ACTION_COMMAND_PROPERTY, value);
    }

    public ActionTile()
    {
        InitializeComponent();

        _resourceManager = App.Services.GetRequiredService<ResourceManager>();

        // Tapping anywhere on the tile runs the command with a null parameter; when no command is
        // bound, nothing happens.
        Tapped += (s, e) => ActionCommand?.Execute(null);
    }

    public ImageSource ActiveImage { get; set; } = default!;

    public ImageSource InActiveImage { get; set; } = default!;

    public string HeaderText
    {
        get => ActionText.Text;
        // The assigned value is treated as a resource key, and the getter returns the looked-up
        // text, not the key.
        set => ActionText.Text = _resourceManager.Get(value);
    }

    public SolidColorBrush ActionTextForeground
    {
        get => (SolidColorBrush)ActionText.Foreground;
        set => ActionText.Foreground = value;
    }

    public bool IsActive
    {
        get => (bool)GetValue(IS_INACTIVE_PROPERTY);
        set
        {
            SetValue(IS_INACTIVE_PROPERTY, value);
            // True selects the white brush and ActiveImage, false the dark_gray brush and
            // InActiveImage. Both images must be set before IsActive, since the picture is chosen
            // only at this assignment.
            ActionTextForeground = value ?
                (SolidColorBrush)Application.Current.Resources["white"] :
                (SolidColorBrush)Application.Current.Resources["dark_gray"];
            ActionImage.Source = value ? ActiveImage : InActiveImage;
        }
    }
}
