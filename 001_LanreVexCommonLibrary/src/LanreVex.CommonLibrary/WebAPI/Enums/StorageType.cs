/*
 * Names four storage kinds, numbered 0 to 3 in declaration order.
 */
namespace LanreVex.CommonLibrary.WebAPI.Enums
{
    public enum StorageType
    {
        Private,
        Public,
        Forge,
        GoogleDrive
    }
}
