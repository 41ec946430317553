using System.Threading;
using System.Threading.Tasks;
using Game.Network;
using Ixtarex.Engine;
using Ixtarex.Identity;
using Ixtarex.OnlinePlatform;

namespace Game.Player
{
    /// <summary>
    /// The players' profiles. A profile object is made from the default profile template (unless
    /// UserTemplate names another); LoadPlayerProfile then sets on it the game profile saved
    /// before. The local player's is Credential.Me, a server keeps each player's by FedId.
    /// </summary>
    [Component("Game/Network/Player Profile Manager", false)]
    public class PlayerProfileManagerComponent : ProfileManagerComponent
    {
        private readonly TaskCompletionSource<bool> localProfileLoaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The user's profile object. A connected client's own is the one that the server loaded
        /// for it: it takes here the FedId and Session of the client's session.
        /// </summary>
        public override GameObject GetProfileGameObject(Credential credential)
        {
            if (string.IsNullOrEmpty(UserTemplate))
            {
                UserTemplate = TemplateProfileSection.DefaultTemplate;
            }
            GameObject profileObject = base.GetProfileGameObject(credential);
            PlayerProfileComponent profile = profileObject.GetComponent<PlayerProfileComponent>();
            Session session = World.GetAuthentication()?.Session;
            if (credential == Credential.Me && profile?.Session == null && session != null)
            {
                profile.FedId = session.FedId;
                profile.Session = session;
            }
            return profileObject;
        }

        /// <summary>
        /// Loads the game profile of the session's user into the user's profile object, raises
        /// ProfileLoaded and returns the object.
        /// </summary>
        public async Task<GameObject> LoadPlayerProfile(Session session, CancellationToken ct)
        {
            Credential credential = World.IsServer() ? session.FedId : Credential.Me;
            GameObject profileObject = GetProfileGameObject(credential);
            PlayerProfileComponent profile = profileObject.GetComponent<PlayerProfileComponent>();

            TemplateProfileSection section = await session.GetService<StorageService>().GetProfile(session.FedId).GetGameProfile<TemplateProfileSection>(ct);
            ct.ThrowIfCancellationRequested();
            section.ToGameObject(profileObject);

            profile.FedId = session.FedId;
            profile.Session = session;
            profile.GameProfileSection = section;

            if (credential == Credential.Me)
            {
                localProfileLoaded.TrySetResult(true);
            }
            World.RaiseEvent(ProfileComponent.ProfileLoaded, new ProfileComponent.ProfileEventArgs(profile));
            return profileObject;
        }

        /// <summary>
        /// Waits until the local player's profile is loaded.
        /// </summary>
        public override async Task<T> GetUserComponentAsync<T>(CancellationToken ct)
        {
            var wait = new TaskCompletionSource<bool>();
            using (ct.Register(() => wait.TrySetCanceled()))
            {
                await await Task.WhenAny(localProfileLoaded.Task, wait.Task);
            }
            return GetUserComponent<T>();
        }

        public override void OnStart()
        {
            base.OnStart();
            SynchronizationComponent synchronization = World.GetSynchronization();
            if (!World.IsServer() && synchronization != null)
            {
                synchronization.SynchronizationReady += SynchronizationReady;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            SynchronizationComponent synchronization = World.GetSynchronization();
            if (synchronization != null)
            {
                synchronization.SynchronizationReady -= SynchronizationReady;
            }
        }

        /// <summary>
        /// A connected client's profile is the one that the server loaded before it answered the
        /// handshake: it counts as loaded, as LoadPlayerProfile marks it, once the server's scene
        /// (that profile object with it) has first come.
        /// </summary>
        private void SynchronizationReady()
        {
            if (World.GetClient()?.CurrentClientLink?.IsReady == true && localProfileLoaded.TrySetResult(true))
            {
                World.RaiseEvent(ProfileComponent.ProfileLoaded, new ProfileComponent.ProfileEventArgs(GetUserComponent<PlayerProfileComponent>()));
            }
        }
    }
}
