/*
 * Dialog that shows the display name of a find-device command type and collects a message. Callers
 * read IsSendClicked and MessageText after it hides to tell a send from a cancel.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PRIDARA.WinUI.FindMyDevice.Components
{
    public sealed partial class TrackDeviceDialog
    {
        public string CommandType { get; set; }
        public string MessageText { get; set; }

        public bool IsSendClicked { get; private set; }

        public TrackDeviceDialog(string commandType)
        {
            this.InitializeComponent();

            CommandType = PRIDARA.WinUI.FindMyDevice.Constants.FindMsgType.GetDisplayName(commandType);
            // Starts empty, so a cancelled dialog reports no text.
            MessageText = "";
        }

        private void Cancel_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Hide();
        }

        private void Send_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The text box is read only on send, so a cancel leaves MessageText as it was.
            MessageText = MessageBox.Text;
            IsSendClicked = true;
            Hide();
        }
    }
}
