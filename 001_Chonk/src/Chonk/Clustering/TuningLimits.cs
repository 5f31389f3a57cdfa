/*
 * Holds three integer constants: a smallest, standard and largest tuning value.
 */
using Rhino.Geometry;
using Utils;

namespace Clustering
{
    internal class TuningLimits
    {
        internal const int Smallest = 1, Standard = 10, Largest = 90;
      
    }
  
}
