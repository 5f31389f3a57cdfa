/*
 * One group of geometries judged isometric; its first MatchByDescriptor is the member the others
 * were compared against.
 */
using System.Collections.Generic;
using System.Linq;

namespace Chonk.GroupingByDescriptor
{
    public class ClusterByDescriptor
    {
        private List<
        MatchByDescriptor> matchByDescriptors;
        public
     List<MatchByDescriptor>
                    MatchByDescriptors
        {
            get
            {
                return matchByDescriptors;
            }
            set
            {
                matchByDescriptors = value;
            }
        }

        public
            ClusterByDescriptor
            (List<MatchByDescriptor>
                  matchByDescriptors)
        {
            MatchByDescriptors = matchByDescriptors;
        }
        /// <summary>
        /// Member geometry indexes as a set, so a repeated index appears once.
        /// </summary>
        public HashSet<int>
                        GeometryIndexes()
        {
            return
              MatchByDescriptors.Select
            (a => a.GeometryIndex).
            ToHashSet();
    }
    }
}
