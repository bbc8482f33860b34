/*
 * Declares one internal double constant, E, equal to 1e-4, for use across the engine.
 */
namespace GLTFEngine
{
    internal static class Constants
    {
        internal const double E = 1e-4;
    }
}
