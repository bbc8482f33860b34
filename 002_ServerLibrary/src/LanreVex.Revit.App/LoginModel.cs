using LanreVex.CommonLibrary.UI.Models;
using LanreVex.CommonLibrary.UI.ViewModels.Enums;

namespace LanreVex.Revit.App
{
    /// <summary>
    /// The login in Revit, with the social sign-ins offered there.
    /// </summary>
    internal class LoginModel : LoginModelBase
    {
        public override SocialTypes SocialType => SocialTypes.Autodesk | SocialTypes.Google | SocialTypes.Facebook | SocialTypes.LinkedIn;
    }
}
