using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Api.Metadata.DataRetrieval
{
    /// <summary>
    /// Data retrieval options model binder.
    /// </summary>
    /// <example><![CDATA[
    /// /api/terminals?skip=0&take=10
    ///              &order=serialNumber,model-
    /// ]]></example>
    public sealed class DataRetrievalOptionsModelBinder
    { }
}
