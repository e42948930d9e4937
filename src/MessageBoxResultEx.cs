/*
 * Lists the outcomes that a message box call can report back.
 */
namespace TorroTia
{
    public enum MessageBoxResultEx
    {
        /// <summary>
        /// None is zero, so a result that is never set reads as None.
        /// </summary>
        None,
        Ok,
        Yes,
        No,
        SkipFiles,
        EnterPassword,
        Cancel
    }
}
