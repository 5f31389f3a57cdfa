/*
 * Shared limits and thresholds, plus a mutable default tolerance that new settings objects copy.
 */
namespace Chonk
{
    public static class Globals
    {
        public const double absoluteToleranceMin = 1e-9;
        public const double absoluteToleranceMax = 1e+11;
        public const ushort minAmountObjectsToShowProgress = 100;
        public const int maxGroupSizeDiff = 1000;

        public static double absoluteTolerance = 1e-2;
    }
}
