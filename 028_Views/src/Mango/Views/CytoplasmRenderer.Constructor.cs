namespace Mango.Views
{
    public partial class CytoplasmRenderer
    {
        public CytoplasmRenderer() { }
    }
}
