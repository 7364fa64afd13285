namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// The fault a secure erase met, as the flash driver reports it.
    /// </summary>
    public enum SecureEraseError
    {
        /// <summary>No fault.</summary>
        None = 0,
        /// <summary>The flash could not be opened.</summary>
        OpenFailed = 1,
        /// <summary>Writing the flash failed.</summary>
        WriteFailed = 2,
        /// <summary>The flash did not read back erased.</summary>
        VerifyFailed = 3
    }
}
