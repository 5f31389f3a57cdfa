using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Clustering;
using Rhino.Geometry;
using Utils;

namespace Chonk.GroupingByMulti
{
    /// <summary>
    /// Builds the transforms that place each found instance relative to the input instance.
    /// </summary>
    public class TransformCreation
    {
        /// <summary>
        /// Creates transforms that align each element of <paramref name="otherInstances"/> with a set defined by
        /// <see cref="ClusterByDescriptorCreator.Input.InputGeometryIndexes"/>  
        /// </summary>
        /// <param name="input">Cluster documentGeometries input data</param>
        /// <param name="otherInstances">Instances for which transforms are created to align them with the
        /// <see cref="ClusterByDescriptorCreator.Input.InputGeometryIndexes"/></param>
        /// <param name="basePoint">coordinate system point</param>
        /// <returns></returns>
        public static IEnumerable<Transform> CreateTransforms(ClusterByDescriptorCreator input, 
            List<Cluster> otherInstances, Point3d basePoint)
        {
            // The reference plane is fitted through all descriptor points of the input geometries.
            Plane plane = ShapeBuilder.FitPlane(input.Input.GeometriesDocument.SelectByIndexes(input.Input.InputGeometryIndexes)
                .SelectMany(g => g.DescriptorPoints).ToArray(), out _);
            // Moves the plane origin by minus basePoint. Example: origin (10,0,0) with basePoint
            // (2,0,0) becomes (8,0,0).
            plane.Translate(new Vector3d(-basePoint));

            foreach (var otherInstance in otherInstances)
            {
                // Lazy: planes are fitted only when the sequence is enumerated, and again on each
                // enumeration.
                yield return CreateTransform(input, plane, otherInstance);
            }
        }

        private static Transform CreateTransform(ClusterByDescriptorCreator input, Plane desiredPlane, 
            Cluster otherInstance)
        {
            Plane instancePlane = 
                ShapeBuilder.FitPlane(input.Input.GeometriesDocument.SelectByIndexes(otherInstance.Indexes)
                        .SelectMany(g => g.DescriptorPoints).ToArray(), out _);
            
            // Maps the reference plane onto the plane fitted through the instance.
            var transform = Transform.PlaneToPlane(desiredPlane, instancePlane);
            // A null Mirror is treated as no reflection.
            if (otherInstance.Mirror.GetValueOrDefault())
            {
                // Left multiplication applies the reflection across the instance plane after the
                // plane-to-plane mapping.
                transform = Transform.Mirror(instancePlane) * transform;
            }

            return transform;
        }

        public static Plane GetPlane(Point3d[] points)
        {
            return ShapeBuilder.FitPlane(points, out _);
        }
    }
}
