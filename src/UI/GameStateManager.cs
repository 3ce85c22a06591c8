/*
 * Keeps one scene-wide record of the current GameState, updated from two global events. A
 * GameStateChanged payload replaces the state, and a local player spawn resets it to Normal.
 */
using Miveno.Scripts.Shared;
using UnityEngine;

namespace Miveno.Scripts.UI
{
    public class GameStateManager : MonoBehaviour
    {
        public static GameStateManager Instance;
        public GameState CurrentState;
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A second instance removes itself and returns before subscribing, so only the
                // first instance listens to the events.
                Destroy(gameObject);
                return;
            }
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.GameStateChanged, OnGameStateChanged);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        }

        private void OnDestroy()
        {
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.GameStateChanged, OnGameStateChanged);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerObjectSpawned);
        }

        private void OnLocalPlayerObjectSpawned(object obj)
        {
            CurrentState = GameState.Normal;
        }

        private void OnGameStateChanged(object obj)
        {
            // A payload that is not a GameState, including null, falls back to Normal.
            CurrentState = obj is GameState state ? state : GameState.Normal;
        }
    }
}
