/*
 * Result holders: Match carries the outcome of a shape or geometry comparison, and
 * MatchByDescriptor records one cluster member by document index together with its reflection
 * relative to the cluster's first member.
 */
namespace Chonk.GroupingByDescriptor
{
    public class Match
    {
        private bool same;

        public bool Same
        {
            get
            {
                return same;
            }
            set
            {
                same = value;
            }
        }
        /// <summary>
        /// Null when the comparison did not decide reflection; true when the second shape matched
        /// only with negated elevations.
        /// </summary>
        private bool? mirror;

        public bool? Mirror
        {
            get
            {
                return mirror;
            }
            set
            {
                mirror = value;
            }
        }

        /// <summary>
        /// Ratio from the scaled comparison; stays 0 when a constructor without a scale is used.
        /// </summary>
        private
            double
            scale;

        public
           double
                        Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }

        public Match(bool same, bool? mirror)
        {
            Same = same;
            Mirror = mirror;
        }

        public Match(bool same, bool? mirror, double scale)
        {
            Same = same;
            Mirror = mirror;
            Scale = scale;
        }

        /// <summary>
        /// Failed match: Same false, Mirror null, Scale 0.
        /// </summary>
        public Match()
        {
        }
    }

    public class MatchByDescriptor
    {
        private int geometryIndex;

        public int GeometryIndex
        {
            get
            {
                return geometryIndex;
            }
            set
            {
                geometryIndex = value;
            }
        }

        /// <summary>
        /// False for a cluster's founding member; otherwise the Mirror of its match.
        /// </summary>
        private bool? relativeReflection;

        public bool? RelativeReflection
        {
            get
            {
                return relativeReflection;
            }
            set
            {
                relativeReflection = value;
            }
        }

        public MatchByDescriptor(int geometryIndex, bool? relativeReflection)
        {
            GeometryIndex = geometryIndex;
            RelativeReflection = relativeReflection;
        }
    }
}
