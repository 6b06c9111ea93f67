/*
 * Three fixed step sizes; large is twice medium, medium twenty-five times small.
 */
namespace Lego.Util
{
    public static class StepSizeConstants
    {
        public const int DEFAULT_SMALL_STEP_SIZE = 1;
        public const int DEFAULT_MEDIUM_STEP_SIZE = 25;
        public const int DEFAULT_LARGE_STEP_SIZE = 50;
    }
}
