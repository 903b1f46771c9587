namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Represents an interface for keys storage (file, database, etc.).
    /// </summary>
    public interface IKeysStorage
    {
        /// <summary>
        /// Reads the keys.
        /// </summary>
        /// <returns>Keys as string.</returns>
        string ReadKeys();

        /// <summary>
        /// Saves the keys.
        /// </summary>
        /// <param name="keyData">The key data.</param>
        void SaveKeys(string keyData);
    }
}
