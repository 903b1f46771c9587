namespace Dratavo.SensitiveDataProtection
{
    /// <summary>
    /// A symmetric key from the DataKey table; the id is stored beside each value it encrypts.
    /// </summary>
    public class DataKey
    {
        public const int AesAlgorithmId = 1;
        public const int TripleDesAlgorithmId = 2;

        public DataKey(int id, byte[] key, int algorithmId)
        {
            Id = id;
            Key = key;
            AlgorithmId = algorithmId;
        }

        public int Id { get; }

        public byte[] Key { get; }

        /// <summary>
        /// <see cref="AesAlgorithmId"/> or <see cref="TripleDesAlgorithmId"/>.
        /// </summary>
        public int AlgorithmId { get; }
    }
}
