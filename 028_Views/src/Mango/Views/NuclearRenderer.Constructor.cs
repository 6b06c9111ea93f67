namespace Mango.Views
{
    public partial class NuclearRenderer
    {
        public NuclearRenderer() { }
    }
}
