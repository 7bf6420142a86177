/*
 * Forwards pointer clicks on this object to onClicked subscribers. A click with no subscribers is
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickAction : MonoBehaviour, IPointerClickHandler
{
    public event System.Action onClicked;
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClicked != null)
        {
            onClicked();
        }
    }
}
