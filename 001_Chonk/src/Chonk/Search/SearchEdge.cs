/*
 * Per-edge data: a distance fixed at construction, plus component and key labels that are assigned
 * later.
 */
using Utils.Graph;

namespace Chonk.Search
{
    public class SearchEdge
    {
        internal double Distance { get; private set; }
      
        internal int Component { get; set; }
        internal int Key { get; set; }
        public SearchEdge(double distance)
        {
            Distance = distance;
        }
    }
}
