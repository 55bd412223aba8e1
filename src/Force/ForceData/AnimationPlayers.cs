using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ForceData
{
    /// <summary>
    /// Plays one ModelAnimationClip. A duration of TimeSpan.Zero plays the clip once,
    /// TimeSpan.MaxValue loops it for ever and any other value loops it for that long; Completed
    /// fires once when playback ends. The players below keep the transforms that the keyframes set.
    /// </summary>
    public abstract class AnimationPlayer
    {
        ModelAnimationClip currentClip;
        TimeSpan currentTime;
        TimeSpan playedTime;
        TimeSpan playbackDuration;
        float playbackRate;
        int currentKeyframe;
        bool isPlaying;

        public event EventHandler Completed;

        public void StartClip(ModelAnimationClip clip, float playbackRate, TimeSpan duration)
        {
            currentClip = clip;
            this.playbackRate = playbackRate;
            playbackDuration = duration;
            playedTime = TimeSpan.Zero;
            isPlaying = true;
            SetTime(TimeSpan.Zero, true);
        }

        public void PauseClip()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Resumes a paused clip; a clip that has ended stays ended.
        /// </summary>
        public void ResumeClip()
        {
            if (currentClip != null && (playbackDuration == TimeSpan.MaxValue || playedTime < PlayLength()))
                isPlaying = true;
        }

        public void Update(TimeSpan elapsed)
        {
            if (!isPlaying)
                return;

            TimeSpan step = TimeSpan.FromTicks((long)(elapsed.Ticks * playbackRate));
            TimeSpan time = currentTime + step;
            bool wrapped = false;
            bool ended = false;

            if (playbackDuration != TimeSpan.MaxValue)
            {
                playedTime += step;
                ended = playedTime >= PlayLength();
            }

            if (playbackDuration == TimeSpan.Zero && time >= currentClip.Duration)
            {
                time = currentClip.Duration;
            }
            else if (currentClip.Duration > TimeSpan.Zero && time >= currentClip.Duration)
            {
                time = TimeSpan.FromTicks(time.Ticks % currentClip.Duration.Ticks);
                wrapped = true;
            }

            SetTime(time, wrapped);

            if (ended)
            {
                isPlaying = false;
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// How long the clip plays before it ends: once through the clip for a zero duration.
        /// </summary>
        TimeSpan PlayLength()
        {
            return playbackDuration == TimeSpan.Zero ? currentClip.Duration : playbackDuration;
        }

        /// <summary>
        /// Applies, in order, every keyframe up to the new time; from the clip's start again when
        /// the time went back.
        /// </summary>
        void SetTime(TimeSpan time, bool restart)
        {
            if (restart || time < currentTime)
            {
                currentKeyframe = 0;
                ResetTransforms();
            }

            currentTime = time;
            List<Keyframe> keyframes = currentClip.Keyframes;
            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentTime)
            {
                SetKeyframe(keyframes[currentKeyframe]);
                currentKeyframe++;
            }
        }

        protected abstract void ResetTransforms();

        protected abstract void SetKeyframe(Keyframe keyframe);
    }

    /// <summary>
    /// Moves the whole model by the clip of its root bone.
    /// </summary>
    public class RootAnimationPlayer : AnimationPlayer
    {
        Matrix currentTransform = Matrix.Identity;

        public Matrix GetCurrentTransform()
        {
            return currentTransform;
        }

        protected override void ResetTransforms()
        {
            currentTransform = Matrix.Identity;
        }

        protected override void SetKeyframe(Keyframe keyframe)
        {
            currentTransform = keyframe.Transform;
        }
    }

    /// <summary>
    /// Moves each bone of a rigid model by its keyframes; a bone without keyframes stays at
    /// identity.
    /// </summary>
    public class RigidAnimationPlayer : AnimationPlayer
    {
        Matrix[] boneTransforms;

        public RigidAnimationPlayer(int boneCount)
        {
            boneTransforms = new Matrix[boneCount];
            ResetTransforms();
        }

        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }

        protected override void ResetTransforms()
        {
            for (int i = 0; i < boneTransforms.Length; i++)
                boneTransforms[i] = Matrix.Identity;
        }

        protected override void SetKeyframe(Keyframe keyframe)
        {
            boneTransforms[keyframe.Bone] = keyframe.Transform;
        }
    }

    /// <summary>
    /// Poses the skeleton of a skinned model. Each bone's world transform is its local keyframe,
    /// or its bind pose, times its parent's; the skin transform is the inverse bind pose times that.
    /// </summary>
    public class SkinnedAnimationPlayer : AnimationPlayer
    {
        List<Matrix> bindPose;
        List<Matrix> inverseBindPose;
        List<int> skeletonHierarchy;
        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        public SkinnedAnimationPlayer(List<Matrix> bindPose, List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            this.bindPose = bindPose;
            this.inverseBindPose = inverseBindPose;
            this.skeletonHierarchy = skeletonHierarchy;
            boneTransforms = new Matrix[bindPose.Count];
            worldTransforms = new Matrix[bindPose.Count];
            skinTransforms = new Matrix[bindPose.Count];
            ResetTransforms();
        }

        public Matrix[] GetSkinTransforms()
        {
            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                int parent = skeletonHierarchy[bone];
                worldTransforms[bone] = parent < 0 ? boneTransforms[bone] : boneTransforms[bone] * worldTransforms[parent];
                skinTransforms[bone] = inverseBindPose[bone] * worldTransforms[bone];
            }
            return skinTransforms;
        }

        protected override void ResetTransforms()
        {
            bindPose.CopyTo(boneTransforms, 0);
        }

        protected override void SetKeyframe(Keyframe keyframe)
        {
            boneTransforms[keyframe.Bone] = keyframe.Transform;
        }
    }
}
