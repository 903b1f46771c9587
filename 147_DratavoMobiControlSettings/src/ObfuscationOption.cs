namespace Dratavo.MobiControl.Settings
{
    /// <summary>
    /// Per-call choice of whether a value is encrypted when stored or read.
    /// </summary>
    public enum ObfuscationOption
    {
        None = 0,
        /// <summary>
        /// The reader should pass the same option the writer used for the value.
        /// </summary>
        Encrypt = 1,
        DoNotObfuscate = 2,
        Obfuscate = 3
    }
}
