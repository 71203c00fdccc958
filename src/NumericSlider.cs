using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A whole-number box: the value shows in valueLabel and changes either by typing a number there
/// or by dragging across the box (one step per 4 pixels). Either way EitherChangeDelegate runs;
/// setting numValueRaw from code only updates the label.
/// </summary>
public class NumericSlider : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    const float pixelsPerStep = 4f;

    public InputField valueLabel;
    public Action EitherChangeDelegate;
    int _numValueRaw;
    float dragStart;
    int dragStartValue;

    public int numValueRaw
    {
        get
        {
            return _numValueRaw;
        }
        set
        {
            _numValueRaw = value;
            if (valueLabel != null)
                valueLabel.SetTextWithoutNotify(value.ToString());
        }
    }

    void Start()
    {
        if (valueLabel != null)
        {
            valueLabel.contentType = InputField.ContentType.IntegerNumber;
            valueLabel.onEndEdit.AddListener(delegate (string typed)
            {
                int n;
                if (int.TryParse(typed, out n))
                    UserChange(n);
                else
                    numValueRaw = _numValueRaw;
            });
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragStart = eventData.position.x;
        dragStartValue = _numValueRaw;
    }

    public void OnDrag(PointerEventData eventData)
    {
        int n = dragStartValue + Mathf.RoundToInt((eventData.position.x - dragStart) / pixelsPerStep);
        if (n != _numValueRaw)
            UserChange(n);
    }

    void UserChange(int n)
    {
        numValueRaw = n;
        EitherChangeDelegate?.Invoke();
    }
}
