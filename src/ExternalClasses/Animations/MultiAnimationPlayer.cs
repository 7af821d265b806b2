using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ExternalClasses.Animations
{
    /// <summary>
    /// Plays several takes at once on one skeleton. Each bone follows the latest started
    /// take that moves it (an upper body take over a lower body one); a take started
    /// once ends by itself, a looping take runs until it is stopped or replaced by a
    /// take that moves all of its bones.
    /// </summary>
    public class MultiAnimationPlayer
    {
        class RunningTake
        {
            public AnimationTake Take;
            public float Time;
            public bool Once;
        }

        List<RunningTake> running = new List<RunningTake>();
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;

        public Animations AnimData { get; private set; }

        public MultiAnimationPlayer(Animations animData)
        {
            AnimData = animData;
            worldTransforms = new Matrix[animData.skinningData.BindPose.Count];
            skinTransforms = new Matrix[worldTransforms.Length];
            UpdateTransforms();
        }

        public void StartTake(string name)
        {
            StartTake(name, false);
        }

        /// <summary>
        /// Starts (or restarts) a take; once: it ends at its last frame instead of looping.
        /// </summary>
        public void StartTake(string name, bool once)
        {
            AnimationTake take = AnimData.Takes[name];
            running.RemoveAll(r => r.Take == take ||
                (!r.Once && r.Take.Channels.Keys.All(take.Channels.ContainsKey)));
            running.Add(new RunningTake() { Take = take, Once = once });
        }

        public void StopTake(string name)
        {
            running.RemoveAll(r => r.Take.Name == name);
        }

        public void StopAllTakes()
        {
            running.Clear();
        }

        public bool IsTakeRunning(string name)
        {
            return running.Exists(r => r.Take.Name == name);
        }

        /// <summary>
        /// Progress of a running take from 0 to 1; 1 when the take does not run (anymore).
        /// </summary>
        public float GetTakeProgress(string name)
        {
            RunningTake take = running.Find(r => r.Take.Name == name);
            if (take == null)
            {
                return 1f;
            }
            return (take.Time % take.Take.Duration) / take.Take.Duration;
        }

        /// <summary>
        /// Advances the takes, ends those started once that reached their end and poses the skeleton.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            foreach (RunningTake take in running)
            {
                take.Time += (float)elapsed.TotalSeconds;
            }
            running.RemoveAll(r => r.Once && r.Time >= r.Take.Duration);
            UpdateTransforms();
        }

        void UpdateTransforms()
        {
            SkinningData skin = AnimData.skinningData;
            Keyframe[] pose = new Keyframe[worldTransforms.Length];
            foreach (RunningTake take in running)
            {
                float time = take.Time % take.Take.Duration;
                foreach (var channel in take.Take.Channels)
                {
                    pose[channel.Key] = take.Take.Sample(channel.Value, time);
                }
            }
            for (int i = 0; i < worldTransforms.Length; i++)
            {
                Vector3 position = skin.BindPose[i] + new Vector3(pose[i].Offset, 0);
                Matrix local = Matrix.CreateRotationZ(MathHelper.ToRadians(pose[i].Angle)) * Matrix.CreateTranslation(position);
                int parent = skin.SkeletonHierarchy[i];
                worldTransforms[i] = parent < 0 ? local : local * worldTransforms[parent];
                skinTransforms[i] = skin.InverseBindPose[i] * worldTransforms[i];
            }
        }

        /// <summary>
        /// Model space transforms of the bones.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }

        /// <summary>
        /// Bone transforms for SkinnedEffect.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
