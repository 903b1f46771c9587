/*
 * Wraps one XTSocket IPC connection to the smart battery program. Connect blocks until the program
 * is discovered and connected, then raises OnStatusChange; GetData and Listen use that connection,
 * and Dispose tears it down so that Reconnect can build a new one. _connection is the shared
 * state: null means not connected, and every call made through it is skipped while it is null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Microsoft.Win32;
using static MibeRen.Utils.Constants;
using Constants = MibeRen.Utils.Constants;

namespace MibeRen.Providers;

public class XtsProvider : IDisposable
{
    private IXtSocket _xts;

    public XtsProvider(IXtSocket xts)
    {
        _xts = xts;
        IsConnecting = true;
    }

    public bool IsConnecting { get; private set; }
    public event Action OnStatusChange;

    private const string programId = "windows.smartbattery.lorvolin";
    private Ipc _connection;
    private bool _isDestroying;

    public void Connect()
    {
        while (_connection == null)
        {
            // All is true when no discovered entry has programId, so the loop connects only once
            // the battery program is listed; it also repeats if ConnectAsync yields null.
            var all = _xts.Discover("laptop", "smartbattery").All(it => it.ProgramId != programId);
            if(!all){
                // Blocks the calling thread until the async connect completes.
                _connection = _xts.ConnectAsync(programId, THUMBPRINT, CancellationToken.None).GetAwaiter().GetResult();
                IsConnecting = false;
                StatusChanged();
            }
           
        }
    }

    public void Reconnect()
    {
        // Skipped once the finalizer has started, so teardown does not begin a new blocking
        // Connect.
        if (_isDestroying) return;
        Dispose();
        Connect();
    }
    public bool isConnected()
    {
        return _connection != null;
    }
    private void StatusChanged()
    {
        OnStatusChange?.Invoke();
    }

    public T GetData<T>(string key)
    {
        // Sends a single request for key; for example, key "btyInfo" gives a dictionary whose
        // "btyInfo" entry holds JSON text that is deserialized below into T.
        Dictionary<string, XTSResponse> response = _connection?.RequestData([new Request(key)]);
        if (response == null)
        {
            return default;
        }

        if (!response.ContainsKey(key))
        {
            return default;
        }

        if (response[key].value == null)
        {
            return default;
        }

        return JsonConvert.DeserializeObject<T>(response[key]?.value);
    }

    public void Listen(XTSockListener callback, List<string> features)
    {
        _connection?.RegisterXtsListener(callback, features);
    }

    public void StopListen()
    {
        _connection?.UnregisterXtsListener();
    }

    public void Dispose()
    {
        StopListen();
        _connection?.Disconnect();
        _connection = null;
    }

    ~XtsProvider()
    {
        // Marks teardown before disposing, so a Reconnect call returns without reconnecting.
        _isDestroying = true;
        Dispose();
    }
}
