/*
 * Shows a badge image while the pointer is over this UI element and hides it on exit, re-aligning
 * the badge every frame of the hover.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHoverBadge : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image HoverBadge;

    private bool hover_ = false;
    void Start()
    {
        HoverBadge.enabled = false;
    }

    private void positionBadge()
    {
        RectTransform badgeTransform = this.HoverBadge.transform as RectTransform;
        RectTransform rectTransform = this.transform as RectTransform;
        // The badge sits at this element's left edge (offsetMin.x) and at the element's own
        // anchored y.
        badgeTransform.anchoredPosition = new Vector2(rectTransform.offsetMin.x, rectTransform.anchoredPosition.y);
    }

    void Update()
    {
        // Repositioning each frame keeps the badge aligned if the element's rect changes while
        // hovered.
        if (hover_)
        {
            this.positionBadge();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverBadge.enabled = true;
        hover_ = true;
        this.positionBadge();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HoverBadge.enabled = false;
        hover_ = false;
    }
}
