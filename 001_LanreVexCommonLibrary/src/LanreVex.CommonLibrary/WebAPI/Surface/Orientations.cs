/*
 * Assembly-internal byte enum of five orientations, Left = 0 through Diagonal = 4.
 */
namespace LanreVex.CommonLibrary.WebAPI.Surface
{
    internal enum Orientations : byte
    {
        Left,
        Top,
        Right,
        Bottom,
        Diagonal
    };
}
