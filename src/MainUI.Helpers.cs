/*
 * Partial MainUI members for the Unity UI: they build and configure uGUI layout components on
 * demand, play interface sounds at the saved sound volume, and drive the multiplayer lobby flow.
 * The layout helpers share a get-or-add pattern, so repeated calls reuse one component per
 * GameObject rather than stacking duplicates. Multiplayer work runs in coroutines. Joining sets
 * the stage to MultiplayerJoining, waits, records the server fields and hands off to the network
 * join. Area-list refreshes are debounced through one stored coroutine handle and rebuild the
 * MPScreen dropdown from the network wrapper's custom areas. Screen transitions reset the swipe
 * material before starting a swipe coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0618

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Waits half a second, then plays the network wrapper's begin chime once at the reader's sound
    /// volume. It plays only when networked and a chime clip is assigned; otherwise the coroutine
    /// ends silently.
    /// </summary>
    IEnumerator Sound_HelmetStrap()
    {
        yield return new WaitForSeconds(0.5f);
        if (reader.networked)
        {
            if (reader.netBenchWrapper.beginChime != null)
            {
                MainUI.UIaudio.PlayOneShot(reader.netBenchWrapper.beginChime, reader.soundVolume);
                yield break;
            }
        }
        yield break;
    }

    /// <summary>
    /// Acts only in the MultiplayerLobby stage and does nothing from any other stage. It
    /// disconnects when networked, puts the swipe material back to its starting values, starts the
    /// closing swipe and moves the stage to BackToMain.
    /// </summary>
    internal void BackFromLobby()
    {
        if (stage == MainUI.Stage.MultiplayerLobby)
        {
            if (networked)
            {
                reader.netBenchWrapper.ProperDisconnect();
            }
            SwipeReset();
            StartCoroutine(AutoSwipeClose(false));
            stage = MainUI.Stage.BackToMain;
        }
    }

    /// <summary>
    /// Adds a text child with the given font to the image's rect. With raycastTarget off, clicks
    /// pass through the label to the image beneath it. The default offset leaves the label at the
    /// parent's local origin.
    /// </summary>
    internal void QuickLabel(Image connectButton, string txt, MainUI.ZFont zFont, Vector3 offset = default)
    {
        Text text = CreateTextRect(zFont, connectButton.rectTransform);
        text.text = txt;
        text.raycastTarget = false;
        text.rectTransform.localPosition = offset;
    }

    /// <summary>
    /// Chooses the canvas scaling mode. Scaling against a 1280x720 reference happens only when the
    /// screen exceeds 1280x720 in both dimensions and uiScale is 1. For example, 1920x1080 with
    /// uiScale 1 scales up, while exactly 1280x720, or any other uiScale value, falls back to
    /// constant pixel size.
    /// </summary>
    private void UIScalerUpdate()
    {
        if (Screen.width > 1280 && Screen.height > 720 && Main.reader.quickSettings.uiScale == 1)
        {
            scalerComponent.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scalerComponent.referenceResolution = new Vector2(1280f, 720f);
            return;
        }
        scalerComponent.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
    }

    /// <summary>
    /// Creates an options menu under pageMain, placed one full UI width to the left of the origin
    /// and sized uiWidth wide by uiHeight minus 256 high.
    /// </summary>
    private void ControlsOptions(Transform pageMain)
    {
        float width = MainUI.uiWidth;
        Component controlsMenu = this.NewOptionsMenu();
        // Passing false keeps the menu's local values, so the localPosition set next is measured
        // relative to pageMain.
        controlsMenu.transform.SetParent(pageMain, false);
        controlsMenu.transform.localPosition = new Vector3(-MainUI.uiWidth, 0f, 0f);
        MainUI.SetRectSize(controlsMenu.transform as RectTransform, width, MainUI.uiHeight - 256f);
    }

    /// <summary>
    /// Configures the given source and then plays it. Assigning the clip and calling PlayDelayed
    /// replaces whatever that source was playing. Volume is the product of the two factors, so a
    /// soundVolume of 0.8 with volume 0.5 gives 0.4.
    /// </summary>
    public static void UISoundPlayback(AudioSource UIaudio, AudioClip clip, float pitch = 1f, float delay = 0f, float volume = 1f)
    {
        UIaudio.pitch = pitch;
        UIaudio.clip = clip;
        UIaudio.volume = Main.reader.soundVolume * volume;
        UIaudio.PlayDelayed(delay);
    }

    /// <summary>
    /// Always sets flexible width. Preferred width is written only when the flexible width is zero
    /// and pref is non-zero, so a flexible item keeps its existing preferred width. For example,
    /// (rect, 0, 120) gives flexible 0 and preferred 120, while (rect, 1, 120) ignores the 120.
    /// </summary>
    internal static void Layout_FlexWidth(RectTransform rect, float flexWidth, float pref = 0f)
    {
        LayoutElement layoutElement = MainUI.ItemLayoutElement(rect.gameObject);
        layoutElement.flexibleWidth = flexWidth;
        if (flexWidth == 0f && pref != 0f)
        {
            layoutElement.preferredWidth = pref;
        }
    }

    /// <summary>
    /// Height counterpart of Layout_FlexWidth, with the same rule about when preferred height is
    /// written.
    /// </summary>
    internal static void Layout_FlexHeight(RectTransform rect, float flexHeight, float pref = 0f)
    {
        LayoutElement layoutElement = MainUI.ItemLayoutElement(rect.gameObject);
        layoutElement.flexibleHeight = flexHeight;
        if (flexHeight == 0f && pref != 0f)
        {
            layoutElement.preferredHeight = pref;
        }
    }

    /// <summary>
    /// Get-or-add step that every Layout_ helper goes through, so each object ends up with a single
    /// LayoutElement.
    /// </summary>
    internal static LayoutElement ItemLayoutElement(GameObject obj)
    {
        LayoutElement layoutElement = obj.GetComponent<LayoutElement>();
        if (layoutElement == null)
        {
            layoutElement = obj.AddComponent<LayoutElement>();
        }
        return layoutElement;
    }

    /// <summary>
    /// v1 and v2 set whether the group controls child width and height. The defaults turn both off,
    /// and the expand flags are left as they are.
    /// </summary>
    internal static void HorizontalList_ControlSize(GameObject obj, bool v1 = false, bool v2 = false)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = MainUI.HorizontalList_Exist(obj);
        horizontalLayoutGroup.childControlWidth = v1;
        horizontalLayoutGroup.childControlHeight = v2;
    }

    /// <summary>
    /// Sets only the force-expand flags, leaving the child-size control flags unchanged.
    /// </summary>
    internal static void HorizontalList_ControlExpand(GameObject obj, bool v3 = false, bool v4 = false)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = MainUI.HorizontalList_Exist(obj);
        horizontalLayoutGroup.childForceExpandWidth = v3;
        horizontalLayoutGroup.childForceExpandHeight = v4;
    }

    internal static void HorizontalList_ControlExpandStretch(GameObject obj, bool v1 = false, bool v2 = false, bool v3 = false, bool v4 = false)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = MainUI.HorizontalList_Exist(obj);
        horizontalLayoutGroup.childControlWidth = v1;
        horizontalLayoutGroup.childControlHeight = v2;
        horizontalLayoutGroup.childForceExpandWidth = v3;
        horizontalLayoutGroup.childForceExpandHeight = v4;
    }

    /// <summary>
    /// Get-or-add step shared by the HorizontalList_ helpers, so settings accumulate on one group
    /// per object.
    /// </summary>
    internal static HorizontalLayoutGroup HorizontalList_Exist(GameObject obj)
    {
        HorizontalLayoutGroup horizontalLayoutGroup = obj.GetComponent<HorizontalLayoutGroup>();
        if (horizontalLayoutGroup == null)
        {
            horizontalLayoutGroup = obj.AddComponent<HorizontalLayoutGroup>();
        }
        return horizontalLayoutGroup;
    }

    internal static void VerticalList_ControlSize(GameObject obj, bool v1 = false, bool v2 = false)
    {
        VerticalLayoutGroup verticalLayoutGroup = MainUI.VerticalList_Exist(obj);
        verticalLayoutGroup.childControlWidth = v1;
        verticalLayoutGroup.childControlHeight = v2;
    }

    internal static void VerticalList_ControlExpand(GameObject obj, bool v3 = false, bool v4 = false)
    {
        VerticalLayoutGroup verticalLayoutGroup = MainUI.VerticalList_Exist(obj);
        verticalLayoutGroup.childForceExpandWidth = v3;
        verticalLayoutGroup.childForceExpandHeight = v4;
    }

    internal static void VerticalList_ControlSizeExpand(GameObject obj, bool v1 = false, bool v2 = false, bool v3 = false, bool v4 = false)
    {
        VerticalLayoutGroup verticalLayoutGroup = MainUI.VerticalList_Exist(obj);
        verticalLayoutGroup.childControlWidth = v1;
        verticalLayoutGroup.childControlHeight = v2;
        verticalLayoutGroup.childForceExpandWidth = v3;
        verticalLayoutGroup.childForceExpandHeight = v4;
    }

    /// <summary>
    /// Writes all four padding sides of the object's vertical group, creating the group first if it
    /// is missing.
    /// </summary>
    internal static void VerticalList_Padding(GameObject obj, int left, int right, int top, int bottom)
    {
        VerticalLayoutGroup verticalLayoutGroup = MainUI.VerticalList_Exist(obj);
        verticalLayoutGroup.padding.left = left;
        verticalLayoutGroup.padding.right = right;
        verticalLayoutGroup.padding.top = top;
        verticalLayoutGroup.padding.bottom = bottom;
    }

    internal static VerticalLayoutGroup VerticalList_Exist(GameObject obj)
    {
        VerticalLayoutGroup verticalLayoutGroup = obj.GetComponent<VerticalLayoutGroup>();
        if (verticalLayoutGroup == null)
        {
            verticalLayoutGroup = obj.AddComponent<VerticalLayoutGroup>();
        }
        return verticalLayoutGroup;
    }

    /// <summary>
    /// Debounces refreshes by cancelling any pending one before starting another. A burst of calls
    /// within 0.1 seconds therefore produces a single rebuild.
    /// </summary>
    internal void AreaListMP_Refresh()
    {
        if (areaListRefresh_rutine != null)
        {
            StopCoroutine(areaListRefresh_rutine);
            areaListRefresh_rutine = null;
        }
        areaListRefresh_rutine = StartCoroutine(AreaListMP_Refreshing());
    }

    /// <summary>
    /// After a short delay, rebuilds the world dropdown from the non-hidden custom areas. It
    /// rewires the change listener, restores or defaults the selection, then refreshes the area tab
    /// dropnodes.
    /// </summary>
    IEnumerator AreaListMP_Refreshing()
    {
        yield return new WaitForSeconds(0.1f);
        if (networked && MPScreen.main != null)
        {
            MPScreen.main.worlds.ClearOptions();
            MPScreen.main.selectedOpPoint = null;
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            // Maps each dropdown row to its area key, because hidden areas are skipped and rows no
            // longer line up with keys. For example, keys 3 (hidden), 5 and 9 give row 0 mapped to
            // 5 and row 1 mapped to 9.
            Dictionary<int, int> reallyStupid = new Dictionary<int, int>();
            int row = 0;
            int selectedRow = -1;
            foreach (KeyValuePair<int, CustomAreaData> keyValuePair in reader.netBenchWrapper.customAreas)
            {
                if (!keyValuePair.Value.hidden)
                {
                    options.Add(new Dropdown.OptionData
                    {
                        text = keyValuePair.Value.name
                    });
                    reallyStupid.Add(row, keyValuePair.Key);
                    if (MPScreen.main.area != null && MPScreen.main.area == keyValuePair.Value)
                    {
                        selectedRow = row;
                    }
                    row++;
                }
            }
            MPScreen.main.worlds.options = options;
            // Clears listeners from earlier refreshes, so only the mapping built in this pass
            // reacts to changes.
            MPScreen.main.worlds.onValueChanged.RemoveAllListeners();
            // On each change, looks up the area for the current row through the map captured in
            // this refresh.
            MPScreen.main.worlds.onValueChanged.AddListener(delegate(int _)
            {
                MPScreen.main.area = reader.netBenchWrapper.customAreas[reallyStupid[MPScreen.main.worlds.value]];
            });
            // Stays -1 when the selected area is hidden, missing or null.
            if (selectedRow != -1)
            {
                // Sets the row without notify, so the listener just installed does not fire and
                // reassign the area.
                MPScreen.main.worlds.SetValueWithoutNotify(selectedRow);
            }
            // With no area chosen, the first row is the area.
            else if (MPScreen.main.area == null && options.Count > 0)
            {
                MPScreen.main.worlds.SetValueWithoutNotify(0);
                MPScreen.main.area = reader.netBenchWrapper.customAreas[reallyStupid[0]];
            }
            MPAreaTabUI.RefreshAllDropnodes();
        }
        // Clears the handle on every path, so a later refresh does not try to stop a coroutine
        // that has already finished.
        areaListRefresh_rutine = null;
        yield return null;
        yield break;
    }

    internal void AreaListMP_AddEntry(CustomAreaData area)
    {
        if (!Main.minimal && reader.networked)
        {
            bool allowed = true;
            if (NetWrapper.uriData != null)
            {
                allowed = false;
                int areaID = -1;
                if (int.TryParse(NetWrapper.uriData.areaID, out areaID) && area.ID == areaID)
                {
                    allowed = true;
                }
            }
            if (area.hidden && !reader.netBenchWrapper.admin)
            {
                if (NetWrapper.uriData != null)
                {
                    if (!allowed)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
        }
    }

    internal void AreaListMP_RemEntry(CustomAreaData area)
    {
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {
        }
    }

    internal void AreaListMP_RemEntry(int id)
    {
        if (!Main.minimal && reader.networked && reader.network.fullAuthLocal)
        {
        }
    }

    /// <summary>
    /// Ignores the call while a join is in progress. The coroutine sets the stage before its first
    /// yield, so a second call in the same frame is already blocked.
    /// </summary>
    internal void MultiplayerLobbyJoin(string ipField, string portField, bool swipeReset = false)
    {
        if (this.stage != MainUI.Stage.MultiplayerJoining)
        {
            StartCoroutine(AutoJoinMatch(ipField, portField, swipeReset));
        }
    }

    IEnumerator AutoJoinMatch(string ipField, string portField, bool swipeReset = false)
    {
        stage = MainUI.Stage.MultiplayerJoining;
        yield return new WaitForSeconds(1f);
        if (swipeReset)
        {
            SwipeReset();
            StartCoroutine(AutoSwipeOpen());
        }
        // A non-numeric port field leaves port at 0, and "0" is then saved as the last port.
        int port = 0;
        int.TryParse(portField, out port);
        reader.quickSettings.map = "c3";
        reader.quickSettings.mission = "readerm1";
        reader.quickSettings.lastServer = ipField;
        reader.quickSettings.lastPort = port.ToString();
        // Settings are saved only when address resolution and QuickJoin both return without
        // throwing. Any exception from either goes to the catch.
        try
        {
            string IP = NetWrapper.GetIP(ipField);
            Main.reader.network.QuickJoin(IP, port);
            Main.reader.SaveSettings();
        }
        catch
        {
            // When launched with URI data, a failed join quits the application; otherwise it shows
            // a message and returns to the setup stage.
            if (NetWrapper.uriData != null)
            {
                Application.Quit();
            }
            else
            {
                MessageBox.QuickMessageBox(reader.strings[2]);
                stage = MainUI.Stage.MultiplayerSetup;
            }
        }
        yield return null;
        yield break;
    }

    public static string MechIcon_Yellow(Mech.Chassis chas)
    {
        return "icon_" + chas.ToString().ToLowerInvariant() + "_red";
    }

    /// <summary>
    /// Builds a sprite name from the chassis enum name in lowercase, between "icon_" and "_green".
    /// </summary>
    public static string MechIcon_Green(Mech.Chassis chas)
    {
        return "icon_" + chas.ToString().ToLowerInvariant() + "_green";
    }

    /// <summary>
    /// Sets left to v and copies it to the other three sides, so all padding ends up equal to v.
    /// </summary>
    private static void PaddingSet(HorizontalLayoutGroup hlg, int v)
    {
        hlg.padding.left = v;
        hlg.padding.right = hlg.padding.left;
        hlg.padding.top = hlg.padding.left;
        hlg.padding.bottom = hlg.padding.left;
    }

    /// <summary>
    /// Creates an empty child whose horizontal group neither sizes nor expands its children. The
    /// added ContentSizeFitter then resizes the container to its children's preferred size by
    /// default.
    /// </summary>
    private static RectTransform AutofitHTab(RectTransform content, ContentSizeFitter.FitMode hFit = ContentSizeFitter.FitMode.PreferredSize, ContentSizeFitter.FitMode vFit = ContentSizeFitter.FitMode.PreferredSize)
    {
        RectTransform result = CreateEmptyRect(content);
        HorizontalLayoutGroup horizontalLayoutGroup = result.gameObject.AddComponent<HorizontalLayoutGroup>();
        horizontalLayoutGroup.childControlHeight = false;
        horizontalLayoutGroup.childControlWidth = false;
        horizontalLayoutGroup.childForceExpandHeight = false;
        horizontalLayoutGroup.childForceExpandWidth = false;
        ContentSizeFitter contentSizeFitter = result.gameObject.AddComponent<ContentSizeFitter>();
        contentSizeFitter.horizontalFit = hFit;
        contentSizeFitter.verticalFit = vFit;
        return result;
    }

    /// <summary>
    /// Creates a half-transparent black image holding a horizontal group with children aligned
    /// middle-left and never force-expanded. cHeight and cWidth optionally let the group control
    /// child sizes.
    /// </summary>
    internal static RectTransform AutoHTab(RectTransform content, bool cHeight = false, bool cWidth = false)
    {
        Image image = CreateImageRect(content);
        image.color = new Color(0f, 0f, 0f, 0.5f);
        RectTransform rectTransform = image.rectTransform;
        HorizontalLayoutGroup horizontalLayoutGroup = rectTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
        horizontalLayoutGroup.childControlHeight = cHeight;
        horizontalLayoutGroup.childControlWidth = cWidth;
        horizontalLayoutGroup.childForceExpandHeight = false;
        horizontalLayoutGroup.childForceExpandWidth = false;
        horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
        return rectTransform;
    }

    /// <summary>
    /// Tied to this component's lifetime, so SatMap is cleared whenever the UI object is destroyed,
    /// including on scene unload.
    /// </summary>
    private void OnDestroy()
    {
        SatMap.ClearAll();
    }

    /// <summary>
    /// Shows the loading bar and sets its fill, where 0 means empty and 1 means full for a filled
    /// image. Moving it to the last sibling draws it above the other children of its parent.
    /// </summary>
    public void ProgressLoadingBar(float progress)
    {
        loadingBar1Parent.gameObject.SetActive(true);
        loadingBar1.fillAmount = progress;
        loadingBar1Parent.rectTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Sets the swipe material's open, close and letter parameters and its color to fixed starting
    /// values. It runs before a swipe coroutine starts.
    /// </summary>
    private void SwipeReset()
    {
        swipeMat.SetFloat(mat_swipeOpen, 1f);
        swipeMat.SetFloat(mat_swipeClose, 1f);
        swipeMat.SetFloat(mat_swipeLetterOpen, 0f);
        swipeMat.SetColor(mat_swipeColor, Color.black);
    }

    /// <summary>
    /// Forwards to reader.networked, so the two always agree.
    /// </summary>
    public bool networked
    {
        get
        {
            return reader.networked;
        }
    }
}
