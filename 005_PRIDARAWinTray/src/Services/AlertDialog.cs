/*
 * Shows a localized warning message box that stays in front of other windows, from a thread-pool
 * thread, and if the user confirms, runs an optional async callback whose task this method awaits.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIDARA.WinTray.Resources;

namespace PRIDARA.WinTray.Services
{
    public class AlertDialog
    {
        public async Task ShowAsync(string messageKey, string caption, Func<Task>? onOk = null)
        {
            // Declared outside the lambda so a callback started on the worker thread can still be
            // awaited after Task.Run completes.
            Task? okTask = null;
            await Task.Run(() =>
            {
                // If no resource matches the key, the key itself is shown as the message.
                var message = Strings.ResourceManager.GetString(messageKey,CultureInfo.CurrentUICulture) ?? messageKey;
                // The message box is owned by this zero-size, borderless window, and TopMost keeps
                // it in front of other applications.
                var topmostWindow = new Form
                {
                    TopMost = true,
                    ShowInTaskbar = false, // 不在任务栏显示
                    FormBorderStyle = FormBorderStyle.None, // 无边框
                    Size = new System.Drawing.Size(0, 0) // 大小为0
                };
                try
                {

                    topmostWindow.Load += (s, e) =>
                    {
                        if (MessageBox.Show(topmostWindow, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK
                            && onOk != null)
                        {
                            // The callback is only started here, not awaited, so the window can be
                            // hidden and disposed first.
                            okTask = onOk();
                        }
                        topmostWindow.Hide();
                    };

                    topmostWindow.Show();
                }
                finally
                {
                    // Runs even if Show throws, so the window is always released.
                    topmostWindow?.Dispose();
                }
            });
            if (okTask != null)
            {
                await okTask;
            }
            await Task.CompletedTask;
        }

    }
}
