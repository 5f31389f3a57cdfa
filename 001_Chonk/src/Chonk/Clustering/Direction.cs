/*
 * Names four directions, listed clockwise starting from Up.
 */
using Utils.Graph;

namespace Clustering
{
    internal enum Direction
    {
        Up,
        Right,
        Down,
        Left
    }
}
