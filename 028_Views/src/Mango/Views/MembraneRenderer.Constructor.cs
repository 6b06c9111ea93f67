namespace Mango.Views
{
    public partial class MembraneRenderer
    {
        public MembraneRenderer() { }
    }
}
