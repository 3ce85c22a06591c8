using System;
using System.Collections.Generic;
using UnityEngine;

namespace Miveno
{
    /// <summary>
    /// Global event bus. Created on first use and kept across scenes.
    /// </summary>
    public class EventHub : MonoBehaviour
    {
        private static EventHub _instance;

        private readonly Dictionary<EGlobalEvent, Action<object>> _handlers = new Dictionary<EGlobalEvent, Action<object>>();

        public static EventHub Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("EventHub");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<EventHub>();
                }
                return _instance;
            }
        }

        public void SubscribeGlobalEvent(EGlobalEvent globalEvent, Action<object> handler)
        {
            _handlers.TryGetValue(globalEvent, out var handlers);
            _handlers[globalEvent] = handlers + handler;
        }

        public void UnsubscribeGlobalEvent(EGlobalEvent globalEvent, Action<object> handler)
        {
            if (_handlers.TryGetValue(globalEvent, out var handlers))
            {
                _handlers[globalEvent] = handlers - handler;
            }
        }

        /// <summary>
        /// Calls the handlers in the order they subscribed.
        /// </summary>
        public void DispatchGlobalEvent(EGlobalEvent globalEvent, object payload)
        {
            if (_handlers.TryGetValue(globalEvent, out var handlers))
            {
                handlers?.Invoke(payload);
            }
        }
    }
}
