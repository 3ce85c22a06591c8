using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Miveno
{
    public enum PanelID
    {
        None,
        MainMenu,
        AvatarPreview,
        OptionsMenu
    }

    public class OpenPanelEventArgs
    {
        public readonly PanelID PanelID;
        public readonly bool ClearStack;

        public OpenPanelEventArgs(PanelID panelID, bool clearStack)
        {
            PanelID = panelID;
            ClearStack = clearStack;
        }
    }

    /// <summary>
    /// Shows and hides through the CanvasGroup on its object, so the object stays active. A panel
    /// with a PanelID opens on the OpenUIPanel event that names it, on top of the stack of opened
    /// panels.
    /// </summary>
    public class UIPanel : MonoBehaviour
    {
        // Panels opened through OpenUIPanel, the newest last.
        private static readonly List<UIPanel> OpenedPanels = new List<UIPanel>();

        [SerializeField] private PanelID panelID = PanelID.None;

        private CanvasGroup _canvasGroup;

        public bool Active { get; private set; }

        public event Action<bool> ActiveStateChanged;

        /// <summary>
        /// Panels start hidden.
        /// </summary>
        protected void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            ApplyCanvasGroup(false);

            if (panelID != PanelID.None)
            {
                EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, OnOpenUIPanel);
            }
        }

        protected void OnDestroy()
        {
            OpenedPanels.Remove(this);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.OpenUIPanel, OnOpenUIPanel);
        }

        public void Activate()
        {
            SetActiveState(true);
        }

        /// <summary>
        /// Hides the panel after <paramref name="delay"/> seconds; 0 hides it now.
        /// </summary>
        public void Deactivate(float delay = 0f)
        {
            if (delay > 0f)
            {
                StartCoroutine(DeactivateAfter(delay));
                return;
            }
            OpenedPanels.Remove(this);
            SetActiveState(false);
        }

        /// <summary>
        /// Opens the panel if it is closed, else closes it.
        /// </summary>
        protected void Toggle()
        {
            if (Active) Deactivate();
            else Activate();
        }

        private IEnumerator DeactivateAfter(float delay)
        {
            yield return new WaitForSeconds(delay);
            Deactivate();
        }

        private void OnOpenUIPanel(object obj)
        {
            if (!(obj is OpenPanelEventArgs args) || args.PanelID != panelID)
            {
                return;
            }

            // clearStack closes the panels opened before this one.
            if (args.ClearStack)
            {
                foreach (var panel in OpenedPanels.ToArray())
                {
                    if (panel != this)
                    {
                        panel.Deactivate();
                    }
                }
            }

            OpenedPanels.Remove(this);
            OpenedPanels.Add(this);
            Activate();
        }

        private void SetActiveState(bool state)
        {
            if (Active == state)
            {
                return;
            }

            Active = state;
            ApplyCanvasGroup(state);
            ActiveStateChanged?.Invoke(state);
        }

        private void ApplyCanvasGroup(bool state)
        {
            _canvasGroup.alpha = state ? 1 : 0;
            _canvasGroup.interactable = state;
            _canvasGroup.blocksRaycasts = state;
        }
    }
}
