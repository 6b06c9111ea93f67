namespace Mango.Views
{
    public abstract partial class AbstractPhenotypeRenderer
    {
        private const string VERSION = "Version";
        private const string VISIBLE_PHENOTYPES = "VisiblePhenotypes";
    }
}
