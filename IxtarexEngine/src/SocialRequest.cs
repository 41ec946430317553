/*
 * Kinds of social request, with UnknownRequest as the zero default.
 */
namespace Ixtarex.Engine
{
    public enum SocialRequest
    {
        UnknownRequest,
        Login,
        AuthorizationCode
    }
}
