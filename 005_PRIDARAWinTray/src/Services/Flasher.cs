using System.Drawing;
using System.Windows.Forms;
using MediatR;
using PRIDARA.WinTray.Requests;

namespace PRIDARA.WinTray.Services;

/// <summary>
/// Flashes the screen so a lost device can be found (flash_action / notify_user with flash): a
/// topmost full-screen window alternates colours until told to stop; a click on it stops the
/// flashing and asks the agent to stop all actions.
/// </summary>
internal sealed class Flasher
{
    private readonly PridaraTrayApplicationContext _context;
    private readonly ISender _sender;
    private Form _form;
    private System.Windows.Forms.Timer _timer;

    public Flasher(PridaraTrayApplicationContext context, ISender sender)
    {
        _context = context;
        _sender = sender;
    }

    public void Execute(bool start)
    {
        _context.Post(() =>
        {
            if (start) Start(); else Stop();
        });
    }

    private void Start()
    {
        if (_form != null)
            return;

        _form = new Form
        {
            FormBorderStyle = FormBorderStyle.None,
            WindowState = FormWindowState.Maximized,
            TopMost = true,
            ShowInTaskbar = false,
            BackColor = Color.White
        };
        _form.Click += async (_, _) =>
        {
            Stop();
            await _sender.Send(new StopActionsRequest());
        };
        _timer = new System.Windows.Forms.Timer { Interval = 500 };
        _timer.Tick += (_, _) => _form.BackColor = _form.BackColor == Color.White ? Color.Red : Color.White;
        _timer.Start();
        _form.Show();
    }

    private void Stop()
    {
        _timer?.Stop();
        _timer?.Dispose();
        _timer = null;
        _form?.Close();
        _form = null;
    }
}
