using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Runs HoverCommands when the pointer enters the object and ExitCommands when it leaves.
/// </summary>
public class UIHoverTool : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public event System.Action HoverCommands;
    public event System.Action ExitCommands;

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverCommands?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ExitCommands?.Invoke();
    }
}
