/*
 * Holds the vertices of a named collision skin, read from a loaded Model's Tag dictionary,
 * together with a world transform that starts as the identity matrix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Force
{
    public class CollisionModel
    {
        public string CollisionSkinName;
        public Matrix WorldTransform = Matrix.Identity;
        public Vector3[] Vertices;

        public CollisionModel(Model model, string collisionSkinName)
        {
            CollisionSkinName = collisionSkinName;
            Dictionary<String, object> dict = (Dictionary<String, object>)model.Tag;
            // The constructor throws unless Tag is a string-keyed dictionary whose "Vertices"
            // entry is a non-null List<Vector3>; ToArray gives this instance its own array.
            Vertices = ((List<Vector3>)(dict["Vertices"])).ToArray();
        }
    }
}
