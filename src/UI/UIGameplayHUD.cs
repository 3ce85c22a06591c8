/*
 * Runs the in-game HUD button bar as a singleton whose setup and teardown are driven by EventHub
 * global events. When the local player object spawns, it shows or hides buttons by the user's
 * rights, attaches click handlers, resets button colours, listens for panel open/close changes and
 * then activates itself. When that object is destroyed, those handlers are removed and the HUD
 * deactivates. Button tint works as an on/off indicator: selectedColor marks an open panel, an
 * unmuted microphone or an active announcement. Most click handlers hand off to other singletons'
 * toggle methods instead of opening windows themselves.
 */
using Miveno.Scripts.AssetLibrary;
using Miveno.Scripts.VoiceChat;
using Miveno;
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Scripts.UI
{
    public class UIGameplayHUD : UIWindow
    {
        /// <summary>
        /// Assigned in Awake, so it points at the most recently awakened HUD.
        /// </summary>
        public static UIGameplayHUD Instance;
        
        /// <summary>
        /// Used only by ActivateCanvasGroup and DeactivateCanvasGroup, which hide the bar visually
        /// without calling Activate or Deactivate.
        /// </summary>
        [SerializeField] private CanvasGroup HUDcanvasGroup;

        [Header("Buttons")]
        [SerializeField] private Button menuButton;
        [SerializeField] private Button tutorialButton;
        [SerializeField] private Button emoteButton;
        [SerializeField] private Button screenshotButton;
        [SerializeField] private Button assetLibraryButton;
        [SerializeField] private Button microphoneButton;
        [SerializeField] private Button announcementButton;
        [SerializeField] private Button browserButton;
        /// <summary>
        /// Its RectTransform width is set to fullWidth or shortWidth by SetButtonBackgroundWidth.
        /// </summary>
        [SerializeField] private GameObject PlayerInteractionButtonsLayout;
        
        /// <summary>
        /// These three colours are written into each button's ColorBlock by ChangeButtonHighlight:
        /// selectedColor for "on", defaultColor for "off", and highlightColor for hover in both
        /// cases.
        /// </summary>
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Color highlightColor;
        
        [Header("UI Panel References")]
        [SerializeField] private UIPanel OptionsPanel;
        [SerializeField] private UIWindow TutorialWindow;
        [SerializeField] private UIWindow AssetLibraryWindow;
        [SerializeField] private UIWindow EmotePanelWindow;
        [SerializeField] private UIWindow ScreenshotWindow;
        [SerializeField] private UIWindow FirstLoginWindow;
        [SerializeField] private UIWindow BrowserWindow;

        [Space(10)] 
        [Header("Icon & Sprite References")] 
        [SerializeField] private Image microphoneImage;
        [SerializeField] private Sprite mutedMicrophoneSprite;
        [SerializeField] private Sprite unmutedMicrophoneSprite;
        [SerializeField] private Image announcementButtonImage;
        [SerializeField] private Sprite announcementEnabledSprite;
        [SerializeField] private Sprite announcementDisabledSprite;
        
        /// <summary>
        /// Scratch copy reused by ChangeButtonHighlight; ColorBlock is a struct, so edits only
        /// reach a button when it is assigned back.
        /// </summary>
        private ColorBlock colors;
        
        /// <summary>
        /// The 75-unit difference between the two widths is what is added when the announcement
        /// button is shown.
        /// </summary>
        private float fullWidth = 480;
        private float shortWidth = 405;
        
        private void Awake()
        {
            base.Awake();
            Instance = this;
            
            // These subscriptions last for the object's whole lifetime and are paired one-for-one
            // with the unsubscriptions in OnDestroy.
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.MicStateChanged, OnMicStateChanged);
            EventHub.Instance.SubscribeGlobalEvent(EGlobalEvent.AnnouncementStateChanged, OnAnnouncementStateChanged);
        }

        private void OnDestroy()
        {
            base.OnDestroy();
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectSpawned, OnLocalPlayerSpawned);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.LocalPlayerObjectDestroyed, OnLocalPlayerDestroyed);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.MicStateChanged, OnMicStateChanged);
            EventHub.Instance.UnsubscribeGlobalEvent(EGlobalEvent.AnnouncementStateChanged, OnAnnouncementStateChanged);
        }

        /// <summary>
        /// The order matters: buttons are hidden by rights before InitializeButtons runs, so hidden
        /// buttons are skipped when colours are reset. Handlers are attached before Activate makes
        /// the bar usable.
        /// </summary>
        private void OnLocalPlayerSpawned(object obj)
        {
            EnableButtonsByPermission();
            AddButtonListeners();
            InitializeButtons();
            AddStateChangedDelegates();
            Activate();
            
            // The flag is cleared right after opening, so later spawns in the same run do not show
            // the first-login window again.
            if (MainManager.Instance.isFirstTimeUser)
            {
                FirstLoginWindow.Activate();
                MainManager.Instance.isFirstTimeUser = false;
            }
        }
        
        /// <summary>
        /// Removing listeners here lets the next spawn attach a fresh set; without this, each
        /// respawn would stack another handler on every button.
        /// </summary>
        private void OnLocalPlayerDestroyed(object obj)
        {
            RemoveButtonListeners();
            RemoveStateChangedDelegates();
            Deactivate();
        }
        
        /// <summary>
        /// The payload must be a boxed bool, or the cast throws. The button is highlighted when the
        /// mic is live, so the highlight argument is the inverse of isMuted.
        /// </summary>
        private void OnMicStateChanged(object obj)
        {
            var isMuted = (bool)obj;

            Debug.Log("Mic Mute State Changed: " + isMuted);
            microphoneImage.sprite = isMuted ? mutedMicrophoneSprite : unmutedMicrophoneSprite;
            ChangeButtonHighlight(!isMuted, microphoneButton);
        }
        
        private void OnAnnouncementStateChanged(object obj)
        {
            var isActive = (bool)obj;
            
            announcementButtonImage.sprite = isActive ? announcementEnabledSprite : announcementDisabledSprite;
            ChangeButtonHighlight(isActive, announcementButton);
        }
        
        /// <summary>
        /// The argument is ignored. Every highlight is recomputed from each panel's Active flag, so
        /// whichever panel fired, all buttons end up matching.
        /// </summary>
        private void OnPanelActiveStateChanged(bool state)
        {
            ChangeButtonHighlight(OptionsPanel.Active, menuButton);
            ChangeButtonHighlight(TutorialWindow.Active, tutorialButton);
            ChangeButtonHighlight(AssetLibraryWindow.Active, assetLibraryButton);
            ChangeButtonHighlight(EmotePanelWindow.Active, emoteButton);
            ChangeButtonHighlight(ScreenshotWindow.Active, screenshotButton);
            ChangeButtonHighlight(BrowserWindow.Active, browserButton);
        }
        
    
        /// <summary>
        /// Hides unpermitted buttons by deactivating their GameObjects. The menu, tutorial,
        /// screenshot and browser buttons are left as they are.
        /// </summary>
        private void EnableButtonsByPermission()
        {
            Debug.Log($"[RoleDebug] EnableButtonsByPermission(): Current role = '{MainManager.Instance.UserProfileSettings.role}'");                                                                                               
                                                                                
            bool prefabRights  = MainManager.Instance.HasPrefabRights();                                                                                                                                                          
            bool voiceRights   = MainManager.Instance.HasVoiceChatRights();                                                                                                                                                       
            bool announcementRights = MainManager.Instance.HasAnnouncementRights();                                                                                                                                                   
            bool emoteRights   = MainManager.Instance.HasEmoteRights();                                                                                                                                                           
                                                                                
            Debug.Log($"[RoleDebug] EnableButtonsByPermission(): prefab={prefabRights}, voice={voiceRights}, announcement={announcementRights}, emote={emoteRights}");                                                           
                                                                                
            assetLibraryButton   .gameObject.SetActive(prefabRights);
            microphoneButton     .gameObject.SetActive(voiceRights);
            announcementButton   .gameObject.SetActive(announcementRights);                                                                                                                                                       
            emoteButton          .gameObject.SetActive(emoteRights);
            
            // The layout width depends only on the announcement right, because that button's
            // presence is what changes the row length.
            SetButtonBackgroundWidth(announcementRights);
        }
        
        /// <summary>
        /// The height is fixed at 80 in both cases; only the width changes.
        /// </summary>
        private void SetButtonBackgroundWidth(bool announcementButtonState)
        {
            var rectTransform = PlayerInteractionButtonsLayout.GetComponent<RectTransform>();
            
            if (announcementButtonState)
            {
                rectTransform.sizeDelta = new Vector2(fullWidth, 80);
                return;
            }
            
            rectTransform.sizeDelta = new Vector2(shortWidth, 80);
        }

        /// <summary>
        /// Listeners are added on each spawn and removed on destroy. Called more than once without
        /// RemoveButtonListeners in between, each button would fire its action multiple times.
        /// </summary>
        private void AddButtonListeners()
        {
            menuButton.onClick.AddListener(OpenMenu);
            tutorialButton.onClick.AddListener(ToggleTutorialWindow);

            // The microphone branch is chosen once per spawn. With no recording device, the button
            // opens audio settings instead, and a device plugged in later takes effect only on the
            // next spawn.
            if (Microphone.devices.Length != 0)
            {
                microphoneButton.onClick.AddListener(ToggleMicrophone);
            }
            else
            {
                microphoneButton.onClick.AddListener(OpenAudioSettings);
            }
            announcementButton.onClick.AddListener(ToggleAnnouncement);
            emoteButton.onClick.AddListener(ToggleEmotePanel);
            screenshotButton.onClick.AddListener(ToggleScreenshotWindow);
            assetLibraryButton.onClick.AddListener(ToggleAssetLibraryWindow);
        }

        /// <summary>
        /// RemoveAllListeners clears every runtime-added listener on these buttons, including any
        /// added by other code; persistent calls set in the inspector stay.
        /// </summary>
        private void RemoveButtonListeners()
        {
            menuButton.onClick.RemoveAllListeners();
            tutorialButton.onClick.RemoveAllListeners();
            microphoneButton.onClick.RemoveAllListeners();
            announcementButton.onClick.RemoveAllListeners();
            emoteButton.onClick.RemoveAllListeners();
            screenshotButton.onClick.RemoveAllListeners();
            assetLibraryButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Each panel's open/close change calls OnPanelActiveStateChanged, which keeps the button
        /// tints in step. These subscriptions are undone in RemoveStateChangedDelegates.
        /// </summary>
        private void AddStateChangedDelegates()
        {
            OptionsPanel.ActiveStateChanged += OnPanelActiveStateChanged;
            TutorialWindow.ActiveStateChanged += OnPanelActiveStateChanged;
            EmotePanelWindow.ActiveStateChanged += OnPanelActiveStateChanged;
            ScreenshotWindow.ActiveStateChanged += OnPanelActiveStateChanged;
            AssetLibraryWindow.ActiveStateChanged += OnPanelActiveStateChanged;
        }
        
        private void RemoveStateChangedDelegates()
        {
            OptionsPanel.ActiveStateChanged -= OnPanelActiveStateChanged;
            TutorialWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
            EmotePanelWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
            ScreenshotWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
            AssetLibraryWindow.ActiveStateChanged -= OnPanelActiveStateChanged;
        }

        /// <summary>
        /// GetComponentsInChildren without includeInactive skips inactive buttons, so buttons
        /// already hidden by EnableButtonsByPermission are not reset. Only buttons tagged
        /// GameplayHUDButton are affected.
        /// </summary>
        private void InitializeButtons()
        {
            //Initialize all buttons with the same style of highlights and choose which buttons are intractable
            var buttons = GetComponentsInChildren<Button>();

            foreach (var button in buttons)
            {
                if (button.CompareTag("GameplayHUDButton"))
                {
                    ChangeButtonHighlight(false, button);
                }
            }

            // Disabling the Button component blocks clicks but keeps it drawn. This repeats the
            // same rights checks EnableButtonsByPermission used for visibility.
            microphoneButton.enabled= MainManager.Instance.HasVoiceChatRights();
            announcementButton.enabled = MainManager.Instance.HasAnnouncementRights();
            
            //Setup mic button image and sprite every time the player selects this panel
            var manager = DissonanceVoiceManager.Instance;
            // With no voice manager present, the mic and announcement sprites and highlights keep
            // whatever they showed before.
            if (manager != null)
            {
                OnMicStateChanged(manager.IsMuted);
                OnAnnouncementStateChanged(manager.IsAnnouncementActive);
            }
        }
        
        public void ToggleGameplayHudWindow()
        {
            if (Active) Deactivate();
            else Activate();
        }
        
        /// <summary>
        /// Both normalColor and selectedColor are set, so a button keeps its on/off tint even after
        /// a click leaves it as the selected UI element.
        /// </summary>
        private void ChangeButtonHighlight(bool state, Button targetButton)
        {
            colors = targetButton.colors;
            colors.normalColor = state ? selectedColor : defaultColor;
            colors.selectedColor = state ? selectedColor : defaultColor;
            colors.highlightedColor = highlightColor;

            targetButton.colors = colors;
        }
        
        /// <summary>
        /// Restores visibility, input and raycast blocking together; DeactivateCanvasGroup reverses
        /// all three.
        /// </summary>
        public void ActivateCanvasGroup()
        {
            HUDcanvasGroup.alpha = 1;
            HUDcanvasGroup.interactable = true;
            HUDcanvasGroup.blocksRaycasts = true;
        }
        
        public void DeactivateCanvasGroup()
        {
            HUDcanvasGroup.alpha = 0;
            HUDcanvasGroup.interactable = false;
            HUDcanvasGroup.blocksRaycasts = false;
        }

        #region Button Callbacks
        /// <summary>
        /// Opens the main menu and then the avatar preview, both without clearing the panel stack.
        /// It then closes other open windows and hides the HUD.
        /// </summary>
        private void OpenMenu()
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, clearStack: false));
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.AvatarPreview, clearStack: false));
            
            // These windows are only toggled when active, since toggling a closed one would open
            // it behind the menu.
            if(AssetLibraryWindow.Active)
                AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();
            // Deactivate is called directly here, with no Active check first.
            EmotePanelWindow.Deactivate();
            ScreenshotWindow.Deactivate();

            if (UIColoringObjSelectionMenu.Instance.Active)
                UIColoringObjSelectionMenu.Instance.ToggleUIColoringObjSelectionMenu();
            
            if(ChatbotConversationHandler.Instance.Active)
                ChatbotConversationHandler.Instance.ToggleChatbotConversationHandlerWindow();
            
            if(EO_RoundedWallUIManager.Instance.Active)
                EO_RoundedWallUIManager.Instance.ToggleMenu();

            Deactivate();
        }
        
        private void ToggleEmotePanel()
        {
            EmotePanelController.Instance.ToggleEmotePanel();
        }

        private void ToggleScreenshotWindow()
        {
            ScreenshotController.Instance.ToggleScreenshotUI();
        }

        private void ToggleAssetLibraryWindow()
        {
            AssetLibraryUIManager.Instance.ToggleAssetLibraryUI();
        }
        
        /// <summary>
        /// Without a voice manager, this only logs an error and the mute state is left unchanged.
        /// </summary>
        private void ToggleMicrophone()
        {
            if (DissonanceVoiceManager.Instance != null)
            {
                DissonanceVoiceManager.Instance.ToggleMute();
                return;
            }
            Debug.LogError("DissonanceVoiceManager not found!");
        }

        /// <summary>
        /// Used only when no microphone was found at spawn. It opens the main menu and then the
        /// options menu on top of it, then hides the HUD.
        /// </summary>
        private void OpenAudioSettings()
        {
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.MainMenu, clearStack: false));    
            EventHub.Instance.DispatchGlobalEvent(EGlobalEvent.OpenUIPanel, new OpenPanelEventArgs(PanelID.OptionsMenu, clearStack: false));    
            Deactivate();
        }

        /// <summary>
        /// Unlike ToggleMicrophone, this does nothing and logs nothing if the voice manager is
        /// missing.
        /// </summary>
        private void ToggleAnnouncement()
        {
            if (DissonanceVoiceManager.Instance != null)
            {
                DissonanceVoiceManager.Instance.ToggleAnnouncement();
            }
        }

        private void ToggleTutorialWindow()
        {
            TutorialUIWindow.Instance.ToggleTutorialWindow();
        }
        #endregion
    }
}
