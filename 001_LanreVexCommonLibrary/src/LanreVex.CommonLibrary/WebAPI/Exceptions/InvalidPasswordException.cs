using System;

namespace LanreVex.CommonLibrary.WebAPI.Exceptions
{
    /// <summary>
    /// Thrown when the server answers: The password does not match the e-mail.
    /// </summary>
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException()
            : base("The password does not match the e-mail.")
        {
        }
    }
}
