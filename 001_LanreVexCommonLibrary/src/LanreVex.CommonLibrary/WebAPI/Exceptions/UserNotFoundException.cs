using System;

namespace LanreVex.CommonLibrary.WebAPI.Exceptions
{
    /// <summary>
    /// Thrown when the server answers: No user is registered with this e-mail.
    /// </summary>
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException()
            : base("No user is registered with this e-mail.")
        {
        }
    }
}
