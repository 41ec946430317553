/*
 * Plays the intro, switch and outro sequences for a player and reports when each starts and ends.
 * Each public Do* call starts an animation or a camera move, attaches a one-shot handler to the
 * animator proxy or camera, and raises the matching Started event. Each handler detaches itself
 * and raises the Ended event with a player id, found by looking up the sending proxy in
 * proxysByPlayerId. currentPlayer carries the player from DoSwitch or DoOutro to the camera
 * callback, so only one switch or outro can be in progress at a time.
 */
using Ixtarex.Engine;
using System;
using System.Linq;
using Ixtarex.Util;
using System.Collections.Generic;

namespace Game.Gameplay
{
    /// <summary>
    /// Carries the id of the player a flow step concerns.
    /// </summary>
    public class FlowEventArgs : EventArgs
    {
        public string PlayerId { get; private set; }

        public FlowEventArgs(string playerId)
        {
            PlayerId = playerId;
        }
    }

    /// <summary>
    /// OnSwitchStarted is raised with this type, so listeners cast to read SwitchIn; OnSwitchEnded
    /// carries plain FlowEventArgs.
    /// </summary>
    public class FlowEventSwitchArgs : FlowEventArgs
    {
        public bool SwitchIn { get; set; }

        public FlowEventSwitchArgs(string playerId, bool switchIn) : base(playerId)
        {
            SwitchIn = switchIn;
        }
    }

    [ComponentAttribute("Game/GameplayFlow", false)]
    public class GameplayFlowComponent : Component
    {
        #region Event

        public event EventHandler<FlowEventArgs> OnIntroStarted;
        public event EventHandler<FlowEventArgs> OnIntroEnded;
        public event EventHandler<FlowEventArgs> OnSwitchStarted;
        public event EventHandler<FlowEventArgs> OnSwitchEnded;
        public event EventHandler<FlowEventArgs> OnOutroStarted;
        public event EventHandler<FlowEventArgs> OnOutroEnded;

        #endregion

        #region Variables

        // All the proxys
        private Dictionary<string, GameplayCharacterAnimatorProxy> proxysByPlayerId = new Dictionary<string, GameplayCharacterAnimatorProxy>();

        // The camera
        protected TravelingCameraComponent camera;

        // The gameplay manager
        protected GameplayManagerComponent gameplayManager;

        // the current player
        private Player currentPlayer;

        #endregion

        // Called on create
        protected override void OnCreate()
        {
            base.OnCreate();
            // FirstOrDefault leaves camera null when no traveling camera is active; switch-in and
            // outro both move it.
            camera = World.EnumerateActiveComponents<TravelingCameraComponent>().FirstOrDefault();
            gameplayManager = World.LevelComponents.GetComponent<GameplayManagerComponent>();
        }

        #region Intro

        // Do player intro
        public void DoIntro(Player player)
        {
            var animatorComponent = player.CharacterComponent.Animator;
            // The proxy is registered before any end callback can fire, so the handlers' lookup
            // can map the sender back to a player id.
            proxysByPlayerId[player.Id] = animatorComponent.Proxy;
            animatorComponent.PlayIntro();
            animatorComponent.Proxy.OnIntroEndEvent += Proxy_OnIntroEndEvent;
            OnIntroStarted?.Invoke(this, new FlowEventArgs(player.Id));
        }

        // Proxy intro end callback
        private void Proxy_OnIntroEndEvent(object sender, EventArgs e)
        {
            GameplayCharacterAnimatorProxy proxy = sender as GameplayCharacterAnimatorProxy;
            // Reverse lookup by value; First throws if the proxy was never registered.
            string playerId = proxysByPlayerId.First(x => x.Value == proxy).Key;
            proxy.OnIntroEndEvent -= Proxy_OnIntroEndEvent;
            OnIntroEnded?.Invoke(this, new FlowEventArgs(playerId));
        }
        #endregion

        #region Switch
        // Do player switch
        public void DoSwitch(Player player, Player otherPlayer, bool switchIn)
        {
            var animatorComponent = player.CharacterComponent.Animator;
            proxysByPlayerId[player.Id] = animatorComponent.Proxy;
            currentPlayer = player;

            // Switch-in moves the camera to the player's index and plays the animation only after
            // travel stops; switch-out plays its animation right away.
            if (switchIn)
            {
                camera.TravelingStopped += Camera_SwitchIn_TravelingStopped;
                camera.Travel(player.Index);
            }
            else
            {
                animatorComponent.PlaySwitchOut();
                animatorComponent.Proxy.OnSwitchOutEndEvent += Proxy_OnSwitchEndEvent;
            }

            // Raised right after the animation or camera move starts, before it finishes.
            OnSwitchStarted?.Invoke(this, new FlowEventSwitchArgs(player.Id, switchIn));
        }

        // On switch animation done
        private void Proxy_OnSwitchEndEvent(object sender, EventArgs e)
        {
            GameplayCharacterAnimatorProxy proxy = sender as GameplayCharacterAnimatorProxy;
            string playerId = proxysByPlayerId.First(x => x.Value == proxy).Key;
            // One handler serves both directions, so both subscriptions are dropped.
            proxy.OnSwitchInEndEvent -= Proxy_OnSwitchEndEvent;
            proxy.OnSwitchOutEndEvent -= Proxy_OnSwitchEndEvent;
            OnSwitchEnded?.Invoke(this, new FlowEventArgs(playerId));
        }

        // Called when camera is traveling
        private void Camera_SwitchIn_TravelingStopped(object sender, TravelingCameraComponent.TravelingStoppedArgs e)
        {
            camera.TravelingStopped -= Camera_SwitchIn_TravelingStopped;
            // Reads currentPlayer, set by the DoSwitch call that started this travel.
            var animatorComponent = currentPlayer.CharacterComponent.Animator;
            animatorComponent.PlaySwitchIn();
            animatorComponent.Proxy.OnSwitchInEndEvent += Proxy_OnSwitchEndEvent;
        }
        #endregion

        #region Outro

        // Do player outro
        public void DoOutro(Player player)
        {
            currentPlayer = player;
            camera.TravelingStopped += Camera_Outro_TravelingStopped;
            // The outro animation waits until the camera reaches the player.
            camera.Travel(player.Index);
            OnOutroStarted?.Invoke(this, new FlowEventArgs(player.Id));
        }

        // Called when camera is traveling
        private void Camera_Outro_TravelingStopped(object sender, TravelingCameraComponent.TravelingStoppedArgs e)
        {
            camera.TravelingStopped -= Camera_Outro_TravelingStopped;
            // Victory if the local player won; otherwise exhaustion when stamina is at or below 0,
            // else defeat. A loser with 0 stamina plays the exhaust animation.
            bool isWinner = gameplayManager.IsLocalPlayerWinner();
            var animatorComponent = currentPlayer.CharacterComponent.Animator;
            // Registered here because DoOutro does not add the proxy itself.
            proxysByPlayerId[currentPlayer.Id] = animatorComponent.Proxy;
            if (isWinner)
            {
                animatorComponent.PlayVictory();
                animatorComponent.Proxy.OnVictoryEndEvent += Animator_OnOutroAnimEnded;
            }
            else
            {
                if (currentPlayer.Stamina <= 0f)
                {
                    animatorComponent.PlayExhaust();
                    animatorComponent.Proxy.OnExhaustedEndEvent += Animator_OnOutroAnimEnded;
                }
                else
                {
                    animatorComponent.PlayDefeat();
                    animatorComponent.Proxy.OnDefeatEndEvent += Animator_OnOutroAnimEnded;
                }
            }
        }

        // Outro anim done callback
        private void Animator_OnOutroAnimEnded(object sender, EventArgs e)
        {
            GameplayCharacterAnimatorProxy proxy = sender as GameplayCharacterAnimatorProxy;
            string playerId = proxysByPlayerId.First(x => x.Value == proxy).Key;
            // The handler cannot tell which of the three outro events fired, so it detaches all
            // three.
            proxy.OnVictoryEndEvent -= Animator_OnOutroAnimEnded;
            proxy.OnDefeatEndEvent -= Animator_OnOutroAnimEnded;
            proxy.OnExhaustedEndEvent -= Animator_OnOutroAnimEnded;
            OnOutroEnded?.Invoke(this, new FlowEventArgs(playerId));
        }
        #endregion
    }
}
