/*
 * Holds one candidate grouping: a transform, edges that pair source geometries with target
 * geometries, and a summed length that the tree searches use as its weight.
 */
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Graph;
using Utils;

namespace Clustering
{
	internal class ClusterCandidate
	{
		private Transform transform;

		private List<Edge> edges;

		/// <summary>
		/// Stays 0 until MeasureLength runs, because the constructor does not set it.
		/// </summary>
		private double length;

		internal Transform GetTransform()
		{
			return this.transform;
		}

		internal void SetTransform(Transform value)
		{
			this.transform = value;
		}

		internal List<Edge> GetEdges()
		{
			return this.edges;
		}

		internal void SetEdges(List<Edge> value)
		{
			this.edges = value;
		}

		internal double GetLength()
		{
			return this.length;
		}

		internal void SetLength(double value)
		{
			this.length = value;
		}

		public ClusterCandidate(Transform transform, List<Edge> edges)
		{
			this.SetTransform(transform);
			this.SetEdges(edges);
		}

		/// <summary>
		/// Two candidates overlap when they share any edge start index or any edge end index. One
		/// candidate's start matching the other's end does not count.
		/// </summary>
		internal bool OverlapsWith(ClusterCandidate other)
		{
			HashSet<int> sources = (from p in this.GetEdges()
									select p.From).ToHashSet<int>();
			HashSet<int> otherSources = (from p in other.GetEdges()
									 select p.From).ToHashSet<int>();
			if (sources.Overlaps(otherSources))
			{
				return true;
			}
			HashSet<int> targets = (from p in this.GetEdges()
									 select p.To).ToHashSet<int>();
			HashSet<int> otherTargets = (from p in other.GetEdges()
									 select p.To).ToHashSet<int>();
			return targets.Overlaps(otherTargets);
		}

		/// <summary>
		/// Resets the length to zero, then adds, for each edge, the distance between the first
		/// descriptor points of sources[From] and targets[To]. Both lists must cover every index
		/// the edges use.
		/// </summary>
		internal void MeasureLength(List<IDocumentGeometry> sources, List<IDocumentGeometry> targets)
		{
			this.SetLength(0.0);
			for (int i = 0; i < this.GetEdges().Count; i++)
			{
				Edge edge = this.GetEdges()[i];
				this.SetLength(this.GetLength() + sources[edge.From].DescriptorPoints[0].DistanceTo(targets[edge.To].DescriptorPoints[0]));
			}
		}
	}
}
