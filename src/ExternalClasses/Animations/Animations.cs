using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ExternalClasses.Animations
{
    /// <summary>
    /// The skeleton that the character model is skinned to.
    /// </summary>
    public class SkinningData
    {
        /// <summary>
        /// Index of each bone by its name.
        /// </summary>
        public Dictionary<string, int> BoneIndices = new Dictionary<string, int>();

        /// <summary>
        /// Parent of each bone, -1 for the root; a parent comes before its children.
        /// </summary>
        public List<int> SkeletonHierarchy = new List<int>();

        /// <summary>
        /// Position of each bone relative to its parent in the bind pose.
        /// </summary>
        public List<Vector3> BindPose = new List<Vector3>();

        /// <summary>
        /// Inverse of each bone's model space transform in the bind pose.
        /// </summary>
        public List<Matrix> InverseBindPose = new List<Matrix>();
    }

    /// <summary>
    /// A bone's pose at a time of a take: rotation about Z in degrees and offset from its bind position.
    /// </summary>
    public struct Keyframe
    {
        public float Time;
        public float Angle;
        public Vector2 Offset;
    }

    /// <summary>
    /// A named animation: key frames for the bones it moves.
    /// </summary>
    public class AnimationTake
    {
        public string Name;
        public float Duration;
        public Dictionary<int, List<Keyframe>> Channels = new Dictionary<int, List<Keyframe>>();

        /// <summary>
        /// Interpolates the pose of a bone at the given time.
        /// </summary>
        public Keyframe Sample(List<Keyframe> keys, float time)
        {
            int i = 0;
            while (i < keys.Count - 1 && keys[i + 1].Time <= time)
            {
                i++;
            }
            if (i == keys.Count - 1 || time <= keys[i].Time)
            {
                return keys[i];
            }
            float amount = (time - keys[i].Time) / (keys[i + 1].Time - keys[i].Time);
            Keyframe result = new Keyframe();
            result.Angle = MathHelper.Lerp(keys[i].Angle, keys[i + 1].Angle, amount);
            result.Offset = Vector2.Lerp(keys[i].Offset, keys[i + 1].Offset, amount);
            return result;
        }
    }

    /// <summary>
    /// The fighter's skeleton and takes, read from Content\characters\default\animations.txt.
    /// </summary>
    public class Animations
    {
        public SkinningData skinningData;
        public Dictionary<string, AnimationTake> Takes = new Dictionary<string, AnimationTake>();

        /// <summary>
        /// Reads the skeleton and the takes shipped beside the character model.
        /// </summary>
        public Animations(ContentManager content)
        {
            skinningData = new SkinningData();
            List<Matrix> bindWorld = new List<Matrix>();
            AnimationTake take = null;
            string path = Path.Combine(content.RootDirectory, "characters", "default", "animations.txt");
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(path)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0 || parts[0].StartsWith("#"))
                    {
                        continue;
                    }
                    if (parts[0] == "bone")
                    {
                        int parent = parts[2] == "-" ? -1 : skinningData.BoneIndices[parts[2]];
                        Vector3 position = new Vector3(Number(parts[3]), Number(parts[4]), Number(parts[5]));
                        Matrix world = Matrix.CreateTranslation(position) * (parent < 0 ? Matrix.Identity : bindWorld[parent]);
                        skinningData.BoneIndices.Add(parts[1], skinningData.SkeletonHierarchy.Count);
                        skinningData.SkeletonHierarchy.Add(parent);
                        skinningData.BindPose.Add(position);
                        skinningData.InverseBindPose.Add(Matrix.Invert(world));
                        bindWorld.Add(world);
                    }
                    else if (parts[0] == "take")
                    {
                        take = new AnimationTake() { Name = parts[1], Duration = Number(parts[2]) };
                        Takes.Add(take.Name, take);
                    }
                    else
                    {
                        List<Keyframe> keys = new List<Keyframe>();
                        for (int i = 1; i < parts.Length; i++)
                        {
                            string[] values = parts[i].Split('/');
                            Keyframe key = new Keyframe() { Time = Number(values[0]), Angle = Number(values[1]) };
                            if (values.Length > 3)
                            {
                                key.Offset = new Vector2(Number(values[2]), Number(values[3]));
                            }
                            keys.Add(key);
                        }
                        take.Channels.Add(skinningData.BoneIndices[parts[0]], keys);
                    }
                }
            }
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
