/*
 * Lists three filter kits with implicit values 0 to 2; Opal is the default.
 */
namespace Lego.Core
{
    public enum FluorescentFilterKits
    {
        Opal,
        FF,
        FFPE
    }
}
