/*
 * Lists experiment kinds numbered from 1, so value 0 matches no member.
 */
namespace Lego.Core
{
    public enum ExperimentType
    {
        Protein = 1,
        RNA12 = 2
    }
}
