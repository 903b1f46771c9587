/*
 * Plain mutable carrier of strings, byte arrays, a certificate-data sequence and a flag, with no
 * logic or checks; every property stays null or false until assigned.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core;

public class DataWrapper
{
    public string AddressesList { get; set; }

    public string IniFileName { get; set; }

    public byte[] IniData { get; set; }

    public Dictionary<string, byte[]> Binaries { get; set; }

    public string PackageName { get; set; }

    public string Version { get; set; }

    /// <summary>
    /// Nullable, so null can mean no value given, which differs from zero.
    /// </summary>
    public uint? WrapVersion { get; set; }

    public string Comment { get; set; }

    public IEnumerable<string> CertData { get; set; }

    public bool IncludeChatAgent { get; set; }

    public string ProxyConfig { get; set; }
}
