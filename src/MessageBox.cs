/*
 * Builds modal pop-ups on the main UI: a message dismissed by a click, a two-button dialog, or a
 * menu of clickable labels. The static factories create the component and set its type and fields,
 * but the layout is built in Start, so those fields must be set before the object's first frame.
 * Start wraps the box in a dimmed full-screen backdrop and reparents the box under it, and every
 * close path destroys that backdrop, which takes the box with it. Update animates the height of
 * message and dialog boxes, and closes the menu on Escape.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class MessageBox : MonoBehaviour
{
    public enum PopUpType
    { 
        DiscardMessage,
        MiniMenu,
        Dialog
    }

    public PopUpType popUpType;

    /// <summary>
    /// Each key becomes a menu item's label and its value the item's click action; it is read only
    /// for MiniMenu, where a null dictionary makes the foreach in Start throw.
    /// </summary>
    Dictionary<string, UnityEngine.Events.UnityAction> actions;

    /// <summary>
    /// Called only when Escape closes the menu, not when an item is clicked.
    /// </summary>
    public UnityEngine.Events.UnityAction miniMenuClose;

    public Image main;

    public Image backDropOccluder;

    public string messageText;
    /// <summary>
    /// Current animated height, starting at 0 and raised toward a target each frame in Update.
    /// </summary>
    float popUp;
    public Button accept;
    public Button cancel;
    string acceptLabel;
    string cancelLabel;
    public UnityEngine.Events.UnityAction acceptAction, cancelAction;

    void Start()
    {
        // The backdrop is created under the box's original parent and the box is moved into it, so
        // destroying the backdrop also removes the box.
        backDropOccluder = MainUI.CreateImageRect(transform.parent);
        transform.SetParent(backDropOccluder.rectTransform);
        backDropOccluder.rectTransform.localPosition = Vector3.zero;
        backDropOccluder.color = new Color(0, 0, 0, 0.25f);
        // Sizing the backdrop to the screen lets it catch clicks anywhere outside the box.
        MainUI.SetRectSize(backDropOccluder.rectTransform, Screen.width, Screen.height);

        transform.localPosition = Vector3.zero;

        main = gameObject.GetComponent<Image>();
        main.sprite = ui.sprite_popupBox;
        // Height starts at 0; for messages and dialogs Update then sets width 640 and grows the
        // height.
        MainUI.SetRectSize(main.rectTransform, 320, 0);
        main.type = Image.Type.Sliced;

        switch (popUpType)
        {
            case PopUpType.DiscardMessage:
            case PopUpType.Dialog:
                var vlg = main.gameObject.AddComponent<VerticalLayoutGroup>();
                vlg.childControlHeight = true;
                vlg.childControlWidth = true;
                vlg.childForceExpandHeight = true;
                vlg.childForceExpandWidth = true;
                vlg.padding.left = 32;
                vlg.padding.right = vlg.padding.left;
                vlg.padding.top = vlg.padding.left;
                vlg.padding.bottom = vlg.padding.left;

                var text = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), main.rectTransform);
                text.text = messageText;
                text.raycastTarget = false;
                text.alignment = TextAnchor.MiddleCenter;

                switch (popUpType)
                {
                    case PopUpType.DiscardMessage:
                        // For a plain message, a click on either the box or the backdrop closes
                        // it.
                        main.gameObject.AddComponent<Button>().onClick.AddListener(() => { Destroy(backDropOccluder.gameObject); });
                        backDropOccluder.gameObject.AddComponent<Button>().onClick.AddListener(() => { Destroy(backDropOccluder.gameObject); });
                        break;
                    case PopUpType.Dialog:
                        // With forced height off, the text's flexible height takes the spare space
                        // and the button row keeps only its preferred height.
                        vlg.childForceExpandHeight = false;

                        text.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;

                        var buttonArea = MainUI.CreateImageRect(main.rectTransform);
                        var hlg = buttonArea.gameObject.AddComponent<HorizontalLayoutGroup>();
                        hlg.childControlHeight = false;
                        hlg.childControlWidth = false;
                        hlg.childForceExpandHeight = false;
                        hlg.childForceExpandWidth = false;
                        hlg.childAlignment = TextAnchor.LowerRight;
                        hlg.spacing = 42;
                        buttonArea.color = Color.clear;
                        buttonArea.raycastTarget = false;
                        buttonArea.gameObject.AddComponent<LayoutElement>().flexibleHeight = 0;

                        // Both buttons come from the same prefab, whose first child holds the Text
                        // that gets the label below.
                        accept = Instantiate(MainUI.mainUI.prefabs[14], buttonArea.transform).GetComponent<Button>();
                        cancel = Instantiate(MainUI.mainUI.prefabs[14], buttonArea.transform).GetComponent<Button>();

                        // A null acceptAction or cancelAction is not added; the close
                        // listener added next still runs.
                        if (acceptAction != null)
                            accept.onClick.AddListener(acceptAction);
                        if (cancelAction != null)
                            cancel.onClick.AddListener(cancelAction);

                        // Added after the caller's action, so that action runs before the pop-up
                        // is destroyed.
                        accept.onClick.AddListener(() => { Destroy(backDropOccluder.gameObject); });
                        cancel.onClick.AddListener(() => { Destroy(backDropOccluder.gameObject); });

                        accept.transform.GetChild(0).gameObject.GetComponent<Text>().text = acceptLabel;
                        cancel.transform.GetChild(0).gameObject.GetComponent<Text>().text = cancelLabel;
                        break;
                }

                break;

            case PopUpType.MiniMenu:
                // Each entry becomes one clickable text row that runs its action and then closes
                // the menu.
                foreach (var a in actions)
                {
                    Text item = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen"), main.rectTransform);
                    item.text = a.Key;
                    item.alignment = TextAnchor.MiddleCenter;

                    Button b = item.gameObject.AddComponent<Button>();
                    b.onClick.AddListener(a.Value);
                    b.onClick.AddListener(() => { Destroy(backDropOccluder.gameObject); });
                }

                var verticalLayout = main.gameObject.AddComponent<VerticalLayoutGroup>();
                verticalLayout.childControlHeight = true;
                verticalLayout.childControlWidth = true;
                verticalLayout.padding.left = 32;
                verticalLayout.padding.right = verticalLayout.padding.left;
                verticalLayout.padding.top = verticalLayout.padding.left;
                verticalLayout.padding.bottom = verticalLayout.padding.left;
                verticalLayout.spacing = 12;

                // The menu's height follows its items through this fitter; Update does not animate
                // MiniMenu.
                main.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

                break;
        }

        // Puts the backdrop and box after their siblings so they draw on top.
        backDropOccluder.transform.SetAsLastSibling();
    }

    void Update()
    {
        switch (popUpType)
        {
            case PopUpType.Dialog:
                // Speed is 2048 units per second, so the height reaches 256 in 0.125 s; at 60 fps
                // each step is about 34, about eight frames.
                popUp = Mathf.MoveTowards(popUp, 256f, Time.deltaTime * 256 * 8);
                MainUI.SetRectSize(main.rectTransform, 640, popUp);
                break;

            case PopUpType.DiscardMessage:
                // Same 0.125 s timing: 1024 units per second toward a target of 128.
                popUp = Mathf.MoveTowards(popUp, 128f, Time.deltaTime * 128 * 8);
                MainUI.SetRectSize(main.rectTransform, 640, popUp);
                break;

            case PopUpType.MiniMenu:
                // Escape runs miniMenuClose, if set, and then closes the menu without running any
                // item action.
                if (Keyboard.current[Key.Escape].wasPressedThisFrame)
                {
                    if (miniMenuClose != null)
                        miniMenuClose();

                    Destroy(backDropOccluder.gameObject);
                }
                break;
        }
    }

    public MainUI ui
    {
        get { return MainUI.mainUI; }
    }

    public static MessageBox QuickMiniMenu(Dictionary<string, UnityEngine.Events.UnityAction> actionsList)
    {
        // When Main.minimal is set, no pop-up is made and the caller gets null.
        if (!Main.minimal)
        {
            MessageBox mb = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
            mb.popUpType = PopUpType.MiniMenu;
            mb.actions = actionsList;
            return mb;
        }

        return null;
    }

    /// <summary>
    /// popUpType is left at its default, the first enum value DiscardMessage, so this gives a
    /// click-to-dismiss message.
    /// </summary>
    public static MessageBox QuickMessageBox(string msg = "Some message")
    {
        if (!Main.minimal)
        {
            MessageBox mb = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
            mb.messageText = msg;
            return mb;
        }

        return null;
    }

    /// <summary>
    /// Either action may be null; the button then only closes the dialog.
    /// </summary>
    public static MessageBox QuickDialog(string msg, UnityEngine.Events.UnityAction acceptAction, UnityEngine.Events.UnityAction cancelAction, string acceptLabel = "OK", string cancelLabel = "CANCEL" )
    {
        if (!Main.minimal)
        {
            MessageBox mb = MainUI.CreateImageRect(MainUI.mainUI.transform).gameObject.AddComponent<MessageBox>();
            mb.messageText = msg;
            mb.popUpType = PopUpType.Dialog;
            mb.acceptAction = acceptAction;
            mb.cancelAction = cancelAction;
            mb.acceptLabel = acceptLabel;
            mb.cancelLabel = cancelLabel;
            return mb;
        }

        return null;
    }

    /// <summary>
    /// A coroutine that must be run with StartCoroutine; MainUI.mainUI is checked again after the
    /// wait before the message is shown.
    /// </summary>
    public static IEnumerator MessageBoxDelayed(float delay, string msg)
    {
        yield return new WaitForSeconds(delay);
        
        if (!Main.minimal && MainUI.mainUI != null)
            QuickMessageBox(msg);
        
        yield return null;
    }
}
