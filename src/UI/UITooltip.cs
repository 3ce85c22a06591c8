/*
 * Window with one text label; its visibility is switched through its CanvasGroup's alpha and
 * interactable flags.
 */
using Miveno;
using TMPro;
using UnityEngine;

namespace Miveno.Scripts.UI
{
    public class UITooltip : UIWindow
    {
        public TMP_Text value;
        
        public void UpdateTooltipValue(string text)
        {
            value.text = text;
        }
        
        /// <summary>
        /// Needs a CanvasGroup on the same GameObject. It leaves blocksRaycasts and the window's
        /// Active state untouched.
        /// </summary>
        public void ToggleTooltip(bool state)
        {
            var canvasGroup = GetComponent<CanvasGroup>();
            
            if (state)
            {
                canvasGroup.alpha = 1;
                canvasGroup.interactable = true;
            }
            else
            {
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
            }
        }
    }
}
