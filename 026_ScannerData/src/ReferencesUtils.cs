/*
 * Fixed slot numbers for FL (1) and BF (2) reference slides.
 */
namespace Scanner.Data
{
    public static class ReferencesUtils
    {
        public static int FLReferenceSlideSlot => 1;

        public static int BFReferenceSlideSlot => 2;
    }
}
