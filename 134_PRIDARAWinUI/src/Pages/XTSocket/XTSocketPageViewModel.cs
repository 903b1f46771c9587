/*
 * Builds the display rows for up to two socket devices. The constructor seeds both lists with one
 * localized debug_not_available row and collapses the second panel. FromModel clears both lists
 * and fills the first from models[0] and the second from models[1]. It shows the second panel only
 * when a second model exists. Each device becomes twelve label/value rows, with labels looked up
 * through ResourceManager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using Microsoft.UI.Xaml;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.Pages.XTSocket;

internal partial class XTSocketPageViewModel : ObservableObject
{
    private readonly ResourceManager _resource;

    [ObservableProperty] private ObservableCollection<InfoMap> _socketInfoList1;
    [ObservableProperty] private ObservableCollection<InfoMap> _socketInfoList2;
    [ObservableProperty] private Visibility _socketVisibility;

    public XTSocketPageViewModel(
        ISender sender,
        ResourceManager resource)
    {
        _resource = resource;

        //Initial - Debug Mode
        var defaultMessage = resource.Get("debug_not_available");
        SocketInfoList1 = [InfoMap.CreateSingle(defaultMessage)];
        SocketInfoList2 = [InfoMap.CreateSingle(defaultMessage)];
        SocketVisibility = Visibility.Collapsed;
    }
    public void FromModel(List<XTSocketModel> models)
    {
        SocketInfoList1.Clear();
        SocketInfoList2.Clear();

        // With an empty list, the first panel gets a single not_available row, while the second
        // list stays empty and collapsed.
        if (models.Count > 0)
        {
            foreach (var socketInfo in PopulateSocketInfoList(models[0]))
            {
                SocketInfoList1.Add(socketInfo);
            }
        }
        else
        {
            SocketInfoList1.Add(InfoMap.CreateSingle(_resource.Get("not_available")));
        }

        // Example: two models give twelve rows in each list and make the second panel visible; a
        // third model is ignored. One model fills only the first list and collapses the second.
        if (models.Count > 1)
        {
            foreach (var socketInfo in PopulateSocketInfoList(models[1]))
            {
                SocketInfoList2.Add(socketInfo);
            }

            SocketVisibility = Visibility.Visible;
        }
        else
        {
            SocketVisibility = Visibility.Collapsed;
        }
    }
    private InfoMap[] PopulateSocketInfoList(XTSocketModel model)
    {
        // The array order here is the order in which rows appear. Authentication is shown as the
        // literal text Yes or No rather than a localized string.
        return
        [
            InfoMap.CreateWithValue(_resource.Get("xtsocket_id"), model.Id),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_manufacturer"), model.DeviceManufacturer),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_mfd"), GetResource(model.Mfd)),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_serialNo"), GetResource(model.SerialNo)),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_partNo"), model.PartNo),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_health"), model.Health.ToString()),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_cycle_count"), model.CycleCount.ToString()),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_rated_capacity"), model.RatedCapacity.ToString()),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_curr_capacity"), model.CurrentCapacity.ToString()),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_curr_charge"), model.CurrentCharge.ToString()),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_level"), model.Level.ToString()),
            InfoMap.CreateWithValue(_resource.Get("xtsocket_authentication"), model.IsAuthenticated ? "Yes" : "No")
        ];
    }
    /// <summary>
    /// Applied only to Mfd and SerialNo, so a null or empty value shows the localized not_available
    /// text instead of a blank cell.
    /// </summary>
    private string GetResource(string value)
    {
        return string.IsNullOrEmpty(value) ? _resource.Get("not_available") : value;
    }
}
