/*
 * Runs the press callback when the element gets a right mouse click, and ignores other buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperBoplBattle;

public class RightClick : MonoBehaviour, IPointerClickHandler
{
    public System.Action press;
    public void OnPointerClick(PointerEventData data)
    {
        if (data.button == PointerEventData.InputButton.Right)
        {
            this.press();
        }
    }
}
