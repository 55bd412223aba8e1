using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace ForceData
{
    /// <summary>
    /// An avatar animation as it is read from content: keyframes of avatar bones, sorted by time.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name;
        public TimeSpan Length;
        public List<Keyframe> Keyframes = new List<Keyframe>();
    }

    /// <summary>
    /// Plays an avatar animation: BoneTransforms holds one transform per avatar bone, relative to
    /// its bind pose, at the current time.
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        TimeSpan length;
        List<Keyframe> keyframes;
        TimeSpan currentTime;
        int currentKeyframe;
        Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            this.length = length;
            this.keyframes = keyframes;
            SetTime(TimeSpan.Zero, true);
        }

        public Matrix[] BoneTransforms
        {
            get { return boneTransforms; }
        }

        /// <summary>
        /// A looping animation wraps at its Length; one that does not loop stops there.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop)
        {
            TimeSpan time = currentTime + elapsed;
            bool wrapped = false;

            if (time >= length)
            {
                if (loop && length > TimeSpan.Zero)
                {
                    time = TimeSpan.FromTicks(time.Ticks % length.Ticks);
                    wrapped = true;
                }
                else
                {
                    time = length;
                }
            }

            SetTime(time, wrapped);
        }

        void SetTime(TimeSpan time, bool restart)
        {
            if (restart)
            {
                currentKeyframe = 0;
                for (int i = 0; i < boneTransforms.Length; i++)
                    boneTransforms[i] = Matrix.Identity;
            }

            currentTime = time;
            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentTime)
            {
                boneTransforms[keyframes[currentKeyframe].Bone] = keyframes[currentKeyframe].Transform;
                currentKeyframe++;
            }
        }
    }
}
