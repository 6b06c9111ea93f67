/*
 * Numbers the two sample cells 1 and 2, so value 0 matches no member.
 */
namespace Lego.Core
{
    public enum SampleCell
    {
        Sample1 = 1,
        Sample2 = 2
    }
}
