namespace Dratavo.DorriRo.Framework.RestApi.Results
{
    /// <summary>
    /// The id of a newly created item, as a REST result body.
    /// </summary>
    public class Id<T>
    {
        public Id(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
