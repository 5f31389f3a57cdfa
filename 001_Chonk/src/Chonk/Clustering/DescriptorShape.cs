/*
 * Holds a descriptor for a point set in one of four forms, which ShapeBuilder chooses from how
 * many independent points it finds, and compares two descriptors for congruence or similarity. The
 * Direction value works as a shape class: Up for a single or coincident points, Right for
 * collinear points stored as line values, Down for coplanar points stored as 2D plane coordinates,
 * and Left for 3D plane-space coordinates. Both comparisons first require equal kinds and then
 * pick a test for that kind. The scaled variant also finds the ratio between a reference
 * coordinate of each shape and returns it in Match.Scale.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using Chonk;
using Chonk.GroupingByDescriptor;
using Utils;
using Chonk.DocumentGeometries;

namespace
    Clustering
{
    internal class
        DescriptorShape
    {
        /// <summary>
        /// Layout depends on kind: null for Up shapes built by the parameterless constructor, one
        /// distance or n−1 line parameters for Right, x,y pairs for Down, and x,y,elevation triples
        /// for Left.
        /// </summary>
        private readonly double[] coordinates;

        private readonly Direction
            kind;

        /// <summary>
        /// Positions in the source point array of the points that built the frame: two for Right,
        /// three for Down and Left. The first is the origin, and the second fixes the x direction
        /// that the scaled comparison reads.
        /// </summary>
        private readonly List<
            int> pointIndexes;

        internal

            double[]
                     GetCoordinates ()
        {
            return
                coordinates;
        }

        internal

            Direction
                GetKind ()
        {
            return
                kind;
        }

        internal

            List<int>
                         GetPointIndexes ()
        {
            return
                pointIndexes;
        }

        internal

            DescriptorShape
            (double[] coordinates, Direction kind, List<
                int> pointIndexes)
        {
            this.
                kind
                = kind;
            this.coordinates = coordinates;
            this.
                pointIndexes
                = pointIndexes;
        }

        /// <summary>
        /// Shape for a single point or coincident points. Coordinates and pointIndexes stay null,
        /// and the Up branches of both comparisons never read them.
        /// </summary>
        internal

            DescriptorShape
            ()
        {
            this.
                kind
                = Direction.
                  Up;
        }

        /// <summary>
        /// Exact comparison: Same is true when both shapes have the same kind and their coordinates
        /// agree within Globals.absoluteTolerance. Mirror is decided only for the general 3D kind,
        /// and Scale is left at 0.
        /// </summary>
        internal

            Match

            CompareShape (DescriptorShape other)
        {
            // Different kinds never match, e.g. a collinear set against a planar one; the empty
            // Match has Same false.
            if (this.
                    GetKind()
                != other.
                                                 GetKind
                                                 ())
            {
                return new
                    Match
                    ();
            }

            switch (this.
                    GetKind()
                    )
            {
                // All single-point shapes are congruent, so no coordinates are compared.
                case Direction
                        .
                    Up:
                {
                    return new
                        Match(true,
                        null);
                }
                // Line values go to the Similarity helper with EqualDoubles and the tolerance;
                // Mirror is null because no reflection is detected for this kind.
                case Direction
                        .
                    Right:
                {
                    return new
                        Match(
                            Utils.
                                Similarity.
                                SameWithSameLength
                                <
                                    double
                                >(
                                    this.
                                        GetCoordinates
                                        (),
                                    other.
                                                   GetCoordinates
                                                   (),
                                    Utils
                                        .Common.
                                        EqualDoubles,
                                    Chonk.
                                        Globals.
                                        absoluteTolerance),
                            null);
                }
                case Direction
                        .
                    Down:
                {
                    return new
                        Match(
                            Utils.
                                Similarity.
                                Same<
                                    double
                                >(
                                    this.
                                        GetCoordinates
                                        (),
                                    other.
                                                   GetCoordinates
                                                   (),
                                    Utils
                                        .Common.
                                        EqualDoubles,
                                    Chonk.
                                        Globals.
                                        absoluteTolerance),
                            null);
                }
                // Three values per point: x and y must agree, while the elevation must agree for
                // every point or be negated for every point, which CompareCoordinates reports as
                // Mirror.
                default:
                    // general points
                    return
                        ShapeBuilder.
                            CompareCoordinates(
                                this.
                                    GetCoordinates
                                    (),
                                other.
                                               GetCoordinates
                                               (),
                                Chonk.
                                    Globals.
                                    absoluteTolerance);
            }
        }

        /// <summary>
        /// Similarity comparison: takes a ratio from one reference coordinate, applies it to the
        /// other shape's coordinates through ArrayExtensions.Scale, then runs the same test per
        /// kind as CompareShape against this shape's own coordinates. The ratio is returned in
        /// Match.Scale even when Same is false.
        /// </summary>
        internal

            Match

            CompareShapeScaled (DescriptorShape other)
        {
            if (this.
                         GetKind
                         () != other.
                               GetKind
                               ())
            {
                return new
                    Match
                    ();
            }

            switch (this.
                    GetKind()
                    )
            {
                // Points have no size, so the ratio is taken as 1.
                case Direction
                        .
                    Up:
                {
                    return new
                        Match(true,
                        null,
                            1
                       );
                }
                case Direction
                        .
                    Right:
                {
                    // Ratio of the first stored values; for a two-point shape that is the
                    // distance, e.g. this 6 over other 3 gives ratio 2, the factor that takes the
                    // other's 3 to this shape's 6.
                    double
                        ratio
                        =
                            this.
                            GetCoordinates
                            ()
                            [0
                            ] / other.
                                GetCoordinates
                                ()
                                [0
                                ];
                    var
                        scaledCoordinates
                        =
                            ArrayExtensions.
                                Scale
                                (
                                    other.
                                        GetCoordinates
                                        (),
                                     ratio
                                );

                    return new
                        Match(
                            Utils.
                                Similarity.
                                SameWithSameLength
                                <
                                    double
                                >(
                                    this.
                                        GetCoordinates
                                        (),
                                     scaledCoordinates,
                                    Utils
                                        .Common.
                                        EqualDoubles,
                                    Chonk.
                                        Globals.
                                        absoluteTolerance),
                            null,
                             ratio);
                }
                case Direction
                        .
                    Down:
                {
                    // Reference is the x coordinate of the point at pointIndexes[1], using stride
                    // 2 to match the Down layout. That point set the plane's x axis from the
                    // origin, so its x equals its distance from the origin: edges of 5 and 2.5
                    // give ratio 2.
                    double
                        ratio
                        =
                            this.
                            GetCoordinates
                            ()
                            [
                            this.
                                GetPointIndexes
                                ()
                                [1
                                ]
                            * 2]
                            / other.
                              GetCoordinates
                              ()
                              [
                                  other.
                                      GetPointIndexes
                                      ()
                                      [1
                                      ]
                                  * 2
                              ];
                    var
                        scaledCoordinates
                        =
                            ArrayExtensions.
                                Scale
                                (
                                    other.
                                        GetCoordinates
                                        (),
                                     ratio
                                );

                    return new
                        Match(
                            Utils.
                                Similarity.
                                Same<
                                    double
                                >(
                                    this.
                                        GetCoordinates
                                        (),
                                     scaledCoordinates,
                                    Utils
                                        .Common.
                                        EqualDoubles,
                                    Chonk.
                                        Globals.
                                        absoluteTolerance),
                            null,
                             ratio);
                }

                default:
                {
                    // Same reference point, using the three-value stride of the general layout;
                    // the other shape's coordinates are scaled before x, y and elevation are
                    // compared.
                    double
                        ratio
                        =
                            this.GetCoordinates ()[
                                this.
                                    GetPointIndexes
                                    ()
                                    [1
                                    ]
                                * ShapeBuilder.CoordinatesPerPoint]
                            / other.
                              GetCoordinates
                              ()
                              [
                                  other.
                                      GetPointIndexes
                                      ()
                                      [1
                                      ]
                                  * ShapeBuilder.CoordinatesPerPoint
                              ];
                    var
                        scaledCoordinates
                        =
                            ArrayExtensions.
                                Scale
                                (
                                    other.
                                        GetCoordinates
                                        (), ratio);
                    Match
                    match
                        =
                        ShapeBuilder.
                            CompareCoordinates
                            (
                                this.
                                    GetCoordinates
                                    (),
                                 scaledCoordinates,
                                Chonk.
                                    Globals.
                                    absoluteTolerance);
                    // CompareCoordinates does not set Scale, so the ratio is attached afterwards,
                    // on a failed match as well.
                    match.
                    Scale
                    =
                        ratio;
                    return match;
                }
            }
        }
    }
}
