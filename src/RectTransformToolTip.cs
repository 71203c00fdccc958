using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A tool tip on a UI rect: while the pointer is over the rect, a label with the text shows above
/// it (moved by offset), drawn over the rest of the canvas. Creating one again on the same rect
/// changes its text.
/// </summary>
public class RectTransformToolTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string text;
    public Vector3 offset;
    Text label;

    public static RectTransformToolTip Create(string text, RectTransform target, Vector3 offset)
    {
        RectTransformToolTip tip = target.GetComponent<RectTransformToolTip>();
        if (tip == null)
            tip = target.gameObject.AddComponent<RectTransformToolTip>();
        tip.text = text;
        tip.offset = offset;
        if (tip.label != null)
            tip.label.text = text;
        return tip;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MainUI ui = MainUI.mainUI;
        if (ui == null)
            return;
        if (label == null)
        {
            Image back = MainUI.CreateImageRect(ui.transform);
            back.gameObject.name = "Tool tip";
            back.color = new Color(0, 0, 0, 0.75f);
            back.raycastTarget = false;
            label = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_green"), back.rectTransform);
            label.raycastTarget = false;
        }
        label.text = text;
        RectTransform back2 = label.rectTransform.parent as RectTransform;
        MainUI.SetRectSize(back2, label.preferredWidth + 8, label.preferredHeight + 4);
        MainUI.SetRectSize(label.rectTransform, label.preferredWidth, label.preferredHeight);
        RectTransform rt = transform as RectTransform;
        back2.pivot = new Vector2(0.5f, 0);
        back2.position = rt.TransformPoint(new Vector3(rt.rect.center.x, rt.rect.yMax, 0));
        back2.localPosition += offset;
        back2.SetAsLastSibling();
        back2.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Hide();
    }

    void OnDisable()
    {
        Hide();
    }

    void OnDestroy()
    {
        if (label != null)
            Destroy(label.transform.parent.gameObject);
    }

    void Hide()
    {
        if (label != null)
            label.transform.parent.gameObject.SetActive(false);
    }
}
