/*
 * Names the sets of buttons that a message box can offer.
 */
namespace TorroTia
{
    public enum MessageBoxButtons
    {
        Ok,
        YesNo,
        SkipEnterPassword
    }
}
