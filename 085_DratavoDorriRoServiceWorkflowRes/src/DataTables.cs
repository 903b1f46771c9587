using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Tasks
{
    /// <summary>
    /// Tables by name (JSON rows); the text form is the JSON the report page formats.
    /// </summary>
    [JsonConverter(typeof(DataTablesConverter))]
    public interface IDataTables : IEnumerable<KeyValuePair<string, JToken>>
    {
    }

    public class DataTables : Dictionary<string, JToken>, IDataTables
    {
        public override string ToString() => JsonConvert.SerializeObject(this);
    }

    internal class DataTablesConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(IDataTables);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            serializer.Deserialize<DataTables>(reader);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
