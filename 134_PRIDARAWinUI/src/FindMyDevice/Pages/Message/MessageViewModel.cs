/*
 * Keeps the message log, input text and action state for one device session. SendMessage adds an
 * outgoing entry and fires a request through MediatR without awaiting it, and ClearLogs empties
 * the log both here and on the device. The FromModel overloads add one incoming message or replace
 * the log with a full history. A FindHuntStop message ends the session and turns actions off until
 * a full history is loaded again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using System;
using System.Collections.ObjectModel;

using MediatR;
using System.Collections.Generic;

using PRIDARA.WinUI.FindMyDevice.Models;

namespace PRIDARA.WinUI.FindMyDevice.Pages.Message;

internal partial class MessageViewModel : ObservableObject
{
    private readonly ISender _sender;
    Device? CurrentSession { get; set; }

    [ObservableProperty]
    string? _inputMessage = "";

    [ObservableProperty]
    private ObservableCollection<MessageModel> _messageLogs;

    [ObservableProperty]
    private bool _isActionsActive = true;

    public MessageViewModel(ISender sender)
    {
        _sender = sender;

        _messageLogs = new ObservableCollection<MessageModel>();
    }

    [RelayCommand]
    private void SendMessage()
    {
        // Blank or whitespace-only input, or no session (none set yet, or ended by FindHuntStop),
        // sends nothing and leaves the input text in place.
        if (string.IsNullOrWhiteSpace(InputMessage) || CurrentSession == null)
            return;

        var msg = new MessageModel
        {
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            Type = "FindHuntInfo",
            Content = InputMessage.Trim(),
            Source = "PRIDARA"
        };

        // The entry is logged before the request finishes, and the returned task is discarded, so
        // the entry stays whatever the request's outcome.
        MessageLogs.Add(msg);
        _ = _sender.Send(new Requests.SendFindHuntInfoRequest(new Models.Device
        {
            Id = CurrentSession.Id,
            Message = msg.Content
        }));

        InputMessage = string.Empty;
    }

    [RelayCommand]
    private void ClearLogs()
    {
        if (CurrentSession != null)
        {
            MessageLogs.Clear();
            _ = _sender.Send(new Requests.ClearStatusLogRequest(new Models.Device
            {
                Id = CurrentSession.Id
            }));
        }
    }

    public void FromModel(MessageModel msg)
    {
        MessageLogs.Add(msg);

        if (msg.Type == "FindHuntStop")
        {
            CurrentSession = null;
            IsActionsActive = false;
        }
    }

    public void FromModel(List<MessageModel> model)
    {
        // This turns actions back on but leaves CurrentSession as it is, so after a FindHuntStop
        // nothing is sent until UpdateCurrentSession sets a device again.
        IsActionsActive = true;
        MessageLogs.Clear();
        model.ForEach(msg => MessageLogs.Add(msg));
    }

    public void UpdateCurrentSession(Device device)
    {
        // Starting from no session keeps the existing log. Revisiting the same device id, say 5
        // while on 5, changes nothing. Switching to id 7 clears the log.
        if (CurrentSession == null)
        {
            CurrentSession = device;
        }
        else
        {
            if (CurrentSession.Id != device.Id)
            {
                MessageLogs.Clear();
                CurrentSession = device;
            }
        }
    }
}
