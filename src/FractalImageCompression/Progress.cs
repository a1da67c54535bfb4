/*
 * Tracks a count against a maximum plus a 2D grid of completion flags.
 */
using System;

namespace FractalImageCompression
{
    class Progress
    {
        public int Value, Maximum;
        public bool[,] CompletedMap;
    }
}
