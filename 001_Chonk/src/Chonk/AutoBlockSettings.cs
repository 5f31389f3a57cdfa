/*
 * Holds the options for an automatic block search: tolerance, search distance, a nested flag and a
 * minimum duplication count, each a plain get/set property with no range checks.
 */
namespace Chonk
{
    public class AutoBlockSettings
    {
        private bool _nested;

        // ===================== PROPERTIES
        public double Tolerance
        {
            get => _tolerance;
            set => _tolerance = value;
        }

        public double SearchDistance
        {
            get => _searchDistance;
            set => _searchDistance = value;
        }

        public bool Nested
        {
            get => _nested;
            set => _nested = value;
        }

        public int MinAmountOfDuplication
        {
            get => _minAmountOfDuplication;
            set => _minAmountOfDuplication = value;
        }

        /// <summary>
        /// Read from Globals.absoluteTolerance once per construction, so later changes to that
        /// static do not reach existing settings.
        /// </summary>
        private double _tolerance = Globals.absoluteTolerance;
        private double _searchDistance = 1d;
        private int _minAmountOfDuplication = 2;

        // ===================== CONSTRUCTOR
        public AutoBlockSettings()
        {
        }
    }
}
