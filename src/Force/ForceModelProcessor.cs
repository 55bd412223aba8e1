/*
 * Builds models whose Tag carries collision triangles and, for animated sources, bone and clip
 * data. Process walks the node tree with ReadNodes to get triangle positions, all animations and a
 * shared skinned flag, then runs the base ModelProcessor. It then passes the model, the skeleton
 * when skinned, and the animations to ReadModelData. That method fills four parallel bone lists
 * and maps each animation channel to a bone by name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using ForceData;

namespace Force
{
    /// <summary>
    /// The engine's model processor. Every model's Tag is a dictionary: "Vertices" holds every
    /// triangle's three positions in model space, which CollisionModel reads, and a model with
    /// animations also has "ModelData", which Render3D plays.
    /// </summary>
    [ContentProcessor(DisplayName = "Force Model Processor")]
    public class ForceModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<AnimationContent> animations = new List<AnimationContent>();
            bool skinned = false;
            ReadNodes(input, vertices, animations, ref skinned);
            BoneContent skeleton = MeshHelper.FindSkeleton(input);

            ModelContent model = base.Process(input, context);

            Dictionary<string, object> tag = new Dictionary<string, object>();
            tag.Add("Vertices", vertices);
            if (animations.Count > 0)
            {
                // A skeleton with no weighted geometry still takes the rigid path, using the
                // model's own bones.
                tag.Add("ModelData", ReadModelData(model, skinned ? skeleton : null, animations));
            }
            model.Tag = tag;
            return model;
        }

        /// <summary>
        /// Collects the triangles, the animations and whether a mesh is skinned, before the base
        /// processor changes the meshes.
        /// </summary>
        static void ReadNodes(NodeContent node, List<Vector3> vertices, List<AnimationContent> animations, ref bool skinned)
        {
            // Animations of every node land in one list, so two with the same name end up as one
            // clip in ReadModelData: the later one.
            animations.AddRange(node.Animations.Values);

            MeshContent mesh = node as MeshContent;
            if (mesh != null)
            {
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    foreach (int index in geometry.Indices)
                    {
                        // There is one entry per index, so shared vertices repeat: 6 indices give
                        // 6 positions. AbsoluteTransform adds every ancestor's transform, so a
                        // vertex at (1,0,0) under a node moved by (0,2,0) becomes (1,2,0).
                        vertices.Add(Vector3.Transform(geometry.Vertices.Positions[index], mesh.AbsoluteTransform));
                    }
                    skinned |= geometry.Vertices.Channels.Contains(VertexChannelNames.Weights());
                }
            }

            foreach (NodeContent child in node.Children)
            {
                ReadNodes(child, vertices, animations, ref skinned);
            }
        }

        /// <summary>
        /// A skinned model's bones are its skeleton's, with local keyframes and no root clips. A
        /// rigid model's bones are the model's; bone 0's keyframes go to the root clips, the others'
        /// to the model clips, each relative to the bone's bind pose as Render3D applies them.
        /// </summary>
        static ModelData ReadModelData(ModelContent model, BoneContent skeleton, List<AnimationContent> animations)
        {
            ModelData data = new ModelData();
            data.ModelAnimationClips = new Dictionary<string, ModelAnimationClip>();
            data.BindPose = new List<Matrix>();
            data.InverseBindPose = new List<Matrix>();
            data.SkeletonHierarchy = new List<int>();
            // This list is kept parallel to BindPose so that a channel's name finds its bone's
            // index below; IndexOf takes the first of equal names.
            List<string> boneNames = new List<string>();

            if (skeleton != null)
            {
                IList<BoneContent> bones = MeshHelper.FlattenSkeleton(skeleton);
                foreach (BoneContent bone in bones)
                {
                    boneNames.Add(bone.Name);
                    data.BindPose.Add(bone.Transform);
                    data.InverseBindPose.Add(Matrix.Invert(bone.AbsoluteTransform));
                    // The root's parent is no BoneContent, so the cast gives null, IndexOf finds
                    // nothing and the root gets -1.
                    data.SkeletonHierarchy.Add(bones.IndexOf(bone.Parent as BoneContent));
                }
            }
            else
            {
                data.RootAnimationClips = new Dictionary<string, ModelAnimationClip>();
                foreach (ModelBoneContent bone in model.Bones)
                {
                    int parent = bone.Parent == null ? -1 : bone.Parent.Index;
                    // Inverting the parent's entry gives back its absolute transform, so parents
                    // must come earlier in model.Bones. A parent at translation (0,1,0) and a
                    // child at local (2,0,0) give the child absolute (2,1,0) and inverse bind pose
                    // (-2,-1,0).
                    Matrix absolute = parent < 0 ? bone.Transform : bone.Transform * Matrix.Invert(data.InverseBindPose[parent]);
                    boneNames.Add(bone.Name);
                    data.BindPose.Add(bone.Transform);
                    data.InverseBindPose.Add(Matrix.Invert(absolute));
                    data.SkeletonHierarchy.Add(parent);
                }
            }

            foreach (AnimationContent animation in animations)
            {
                ModelAnimationClip clip = new ModelAnimationClip();
                ModelAnimationClip rootClip = new ModelAnimationClip();
                clip.Duration = rootClip.Duration = animation.Duration;

                foreach (KeyValuePair<string, AnimationChannel> channel in animation.Channels)
                {
                    // A channel that names no bone stops the build rather than being dropped.
                    int bone = boneNames.IndexOf(channel.Key);
                    if (bone < 0)
                        throw new InvalidContentException("Animation " + animation.Name + " moves " + channel.Key + ", which is not a bone of the model.");

                    foreach (AnimationKeyframe keyframe in channel.Value)
                    {
                        // Skinned keyframes stay as the bone's local transform. On the rigid path,
                        // a keyframe equal to the bone's bind pose is stored as identity.
                        if (skeleton != null)
                            clip.Keyframes.Add(new Keyframe(bone, keyframe.Time, keyframe.Transform));
                        else
                            (bone == 0 ? rootClip : clip).Keyframes.Add(new Keyframe(bone, keyframe.Time, keyframe.Transform * Matrix.Invert(data.BindPose[bone])));
                    }
                }

                // Sorting interleaves the channels' keyframes by time; OrderBy is stable, so equal
                // times keep channel order.
                clip.Keyframes = clip.Keyframes.OrderBy(k => k.Time).ToList();
                data.ModelAnimationClips[animation.Name] = clip;
                // An animation that never moves bone 0 gets no root clip entry.
                if (rootClip.Keyframes.Count > 0)
                {
                    rootClip.Keyframes = rootClip.Keyframes.OrderBy(k => k.Time).ToList();
                    data.RootAnimationClips[animation.Name] = rootClip;
                }
            }

            return data;
        }
    }
}
