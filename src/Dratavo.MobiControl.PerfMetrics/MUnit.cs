namespace Dratavo.MobiControl.PerfMetrics
{
    /// <summary>
    /// The unit a metric counts in.
    /// </summary>
    public sealed class MUnit
    {
        private MUnit(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// A unit of the given name, such as "Sessions".
        /// </summary>
        public static MUnit Custom(string name)
        {
            return new MUnit(name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
