/*
 * Turns a point array into a DescriptorShape and provides the helpers that project and compare
 * points. Construction first scans for up to three independent points: an origin, a second point
 * distinct from it, and a point off their line. One such point gives a bare point shape and two
 * give a distance or line parameters. Three give coordinates in the plane through them, two values
 * per point if all points lie on that plane and three otherwise. FitPlane and the projection
 * helpers express several geometries' descriptor points in one shared plane frame, and
 * CompareCoordinates is the x, y and signed-elevation test for three-value descriptors.
 */
using Chonk;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace
    Clustering
{
    internal

        static class
        ShapeBuilder
    {
        /// <summary>
        /// Stride of the general descriptor: plane x, plane y and elevation off the plane for each
        /// point. Planar descriptors use a stride of 2 instead.
        /// </summary>
        internal const int CoordinatesPerPoint = 3;

        /// <summary>
        /// Sorts by raw count: one point gives Up, two give Right holding their distance with
        /// indexes [0,1], and three or more go through the independence scan. Two coincident points
        /// still give Right with distance 0. An empty array reaches CreateGeneral and comes back as
        /// Up, because the scan starts from index 0 without reading it.
        /// </summary>
        internal static DescriptorShape
            CreateFromPoints(Point3d[] points)
        {
            switch (points.Length)
            {
                case 1:
                    return new DescriptorShape();
                case 2:
                    return new DescriptorShape(new[] { points[0].DistanceTo(points[1]) }, Direction.Right, new List<int> { 0, 1 });
                default:
                    return
                        CreateGeneral(
                            points);
            }
        }

        /// <summary>
        /// For point sets treated as coplanar: with three independent points the result is always
        /// kind Down, and any offset from that plane is dropped because only plane x and y are
        /// kept. With fewer independent points, only those points are passed on.
        /// </summary>
        internal static DescriptorShape
            CreateFromPlanarPoints(Point3d[] points)
        {
            List<int> indexesUsed
                = FindIndependentPointIndexes
                    (points);
            if (indexesUsed.
                    Count ==
                3)
            {
                return new
                    DescriptorShape
                    (GetPlanarCoordinates(
                            new Plane
                            (points[0]
                                , // origin
                                points[indexesUsed[1]]
                                , // x axis
                                points[indexesUsed[2]]),
                            points
                        ),
                        Direction
                            .Down, indexesUsed);
            }

            // Fewer than three independent points: the points selected by those indexes give an Up
            // or Right shape.
            return CreateFromPoints(Common.SelectByIndexes(points,
                                                                 indexesUsed).ToArray());
        }

        /// <summary>
        /// Handles three or more points. Unlike the two-point case in CreateFromPoints, a collinear
        /// set keeps every point as a parameter along the line through the first two independent
        /// points.
        /// </summary>
        private static DescriptorShape
            CreateGeneral
            (Point3d[] points)
        {
            List<int> indexesUsed
                = FindIndependentPointIndexes
                    (points);

            switch (indexesUsed.
                    Count)
            {
                case 1: return new DescriptorShape();
                case 2: return new DescriptorShape(GetLineParameters(points
                            , indexesUsed[0]
                            , indexesUsed[1]),
                        Direction.Right, indexesUsed.
                             Take(
                                 2
                                     ).
                             ToList());
            }

            // The plane has its origin at point 0 and its x axis toward the second independent
            // point, and the third independent point fixes its orientation.
            return CreateFromPlane(new Plane(points[0]
                    , // origin
                    points[indexesUsed[1]]
                    , // x axis
                    points[indexesUsed[2]]), points, indexesUsed.
                                                     Take(
                                                         3
                                                            ).
                                                     ToList());
        }

        /// <summary>
        /// Tests each point's distance to the plane against the tolerance. If all points pass, the
        /// descriptor keeps only plane x and y (kind Down); otherwise it keeps x, y and elevation
        /// (kind Left). Every point is projected, including the three that built the plane.
        /// </summary>
        private static DescriptorShape CreateFromPlane
            (Plane plane, Point3d[] points, List<int> indexesUsed)
        {
            bool
                isPlanar = true;
            for (int i = 0; i < points.Length; i++)
            {
                var distanceFromPlane = plane.DistanceTo(points[i]);

                if (!Common.EqualDoubles(distanceFromPlane, 0, Globals.absoluteTolerance))
                {
                    isPlanar = false;
                }
            }

            // E.g. four coplanar points give 4 × 2 = 8 values; if one of them lies off the plane
            // they give 4 × 3 = 12.
            var
                numberOfDescriptorsPerPoint
                    = isPlanar ? CoordinatesPerPoint - 1 : CoordinatesPerPoint;
            double[]
                descriptor
                    =
                        new double[points.Length
                                   * numberOfDescriptorsPerPoint];
            for (var i = 0; i < points.Length; i++)
            {
                Point3d planePoint = ProjectPoint(plane, points[i]);
                var baseIndex
                    = i * numberOfDescriptorsPerPoint;
                descriptor[baseIndex] = planePoint.X;
                descriptor[baseIndex + 1] = planePoint.Y;
                if (!isPlanar)
                {
                    descriptor[baseIndex + 2] = planePoint.Z;
                }
            }

            if (isPlanar)
            {
                return new
                    DescriptorShape
                    (
                        descriptor,
                        Direction
                            .Down
                        , indexesUsed);
            }

            return new
                DescriptorShape
                (
                    descriptor,
                    Direction
                        .Left
                    , indexesUsed);
        }

        /// <summary>
        /// Interleaves plane x and y per point, so point i sits at [2i] and [2i+1], and the
        /// elevation off the plane is dropped.
        /// </summary>
        private static double[] GetPlanarCoordinates
            (Plane plane, Point3d[] points)
        {
            var
                planarCoordinates
                    = new
                        double[points.Length
                               * 2];
            for (var i = 0;
                 i <
                 points.Length;
                 i++)
            {
                Point3d pointInPlane = ProjectPoint(plane, points[i]);
                int baseIndex = i * 2;
                planarCoordinates[
                    baseIndex] = pointInPlane.X;
                planarCoordinates[baseIndex + 1] = pointInPlane.Y;
            }

            return planarCoordinates;
        }

        /// <summary>
        /// Starts at point 1 because point 0 is the origin passed by CreateGeneral, so the array
        /// holds one value fewer than there are points. Each value is the closest-point parameter
        /// of a point on the axis from the origin to the x point.
        /// </summary>
        private static double[] GetLineParameters
            (Point3d[] points, int originPointIndex, int xPointIndex)
        {
            var axis = new Line(points[originPointIndex], points[xPointIndex]);
            double[] lineParameters = new double[points.Length - 1];

            for (int i = 1; i < points.Length; i++)
            {
                lineParameters[i - 1] = axis.ClosestParameter(points[i]);
            }

            return lineParameters;
        }


        /// <summary>
        /// Greedy scan in array order, starting with index 0 as the origin. The first later point
        /// not equal to the origin within tolerance becomes the axis point. The first point after
        /// that whose distance from the unbounded axis line exceeds the tolerance becomes the
        /// third. For (0,0,0), (0,0,0), (1,0,0), (3,0,0), (0,2,0) it returns [0, 2, 4]. One or two
        /// indexes mean the points are coincident or collinear.
        /// </summary>
        private static List<int> FindIndependentPointIndexes(Point3d[] points)
        {
            List<int> indexesUsed
                = Common.
                    ListFromSingleElement
                    (0);
            var
                i = 1;
            Line axis = new Line
                ();
            while (i <
                   points.Length &&
                   indexesUsed.
                       Count <
                   3)
            {
                Point3d point = points[i];
                switch (indexesUsed.
                        Count)
                {
                    case 1:
                    {
                        Point3d
                            originPoint
                                =
                                    points[indexesUsed[0
                        ]];
                        if (!point.
                                EpsilonEquals(originPoint, Globals.absoluteTolerance))
                        {
                            indexesUsed.
                                Add(i);
                            axis = new Line
                                (originPoint, point);
                        }

                        break;
                    }
                    case 2:
                        // False measures against the unbounded line, so a point farther along the
                        // same line is not counted as independent.
                        if (
                            axis.
                                DistanceTo(point, false)
                            >
                            Globals.absoluteTolerance)
                        {
                            indexesUsed.
                                Add(i);
                        }

                        break;
                }

                i++;
            }

            return indexesUsed;
        }

        /// <summary>
        /// Chooses one frame for a point cloud. No points give WorldXY, one point gives WorldXY
        /// moved to that point, and two give a plane at the first point with its normal toward the
        /// second. From three points on, it returns the plane through the first point, the first
        /// point distinct from it and the first point off their line, and sets the flag true.
        /// Coincident or collinear points fall back to WorldXY with the flag false.
        /// </summary>
        internal static Plane FitPlane
            (Point3d[] points, out bool _3dPlanarity)
        {
            _3dPlanarity = false;
            if (points.Length == 0)
            {
                return Plane.WorldXY;
            }

            if (points.Length == 1)
            {
                Plane singlePointPlane = Plane.WorldXY;
                singlePointPlane.Origin = points[0];
                return singlePointPlane;
            }

            if (points.Length ==
                2)
            {
                Plane _3dPlane = new Plane(points[0]
                    , // origin
                    points[1]
                    - points[0]
                );
                return _3dPlane;
            }

            var
                originPoint = points[0];
            int xAxisPointIndex = 1;
            for (;
                 xAxisPointIndex <= points.Length - 1; xAxisPointIndex++)
            {
                if (!points[xAxisPointIndex]
                        .EpsilonEquals(originPoint, Globals.absoluteTolerance))
                {
                    _3dPlanarity = true;

                    break;
                }
            }

            if (!_3dPlanarity)
            {
                return Plane.WorldXY;
            }

            var xAxisPoint = points[xAxisPointIndex];
            var xAxis = new Rhino.Geometry.Line(originPoint, xAxisPoint);
            // Starts after the axis point, because every point before it equals the origin and
            // cannot lie off the axis.
            for (int i = xAxisPointIndex + 1; i < points.Length; i++)
            {
                Point3d testPoint = points[i];
                if (!xAxis.ClosestPoint(testPoint, false).EpsilonEquals(testPoint, Globals.absoluteTolerance))
                {
                    return new Rhino.Geometry.Plane(originPoint, xAxisPoint, testPoint);
                }
            }

            // Reached only when every point lies on the axis line, so the flag set above is
            // cleared.
            _3dPlanarity = false;
            return Plane.WorldXY;
        }

        /// <summary>
        /// Expresses the point in the plane's own axes: x and y along the plane axes, and z as the
        /// offset along its normal, which the descriptors read as elevation.
        /// </summary>
        internal static Point3d ProjectPoint
            (
                Plane plane,
                Point3d point)
        {
            Point3d remappedPoint = new Point3d();
            plane.
                RemapToPlaneSpace
                (point, out remappedPoint);
            return remappedPoint;
        }

        private static Point3d[] ProjectPoints
            (Plane plane, Point3d[] points)
        {
            var
                remappedPoints
                    =
                        new Point3d[
                            points.Length];
            for (var i = 0;
                 i <
                 points.Length;
                 i++)
            {
                remappedPoints
                    [
                        i] =
                    ProjectPoint
                    (plane,
                        points[i]);
            }

            return remappedPoints;
        }

        private static Point3d[][] ProjectPointGroups
            (
                Point3d[][] pointSolution, Plane plane)
        {
            var
                remappedPointSolutions
                    =
                        new Point3d[
                            pointSolution.Length][];
            for (var i = 0;
                 i <
                 pointSolution.
                     Length;
                 i++)
            {
                remappedPointSolutions
                    [
                        i] =
                    ProjectPoints(
                        plane,
                        pointSolution
                            [i]);
            }

            return remappedPointSolutions;
        }


        /// <summary>
        /// Reads each geometry's descriptor points, fits one plane to all of them flattened
        /// together, and remaps each group into that plane's frame. The groups stay separate but
        /// share one coordinate system, and the planarity flag is discarded.
        /// </summary>
        internal static Point3d[][] GetDescriptorPointGroups
            (
                IDocumentGeometry[] allGeometries)
        {
            var
                descriptorPointSolutions
                    =
                        allGeometries.
                            Select(
                                geometry
                                    =>
                                    geometry
                                        .DescriptorPoints)
                            .
                            ToArray();
            Plane
                plane
                    =
                        FitPlane(
                            Common.
                                ToFlattenedArray
                                (
                                    descriptorPointSolutions),
                            out _);
            Point3d[][]
                descriptorPointSolutionsInPlaneSpace
                    =
                        ProjectPointGroups(
                            descriptorPointSolutions,
                            plane);
            return
                descriptorPointSolutionsInPlaneSpace;
        }

        /// <summary>
        /// Walks descriptor1 three values at a time, taking the point count from its length. X and
        /// y must agree within the tolerance, and the elevations must agree, or be negated,
        /// consistently across all points. A negated match is reported as Mirror true, meaning the
        /// second set is the first reflected through the plane. Scale is left at 0.
        /// </summary>
        internal static Match CompareCoordinates
            (
                double[] descriptor1,
                double[]
                    descriptor2,
                double absoluteTolerance)
        {
            var
                geometryPointCount
                    =
                        descriptor1.Length /
                        CoordinatesPerPoint;
            bool
                mirrored
                    =
                        false;
            for (var i = 0;
                 i <
                 geometryPointCount;
                 i++)
            {
                var
                    baseIndex
                        = i * CoordinatesPerPoint;
                if (!Common.
                        EqualDoubles(
                            descriptor1
                                [
                                    baseIndex
                                ],
                            descriptor2
                                [
                                    baseIndex
                                ],
                            absoluteTolerance))
                {
                    return new Match();
                }

                if (!Common.
                        EqualDoubles(
                            descriptor1
                                [
                                    baseIndex +
                                    1
                                ],
                            descriptor2
                                [
                                    baseIndex +
                                    1
                                ],
                            absoluteTolerance))
                {
                    return new Match();
                }

                var
                    descriptor1Elevation
                        =
                            descriptor1
                                [
                                    baseIndex +
                                    2
                                ];
                double
                    descriptor2Elevation
                        =
                            descriptor2
                                [
                                    baseIndex +
                                    2
                                ];
                if (mirrored)
                {
                    if (!Common.
                            EqualDoubles(
                                descriptor1Elevation,
                                -descriptor2Elevation,
                                absoluteTolerance))
                    {
                        return new Match();
                    }
                }
                else
                {
                    if (!Common.
                            EqualDoubles(
                                descriptor1Elevation,
                                descriptor2Elevation,
                                absoluteTolerance)
                        )
                    {
                        // The first point whose elevation matches only when negated switches to
                        // mirrored mode, but only after every earlier point also passes the
                        // negated test. E.g. elevations [0, 2] against [0, −2] pass since 0 = −0,
                        // so mirrored becomes true; [1, 2] against [1, −2] fails because 1 ≠ −1.
                        if (Common.
                                EqualDoubles(
                                    descriptor1
                                        [
                                            baseIndex +
                                            2
                                        ],
                                    -1 *
                                    descriptor2
                                        [
                                            baseIndex +
                                            2
                                        ],
                                    absoluteTolerance))
                        {
                            // the earlier points matched unmirrored, so they must match mirrored too
                            for (var j = 0; j < i; j++)
                            {
                                if (!Common.EqualDoubles(descriptor1[j * CoordinatesPerPoint + 2], -descriptor2[j * CoordinatesPerPoint + 2], absoluteTolerance))
                                {
                                    return new Match();
                                }
                            }
                            mirrored = true;
                        }
                        else
                        {
                            return new Match();
                        }
                    }
                }
            }

            // Mirror is false when all elevations agreed directly, which includes all-zero
            // elevations.
            return new Match
                (true, mirrored);
        }
    }
}
