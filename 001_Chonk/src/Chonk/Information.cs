namespace Chonk
{
    /// <summary>
    /// Information relating to the algorithm
    /// </summary>
    public static class Information
    {
        // CONST

        //misc
        public const string AllInformation = "Clustering is done through finding the distance between points of a certain geometry, and another one.\n " +
                                             "When the distances are larger than a set epsilon, no clusters are found. \n" +
                                             "\t " + "for Meshes, we get the points.\n" +
                                             "\t " + "for Curves, we get the points and the curve types.\n";
    }
}
