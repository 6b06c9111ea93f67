namespace Mango.Views
{
    public static partial class PaletteHelper
    {
        /// <summary>
        /// Palettes are made with the brightness and contrast response curve of
        /// BrightnessContrastLutMaker unless a caller assigns another maker.
        /// </summary>
        static PaletteHelper()
        {
            m_lutMaker = new BrightnessContrastLutMaker();
        }
    }
}
