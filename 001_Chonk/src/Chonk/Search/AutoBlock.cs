/*
 * Runs the descriptor clustering, object graph and proposal search pipeline over document
 * geometries to propose groups of object Ids. The static Run returns proposals directly, with no
 * progress and a token that is never cancelled. The instance Run reports progress between stages,
 * stops early on cancellation, and stores the result in Proposals instead of returning it.
 */
using Chonk.GroupingByDescriptor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Chonk.Search
{
    public class AutoBlock
    {
        // ===================== PROPERTIES
        private IEnumerable<IEnumerable<System.Guid>> _proposals;
        public IEnumerable<IEnumerable<System.Guid>> Proposals
        {
            get => _proposals;
            set => _proposals = value;
        }

        public static IEnumerable<IEnumerable<System.Guid>> Run(DocumentGeometries.IDocumentGeometry[] geometries, double searchDistance)
        {
            var clusterByDescriptorCreator = new ClusterByDescriptorCreator(geometries);
            var objectGraph = new ObjectGraph(clusterByDescriptorCreator, searchDistance);
            var searcher = new Searcher(objectGraph, null);
            return searcher.FindProposals(new CancellationToken());
        }

        public async Task Run(DocumentGeometries.IDocumentGeometry[] geometries, double searchDistance, CancellationToken cancellationToken, IProgress<int> progress) // WITH CANCELLATION TOKEN AND PROGRESS
        {
            var descriptorsCreator = new ClusterByDescriptorCreator(geometries);
            // progress is called directly, so a non-null progress is required.
            progress.Report(Clustering.TuningLimits.Smallest);
            // Returning here leaves Proposals as it was, so callers must check the token before
            // reading it.
            if (cancellationToken.IsCancellationRequested) return;

            var objectGraph = new ObjectGraph(descriptorsCreator, searchDistance);
            progress.Report(Clustering.TuningLimits.Standard);
            if (cancellationToken.IsCancellationRequested) return;

            var searcher = new Searcher(objectGraph, progress);
            this.Proposals = searcher.FindProposals(cancellationToken);
        }
    }
}
