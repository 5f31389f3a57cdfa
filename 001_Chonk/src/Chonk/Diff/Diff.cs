/*
 * Collects the outcome of comparing two geometry sets. It holds ids of unchanged, removed and
 * added geometries, and source-to-target pairs with their transforms, split into explicit and
 * inferred, isometric and uniformly scaled. ContainsChange and ContainsTransform summarize these
 * lists, and DiffTransform is the pair record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Chonk.Diff
{
    public class Diff
    {
        /// <summary>
        /// The number of geometries that are checked out in external, but not exist in the current set.
        /// </summary>
        public int UnCheckedInExternal { get; set; } = 0;

        /// <summary>
        /// The number of geometries that are checked out in current, but not exist in the current set.
        /// </summary>
        public int UnCheckedInCurrent { get; set; } = 0;

        public List<Guid> UnChanged { get; set; } = new List<Guid>();
        public List<Guid> Removed { get; set; } = new List<Guid>();
        public List<Guid> Added { get; set; } = new List<Guid>();
        public List<DiffTransform> Changed { get; set; } = new List<DiffTransform>();
        public List<DiffTransform> IsometricallyTransformed { get; set; } = new List<DiffTransform>();
        public List<DiffTransform> UniformlyScaledTransformed { get; set; } = new List<DiffTransform>();
        public List<DiffTransform> InferredIsometricallyTransformed { get; set; } = new List<DiffTransform>();
        public List<DiffTransform> InferredUniformlyScaledTransformed { get; set; } = new List<DiffTransform>();

        public Diff() { }

        /// <summary>
        /// UnChanged and both counters are ignored, so a diff that holds only unchanged ids reports
        /// no change.
        /// </summary>
        public bool ContainsChange()
        {
            return Removed.Any() || Added.Any() ||
            IsometricallyTransformed.Any() || Changed.Any() || InferredIsometricallyTransformed.Any() ||
            UniformlyScaledTransformed.Any() || InferredUniformlyScaledTransformed.Any();
        }

        /// <summary>
        /// Entries in Changed count only when their transform is not the identity. A diff whose
        /// Changed entries are all identity reports a change but no transform.
        /// </summary>
        public bool ContainsTransform()
        {
            if (IsometricallyTransformed.Any() || UniformlyScaledTransformed.Any() || InferredIsometricallyTransformed.Any() || InferredUniformlyScaledTransformed.Any())
            {
                return true;
            }
            else
            {
                return Changed.Any(c => !c.Transform.IsIdentity);
            }
        }
    }

    public class DiffTransform
    {
        /// <summary>
        /// In DiffBuilder the source is a removed geometry's id and the target is the added
        /// geometry it maps to.
        /// </summary>
        public Guid SourceId { get; set; }
        public Guid TargetId { get; set; }
        public Rhino.Geometry.Transform Transform { get; set; }

        public DiffTransform(Guid sourceId, Guid targetId, Rhino.Geometry.Transform transform)
        {
            SourceId = sourceId;
            TargetId = targetId;
            Transform = transform;
        }
    }
}
