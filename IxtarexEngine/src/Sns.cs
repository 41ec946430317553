/*
 * Social network service identifiers, numbered 0 to 3.
 */
namespace Ixtarex.Engine
{
    public enum Sns
    {
        Facebook,
        GameCenter,
        GooglePlayGames,
        Msn
    }
}
