/*
 * Holds the settings for power-up spawning on a level: a wait range before a power-up appears, how
 * long it stays and how many may be shown at once. The model and transforms come from the
 * visible-component base. Default builds a preset at a given position, and Clone copies through
 * ObjectCopier.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Levels;
using BrariTro.Util;

namespace BrariTro.Episode1.Levels
{
    [Serializable]
    public class PowerUpConfig : AVisibleComponentConfig
    {


        public double MinTimeBeforeShow { get; set; }

        public double MaxTimeBeforeShow { get; set; }

        public double ShowTime { get; set; }

        public int MaxPowerUpsOnScreen { get; set; }

        public static PowerUpConfig Default(Vector3 position)
        {
            // The backslash is escaped, so the content path is powerUps\powerUp.
            return Default(position, "powerUps\\powerUp");
        }

        public static PowerUpConfig Default(Vector3 position, string modelPath)
        {
            // Preset: at most 2 on screen, a wait between 5 and 15, shown for 10, scaled 0.3 on
            // every axis, with no rotation.
            return new PowerUpConfig
            {
                ModelPath = modelPath,
                MaxPowerUpsOnScreen = 2,
                MinTimeBeforeShow = 5,
                MaxTimeBeforeShow = 15,
                ShowTime = 10,
                Transforms =
                new MatrixTransforms
                {
                    Scale = new Vector3(0.3f, 0.3f, 0.3f),
                    Translation = position,
                    Rotation = Vector3.Zero
                }
            };

        }


        public override object Clone()
        {
            // Returns object to match the base signature; callers cast back to PowerUpConfig.
            return ObjectCopier.Clone<PowerUpConfig>(this);
        }
    }
}
