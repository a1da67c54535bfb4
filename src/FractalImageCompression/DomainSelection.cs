/*
 * Chooses how densely FindBestDomain samples candidate domain positions; its order matches the
 * form's list.
 */
namespace FractalImageCompression
{
    enum DomainSelection
    {
        EachEvenPixel,
        EachRangeBlock,
        EachDomainBlock,
    }
}
