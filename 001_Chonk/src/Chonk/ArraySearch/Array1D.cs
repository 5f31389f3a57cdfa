using Rhino.Geometry;

namespace Chonk.ArraySearch
{
    /// <summary>
    /// Result of ArrayFinder.Find1DArray. StartIndex and EndIndex are positions in the array passed
    /// to that method, not positions in sorted order.
    /// </summary>
    public class Array1D
    {
        /// <summary>
        /// Base object of array
        /// </summary>
        private int _startIndex;
        public int StartIndex
        {
            get {
               return _startIndex; 
            }
            set {
               _startIndex = value;
            }
        }

        /// <summary>
        /// Last object of the array
        /// </summary>
        private int _endIndex;
        public int EndIndex
        {
            get
            {
                return _endIndex;
            }
            set
            {
                _endIndex = value;
            }
        }

        /// <summary>
        /// amount of objects
        /// </summary>
        private int _count;
        public int Count
        {
            get { return _count; }
            set {
                _count = value;
            }
        }
        
        /// <summary>
        /// Translation from the first object to the last object
        /// </summary>
        private Vector3d _translationStartToEnd;

        public Vector3d TranslationStartToEnd
        {
            get { return _translationStartToEnd; }
            set { _translationStartToEnd = value; }
        }

        /// <summary>
        /// Count is the total number of geometries, including the start and end ones. The
        /// translation runs from the start geometry's first descriptor point to the end geometry's.
        /// </summary>
        public Array1D(int startIndex, int endIndex, int count, Vector3d translationStartToEnd)
        {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Count = count;
            this.TranslationStartToEnd = translationStartToEnd;
        }
    }
}
