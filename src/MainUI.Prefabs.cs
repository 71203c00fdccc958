/*
 * Builds the UI prefabs in code under one inactive holder and returns an array whose slots are
 * filled by ObjPrefabMenus value or by fixed number. It also registers three more objects in the
 * path-keyed Resources.providers table. BuildPrefabs drives everything: it creates the holder on
 * first use, then uses small factories for nodes, input fields, scroll views, dropdowns, buttons
 * and number boxes, plus larger builders for the lobby, the HUD damage panel and the mech lab
 * armor page. Child order matters throughout, because several spots reach children by index. Each
 * call builds a fresh set of objects under the same holder.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The UI prefabs, built in code in their plainest form: the children and components that the code looks up, in the
/// order it looks them up. They are kept under an inactive holder so that only their copies run.
/// </summary>
public partial class MainUI
{
    /// <summary>
    /// These values name array slots that BuildPrefabs fills by name. Value 2 is absent here; that
    /// slot, like every slot past 4, is filled by plain number.
    /// </summary>
    public enum ObjPrefabMenus { MULTIPLAYERMENU = 0, COMMONBG = 1, VERSION = 3, SWIPE = 4 }

    /// <summary>
    /// Created on the first BuildPrefabs call and reused by later calls, which add their new
    /// prefabs beside the earlier ones.
    /// </summary>
    static Transform prefabHolder;

    /// <summary>
    /// Every prefab node goes through here, so each carries a RectTransform. Passing false to
    /// SetParent keeps the new node's local position, rotation and scale at their defaults instead
    /// of adjusting them to preserve a world pose.
    /// </summary>
    static GameObject PrefabNode(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Makes a named child node and returns the component added to it, so callers can chain a
    /// setting straight onto the new component.
    /// </summary>
    static T PrefabAdd<T>(string name, Transform parent) where T : Component
    {
        return PrefabNode(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// The field's own Image is its target graphic, and its first child, named Text, is its text
    /// component. Anything a caller adds later comes after that child.
    /// </summary>
    static InputField PrefabInputField(string name, Transform parent)
    {
        InputField f = PrefabAdd<InputField>(name, parent);
        f.targetGraphic = f.gameObject.AddComponent<Image>();
        f.textComponent = PrefabAdd<Text>("Text", f.transform);
        return f;
    }

    /// <summary>
    /// Builds the prefabs and registers the ones loaded by resource path.
    /// </summary>
    public static GameObject[] BuildPrefabs()
    {
        // The holder is made inactive before anything is parented under it, so none of the prefabs
        // is active in the hierarchy while it sits there.
        if (prefabHolder == null)
        {
            prefabHolder = new GameObject("UIPrefabs").transform;
            prefabHolder.gameObject.SetActive(false);
        }
        // Slots that are not assigned below stay null.
        GameObject[] p = new GameObject[29];
        Transform h = prefabHolder;

        // Multiplayer setup: name, IP and port rows, each a label and its input field.
        GameObject mpMenu = PrefabNode("MultiplayerMenu", h);
        // The clear Image draws nothing visible, but with raycastTarget left at its default it
        // still catches pointer events over the menu.
        mpMenu.AddComponent<Image>().color = Color.clear;
        mpMenu.AddComponent<VerticalLayoutGroup>();
        // Rows are created in this order, so name, IP and port are children 0, 1 and 2 of the
        // menu. Each row holds its label first and then its input field, and the label text is
        // built from the row name, for example "Port:".
        foreach (string row in new[] { "Name", "IP", "Port" })
        {
            GameObject r = PrefabNode(row, mpMenu.transform);
            r.AddComponent<HorizontalLayoutGroup>();
            PrefabAdd<Text>("Label", r.transform).text = row + ":";
            PrefabInputField("InputField", r.transform);
        }
        p[(int)ObjPrefabMenus.MULTIPLAYERMENU] = mpMenu;

        RawImage commonBG = PrefabAdd<RawImage>("CommonBG", h);
        // Corner anchors with a zero size delta make the background stretch to fill its parent
        // exactly, whatever the parent's size.
        commonBG.rectTransform.anchorMin = Vector2.zero;
        commonBG.rectTransform.anchorMax = Vector2.one;
        commonBG.rectTransform.sizeDelta = Vector2.zero;
        // Not a raycast target, so clicks pass through to the controls beneath it.
        commonBG.raycastTarget = false;
        p[(int)ObjPrefabMenus.COMMONBG] = commonBG.gameObject;

        Text version = PrefabAdd<Text>("Version", h);
        version.text = "Version ";
        version.raycastTarget = false;
        p[(int)ObjPrefabMenus.VERSION] = version.gameObject;

        Image swipe = PrefabAdd<Image>("Swipe", h);
        // Stretched over the whole parent in the same way as CommonBG, and likewise ignored by
        // raycasts.
        swipe.rectTransform.anchorMin = Vector2.zero;
        swipe.rectTransform.anchorMax = Vector2.one;
        swipe.rectTransform.sizeDelta = Vector2.zero;
        swipe.raycastTarget = false;
        p[(int)ObjPrefabMenus.SWIPE] = swipe.gameObject;

        // Control axes readout with its keep-visible toggle.
        GameObject axes = PrefabNode("AxisDebugger", h);
        // Half-transparent black backing behind the readout and the toggle.
        axes.AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        axes.AddComponent<VerticalLayoutGroup>();
        // The component's readout and keepVisible fields are set directly to the children built
        // next.
        AxisDebugger axisDebugger = axes.AddComponent<AxisDebugger>();
        axisDebugger.readout = PrefabAdd<Text>("Readout", axes.transform);
        axisDebugger.keepVisible = PrefabAdd<Toggle>("Keep visible", axes.transform);
        // The toggle's own Image is its target graphic, and its label is a child added afterwards.
        axisDebugger.keepVisible.targetGraphic = axisDebugger.keepVisible.gameObject.AddComponent<Image>();
        PrefabAdd<Text>("Label", axisDebugger.keepVisible.transform).text = "Keep visible";
        p[2] = axes;

        // Mech lab: the info headers over the left and right panels (the left one names the variant in child 1).
        GameObject topLeft = PrefabNode("TopLeftInfo", h);
        PrefabAdd<Text>("Title", topLeft.transform).text = "Variant:";
        PrefabAdd<Text>("Variant", topLeft.transform);
        p[5] = topLeft;
        // The right header is an empty node with only a RectTransform.
        p[6] = PrefabNode("TopRightInfo", h);

        // Lance slots: one listing template whose copies show the lance's mechs.
        GameObject party = PrefabNode("PartySelection", h);
        // The horizontal layout arranges the listing, and any siblings added beside it, in a row.
        party.AddComponent<HorizontalLayoutGroup>();
        GameObject listing = PrefabNode("Listing", party.transform);
        listing.AddComponent<Image>();
        listing.AddComponent<ZImageReplacer>();
        p[7] = party;

        // A nav point on the lobby map: a label (child 0's child 0) and an icon (child 1).
        Image navPoint = PrefabAdd<Image>("NavPoint", h);
        PrefabAdd<Text>("Label", PrefabNode("LabelFrame", navPoint.transform).transform);
        PrefabAdd<Image>("Icon", navPoint.transform);
        p[9] = navPoint.gameObject;

        // Message box button with its label in child 0.
        Image boxButton = PrefabAdd<Image>("Button", h);
        // The Button uses the background Image for its transitions. The label is the only child
        // and is centered in the 128 by 32 box.
        boxButton.gameObject.AddComponent<Button>().targetGraphic = boxButton;
        (boxButton.transform as RectTransform).sizeDelta = new Vector2(128, 32);
        Text boxLabel = PrefabAdd<Text>("Text", boxButton.transform);
        boxLabel.alignment = TextAnchor.MiddleCenter;
        p[14] = boxButton.gameObject;

        // Mech lab item row: name, tech, quantity, tons and criticals texts, each with its layout size.
        Image itemRow = PrefabAdd<Image>("ItemRow", h);
        itemRow.gameObject.AddComponent<HorizontalLayoutGroup>();
        itemRow.gameObject.AddComponent<LayoutElement>();
        itemRow.gameObject.AddComponent<Button>().targetGraphic = itemRow;
        // Columns are added in this order, so Name is child 0. Each column gets a LayoutElement so
        // its size can be set per column.
        foreach (string col in new[] { "Name", "Tek", "Qty", "Ton", "Crt" })
            PrefabAdd<Text>(col, itemRow.transform).gameObject.AddComponent<LayoutElement>();
        // Only Name gets flexibleWidth 1, so it takes whatever width is left after the other four
        // columns.
        itemRow.transform.GetChild(0).GetComponent<LayoutElement>().flexibleWidth = 1;
        p[15] = itemRow.gameObject;

        // Reticle weapon-group pips, groups 1 to 6.
        Image pips = PrefabAdd<Image>("Pips", h);
        // The container is invisible and ignores raycasts; only its six children draw.
        pips.color = Color.clear;
        pips.raycastTarget = false;
        for (int i = 1; i <= 6; i++)
        {
            Image pip = PrefabAdd<Image>("Pip" + i, pips.transform);
            pip.raycastTarget = false;
            (pip.transform as RectTransform).sizeDelta = new Vector2(6, 6);
            // Each pip sits 24 units from the center, turned 60 degrees less than the one before,
            // starting at 90. Pip 1 at 90 degrees lands at (0, 24), pip 2 at 30 degrees near
            // (20.8, 12) and pip 4 at -90 degrees at (0, -24). The six therefore run clockwise
            // around a circle starting from the top.
            pip.transform.localPosition = Quaternion.Euler(0, 0, 90 - 60 * (i - 1)) * new Vector3(24, 0, 0);
        }
        p[16] = pips.gameObject;

        // Mech lab loadout panel: child 1 is the scroll view whose content holds the stats text and the description.
        GameObject loadout = PrefabNode("Loadout", h);
        PrefabAdd<Text>("Title", loadout.transform).text = "Loadout";
        ScrollRect loadoutScroll = PrefabAdd<ScrollRect>("Scroll View", loadout.transform);
        // The viewport is a child of the scroll view and the content is a child of the viewport.
        // That makes the scroll view child 1, after Title.
        loadoutScroll.viewport = PrefabNode("Viewport", loadoutScroll.transform).transform as RectTransform;
        loadoutScroll.content = PrefabNode("Content", loadoutScroll.viewport).transform as RectTransform;
        loadoutScroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
        PrefabAdd<Text>("Stats", loadoutScroll.content);
        // MultiLineNewline makes Enter insert a line break instead of ending the edit.
        PrefabInputField("Description", loadoutScroll.content).lineType = InputField.LineType.MultiLineNewline;
        p[19] = loadout;

        // Jump-jet bar and its fill.
        GameObject jj = PrefabNode("JJBar", h);
        // The color is copied from HUDcolor1 when the prefab is built, so later changes to
        // HUDcolor1 do not reach this background.
        jj.AddComponent<Image>().color = MainUI.HUDcolor1;
        (jj.transform as RectTransform).sizeDelta = new Vector2(16, 128);
        Image fill = PrefabAdd<Image>("Fill", jj.transform);
        // The fill pivots at its bottom center and sits at y = -64, which is the bottom edge of
        // the 128-high bar whose pivot is its center. A change to the fill's height then moves
        // only its top edge.
        fill.rectTransform.pivot = new Vector2(0.5f, 0);
        fill.rectTransform.sizeDelta = new Vector2(16, 128);
        fill.transform.localPosition = new Vector3(0, -64, 0);
        // JJBar is added last and given the fill's RectTransform.
        jj.AddComponent<JJBar>().fillBar = fill.rectTransform;
        p[22] = jj;

        p[8] = BuildMPScreen(h);

        // Target marker shown while the target is claimed by another.
        Image noCan = PrefabAdd<Image>("NoCan", h);
        noCan.raycastTarget = false;
        p[25] = noCan.gameObject;

        // Capture progress circle over an op point.
        Image circle = PrefabAdd<Image>("CaptureCircle", h);
        // Radial360 shows the image as a circular sector sized by fillAmount, from nothing at 0 to
        // the full circle at 1.
        circle.type = Image.Type.Filled;
        circle.fillMethod = Image.FillMethod.Radial360;
        circle.raycastTarget = false;
        p[26] = circle.gameObject;

        // Mech lab chassis list header: the name (child 0) and tonnage (child 2) sort labels.
        GameObject header = PrefabNode("ChassisHeader", h);
        header.AddComponent<HorizontalLayoutGroup>();
        PrefabAdd<Text>("Name", header.transform).text = "Name";
        // The spacer sits between the two labels as child 1 and takes all spare width, which
        // pushes Tons to the right end.
        PrefabNode("Spacer", header.transform).AddComponent<LayoutElement>().flexibleWidth = 1;
        PrefabAdd<Text>("Tons", header.transform).text = "Tons";
        // Child indices 0 and 2 are the Name and Tons texts, skipping the spacer.
        header.transform.GetChild(0).gameObject.AddComponent<Button>();
        header.transform.GetChild(2).gameObject.AddComponent<Button>();
        p[28] = header;

        // Each provider lambda captures the object built here, so every lookup of that path
        // returns this same instance.
        GameObject htal = BuildHTALPanel(h);
        Resources.providers["UIPrefabs/HTALPanelPrefab"] = () => htal;
        GameObject labHTAL = BuildMechlabHTAL(h);
        Resources.providers["UIPrefabs/Mechlab HTAL"] = () => labHTAL;
        // The skin is a bare instance with two empty custom styles, registered the same way as the
        // two panels.
        GUISkin skin = ScriptableObject.CreateInstance<GUISkin>();
        skin.customStyles = new[] { new GUIStyle(), new GUIStyle() };
        Resources.providers["UIPrefabs/2DSkin"] = () => skin;
        return p;
    }

    static ScrollRect PrefabScroll(string name, Transform parent)
    {
        ScrollRect s = PrefabAdd<ScrollRect>(name, parent);
        // The clear Image draws nothing but can still receive pointer events, as on the
        // multiplayer menu.
        s.gameObject.AddComponent<Image>().color = Color.clear;
        s.viewport = PrefabNode("Viewport", s.transform).transform as RectTransform;
        // Content lives under the viewport and stacks its children vertically. Callers put list
        // items into s.content.
        s.content = PrefabNode("Content", s.viewport).transform as RectTransform;
        s.content.gameObject.AddComponent<VerticalLayoutGroup>();
        return s;
    }

    static Dropdown PrefabDropdown(string name, Transform parent)
    {
        Dropdown d = PrefabAdd<Dropdown>(name, parent);
        // The dropdown's own Image is its target graphic, and its caption is the Label child.
        d.targetGraphic = d.gameObject.AddComponent<Image>();
        d.captionText = PrefabAdd<Text>("Label", d.transform);
        return d;
    }

    static Button PrefabButton(string name, Transform parent, string label)
    {
        // The Image is the root object and the Button's target graphic. The label is child 0,
        // named Text, matching the message box button prefab.
        Image img = PrefabAdd<Image>(name, parent);
        Button b = img.gameObject.AddComponent<Button>();
        b.targetGraphic = img;
        PrefabAdd<Text>("Text", img.transform).text = label;
        return b;
    }

    /// <summary>
    /// The multiplayer lobby with the panels, lists and controls that MPScreen is given in the editor.
    /// </summary>
    static GameObject BuildMPScreen(Transform h)
    {
        GameObject g = PrefabNode("MPScreen", h);
        // MPScreen is added first. Each of its fields is then pointed at a child built on t, so
        // the child order follows the assignments below.
        MPScreen m = g.AddComponent<MPScreen>();
        Transform t = g.transform;
        m.relations = PrefabAdd<Text>("Relations", t);
        m.launchButton = PrefabButton("Launch", t, "LAUNCH");
        m.backButton = PrefabButton("Back", t, "BACK");
        m.worlds = PrefabDropdown("Areas", t);
        m.yourMechsTitle = PrefabAdd<Text>("Your mechs", t);
        m.mpPlayerMechList = PrefabScroll("Mech list", t);
        m.mpMapArea = PrefabScroll("Map area", t);
        m.mapDetails = PrefabAdd<Text>("Map details", t);
        m.strDataClear = PrefabButton("Restore buildings", t, "RESTORE");
        // The restore button's click handler is a method of this same MPScreen.
        m.strDataClear.onClick.AddListener(m.StructureDataClear_Call);
        m.serverLogo = PrefabAdd<Image>("Server logo", t);

        m.mpChatContainer = PrefabScroll("Chat", t);
        // The chat log text lives inside the chat scroll's content, while the chat input sits
        // directly on the screen.
        m.chatLog = PrefabAdd<Text>("Chat log", m.mpChatContainer.content);
        m.chatInput = PrefabInputField("Chat input", t);

        m.mpPlayerListUI = PrefabScroll("Player list", t);
        m.mpPlayerListArea = PrefabAdd<Text>("Area", m.mpPlayerListUI.content);
        // The area text and the player row are made inactive inside the player list content, so
        // they stay hidden there. The player row holds a team Image followed by a name Text.
        m.mpPlayerListArea.gameObject.SetActive(false);
        m.mpPlayerListName = PrefabNode("Player", m.mpPlayerListUI.content);
        m.mpPlayerListName.AddComponent<HorizontalLayoutGroup>();
        PrefabAdd<Image>("Team", m.mpPlayerListName.transform);
        PrefabAdd<Text>("Name", m.mpPlayerListName.transform);
        m.mpPlayerListName.SetActive(false);

        ListedNavPointsLobbyUI navs = PrefabAdd<ListedNavPointsLobbyUI>("Nav points", t);
        navs.gameObject.AddComponent<VerticalLayoutGroup>();
        // The list and its entry template point at each other: lobbyUI links the list back to the
        // screen, and the template's listedUI links back to the list. The template itself stays
        // inactive inside the list.
        navs.lobbyUI = m;
        navs.listEntryTemplate = PrefabAdd<ListedNavPoint>("Nav point", navs.transform);
        navs.listEntryTemplate.listedUI = navs;
        navs.listEntryTemplate.label = PrefabAdd<Text>("Label", navs.listEntryTemplate.transform);
        navs.listEntryTemplate.icon = PrefabAdd<Image>("Icon", navs.listEntryTemplate.transform);
        navs.listEntryTemplate.gameObject.SetActive(false);
        m.listedNavsList = navs;

        m.year = PrefabAdd<Text>("Year", t);
        // Clicking the year calls ShowDateSlider. The date panel below is built inactive, with OK
        // and CANCEL buttons that call SubmitDate and CancelSubmitDate.
        m.year.gameObject.AddComponent<Button>().onClick.AddListener(m.ShowDateSlider);
        m.dateSliderScreen = PrefabAdd<Image>("Date", t);
        m.dateSlider = PrefabAdd<Slider>("Slider", m.dateSliderScreen.transform);
        // wholeNumbers makes the slider snap to integers, so with these limits it offers 51
        // values, from 3025 to 3075 inclusive.
        m.dateSlider.wholeNumbers = true;
        m.dateSlider.minValue = 3025;
        m.dateSlider.maxValue = 3075;
        m.dateHandleText = PrefabAdd<Text>("Handle", m.dateSlider.transform);
        PrefabButton("Submit", m.dateSliderScreen.transform, "OK").onClick.AddListener(m.SubmitDate);
        PrefabButton("Cancel", m.dateSliderScreen.transform, "CANCEL").onClick.AddListener(m.CancelSubmitDate);
        m.dateSliderScreen.gameObject.SetActive(false);

        PrefabButton("Scores", t, "SCORES").onClick.AddListener(m.ShowScoreboard);
        // The scoreboard parent holds the score panel and the close button, and starts inactive.
        // Its first row holds the column captions.
        m.scoreBoardParent = PrefabNode("Scoreboard", t);
        m.scoreBoard = PrefabAdd<Image>("Scores", m.scoreBoardParent.transform);
        m.scoreBoard.gameObject.AddComponent<VerticalLayoutGroup>();
        GameObject scoreRow = PrefabNode("Row", m.scoreBoard.transform);
        scoreRow.AddComponent<HorizontalLayoutGroup>();
        PrefabAdd<Text>("Name", scoreRow.transform).text = "Warrior";
        PrefabAdd<Text>("Frags", scoreRow.transform).text = "Frags";
        PrefabAdd<Text>("Defeats", scoreRow.transform).text = "Defeats";
        PrefabButton("Close", m.scoreBoardParent.transform, "CLOSE").onClick.AddListener(m.HideScoreboard);
        m.scoreBoardParent.SetActive(false);

        PrefabButton("Allegiance", t, "ALLEGIANCE").onClick.AddListener(m.ShowAllegiancePanel);
        m.allegiancePanel = PrefabNode("Allegiance panel", t);
        Transform a = m.allegiancePanel.transform;
        m.teams = PrefabDropdown("Teams", a);
        m.teamInfo = PrefabAdd<Text>("Team info", a);
        m.insignias = PrefabNode("Insignias", a).transform as RectTransform;
        // One insignia Image is made per entry in IFF.teams at the moment this runs, named by the
        // team's short name. An empty table leaves Insignias with no children.
        foreach (IFF team in IFF.teams.Values)
            PrefabAdd<Image>(team.shortName, m.insignias);
        m.enemiesList = PrefabScroll("Enemies", a);
        // The team entry is an inactive Text inside the enemies list; the allies list gets no
        // entry of its own.
        m.teamEntry = PrefabAdd<Text>("Team", m.enemiesList.content);
        m.teamEntry.gameObject.SetActive(false);
        m.alliesList = PrefabScroll("Allies", a);
        m.selectTeam = PrefabButton("Select", a, "OK");
        // The OK button closes the panel through HideAllegiancePanel.
        m.selectTeam.onClick.AddListener(m.HideAllegiancePanel);
        m.allegiancePanel.SetActive(false);
        return g;
    }

    /// <summary>
    /// The HUD damage panel: the animated view, the bars with one image (and material) per section, three texts.
    /// </summary>
    static GameObject BuildHTALPanel(Transform h)
    {
        GameObject g = PrefabNode("HTALPanel", h);
        // The panel is a 128 by 160 box with a background Image.
        g.AddComponent<Image>();
        (g.transform as RectTransform).sizeDelta = new Vector2(128, 160);
        HTALPanel panel = g.AddComponent<HTALPanel>();
        panel.animated = PrefabAdd<RawImage>("Animated", g.transform);
        panel.bars = PrefabNode("Bars", g.transform);
        Image[] parts = new Image[11];
        // names lines up index by index with parts and with the field assignments below, for
        // example index 4 is TorsoL_R and index 10 is LegR.
        string[] names = {
            "Head", "TorsoL", "TorsoC", "TorsoR", "TorsoL_R", "TorsoC_R", "TorsoR_R", "ArmL", "ArmR", "LegL", "LegR"
        };
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i] = PrefabAdd<Image>(names[i], panel.bars.transform);
            // Each section gets its own Material, so a property set on one section's material
            // leaves the other ten unchanged.
            parts[i].material = new Material(Shader.Find("UnMech3/UI/HTAL"));
        }
        panel.head = parts[0];
        panel.torsoL = parts[1];
        panel.torsoC = parts[2];
        panel.torsoR = parts[3];
        panel.torsoL_R = parts[4];
        panel.torsoC_R = parts[5];
        panel.torsoR_R = parts[6];
        panel.armL = parts[7];
        panel.armR = parts[8];
        panel.legL = parts[9];
        panel.legR = parts[10];
        // The three texts follow Bars as direct children of the panel.
        panel.extras1 = PrefabAdd<Text>("Extras1", g.transform);
        panel.extras2 = PrefabAdd<Text>("Extras2", g.transform);
        panel.extras3 = PrefabAdd<Text>("Extras3", g.transform);
        return g;
    }

    /// <summary>
    /// The mech lab armor page: the tonnage buttons and labels, and the part rows
    /// that its SetUp copies: a simple row (Slider, Location, Max) that serves the
    /// head, and a torso row (Front, Rear, Location, Max) that serves the left torso.
    /// </summary>
    static GameObject BuildMechlabHTAL(Transform h)
    {
        GameObject g = PrefabNode("Mechlab HTAL", h);
        MechlabArmorUI a = g.AddComponent<MechlabArmorUI>();
        // main is the page's own RectTransform. Armor, Points and Parts follow as its children, in
        // that order, in a vertical stack.
        a.main = g.transform as RectTransform;
        g.AddComponent<VerticalLayoutGroup>();
        a.largeLabel = PrefabNode("Armor", g.transform).transform as RectTransform;
        a.largeLabel.gameObject.AddComponent<HorizontalLayoutGroup>();
        // Decrease and Increase are Images with a Button added, placed on either side of the
        // tonnage text. Their clicks go to Button_RemArmorTons and Button_AddArmorTons.
        a.decreaseArmor = PrefabAdd<Image>("Decrease", a.largeLabel).gameObject.AddComponent<Button>();
        a.decreaseArmor.onClick.AddListener(a.Button_RemArmorTons);
        a.armorTonsLabel = PrefabAdd<Text>("Tons", a.largeLabel);
        a.increaseArmor = PrefabAdd<Image>("Increase", a.largeLabel).gameObject.AddComponent<Button>();
        a.increaseArmor.onClick.AddListener(a.Button_AddArmorTons);
        a.doubleLabel = PrefabNode("Points", g.transform).transform as RectTransform;
        a.doubleLabel.gameObject.AddComponent<HorizontalLayoutGroup>();
        a.armorPointsLabel = PrefabAdd<Text>("Total", a.doubleLabel);
        a.unassignedPoints = PrefabAdd<Text>("Unassigned", a.doubleLabel);
        a.partLabels = PrefabNode("Parts", g.transform).transform as RectTransform;
        a.partLabels.gameObject.AddComponent<VerticalLayoutGroup>();

        // The simple row's children run Location, Slider, Max, and only the head field is set from
        // this row.
        a.partSimple = PrefabNode("Part", a.partLabels).transform as RectTransform;
        a.partSimple.gameObject.AddComponent<HorizontalLayoutGroup>();
        PrefabAdd<Text>("Location", a.partSimple).text = "Head";
        a.head = PrefabNumericSlider("Slider", a.partSimple);
        PrefabAdd<Text>("Max", a.partSimple);

        // The torso row adds a rear slider between Front and Max, and its two sliders go to
        // torsoLeft and torsoLeftB.
        a.partTorso = PrefabNode("Torso", a.partLabels).transform as RectTransform;
        a.partTorso.gameObject.AddComponent<HorizontalLayoutGroup>();
        PrefabAdd<Text>("Location", a.partTorso).text = "Left Torso";
        a.torsoLeft = PrefabNumericSlider("Front", a.partTorso);
        a.torsoLeftB = PrefabNumericSlider("Rear", a.partTorso);
        PrefabAdd<Text>("Max", a.partTorso);
        return g;
    }

    /// <summary>
    /// A number box with its value field.
    /// </summary>
    static NumericSlider PrefabNumericSlider(string name, Transform parent)
    {
        // The value field is an InputField child named Value, which carries its own Text child
        // from PrefabInputField.
        NumericSlider s = PrefabAdd<NumericSlider>(name, parent);
        s.valueLabel = PrefabInputField("Value", s.transform);
        return s;
    }
}
