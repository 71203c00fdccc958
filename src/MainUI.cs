/*
 * Supplies the main UI's shared assets and state and builds a few of its screens. Sprites,
 * materials, a fallback texture and HUD helpers are created on first access and cached in backing
 * fields, and the stage property runs the side effects of each screen change. Entering the options
 * stage records where to go back to in stage_returnFromOptions, and ReturnFromOptions later saves
 * bindings and settings and switches to that stage. The mission dropdown is filled from files in
 * the game folder, and the custom area window writes its fields into a CustomAreaData through edit
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using RectTransform = UnityEngine.RectTransform;
using AspectRatioFitter = UnityEngine.UI.AspectRatioFitter;
using ContentSizeFitter = UnityEngine.UI.ContentSizeFitter;
using Button = UnityEngine.UI.Button;
using Dropdown = UnityEngine.UI.Dropdown;
using Image = UnityEngine.UI.Image;
using InputField = UnityEngine.UI.InputField;
using LayoutElement = UnityEngine.UI.LayoutElement;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

public partial class MainUI : MonoBehaviour {
    public Sprite sprite_MainUIButton
    {
        get
        {
            // The sprite is built once and then reused; the texture comes from the PM set when
            // reader.usePMData is on, otherwise from the normal set.
            if (_sprite_MainUIButton == null)
            {
                Texture2D rImage = null;
                if (!reader.usePMData)
                    rImage = ZTexture.GetTexture(rimageTextures, "circlebtn_small");
                else
                    rImage = ZTexture.GetTexture(rimageTexturesPM, "circlebtn_small");
                // Clamping both axes keeps sampling at the texture edges from wrapping around to
                // the opposite side.
                rImage.wrapModeU = TextureWrapMode.Clamp;
                rImage.wrapModeV = TextureWrapMode.Clamp;
                // A 3 pixel border on every side lets an Image drawn as sliced keep the corners
                // fixed while the middle stretches.
                Vector4 border = new Vector4(3, 3, 3, 3);
                // Uses the whole texture with a centred pivot, 100 pixels per unit and a full-rect
                // mesh, so the border above is honoured.
                _sprite_MainUIButton = Sprite.Create(rImage, new Rect(0f, 0f, (float)rImage.width, (float)rImage.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect, border);
            }
            return _sprite_MainUIButton;
        }
    }
    public Sprite main_line1
    {
        get
        {
            if (_main_line1 == null)
            {
                Texture2D rImage = null;
                rImage = ZTexture.GetTexture(rimageTextures, "main_line1");
                _main_line1 = Sprite.Create(rImage, new Rect(0f, 0f, (float)rImage.width, (float)rImage.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            }
            return _main_line1;
        }
    }
    public Sprite hud_compass
    {
        get
        {
            if (_hud_compass == null)
            {
                Texture2D rImage = null;
                rImage = ZTexture.GetTexture(rimageTextures, "hud_compass");
                _hud_compass = Sprite.Create(rImage, new Rect(0f, 0f, (float)rImage.width, (float)rImage.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            }
            return _hud_compass;
        }
    }
    public Sprite hud_compassMask
    {
        get
        {
            if (_hud_compassMask == null)
            {
                Texture2D rImage = null;
                rImage = ZTexture.GetTexture(rimageTextures, "hud_compass_frame");
                _hud_compassMask = Sprite.Create(rImage, new Rect(0f, 0f, (float)rImage.width, (float)rImage.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.FullRect);
            }
            return _hud_compassMask;
        }
    }

    public Sprite mLabContainer1
    {
        get
        {
            // All four container sprites use the same texture and differ only in border, given as
            // left, bottom, right, top: 22, 10, 7 sideways only, and none.
            return cachedSprites.GetByName("lab_text_glow", new Vector4(22, 22, 22, 22));
        }
    }
    public Sprite mLabContainer2
    {
        get
        {
            return cachedSprites.GetByName("lab_text_glow", new Vector4(10, 10, 10, 10));
        }
    }
    public Sprite mLabContainer3
    {
        get
        {
            // With zero top and bottom borders, this variant stretches its whole height and keeps
            // only 7 pixel side caps.
            return cachedSprites.GetByName("lab_text_glow", new Vector4(7, 0, 7, 0));
        }
    }
    public Sprite mLabContainer4
    {
        get
        {
            return cachedSprites.GetByName("lab_text_glow", new Vector4(0, 0, 0, 0));
        }
    }

    public Material radarMat
    {
        get
        {
            if (_radarMat == null)
            {
                // The material is created once from the named shader and shared by every caller.
                _radarMat = new Material(Shader.Find("UnMech3/UI/RadarShader"));
            }
            return _radarMat;
        }
    }

    public Material radarMaskMat
    {
        get
        {
            if (_radarMaskMat == null)
            {
                _radarMaskMat = new Material(Shader.Find("UnMech3/UI/RadarMaskShader"));
            }
            return _radarMaskMat;
        }
    }

    public Material targetingTriangleMat
    {
        get
        {
            if (_targetingTriangleMat == null)
            {
                _targetingTriangleMat = new Material(Shader.Find("UnMech3/UI/TargetingShader"));
            }
            return _targetingTriangleMat;
        }
    }

    public static Texture2D bogus
    {
        get
        {
            if (_bogus == null)
            {
                // If the load yields null, the field stays null and the next access tries again.
                _bogus = Resources.Load("Bogus") as Texture2D;
            }
            return _bogus;
        }
    }

    public Stage stage
    {
        get
        {
            return _stage;
        }
        set
        {
            // Side effects and the timer reset run only on a real change, and setting the same
            // stage again does nothing more.
            if (_stage != value)
            {
                switch (value)
                {
                    // Options opened from Pause returns to the game, and from anywhere else
                    // returns to the main menu path. ReturnFromOptions reads this value.
                    case Stage.Options_Goto:
                        if (_stage == Stage.Pause)
                            stage_returnFromOptions = Stage.InGame;
                        else
                            stage_returnFromOptions = Stage.Options_BackToMain;
                        break;
                    case Stage.PrepareLaunch:
                        swipeMat.SetColor(mat_swipeColor, Color.black);
                        // The take-off sound is loaded on first launch and reused afterwards.
                        if (takeOff == null)
                            takeOff = Mech.QuickSoundLoad("snd_m7takeoff", "SETS/c4");
                        StartCoroutine(Sound_HelmetStrap());
                        UIaudio.PlayOneShot(takeOff.clip, reader.soundVolume);
                        break;
                    case Stage.InGame:
                        // The menu backdrops are hidden in game and shown again on the main and
                        // lobby screens.
                        commonBG.color = Color.clear;
                        bannerBG.color = Color.clear;
                        break;
                    case Stage.Main_GoTo:
                    case Stage.MultiplayerLobby_Goto:
                        commonBG.color = Color.white;
                        bannerBG.color = Color.white;
                        break;
                    case Stage.MultiplayerSetup_Goto:
                        break;
                    default:
                        break;

                }
                // Each transition restarts the stage timer from zero.
                timer = 0;
            }
            _stage = value;
        }
    }

    public Main reader
    {
        get
        {
            // Forwards to the static Main.reader, so every MainUI sees the same instance.
            return Main.reader;
        }
    }

    public Dictionary<string, ZFont> fonts
    {
        get
        {
            if (_fonts == null)
                _fonts = new Dictionary<string, ZFont>();
            return _fonts;
        }
    }

    public ReticleZoom retZoom
    {
        get
        {
            if (_retZoom == null)
            {
                GameObject zoomObject = new GameObject("Zoom camera");
                _retZoom = zoomObject.AddComponent<ReticleZoom>();
            }
            return _retZoom;
        }
    }

    public TargetingTriangle targeting
    {
        get
        {
            // Stays null until a player mech exists and is retried on each access. Setting it to
            // null makes the next read build a new one for the current mech.
            if (_targeting == null && Main.reader.playerMech != null)
                _targeting = new TargetingTriangle(Main.reader.playerMech);
            return _targeting;
        }
        set
        {
            _targeting = value;
        }
    }

    public HeatBar heatBar
    {
        get
        {
            // Follows the same rule as targeting: it is built lazily for the current player mech
            // and can be replaced through the setter.
            if (_heatBar == null && Main.reader.playerMech != null)
                _heatBar = new HeatBar(Main.reader.playerMech);
            return _heatBar;
        }
        set
        {
            _heatBar = value;
        }
    }

    void FillMissionDropDown(Dropdown dropDownMission)
    {
        if (dropDownMission != null)
        {
            dropDownMission.ClearOptions();
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            // Lists every file in the zbd folder of the current world inside the game location.
            var maps = Directory.GetFiles(reader.mech3GameLocation + "/zbd/" + reader.cWorld);
            foreach (var map in maps)
            {
                var mission = Path.GetFileNameWithoutExtension(map);
                // Keeps names longer than six characters whose first six letters, in any case, are
                // "reader". For example "reader12.zbd" gives "reader12" and is kept, while a bare
                // "reader" is rejected.
                if (mission.Length > 6 && mission.Substring(0, 6).ToLowerInvariant() == "reader")
                {
                    bool add = true;
                    if (reader.cWorld == "t1")
                    {
                        // Names containing "readeria" or "readermp" are dropped. This check is
                        // case-sensitive, unlike the prefix test.
                        if (mission.Contains("readeria") || mission.Contains("readermp"))
                            add = false;
                    }
                    else
                    if (mission.Contains("readeria") || mission.Contains("readermp"))
                        add = false;

                    if (add)
                    {
                        Dropdown.OptionData option = new Dropdown.OptionData(mission);
                        options.Add(option);
                    }
                }
            }
            dropDownMission.AddOptions(options);
            // The selected option is read by index, so the folder must yield at least one kept
            // mission. Both the quick settings and cMap take that mission name.
            reader.quickSettings.mission = dropDownMission.options[dropDownMission.value].text;
            reader.cMap = dropDownMission.options[dropDownMission.value].text;
        }
    }

    void NewMPAreaWindow() {
        // With x at 64, each side is padded by 128 and rows are 800 - 256 = 544 wide.
        int window_width = 800;
        int x = 64;
        string colorfullFont = "main_darkgreen";
        // A half-transparent, full-screen panel dims everything behind the window.
        var p = CreateImageRect(mainUI.transform);
        p.color = new Color(0, 0, 0, 0.5f);
        SetRectSize(p.rectTransform, uiWidth, uiHeight);
        ScrollRect scroll = NewScrollRect();
        scroll.transform.SetParent(p.rectTransform, false);
        SetRectSize(scroll.transform as RectTransform, window_width, uiHeight * 0.75f);
        scroll.transform.localPosition = Vector3.zero;
        var img = scroll.gameObject.GetComponent<Image>();
        img.sprite = null;
        img.color = new Color(0, 0, 0, 0.5f);
        // The layout group stacks rows without resizing them, so each row keeps the size given by
        // SetRectSize.
        VerticalLayoutGroup vert = scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
        vert.childControlHeight = false;
        vert.childControlWidth = false;
        vert.childForceExpandHeight = false;
        vert.childForceExpandWidth = false;
        vert.padding.top = 2;
        vert.padding.bottom = vert.padding.top;
        vert.padding.left = x * 2;
        vert.padding.right = vert.padding.left;
        vert.spacing = 0f;

        scroll.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
        scroll.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
        // The content grows to fit its rows, which gives the scroll rect something to scroll once
        // rows exceed 75% of the screen height.
        scroll.content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.MinSize;

        // Holds the values being edited. The listeners below write into it only when an edit ends.
        CustomAreaData cad = new CustomAreaData();
        cad.name = "Damocles sector";

        {
            var tab = AutoHTab(scroll.content, false, true);
            SetRectSize(tab, window_width - x * 4, 64);

            var head1 = CreateTextRect(ZFont.GetByName(fonts, colorfullFont), tab);
            head1.text = "Area name: ";
            head1.gameObject.AddComponent<LayoutElement>();
            // A flexible empty element between label and field pushes the 224 wide input to the
            // right end of the row.
            CreateEmptyRect(tab).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;

            var areaName = NewInputField();
            areaName.transform.SetParent(tab, false);
            areaName.text = cad.name;
            areaName.onEndEdit.AddListener((a) => {
                cad.name = areaName.text;
            });
            areaName.gameObject.AddComponent<LayoutElement>().preferredWidth = 224f;
        }
        {
            var tab = AutoHTab(scroll.content, false, true);
            SetRectSize(tab, window_width - x * 4, 64);

            var head1 = CreateTextRect(ZFont.GetByName(fonts, colorfullFont), tab);
            head1.text = "Temperature: ";
            head1.gameObject.AddComponent<LayoutElement>();
            CreateEmptyRect(tab).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;

            var temperature = NewInputField();
            temperature.transform.SetParent(tab, false);
            temperature.contentType = InputField.ContentType.IntegerNumber;
            temperature.onEndEdit.AddListener((a) => {
                // The field accepts integers only, but the value is parsed into a float. If
                // parsing fails, TryParse sets the temperature to 0.
                float.TryParse(temperature.text, out cad.temperature);
            });
            temperature.gameObject.AddComponent<LayoutElement>().preferredWidth = 224f;
        }
    }

    internal void ReturnFromOptions() {
        // Does nothing unless the options screen is active.
        if (stage == Stage.Options)
        {
            // Key binding overrides are saved as JSON to keymaps.json in the persistent data path
            // before the other settings are saved.
            string optionBinds = Main.reader.inputs.actions.SaveBindingOverridesAsJson();
            File.WriteAllText(Application.persistentDataPath + "/keymaps.json", optionBinds);
            reader.SaveSettings();
            // Goes back to the stage recorded when options were entered, then resets the options
            // menu to its Graphics tab.
            stage = stage_returnFromOptions;
            optionsMenu.TabChange(OptionsMenu.Section.Graphics);
            OptionsMenu.SetOccludables(false);
        }
    }
}
