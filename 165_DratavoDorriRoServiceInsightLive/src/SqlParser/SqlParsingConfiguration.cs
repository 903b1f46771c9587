using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser
{
    /// <summary>
    /// SQL parser configuration
    /// </summary>
    public class SqlParsingConfiguration
    {
        /// <summary>
        /// Configuration relatives table names
        /// </summary>
        public record ColumnInfo(string Name, int Table);

        /// <summary>
        /// Topic configuration
        /// </summary>
        [JsonDerivedType(typeof(SharedTopicEntity))]
        public record TopicEntity([property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] int tId, int dTyp);

        /// <summary>
        /// Topic configuration entry for common topcis
        /// </summary>
        public record SharedTopicEntity(int tId, int dTyp, string typ, string sig, string pid, string key) : TopicEntity(tId, dTyp);

        /// <summary>
        /// Topic whitelist mode or backlist mode, true for whitelist mode
        /// </summary>
        public bool WhiteList { get; set; } = false;

        /// <summary>
        /// An array of table information, the default contains two tables 'DevInfo' and "DevGroup", 'dId' and 'dNm' comes from DevInfo table, 'dGrp' comes from DevGroup
        /// </summary>
        public string[] Tables { get; set; } = [ "DevInfo", "INNER JOIN DevGroup ON DevInfo.GroupId = DevGroup.GroupId" ];
        public IReadOnlyDictionary<string, ColumnInfo> KeyNames { get; set; } = new Dictionary<string, ColumnInfo>(StringComparer.OrdinalIgnoreCase)
        {
            {  "dId", new ("DeviceId", 0) },
            {  "dNm", new ("DeviceName", 0) },
            {  "dGrp", new ("DevGroup.GroupName", 1) },
            {  "ABS", KeyFunction },
            {  "ROUND", KeyFunction },
            {  "CEILING", KeyFunction },
            {  "FLOOR", KeyFunction },
            {  "MAX", KeyFunction },
            {  "MIN", KeyFunction },
            {  "LEFT", KeyFunction },
            {  "RIGHT", KeyFunction },
            {  "LEN", KeyFunction },
            {  "SUBSTRING", KeyFunction },
            {  "LOWER", KeyFunction },
            {  "UPPER", KeyFunction },
            {  "NOW", KeyFunction },
            {  "DATE", KeyFunction },
            {  "GETDATE", KeyFunction },
            {  "GETUTCDATE", KeyFunction },
        };

        static readonly ColumnInfo KeyFunction = new(null, 0);

        /// <summary>
        /// A mapping between SQL and topic friendly names, SQL name need to create public API topic filter
        /// </summary>
        public IReadOnlyDictionary<string, string> FieldNames { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {  "dId", "deviceId" },
            {  "dName", "deviceName" },
            {  "dGrp", "deviceGroup" },
            {  "mac", "macAddress" },
            {  "mfg", "manufacturer" },
            {  "model", "model" },
            {  "os", "osName" },
            {  "sn", "serialNumber" },
            {  "ip", "ipAddress" },
            {  "topics", "topics" },
        };


        /// <summary>
        /// Allowed operator, default is [ '=', 'contains', 'startsWith', 'endsWith', 'includes', 'in' ]
        /// </summary>
        public HashSet<string> Operators { get; set; } = new (StringComparer.OrdinalIgnoreCase)
        {
            "=", // equal operator
            "contains",
            "startsWith",
            "endsWith",
            "includes",
            "in",
        };

        /// <summary>
        /// A list of allowed topic json propries which allow to be used to filter device list response, when the value for a json key
        /// exists in the result list then device is added to the result set.
        /// </summary>
        public HashSet<string> TopicPropertyKeys { get; set; } = new(StringComparer.OrdinalIgnoreCase)
        {
            "dTyp",
            "disp",
            "eFlg",
            "fr",
            "ranges",
            "mId",
            "pid",
            "sc",
            "key",
            "tId",
            "msg",
            "typ",
            "dispUnits", 
        };

        /// <summary>
        /// A list of topic names, the name to topic id mapping, 
        /// when a device topic series is included in the response, then device is added to the result set.
        /// </summary>
        public IReadOnlyDictionary<string, TopicEntity> TopicNames { get; set; } = new Dictionary<string, TopicEntity>(StringComparer.OrdinalIgnoreCase)
        {
            { "locaddr", new (-100, -100) },
            { "status", new (-101, -101) }, 
            { "loclatlong", new (0, 0) },
            { "cpu", new (1, 21) },
            { "memused", new (2, 21) },
            { "speedkmh", new (5, 21) },
            { "speedmph", new (6, 21) },
            { "storused", new (8, 21) },
            { "battlvl", new (40, 22) },
            { "batthealth", new (41, 22) },
            { "battchrgntchg", new (42, 21) },
            { "battchrgtotdrp", new (43, 21) },
            { "battchrgtotgn", new (44, 22) },
            { "battchrgevnt", new (45, 50) },
            { "battcap", new (46, 21) },
            { "battTmpC", new (47, 21) },
            { "battTmpF", new (48, 21) },
            { "appforg", new (50, 50) },
            { "drpshrly", new (60, 21) },
            { "drpstot", new (61, 21) },
            { "virscndt", new (62, 21) },
            { "reboots", new (63, 21) },
            { "drpsevnt", new (70, 50) },
            { "netswtchs", new (80, 21) },
            { "cellsig",  new (90, 22) },
            { "cellnettyp",  new (91, 24) },
            { "cellband",  new (92, 21) },
            { "cellsinr",  new (93, 22) },
            { "cellrsrp",  new (94, 22) },
            { "cellrsrq",  new (95, 22) },
            { "celltwr",  new (96, 22) },
            { "cellCarrier",  new (97, 22) },
            { "celltwrconn",  new (98, 24) },
            { "cellcid",  new (99, 24) },
            { "cellmcc",  new (100, 24) },
            { "cellmnc",  new (101, 24) },
            { "celllac",  new (102, 24) },
            { "cellradio",  new (103, 24) },
            { "wifisig",  new (110, 22) },
            { "wifissid",  new (111, 24) },
            { "wifibssid",  new (112, 24) },
            { "wifiAP",  new (113, 24) },
            { "wifiDisc",  new (114, 21) },
            { "o2", new (5001, 21) },
            { "gl", new (5023, 22) },
        };

        /// <summary>
        /// Allow AND conditions only
        /// </summary>
        public bool AndOnly { get; set; } = true;

        /// <summary>
        /// No round brackets
        /// </summary>
        public bool NoBrackets { get; set; } = true;

        /// <summary>
        /// The timeout value for API calls
        /// </summary>
        public TimeSpan ApiTimeout { get; set; } = TimeSpan.FromSeconds(10);

        public void SelfCheck()
        {
            if (Tables.Length == 0)
                throw new ArgumentException("SqlParsingConfiguration must have 1 or more table names");
            foreach (var pair in KeyNames)
                if (pair.Value.Table >= Tables.Length)
                    throw new ArgumentException($"SqlParsingConfiguration contains invalid table index {pair.Value.Table} >= {Tables.Length}");
        }

        public override string ToString()
        {
            var options = new JsonSerializerOptions() { WriteIndented = true };
            return JsonSerializer.Serialize(this, options);
        }

        public static SqlParsingConfiguration FromString(string value) => JsonSerializer.Deserialize<SqlParsingConfiguration>(value);

        /// <summary>
        /// Reads the configuration from a JSON file; a missing file gives the defaults.
        /// </summary>
        public static SqlParsingConfiguration LoadFromFileOrDefault(string path)
            => System.IO.File.Exists(path) ? FromString(System.IO.File.ReadAllText(path)) : new SqlParsingConfiguration();
    }
}
