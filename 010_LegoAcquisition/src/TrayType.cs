/*
 * Lists tray kinds; Unknown comes first and so is the default value.
 */
namespace Lego.Acquisition
{
    public enum TrayType
    {
        Unknown,
        SampleTray,
        BlockingTray
    };
}
