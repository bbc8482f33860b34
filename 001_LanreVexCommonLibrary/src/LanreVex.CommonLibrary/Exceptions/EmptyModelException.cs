using System;

namespace LanreVex.CommonLibrary.Exceptions
{
    /// <summary>
    /// Thrown when the model to export holds no mesh.
    /// </summary>
    public class EmptyModelException : Exception
    {
        public EmptyModelException()
            : base("The model holds no geometry to export.")
        {
        }
    }
}
