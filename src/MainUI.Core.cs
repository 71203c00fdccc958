/*
 * MainUI's shared building blocks: static handles to the UI object and its audio source, sound and
 * sprite lookups, and factories for the standard controls. The canvas size reads the MainUI's own
 * rect once one exists, else the screen's pixel size. The sound properties call
 * Mech.QuickSoundLoad on each read, and the sprite properties ask cachedSprites by name on each
 * read. The factories build each control from the CreateImageRect, CreateEmptyRect and
 * CreateTextRect helpers, size it with SetRectSize and hand it back for the caller to place.
 * NewOptionsMenu puts the smaller factories together into a whole screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MainUI's core: the fields that Start fills and the editor sets, the UI sounds and sprites, and the
/// factories for the standard controls (button, dropdown, slider, toggles, input field, scroll view, options menu).
/// </summary>
public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// uiWidth and uiHeight read this object's RectTransform. While it is null they fall back to
    /// screen pixels.
    /// </summary>
    public static MainUI mainUI;
    /// <summary>
    /// Awake assigns it to an AudioSource added to this object. Because it is static, the last
    /// MainUI to wake holds the source that every caller uses.
    /// </summary>
    public static AudioSource UIaudio;
    static Texture2D _bogus;

    /// <summary>
    /// The canvas size in UI units.
    /// </summary>
    public static float uiWidth { get { return mainUI != null ? (mainUI.transform as RectTransform).rect.width : Screen.width; } }
    /// <summary>
    /// Before mainUI exists these return Screen.width and Screen.height in pixels; after that they
    /// return the canvas rect in UI units. The two differ whenever the canvas scales, so a layout
    /// computed before and after mainUI is set can disagree.
    /// </summary>
    public static float uiHeight { get { return mainUI != null ? (mainUI.transform as RectTransform).rect.height : Screen.height; } }

    /// <summary>
    /// Each read loads by sound name and set folder. Button sounds come from SETS/common and mech
    /// lab sounds from SETS/MECHLAB. The requested name can differ from the property name:
    /// mechlab_rolloverTick asks for "mechlab_rollovertick".
    /// </summary>
    public static ZSound ui_sfx_button2 { get { return Mech.QuickSoundLoad("ui_sfx_button2", "SETS/common"); } }
    public static ZSound ui_sfx_button6 { get { return Mech.QuickSoundLoad("ui_sfx_button6", "SETS/common"); } }
    public static ZSound mechlab_move { get { return Mech.QuickSoundLoad("mechlab_move", "SETS/MECHLAB"); } }
    public static ZSound mechlab_error { get { return Mech.QuickSoundLoad("mechlab_error", "SETS/MECHLAB"); } }
    public static ZSound mechlab_select { get { return Mech.QuickSoundLoad("mechlab_select", "SETS/MECHLAB"); } }
    public static ZSound mechlab_rollover { get { return Mech.QuickSoundLoad("mechlab_rollover", "SETS/MECHLAB"); } }
    public static ZSound mechlab_rolloverTick { get { return Mech.QuickSoundLoad("mechlab_rollovertick", "SETS/MECHLAB"); } }
    public static ZSound mechlab_ballistic { get { return Mech.QuickSoundLoad("mechlab_ballistic", "SETS/MECHLAB"); } }
    public static ZSound mechlab_energy { get { return Mech.QuickSoundLoad("mechlab_energy", "SETS/MECHLAB"); } }

    // Set in the editor (by Main.CreateUI here).
    public GameObject[] prefabs;
    /// <summary>
    /// Holds one RawImage per team, named by the team's shortName in IFF.teams order, then a final
    /// one named "Loading". The object starts inactive.
    /// </summary>
    public RectTransform loadingLogos;
    /// <summary>
    /// A black full Image that starts inactive.
    /// </summary>
    public RectTransform satMapScreen;
    /// <summary>
    /// The CanvasScaler on the same canvas object that carries this MainUI.
    /// </summary>
    public CanvasScaler scalerComponent;

    // Built by Start.
    public Image HUD;
    public Image rGUI;
    public RectTransform page_Main;
    public RectTransform page_MultiplayerSetup;
    public Image mpBGBanner;
    public Image joinNetworkButtons;
    public Image cursorUI;
    public Image iaOccluder;
    public Image loadingBar1;
    public Image loadingBar1Parent;
    public Image swipe;
    public Image consoleScreen;
    public InputField consoleLog;
    public InputField consoleInput;
    public RawImage commonBG;
    public RawImage bannerBG;
    public Material swipeMat;
    public Material defaultMaterial;
    public GUISkin default2DSkin;
    public Canvas gameCanvas;
    public HDock HUDdock;

    public Dictionary<string, ZTexture> rimageTextures;
    public Dictionary<string, ZTexture> rimageTexturesPM;
    public CachedSprites cachedSprites = new CachedSprites();
    Dictionary<string, ZFont> _fonts;
    public ZFont stdGreenFont, stdGrayFont, stdYellowFont, stdRedFont;
    ZSound takeOff;

    Stage _stage = Stage.Splash;
    float timer;
    public bool console;
    float consoleTransition;
    Coroutine consoleUp_rutine, consoleDown_rutine, areaListRefresh_rutine;
    int mat_swipeOpen, mat_swipeClose, mat_swipeLetterOpen, mat_swipeColor;
    Vector2 GUIscrollPos;

    public MechLab mechLab;
    public OptionsMenu optionsMenu;
    public MessageBox mBox;
    public WeaponRackUI weaponsRack;
    public EquipmentRackUI equipmentRack;
    public RadarUI radarUI;
    public CompassUI compassUI;
    public Reticle reticle;
    public HTALPanel htalPlayer;
    public HTALPanel htalOther;
    CapturePanel _capturePanel;
    public CapturePanel capturePanel
    {
        get
        {
            // Created on first read, and again whenever the stored reference reads as null.
            if (_capturePanel == null)
                _capturePanel = CapturePanel.Create();
            return _capturePanel;
        }
    }
    public HighlightScreenUI highLightScreen;

    Sprite _sprite_MainUIButton, _main_line1, _hud_compass, _hud_compassMask;
    Material _radarMat, _radarMaskMat, _targetingTriangleMat;
    ReticleZoom _retZoom;
    TargetingTriangle _targeting;
    HeatBar _heatBar;

    /// <summary>
    /// Every sprite property is a name lookup in cachedSprites made on each read.
    /// </summary>
    public Sprite sprite_UI_cursorOrange { get { return cachedSprites.GetByName("ui_cursor_orange"); } }
    public Sprite sprite_progressFilled { get { return cachedSprites.GetByName("ui_progress_filled"); } }
    public Sprite sprite_progressUnfilled { get { return cachedSprites.GetByName("ui_progress_unfilled"); } }
    /// <summary>
    /// The four-component Vector4 goes to GetByName only for the sprites that the factories below
    /// draw as Image.Type.Sliced, such as this one in DropDownCopy and NewInputField. The popup box
    /// gets 16 on each side instead of 4.
    /// </summary>
    public Sprite sprite_dropDownGraphic1 { get { return cachedSprites.GetByName("ui_dropdown1", new Vector4(4, 4, 4, 4)); } }
    public Sprite sprite_dropDownGraphic2 { get { return cachedSprites.GetByName("ui_dropdown2", new Vector4(4, 4, 4, 4)); } }
    public Sprite sprite_popupBox { get { return cachedSprites.GetByName("ui_popup_box", new Vector4(16, 16, 16, 16)); } }
    public Sprite sprite_checked { get { return cachedSprites.GetByName("ui_checked"); } }
    public Sprite sprite_unchecked { get { return cachedSprites.GetByName("ui_unchecked"); } }
    public Sprite sprite_HUD_reticleBlue { get { return cachedSprites.GetByName("hud_reticle_blue"); } }
    public Sprite sprite_HUD_reticleGreen { get { return cachedSprites.GetByName("hud_reticle_green"); } }
    public Sprite sprite_HUD_reticleYellow { get { return cachedSprites.GetByName("hud_reticle_yellow"); } }
    public Sprite sprite_HUD_reticleRed { get { return cachedSprites.GetByName("hud_reticle_red"); } }
    public Sprite sprite_HUD_enArrowUp { get { return cachedSprites.GetByName("hud_en_arrow_up"); } }
    public Sprite sprite_HUD_enArrowLeft { get { return cachedSprites.GetByName("hud_en_arrow_left"); } }
    public Sprite sprite_HUD_enArrowRight { get { return cachedSprites.GetByName("hud_en_arrow_right"); } }
    public Sprite sprite_HUD_allyArrowLeft { get { return cachedSprites.GetByName("hud_ally_arrow_left"); } }
    public Sprite sprite_HUD_allyArrowRight { get { return cachedSprites.GetByName("hud_ally_arrow_right"); } }
    public Sprite sprite_HUD_waypointCenter { get { return cachedSprites.GetByName("hud_waypoint_center"); } }
    public Sprite sprite_hud_mech_ally_sm { get { return cachedSprites.GetByName("hud_mech_ally_sm"); } }
    public Sprite sprite_hud_mech_enemy_sm { get { return cachedSprites.GetByName("hud_mech_enemy_sm"); } }
    public Sprite sprite_hud_mech_other_sm { get { return cachedSprites.GetByName("hud_mech_other_sm"); } }
    public Sprite sprite_hud_veh_ally_sm { get { return cachedSprites.GetByName("hud_veh_ally_sm"); } }
    public Sprite sprite_hud_veh_enemy_sm { get { return cachedSprites.GetByName("hud_veh_enemy_sm"); } }
    public Sprite sprite_hud_veh_other_sm { get { return cachedSprites.GetByName("hud_veh_other_sm"); } }
    public Sprite sprite_hud_target_ally_sm { get { return cachedSprites.GetByName("hud_target_ally_sm"); } }
    public Sprite sprite_hud_target_enemy_sm { get { return cachedSprites.GetByName("hud_target_enemy_sm"); } }
    public Sprite sprite_hud_target_other_sm { get { return cachedSprites.GetByName("hud_target_other_sm"); } }
    public Sprite sprite_Mechlab_glow { get { return cachedSprites.GetByName("lab_glow"); } }
    public Sprite sprite_Mechlab_Groups_green { get { return cachedSprites.GetByName("lab_groups_green"); } }
    public Sprite sprite_Mechlab_Groups_red { get { return cachedSprites.GetByName("lab_groups_red"); } }
    public Sprite sprite_Mechlab_overview_green { get { return cachedSprites.GetByName("lab_overview_green"); } }
    public Sprite sprite_Mechlab_overview_red { get { return cachedSprites.GetByName("lab_overview_red"); } }
    public Sprite sprite_Mechlab_mainEdit_green { get { return cachedSprites.GetByName("lab_mainedit_green"); } }
    public Sprite sprite_Mechlab_mainEdit_red { get { return cachedSprites.GetByName("lab_mainedit_red"); } }
    public Sprite sprite_Mechlab_AcceptGreen { get { return cachedSprites.GetByName("lab_accept_green"); } }
    public Sprite sprite_Mechlab_AcceptRed { get { return cachedSprites.GetByName("lab_accept_red"); } }
    public Sprite sprite_lab_togglel_green { get { return cachedSprites.GetByName("lab_togglel_green"); } }
    public Sprite sprite_lab_toggler_green { get { return cachedSprites.GetByName("lab_toggler_green"); } }
    public Sprite lab_arrow_left { get { return cachedSprites.GetByName("lab_arrow_left"); } }
    public Sprite lab_arrow_right { get { return cachedSprites.GetByName("lab_arrow_right"); } }

    void Awake()
    {
        // This sets the static UIaudio shared by all callers.
        UIaudio = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Builds a sliced Image with a Button that targets it, so the button's colour tint falls on
    /// that image. It sets no size or label; callers add both, as NewOptionsMenu does.
    /// </summary>
    public Button UIButtonCopy()
    {
        Image img = CreateImageRect();
        img.gameObject.name = "Button";
        img.sprite = sprite_MainUIButton;
        img.type = Image.Type.Sliced;
        Button b = img.gameObject.AddComponent<Button>();
        b.targetGraphic = img;
        return b;
    }

    /// <summary>
    /// The caption is a main_green Text placed under the 224 by 32 background. Both the caption and
    /// the option list are left empty for the caller to fill.
    /// </summary>
    public Dropdown DropDownCopy()
    {
        Image img = CreateImageRect();
        img.sprite = sprite_dropDownGraphic1;
        img.type = Image.Type.Sliced;
        SetRectSize(img.rectTransform, 224, 32);
        Dropdown dd = img.gameObject.AddComponent<Dropdown>();
        dd.targetGraphic = img;
        dd.captionText = CreateTextRect(ZFont.GetByName(fonts, "main_green"), img.rectTransform);
        dd.captionText.text = "";
        dd.ClearOptions();
        return dd;
    }

    /// <summary>
    /// The track is black at half alpha, 128 by 18. The 12 by 18 handle is its child and serves as
    /// both handleRect and targetGraphic, so only the handle tints on hover and press.
    /// </summary>
    public Slider SliderCopy()
    {
        Image img = CreateImageRect();
        img.color = new Color(0, 0, 0, 0.5f);
        SetRectSize(img.rectTransform, 128, 18);
        Slider s = img.gameObject.AddComponent<Slider>();
        Image handle = CreateImageRect(img.rectTransform);
        handle.sprite = sprite_dropDownGraphic1;
        SetRectSize(handle.rectTransform, 12, 18);
        s.handleRect = handle.rectTransform;
        s.targetGraphic = handle;
        return s;
    }

    /// <summary>
    /// The checked image is a child laid over the unchecked box at the same 16 by 16 size. The
    /// Toggle shows or hides it with isOn, which starts false.
    /// </summary>
    public Toggle CreateToggle()
    {
        Image box = CreateImageRect();
        box.sprite = sprite_unchecked;
        SetRectSize(box.rectTransform, 16, 16);
        Toggle t = box.gameObject.AddComponent<Toggle>();
        t.targetGraphic = box;
        Image check = CreateImageRect(box.rectTransform);
        check.sprite = sprite_checked;
        SetRectSize(check.rectTransform, 16, 16);
        t.graphic = check;
        t.isOn = false;
        return t;
    }

    /// <summary>
    /// A toggle for a weapon group number: a green box that the number's text sits on.
    /// </summary>
    public Toggle CreateWeapGroupToggle()
    {
        // Lerp from green (0,1,0,1) toward black (0,0,0,1) at 0.75 gives green 1 - 0.75 = 0.25.
        // The result is a dark green (0,0.25,0,1) when off, with the full green child covering it
        // when on.
        Image box = CreateImageRect();
        box.color = Color.Lerp(Color.green, Color.black, 0.75f);
        SetRectSize(box.rectTransform, 16, 16);
        Toggle t = box.gameObject.AddComponent<Toggle>();
        t.targetGraphic = box;
        Image check = CreateImageRect(box.rectTransform);
        check.color = Color.green;
        SetRectSize(check.rectTransform, 16, 16);
        t.graphic = check;
        t.isOn = false;
        return t;
    }

    /// <summary>
    /// CreateInputField builds the field with the main_green font. The sliced background Image is
    /// added to the same object and made the targetGraphic, so the field tints on focus. At 224 by
    /// 32 it matches DropDownCopy.
    /// </summary>
    public InputField NewInputField()
    {
        InputField f = CreateInputField(ZFont.GetByName(fonts, "main_green"));
        Image bg = f.gameObject.AddComponent<Image>();
        bg.sprite = sprite_dropDownGraphic1;
        bg.type = Image.Type.Sliced;
        f.targetGraphic = bg;
        SetRectSize(f.transform as RectTransform, 224, 32);
        return f;
    }

    /// <summary>
    /// A vertical scroll view: an Image root, a masked viewport holding the content, and a vertical scrollbar.
    /// </summary>
    public ScrollRect NewScrollRect()
    {
        Image root = CreateImageRect();
        root.sprite = mLabContainer2;
        root.type = Image.Type.Sliced;
        ScrollRect sr = root.gameObject.AddComponent<ScrollRect>();
        sr.horizontal = false;
        Image viewport = CreateImageRect(root.rectTransform);
        viewport.gameObject.name = "Viewport";
        // With showMaskGraphic false the viewport image is not drawn, but it still clips the
        // content to the viewport's rect.
        viewport.gameObject.AddComponent<Mask>().showMaskGraphic = false;
        viewport.rectTransform.anchorMin = Vector2.zero;
        viewport.rectTransform.anchorMax = Vector2.one;
        // Stretched anchors with a width delta of -16 make the viewport 16 units narrower than the
        // root. That leaves the strip on the right where the 16-wide scrollbar below is anchored.
        viewport.rectTransform.sizeDelta = new Vector2(-16, 0);
        viewport.rectTransform.pivot = new Vector2(0, 1);
        sr.viewport = viewport.rectTransform;
        sr.content = CreateEmptyRect(viewport.rectTransform);
        sr.content.gameObject.name = "Content";
        // The content is pinned to the top and stretched across, with zero height. It starts at
        // the top and grows downward once something gives it a height.
        sr.content.anchorMin = new Vector2(0, 1);
        sr.content.anchorMax = Vector2.one;
        sr.content.pivot = new Vector2(0, 1);
        sr.content.sizeDelta = Vector2.zero;
        sr.content.anchoredPosition = Vector2.zero;
        Image bar = CreateImageRect(root.rectTransform);
        bar.gameObject.name = "Scrollbar Vertical";
        bar.rectTransform.anchorMin = new Vector2(1, 0);
        bar.rectTransform.anchorMax = Vector2.one;
        bar.rectTransform.pivot = new Vector2(1, 1);
        bar.rectTransform.sizeDelta = new Vector2(16, 0);
        Scrollbar sb = bar.gameObject.AddComponent<Scrollbar>();
        // BottomToTop makes scrollbar value 1 mean the top, the same sense as the ScrollRect's
        // vertical position.
        sb.direction = Scrollbar.Direction.BottomToTop;
        sb.targetGraphic = bar;
        sr.verticalScrollbar = sb;
        // The root is sized last. The viewport and scrollbar are anchored to it, so they follow
        // the 512 by 256 size.
        SetRectSize(root.rectTransform, 512, 256);
        return sr;
    }

    /// <summary>
    /// The options screen: four tab buttons over four section panels, the add-on data row and the leave button.
    /// </summary>
    public OptionsMenu NewOptionsMenu()
    {
        ZFont font = ZFont.GetByName(fonts, "main_darkgreen");
        RectTransform root = CreateEmptyRect();
        root.gameObject.name = "Options";
        OptionsMenu menu = root.gameObject.AddComponent<OptionsMenu>();
        // A row across the top, 48 units tall, that lays out the four tab buttons.
        RectTransform tabs = AutoHTab(root);
        tabs.gameObject.name = "Tabs";
        tabs.pivot = new Vector2(0.5f, 1);
        tabs.anchorMin = new Vector2(0, 1);
        tabs.anchorMax = Vector2.one;
        tabs.sizeDelta = new Vector2(0, 48);
        tabs.anchoredPosition = Vector2.zero;
        // All four tab buttons get this one default colour block.
        menu.tabColors = ColorBlock.defaultColorBlock;
        RectTransform[] sections = new RectTransform[4];
        Button[] buttons = new Button[4];
        string[] names = { "Graphics", "Audio", "Controls", "System" };
        for (int i = 0; i < 4; i++)
        {
            buttons[i] = UIButtonCopy();
            buttons[i].gameObject.name = names[i];
            buttons[i].transform.SetParent(tabs, false);
            buttons[i].colors = menu.tabColors;
            SetRectSize(buttons[i].transform as RectTransform, 160, 40);
            Text label = CreateTextRect(font, buttons[i].transform);
            label.text = names[i].ToUpperInvariant();
            label.alignment = TextAnchor.MiddleCenter;
            // The label ignores raycasts so clicks pass through to the button under it.
            label.raycastTarget = false;
            sections[i] = CreateEmptyRect(root);
            sections[i].gameObject.name = "Section " + names[i];
            sections[i].anchorMin = Vector2.zero;
            sections[i].anchorMax = Vector2.one;
            // With stretched anchors, a -48 height delta and a 24 downward shift, each panel is 48
            // units shorter than the root. With a centred pivot its top sits just under the
            // 48-unit tab bar and its bottom on the root's bottom.
            sections[i].sizeDelta = new Vector2(0, -48);
            sections[i].anchoredPosition = new Vector2(0, -24);
            VerticalList_ControlSizeExpand(sections[i].gameObject, false, false, false, false);
            // Only the Graphics panel starts visible.
            sections[i].gameObject.SetActive(i == 0);
        }
        menu.tabButton_Graphics = buttons[0];
        menu.tabButton_Audio = buttons[1];
        menu.tabButton_Controls = buttons[2];
        menu.tabButton_System = buttons[3];
        menu.section_Graphics = sections[0];
        menu.section_Audio = sections[1];
        menu.section_Controls = sections[2];
        menu.section_System = sections[3];
        menu.tabButton_Graphics.transition = Selectable.Transition.None;
        // Graphics, the panel left active above, starts with a black tab and no colour
        // transitions, unlike the other three tabs.
        menu.tabButton_Graphics.image.color = Color.black;
        // The scroll view that the Controls section fills stretches over the whole panel.
        VerticalList_ControlSizeExpand(sections[2].gameObject, true, true, true, true);

        // A 640 by 64 row holding a label, the field stored in menu.pmLocation and a 32 by 32
        // Browse button that calls menu.SelectPMFolder.
        RectTransform pmRow = AutoHTab(menu.section_System);
        SetRectSize(pmRow, 640, 64);
        Text pmLabel = CreateTextRect(font, pmRow);
        pmLabel.text = "Pirate's Moon folder: ";
        menu.pmLocation = NewInputField();
        menu.pmLocation.transform.SetParent(pmRow, false);
        Button browse = UIButtonCopy();
        browse.gameObject.name = "Browse";
        browse.transform.SetParent(pmRow, false);
        SetRectSize(browse.transform as RectTransform, 32, 32);
        browse.onClick.AddListener(menu.SelectPMFolder);
        // A second row pairing a label with the toggle stored in menu.usePM.
        RectTransform useRow = AutoHTab(menu.section_System);
        SetRectSize(useRow, 640, 64);
        Text useLabel = CreateTextRect(font, useRow);
        useLabel.text = "Use Pirate's Moon data ";
        menu.usePM = CreateToggle();
        menu.usePM.transform.SetParent(useRow, false);
        Text metadata = CreateTextRect(font, menu.section_System);
        metadata.gameObject.name = "Open data folder";
        metadata.text = "Open data folder";
        // The Button here has no targetGraphic. It still takes clicks, because a Text is a raycast
        // target by default.
        metadata.gameObject.AddComponent<Button>().onClick.AddListener(menu.OpenMetadata);

        Button back = UIButtonCopy();
        back.gameObject.name = "Back";
        back.transform.SetParent(root, false);
        SetRectSize(back.transform as RectTransform, 82, 82);
        // The button sits 64 units above the bottom edge of a menu centred on the canvas. For
        // example, a height of 720 gives y = -360 + 64 = -296. uiHeight is read once, at build
        // time.
        back.transform.localPosition = new Vector3(0, -uiHeight / 2 + 64, 0);
        Text backLabel = CreateTextRect(ZFont.GetByName(fonts, "main_red"), back.transform);
        backLabel.text = "B A C K";
        // Leaving the screen is left to menu.ReturnFromOptions.
        back.onClick.AddListener(menu.ReturnFromOptions);
        return menu;
    }
}
