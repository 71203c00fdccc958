using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the game's sprite named replaceWith on this object's Image, sized to the sprite, whenever
/// the name changes.
/// </summary>
public class ZImageReplacer : MonoBehaviour
{
    public string replaceWith;
    string applied;

    void LateUpdate()
    {
        if (replaceWith == applied || MainUI.mainUI == null)
            return;
        applied = replaceWith;
        Image image = GetComponent<Image>();
        if (image != null && !string.IsNullOrEmpty(replaceWith))
        {
            image.sprite = MainUI.mainUI.cachedSprites.GetByName(replaceWith);
            if (image.sprite != null)
                MainUI.SetRectSizeToSprite(image);
        }
    }
}
