/*
 * Network kinds numbered 0 to 3, with Wifi and Cellular as aliases.
 */
namespace Domain.Enums;

public enum NetworkType {
    MOBILE,
    WIFI,
    ETHERNET,
    OTHER,
    Wifi = WIFI,
    Cellular = MOBILE
}
