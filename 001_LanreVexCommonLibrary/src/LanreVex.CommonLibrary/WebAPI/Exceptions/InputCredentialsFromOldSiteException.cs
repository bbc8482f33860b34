using System;

namespace LanreVex.CommonLibrary.WebAPI.Exceptions
{
    /// <summary>
    /// Thrown when the server answers: The user is registered on the old site and must migrate the account.
    /// </summary>
    public class InputCredentialsFromOldSiteException : Exception
    {
        public InputCredentialsFromOldSiteException()
            : base("The user is registered on the old site and must migrate the account.")
        {
        }
    }
}
