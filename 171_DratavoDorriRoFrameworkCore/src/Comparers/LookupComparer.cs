/*
 * Orders strings by a rank looked up in a caller-supplied table, not by their characters. Every
 * string missing from the table takes invalidValueOrder. Equals is defined through Compare, so
 * strings with equal rank count as equal.
 */
namespace Dratavo.DorriRo.Framework.Core.Comparers
{
    /// <summary>
    /// Defines a method that can be used to compare 2 string values
    /// representing connect correlation grouping
    /// </summary>
    public class LookupComparer : StringComparer
    {
        public LookupComparer(IReadOnlyDictionary<string, int> orderLookup, int invalidValueOrder)
        {
            OrderLookup = orderLookup ?? throw new ArgumentNullException(nameof(orderLookup));
            InvalidValueOrder = invalidValueOrder;
        }

        private IReadOnlyDictionary<string, int> OrderLookup { get; }
        private int InvalidValueOrder { get; }

        /// <inheritdoc />
        public override int Compare(string x, string y)
        {
            // Example: with table {High:0, Low:1} and invalidValueOrder 99, "Low" against "High"
            // gives 1 against 0, so the result is 1. An unlisted "Other" ranks 99 and sorts after
            // both.
            int orderIndexX = GetOrder(x);
            int orderIndexY = GetOrder(y);

            int result = 0;
            // Ranks are compared rather than subtracted, so extremes such as int.MaxValue against
            // -1 cannot overflow.
            if (orderIndexX < orderIndexY)
            {
                result = -1;
            }
            else if (orderIndexX > orderIndexY)
            {
                result = 1;
            }

            return result;
        }

        /// <inheritdoc />
        public override bool Equals(string x, string y)
        {
            return this.Compare(x, y) == 0;
        }

        /// <inheritdoc />
        public override int GetHashCode(string obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return GetOrder(obj);
        }

        private int GetOrder(string value) => OrderLookup.TryGetValue(value, out int orderIndex) ? orderIndex : InvalidValueOrder;
    }
}
