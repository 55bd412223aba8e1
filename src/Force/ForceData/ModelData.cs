using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ForceData
{
    /// <summary>
    /// Animation data that the engine's model processor puts into a model's Tag under "ModelData".
    /// A rigid model has RootAnimationClips (maybe empty), a skinned one has none, which is how
    /// Render3D tells them apart.
    /// </summary>
    public class ModelData
    {
        public Dictionary<string, ModelAnimationClip> RootAnimationClips;
        public Dictionary<string, ModelAnimationClip> ModelAnimationClips;
        /// <summary>
        /// Bind pose of each bone relative to its parent.
        /// </summary>
        public List<Matrix> BindPose;
        /// <summary>
        /// Inverse of each bone's absolute bind pose.
        /// </summary>
        public List<Matrix> InverseBindPose;
        /// <summary>
        /// Parent index of each bone, -1 for the root; parents come before their children.
        /// </summary>
        public List<int> SkeletonHierarchy;
    }

    /// <summary>
    /// Keyframes of one clip, sorted by time.
    /// </summary>
    public class ModelAnimationClip
    {
        public TimeSpan Duration;
        public List<Keyframe> Keyframes = new List<Keyframe>();
    }

    /// <summary>
    /// A bone's transform from Time on.
    /// </summary>
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public Keyframe()
        {
        }

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
}
