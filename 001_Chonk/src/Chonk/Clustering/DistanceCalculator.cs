/*
 * Measures how far each point in a set lies from the set's own centroid, returning the distances
 * in input order so that two point sets can be compared by their distance profiles.
 */
namespace Clustering
{
    internal static class DistanceCalculator
    {
        internal static double[] ComputeDistances(Rhino.Geometry.Point3d[] points)
        {
            Rhino.Geometry.Point3d center = CentroidCalculator.Centroid(points);
            return GetDistancesToPoint(points, center);
        }

        private static double[] GetDistancesToPoint(Rhino.Geometry.Point3d[] points, Rhino.Geometry.Point3d point)
        {
            double[] distances = new double[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                distances[i] = points[i].DistanceTo(point);
            }
            return distances;
        }
    }
}
