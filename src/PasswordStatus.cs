/*
 * A three-state result of checking whether something has a password.
 */
namespace TorroTia
{
    public enum PasswordStatus
    {
        /// <summary>
        /// NotProtected is zero, so a status that is never set reads as unprotected.
        /// </summary>
        NotProtected,
        PasswordProtected,
        CannotDetermine
    }
}
