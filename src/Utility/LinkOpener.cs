/*
 * Opens the URL held in a TMP link tag when a click lands on that link in the input field's text;
 * clicks elsewhere do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Miveno.Scripts.Utility
{
    [RequireComponent(typeof(TMP_InputField))]
    public class LinkOpener : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            TMP_Text textComponent = GetComponent<TMP_InputField>().textComponent;
        
            // Check if the click intersects with any link
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(textComponent, eventData.position, null);
        
            // FindIntersectingLink returns -1 when the click hits no link.
            if (linkIndex != -1)
            {
                TMP_LinkInfo linkInfo = textComponent.textInfo.linkInfo[linkIndex];
                // The link ID is the tag's value, passed unchanged to OpenURL.
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }
}
