/*
 * Holds the matching settings. Setting SimilarityThreshold, including through the constructor,
 * also writes the value to the shared Globals.absoluteTolerance, so the last value set on any
 * instance is the one that applies globally.
 */
using Chonk;

namespace ChonkRevit2026.Settings
{
    public class Settings
    {
        public ParameterMatching ParameterMatching { get; set; }
        private double _similarityThreshold = 0.001;
        public double SimilarityThreshold
        {
            get => _similarityThreshold;
            set
            {
                _similarityThreshold = value;
                Globals.absoluteTolerance = value;
            }
        }

        public Settings(ParameterMatching parameterMatching, double similarityThreshold)
        {
            ParameterMatching = parameterMatching;
            SimilarityThreshold = similarityThreshold;
        }
    }
}
