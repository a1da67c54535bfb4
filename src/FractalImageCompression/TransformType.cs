/*
 * Lists the eight square symmetries; each value indexes ImageProcessor.Transforms and xySums.
 */
namespace FractalImageCompression
{
    enum TransformType
    {
        Identity,
        Rotate90Cw,
        Rotate90Ccw,
        Rotate180,
        FlipHoriz,
        FlipVert,
        SymetryPrimaryDiag,
        SymetrySecondaryDiag,
    }
}
