/*
 * Formats one BatteryInfo for display and replaces blank or missing values with the localized
 * not_available text. The *Main properties put a localized label in front of the formatted Id, Mfd
 * or RatedCap. A null BatteryInfo is allowed: BatteryInfoViewModel passes one for an absent second
 * battery, and every value then reads as not_available.
 */
using MibeRen.Models;
using MibeRen.Utils;

namespace MibeRen.ViewModels;

public class BatteryViewModel
{
    private BatteryInfo _batteryInfo;
    public BatteryViewModel(BatteryInfo batteryInfo)
    {
        _batteryInfo = batteryInfo;
    }

    public string SerialNoMain
    {
        // Joins the "id" label and the Id value with a space, so the result is the label followed
        // by either the id or the not_available text.
        get { return $"{Util.GetResourceString("id")} {this.Id}"; }
    }

    public string MfdMain
    {
        get { return $"{Util.GetResourceString("mfd_date")} {this.Mfd}"; }
    }

    public string RatedCapMain
    {
        get { return $"{Util.GetResourceString("rated_capacity")} {this.RatedCap}"; }
    }

    public string Id
    {
        get {
            // A null _batteryInfo, or an id that is null, empty or only whitespace, gives the
            // not_available text.
            if (string.IsNullOrWhiteSpace(_batteryInfo?.id))
            {
                return Util.GetResourceString("not_available");
            }
            return _batteryInfo?.id ?? "";
       }
    }

    public string Mfd
    {
        get {
            if (string.IsNullOrWhiteSpace(_batteryInfo?.mfd))
            {
                return Util.GetResourceString("not_available");
            }
            return _batteryInfo?.mfd ?? "";
       }
    }

    public string PartNo
    {
        get {
            if (string.IsNullOrWhiteSpace(_batteryInfo?.partNo))
            {
                return Util.GetResourceString("not_available");
            }
            return _batteryInfo?.partNo ?? "";
       }
    }

    public string SerNo
    {
        get {
            if (string.IsNullOrWhiteSpace(_batteryInfo?.serNo))
            {
                return Util.GetResourceString("not_available");
            }
            return _batteryInfo?.serNo ?? "";
       }
    }

    public string Cycle {
        get {
            // cycCount is an int, so this compares equal to null only when _batteryInfo is null. A
            // count absent from the JSON arrives as 0 and shows as "0"; the same holds for the
            // number checks below.
            if (_batteryInfo?.cycCount == null)
            {
                return Util.GetResourceString("not_available");
            }
            return $"{_batteryInfo?.cycCount}";
       }
    }

    public string Health {
        get {
            if (_batteryInfo?.health == null)
            {
                return Util.GetResourceString("not_available");
            }
            return $"{_batteryInfo?.health}%";
       }
    }

    public string RatedCap {
        get {
            if (_batteryInfo?.ratedCap == null)
            {
                return Util.GetResourceString("not_available");
            }
            // Example: a ratedCap of 50000 shows as "50000 mWh"; the unit is appended to the
            // number, which is not converted.
            return $"{_batteryInfo?.ratedCap} mWh";
       }
    }

    public string CurrCharge {
        get {
            if (_batteryInfo?.currCharge == null)
            {
                return Util.GetResourceString("not_available");
            }
            return $"{_batteryInfo?.currCharge} mWh";
       }
    }

    public string CurrCap {
        get {
            if (_batteryInfo?.currCap == null)
            {
                return Util.GetResourceString("not_available");
            }
            return $"{_batteryInfo?.currCap} mWh";
       }
    }

    public string Remaining {
        get {
            if (_batteryInfo?.batteryLevel == null)
            {
                return Util.GetResourceString("not_available");
            }
            return $"{_batteryInfo?.batteryLevel}%";
       }
    }

}
