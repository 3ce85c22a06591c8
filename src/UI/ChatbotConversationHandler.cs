namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Conversation window of the chatbots; closed when the main menu opens.
    /// </summary>
    public class ChatbotConversationHandler : UIWindow
    {
        public static ChatbotConversationHandler Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleChatbotConversationHandlerWindow() => Toggle();
    }
}
