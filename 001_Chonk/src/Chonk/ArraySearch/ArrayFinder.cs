using System;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;
using Utils;

namespace Chonk.ArraySearch
{
    public static class ArrayFinder
    {
        /// <summary>
        /// Runs all checks for making sure we have an array given a set of document geometries.
        /// </summary>
        /// <param name="documentGeometries">Document geometries to be sorted into an array (1-D).</param>
        /// <returns>Returns an Array1D object with the start (Index and Geometry) and End (Index and Geometry)
        /// of an array.
        /// Returns null when condition for array are not met.</returns>
        public static Array1D Find1DArray(IDocumentGeometry[] documentGeometries) {
            int geometryCount = documentGeometries.Length;

            // Check if we can find a line
            if (geometryCount < 2) {
                // Can not find array with less than two elements.
                return null;
            }

            // Check if all the descriptors are the same
            // if not, exit()
            ClusterByDescriptorCreator creator = new ClusterByDescriptorCreator(documentGeometries, documentGeometries.Select(geometry => geometry.Id));
            // More than one cluster means the geometries differ by descriptor, so they cannot form
            // a single array.
            if (creator.ClustersByDescriptor.Count > 1) {
                // descriptors are not the same
                return null;
            }

            // We're only interested in their first descriptor
            Point3d[] descriptorPoints = documentGeometries.Select(geometry => geometry.DescriptorPoints[0]).ToArray();

            // get a line and parameters which will preserve the order
            Line line = new Line(descriptorPoints[0], descriptorPoints[1]);
            // Parameters are measured along the infinite line through the first two points.
            // Sorting them orders every point along it, even when a value is negative or above 1.
            double[] parameter = descriptorPoints.Select(point => line.ClosestParameter(point)).ToArray();

            // if every point lies on the line at its closest parameter then all points are in line
            // if any error is too large there are no lines
            if (Enumerable.Range(0, parameter.Length).Select(i => line.PointAt(parameter[i]).DistanceTo(descriptorPoints[i])).Any(distance => distance > Globals.absoluteTolerance)) {
                return null;
            }

            // sorting the points so we know order
            int[] orderedIndex = parameter.Select((p, index) => new { p, index }).OrderBy(pair => pair.p).Select(pair => pair.index).ToArray();

            // find translation from first point to last point
            // get the last index - first index, we can source descriptor point or IDocumentGeometries.
            // its always going to be the first point of descriptor or the geometry.

            Vector3d translationStartToEnd = documentGeometries[orderedIndex.Last()].DescriptorPoints[0] - documentGeometries[orderedIndex.First()].DescriptorPoints[0];

            // Start and end are the two extremes along the line, given as indexes into
            // documentGeometries.
            return new Array1D(orderedIndex.First(), orderedIndex.Last(), geometryCount, translationStartToEnd);
        }
    }
}
