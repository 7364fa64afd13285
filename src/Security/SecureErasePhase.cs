namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// The step a secure erase is at, as the flash driver reports it.
    /// </summary>
    public enum SecureErasePhase
    {
        /// <summary>The flash is overwritten with a pattern.</summary>
        Overwriting = 0,
        /// <summary>The flash is erased.</summary>
        Erasing = 1,
        /// <summary>The erased flash is read back.</summary>
        Verifying = 2,
        /// <summary>The erase has finished.</summary>
        Complete = 3
    }
}
