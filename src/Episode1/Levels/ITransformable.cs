/*
 * Contract for objects whose model path and matrix transforms can be read and replaced.
 */
using BrariTro.Util;

namespace BrariTro.Episode1.Levels
{
    public interface ITransformable
    {
        string ModelPath { get; set; }

        MatrixTransforms Transforms { get; set; }
    }
}
