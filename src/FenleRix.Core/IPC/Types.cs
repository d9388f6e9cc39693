/*
 * Kinds of device; only a mouse is defined.
 */
namespace FenleRix.IPC.Types
{
    public enum DeviceType
    {
        Mouse
    }
}
