// Stand-in of the Unity Gaming Services core and of the anonymous sign-in service, in memory: a
// sign-in gives this process a new player id.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        /// <summary>
        /// Completes at once and goes straight to Initialized, with no Initializing step and no
        /// network call, unlike the real SDK, which passes through Initializing while it reaches
        /// the services.
        /// </summary>
        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }

        internal static void ResetStandIn()
        {
            State = ServicesInitializationState.Uninitialized;
            Authentication.AuthenticationService.Instance.SignOut();
            Relay.RelayService.Instance.ResetStandIn();
            Lobbies.LobbyService.Instance.ResetStandIn();
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public bool IsSignedIn => PlayerId != null;

        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }

        public void SignOut()
        {
            PlayerId = null;
        }
    }
}
