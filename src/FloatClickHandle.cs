/*
 * Turns pointer events on a floating hex into a tap for HexControl. A tap requires a press
 * followed by a release with no exit in between, while pointer enter is forwarded to the
 * HexFloater.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FloatClickHandle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public HexFloater hexFloater;

    bool pointerIn;

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hexFloater.OnPointerEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerIn = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Arms the tap; OnPointerExit disarms it, so dragging off cancels the tap.
        pointerIn = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Only a release that follows a press on this object, with no exit between them, notifies
        // HexControl; the flag is then cleared so one press yields one tap.
        if (pointerIn)
        {
            HexControl.instance.OnTappedFloat(hexFloater);
            pointerIn = false;
        }
    }
}
