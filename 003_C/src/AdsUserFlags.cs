/*
 * Active Directory userAccountControl bits, one member per flag. Each value is a single power of
 * two, so members combine with bitwise OR and are tested with AND.
 */
namespace ELDANOR.Common
{
    public enum AdsUserFlags
    {
        Script = 1,
        AccountDisabled = 2,
        HomeDirectoryRequired = 8,
        AccountLockedOut = 16,
        PasswordNotRequired = 32,
        PasswordCannotChange = 64,
        EncryptedTextPasswordAllowed = 128,
        TempDuplicateAccount = 256,
        /// <summary>
        /// For example, NormalAccount | AccountDisabled is 512 + 2 = 514, and 514 &amp;
        /// AccountDisabled is nonzero.
        /// </summary>
        NormalAccount = 512,
        InterDomainTrustAccount = 2048,
        WorkstationTrustAccount = 4096,
        ServerTrustAccount = 8192,
        PasswordDoesNotExpire = 65536,
        MnsLogonAccount = 131072,
        SmartCardRequired = 262144,
        TrustedForDelegation = 524288,
        AccountNotDelegated = 1048576,
        UseDesKeyOnly = 2097152,
        DontRequirePreauth = 4194304,
        PasswordExpired = 8388608,
        TrustedToAuthenticateForDelegation = 16777216,
        NoAuthDataRequired = 33554432
    }
}
