/*
 * Game-side subclass of the engine's SocialManager that adds no members of its own.
 */
using Ixtarex.Engine;

namespace Game.Components.Social
{
    class GameSocialManager : Ixtarex.Engine.SocialManager
    {

    }
}
