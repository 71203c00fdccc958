/*
 * Builds the whole front-end interface once, when the component starts, provided Main.reader
 * exists and Main.minimal is off; otherwise the object destroys itself. It loads the UI textures
 * and fonts, then creates the main-menu page with the multiplayer setup page as its child, the
 * scrolling backgrounds, the cursor, a loading bar, the swipe overlay and a GUI skin. Button
 * handlers mostly just set the shared stage field, and most of them act only while stage holds the
 * value they expect. The instant-action button builds its world and mission selector on demand and
 * writes the choices into reader.quickSettings, reader.cWorld and reader.cMap. Child order under
 * the canvas is fixed near the end, and that order decides draw order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System;
using System.Linq;
using UnityEngine.Rendering;

public partial class MainUI : MonoBehaviour
{
    private void Start()
    {
        // Every step below assumes a loaded reader, so when Main.reader is null or Main.minimal is
        // set, the interface is not built and the else branch destroys this object.
        if (Main.reader != null && !Main.minimal)
        {
            //first time setup
            rimageTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, null, "rimage.zbd");

            if (Main.reader.usePMData)
            {
                // The PM texture set is loaded only here, and the later texture lookups read
                // rimageTexturesPM only under the same usePMData test.
                rimageTexturesPM = Main.LoadTextures(Main.reader.PMZbdLocation, null, "rimage.zbd");
            }

            if (mainUI == null)
            {
                // The font lookups just below go through mainUI, so this assignment has to come
                // before them.
                mainUI = this;
            }

            _fonts = ZFont.GetAllFonts();
            stdGreenFont = ZFont.GetByName(mainUI.fonts, "mech_string");
            stdGrayFont = ZFont.GetByName(mainUI.fonts, "wepstring_grey");
            stdYellowFont = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");
            stdRedFont = ZFont.GetByName(mainUI.fonts, "wepstring_red");

            gameCanvas = gameObject.GetComponent<Canvas>();
            // This runs before the first use of uiWidth and uiHeight in the layout code below.
            UIScalerUpdate();
            defaultMaterial = new Material(Shader.Find("UnMech3/UI/Default"));

            HUD = CreateImageRect(gameCanvas.transform);
            HUD.raycastTarget = false;
            HUD.color = Color.clear;
            rGUI = CreateImageRect(gameCanvas.transform);
            rGUI.gameObject.name = nameof(rGUI);
            rGUI.raycastTarget = false;
            rGUI.color = Color.clear;

            page_Main = CreateEmptyRect(rGUI.rectTransform);
            page_Main.gameObject.name = nameof(page_Main);

            page_MultiplayerSetup = CreateEmptyRect(page_Main);
            page_MultiplayerSetup.gameObject.name = nameof(page_MultiplayerSetup);
            // The setup page is a child of page_Main and is shifted one uiWidth to the right in
            // local space, so it sits one screen beside the main page and moves along with it.
            page_MultiplayerSetup.Translate(uiWidth, 0, 0, Space.Self);

            //multiplayer setup page

            mpBGBanner = CreateImageRect(page_MultiplayerSetup);
            // The banner spans the full UI width and is 256 units tall, drawn as a 75% opaque dark
            // gray.
            SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
            mpBGBanner.color = new Color(0.125f, 0.125f, 0.125f, 0.75f);

            // The prefab index comes from the menu enum, so the enum order must match the prefabs
            // array.
            UnityEngine.UI.Image mpMenuLayout = GameObject.Instantiate(prefabs[(int)ObjPrefabMenus.MULTIPLAYERMENU]).GetComponent<UnityEngine.UI.Image>();
            mpMenuLayout.rectTransform.SetParent(page_MultiplayerSetup, false);
            // The three fields are found by child position: child n of the layout, then its second
            // child. Reordering the prefab hierarchy breaks these lookups.
            InputField playerName = mpMenuLayout.rectTransform.GetChild(0).GetChild(1).GetComponent<InputField>();
            InputField ipField = mpMenuLayout.rectTransform.GetChild(1).GetChild(1).GetComponent<InputField>();
            InputField portField = mpMenuLayout.rectTransform.GetChild(2).GetChild(1).GetComponent<InputField>();

            // SetTextWithoutNotify fills in the saved name without raising onValueChanged, so the
            // listener added next does not write the same value back.
            playerName.SetTextWithoutNotify(reader.quickSettings.playerName);
            // Only the name is saved as the user types. The IP and port fields have no listener,
            // and their text is read when CONNECT is clicked.
            playerName.onValueChanged.AddListener((string a) => { reader.quickSettings.playerName = playerName.text; });
            ipField.SetTextWithoutNotify(Main.reader.quickSettings.lastServer);
            portField.SetTextWithoutNotify(Main.reader.quickSettings.lastPort);

            ZFont launchFont = ZFont.GetByName(fonts, "wepstring_yellow");

            UnityEngine.UI.Image btnLaunch = CreateImageRect(page_MultiplayerSetup);
            btnLaunch.sprite = cachedSprites.GetByName("icon_launch_yellow");
            SetRectSizeToSprite(btnLaunch);
            btnLaunch.rectTransform.pivot = new Vector2(1, 0);
            // The pivot is bottom-right. With uiHeight 768, for example, the button's corner sits
            // at (400-128, -384+128) = (272, -256).
            btnLaunch.rectTransform.localPosition = new Vector3(400, -uiHeight / 2, 0) + new Vector3(-128, 128, 0);
            // The stage check makes clicks do nothing unless the setup page is the active stage.
            btnLaunch.gameObject.AddComponent<Button>().onClick.AddListener(()=> { if (stage == Stage.MultiplayerSetup) { MultiplayerLobbyJoin(ipField.text,portField.text,false); } });
            QuickLabel(btnLaunch, "CONNECT", launchFont, new Vector3(-15, -16, 0));

            UnityEngine.UI.Image btnBack = CreateImageRect(page_MultiplayerSetup);
            btnBack.sprite = cachedSprites.GetByName("icon_replay_red");
            SetRectSizeToSprite(btnBack);
            btnBack.rectTransform.pivot = new Vector2(0, 0);
            // This mirrors CONNECT. The pivot is bottom-left, and the button's corner sits at x =
            // -400+128 = -272 on the same row.
            btnBack.rectTransform.localPosition = new Vector3(-400, -uiHeight / 2, 0)+ new Vector3(128, 128, 0);
            // BACK only changes stage; the handler does nothing else.
            btnBack.gameObject.AddComponent<Button>().onClick.AddListener(()=> { if (stage == Stage.MultiplayerSetup) { stage= Stage.MultiplayerSetup_BackToMain; } });
            QuickLabel(btnBack, "BACK", launchFont, new Vector3(-15, -16, 0));

            joinNetworkButtons = CreateImageRect(page_MultiplayerSetup);
            joinNetworkButtons.gameObject.name = "Button area";
            joinNetworkButtons.rectTransform.pivot = new Vector2(0, 0);
            joinNetworkButtons.rectTransform.localPosition = new Vector3(uiWidth / 2, -uiHeight / 2, 0);
            joinNetworkButtons.color = Color.clear;
            // The button area is full width when a protocol-launch URI is present, and half width
            // otherwise.
            if (NetWrapper.uriData != null)
            {
                SetRectSize(joinNetworkButtons.rectTransform, uiWidth, uiHeight / 4);
            }
            else
            {
                SetRectSize(joinNetworkButtons.rectTransform, uiWidth / 2, uiHeight / 4);
            }

            // The layout group sets each child's width but leaves child heights alone. Children
            // are packed from the upper left, with 32 units of padding and 48 units between them.
            HorizontalLayoutGroup joinButLayout = joinNetworkButtons.gameObject.AddComponent<HorizontalLayoutGroup>();
            joinButLayout.childControlHeight = false;
            joinButLayout.childControlWidth = true;
            joinButLayout.childForceExpandHeight = false;
            joinButLayout.childForceExpandWidth = false;
            joinButLayout.childAlignment = TextAnchor.UpperLeft;
            joinButLayout.padding.top = 32;
            joinButLayout.padding.left = 32;
            joinButLayout.padding.right = 32;
            joinButLayout.spacing = 48;







            //end multiplayer setup page



            commonBG = UnityEngine.Object.Instantiate(prefabs[(int)ObjPrefabMenus.COMMONBG], gameCanvas.transform).GetComponent<RawImage>();
            // The material is copied per image, so setting _Scroll here does not change
            // defaultMaterial or the banner's material.
            commonBG.material = UnityEngine.Object.Instantiate(defaultMaterial);
            if (!reader.usePMData)
            {
                commonBG.texture = ZTexture.GetTexture(rimageTextures, "common_background");
            }
            else
            {
                commonBG.texture = ZTexture.GetTexture(rimageTexturesPM, "common_background");
            }
            // The Vector2 is widened to a Vector3 and halved, so the scroll vector passed in is
            // (0.0625, -0.0625, 0).
            commonBG.material.SetVector("_Scroll",((Vector3)(new Vector2(0.125f, -0.125f)))/2);

            bannerBG = CreateRawImageRect(gameCanvas.transform);
            bannerBG.material = UnityEngine.Object.Instantiate(defaultMaterial);
            if (!reader.usePMData)
            {
                bannerBG.texture = ZTexture.GetTexture(rimageTextures, "main_mech3");
            }
            else
            {
                bannerBG.texture = ZTexture.GetTexture(rimageTexturesPM, "main_mech3");
            }
            SetRectSize(bannerBG.rectTransform, 1436, 228);
            // The banner scrolls only horizontally, with the vector (0.16, 0, 0)/2 = (0.08, 0, 0).
            bannerBG.material.SetVector("_Scroll", ((Vector3)(new Vector2(0.16f, 0f)))/2);
            // 114 is half of the 228 height. A centered 228-unit rect moved to -uiHeight/2+114 has
            // its lower edge on the bottom of the UI.
            bannerBG.rectTransform.Translate(0, -uiHeight / 2+114, 0);

            cursorUI = CreateImageRect(gameCanvas.transform);
            cursorUI.sprite = sprite_UI_cursorOrange;
            // The cursor image is sized to its sprite rect, so changing the sprite also needs this
            // size call.
            SetRectSize(cursorUI.rectTransform, sprite_UI_cursorOrange.rect.width, sprite_UI_cursorOrange.rect.height);
            cursorUI.rectTransform.gameObject.name = "Cursor";
            // The cursor ignores raycasts, so it never takes the clicks meant for the UI under it.
            cursorUI.raycastTarget = false;
            Outline cursorOutline = cursorUI.gameObject.AddComponent<Outline>();
            cursorOutline.effectDistance = Vector2.one;
            cursorOutline.effectColor = Color.black;
            Canvas canvasOverride = cursorUI.gameObject.AddComponent<Canvas>();
            canvasOverride.overrideSorting = true;
            // A nested Canvas with overrideSorting and order 30000 draws the cursor above canvases
            // with lower sorting orders. The hardware cursor is hidden next, so this image is the
            // only cursor shown.
            canvasOverride.sortingOrder = 30000;

            Cursor.visible = false;

            // With trapMouse set, Confined keeps the pointer inside the game window. Otherwise the
            // pointer is free.
            if (reader.quickSettings.trapMouse)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
            }

            // This is the anchor for the menu buttons. They alternate between x offsets 20 and 92
            // and step down by 75 units each, from -20 to -320. QUIT is placed apart at (432,
            // -395).
            Vector3 origin = new Vector3(-320, 240, 0);





            //UI Buttons

            Button btn1 = UIButtonCopy();
            btn1.transform.SetParent(page_Main.transform, false);
            SetRectSize(btn1.transform as RectTransform, 82, 82);
            btn1.transform.localPosition = origin + new Vector3(20, -20, 0);
            btn1.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            // The mechLab null check stops a second MechLab from opening while one exists. It
            // opens with Main.lastMechlabVariant, which may be null.
            btn1.onClick.AddListener(() => { if (stage == Stage.Main && mechLab == null) { mechLab = new MechLab(Main.lastMechlabVariant); UISoundPlayback(UIaudio, ui_sfx_button6.clip); } });

            Text btn1label = CreateTextRect(ZFont.GetByName(fonts, "main_red"), btn1.transform);
            btn1label.rectTransform.pivot = new Vector2(0, 1);
            btn1label.verticalOverflow = VerticalWrapMode.Overflow;
            btn1label.text = "M E C H L A B";
            btn1label.transform.localPosition = new Vector3(47, -35, 0);

            Button btn2 = UIButtonCopy();
            btn2.transform.SetParent(page_Main.transform, false);
            SetRectSize(btn2.transform as RectTransform, 82, 82);
            btn2.transform.localPosition = origin + new Vector3(92, -95, 0);
            btn2.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            btn2.onClick.AddListener(() => 
            {
                // The iaOccluder check keeps a second selector panel from being built. The Destroy
                // calls below do not assign null, but a destroyed Unity object compares equal to
                // null, so the panel can be opened again after it is gone.
                if (stage == Stage.Main && iaOccluder == null)
                {
                    //Show option selector (world and map)
                    float optHeight = 480;
                    float optWidth = uiWidth;
                    iaOccluder = CreateImageRect(page_Main.transform);
                    // The half-transparent black rect covers the whole UI behind the 480-unit-tall
                    // container.
                    SetRectSize(iaOccluder.rectTransform, uiWidth, uiHeight);
                    iaOccluder.color = new Color(0, 0, 0, 0.5f);

                    Image maincontainer = CreateImageRect(iaOccluder.rectTransform);
                    SetRectSize(maincontainer.rectTransform, optWidth, optHeight);
                    maincontainer.color = new Color(0.125f, 0.125f, 0.125f);

                    // The variable is declared before the world listener so that closure captures
                    // it. It is assigned at 255, before any user change can fire the listener.
                    Dropdown dropDownMission = null;

                    Dropdown dropDownWorld = DropDownCopy();
                    dropDownWorld.gameObject.transform.SetParent(maincontainer.rectTransform, false);
                    dropDownWorld.transform.localPosition = Vector3.zero;
                    dropDownWorld.transform.Translate(-192, 0, 0, Space.Self);
                    dropDownWorld.ClearOptions();

                    // The world list is fixed here. Only the saved map names that match one of
                    // these six entries get restored.
                    List<Dropdown.OptionData> cities = new List<Dropdown.OptionData>();
                    cities.Add(new Dropdown.OptionData("c1"));
                    cities.Add(new Dropdown.OptionData("c2"));
                    cities.Add(new Dropdown.OptionData("c3"));
                    cities.Add(new Dropdown.OptionData("c4"));
                    cities.Add(new Dropdown.OptionData("c4b"));
                    cities.Add(new Dropdown.OptionData("t1"));
                    dropDownWorld.AddOptions(cities);

                    int pos = 0;
                    foreach(Dropdown.OptionData selected in dropDownWorld.options)
                    {
                        if(selected.text == reader.quickSettings.map)
                        {
                            // The value is set before the listener at 242 is added, so restoring
                            // the map writes nothing and does not refill the mission list. If no
                            // entry matches, the dropdown keeps its default selection.
                            dropDownWorld.value = pos;
                            break;
                        }
                        pos++;
                    }

                    dropDownWorld.onValueChanged.AddListener((int a) => {
                        // The listener reads the current option text rather than the index
                        // argument. It updates both the saved setting and reader.cWorld, then
                        // rebuilds the mission options for the new world.
                        reader.quickSettings.map = dropDownWorld.options[dropDownWorld.value].text; //Save selected Map
                        reader.cWorld = dropDownWorld.options[dropDownWorld.value].text;
                        FillMissionDropDown(dropDownMission);
                    });

                    Text worldselLabel = CreateTextRect(ZFont.GetByName(fonts, "main_green"), maincontainer.rectTransform);
                    worldselLabel.text = "OP mission area:";
                    worldselLabel.rectTransform.position = dropDownWorld.transform.position;
                    // The label starts at the dropdown's position. It is moved left by half the
                    // dropdown's width and up by twice its height, which puts it above the
                    // dropdown's left edge.
                    worldselLabel.transform.Translate(-(dropDownWorld.transform as RectTransform).sizeDelta.x / 2, (dropDownWorld.transform as RectTransform).sizeDelta.y * 2, 0, Space.Self);



                    dropDownMission = DropDownCopy();
                    dropDownMission.gameObject.transform.SetParent(maincontainer.rectTransform, false);
                    dropDownMission.transform.localPosition = Vector3.zero;
                    dropDownMission.transform.Translate(192, 0, 0, Space.Self);



                    // Filling selects the first mission, so the saved one is kept and matched
                    // after the listener is added; restoring it also sets the mission to load.
                    string savedMission = reader.quickSettings.mission;
                    FillMissionDropDown(dropDownMission);
                    // Both the saved setting and reader.cMap are taken from the option text of the
                    // selected index.
                    dropDownMission.onValueChanged.AddListener((int a) => { reader.quickSettings.mission = dropDownMission.options[dropDownMission.value].text; reader.cMap = dropDownMission.options[dropDownMission.value].text; }) ;
                    int missionpos = 0;
                    foreach(Dropdown.OptionData selected in dropDownMission.options)
                    {
                        if (selected.text == savedMission)
                        {
                            // Assigning value raises onValueChanged only when the index actually
                            // changes. A saved mission at the index already selected therefore
                            // leaves quickSettings and cMap untouched by this loop.
                            dropDownMission.value = missionpos;
                            break;
                        }
                        missionpos++;
                    }

                    Text missionselLabel = CreateTextRect(ZFont.GetByName(fonts, "main_green"), maincontainer.rectTransform);
                    missionselLabel.text = "Mission metadata:";
                    missionselLabel.rectTransform.position = dropDownMission.transform.position;
                    missionselLabel.transform.Translate(-(dropDownMission.transform as RectTransform).sizeDelta.x / 2, (dropDownMission.transform as RectTransform).sizeDelta.y * 2, 0, Space.Self);



                    RawImage btnLaunch = CreateRawImageRect(maincontainer.rectTransform);
                    // The launch and back icons always come from rimageTextures, even when
                    // usePMData is set.
                    btnLaunch.texture = ZTexture.GetTexture(rimageTextures, "icon_launch_yellow");
                    SetRectSize(btnLaunch.rectTransform, btnLaunch.texture.width, btnLaunch.texture.height);
                    btnLaunch.rectTransform.pivot = new Vector2(1, 0);
                    btnLaunch.rectTransform.localPosition = new Vector3(optWidth / 2, -optHeight / 2, 0) + new Vector3(-128, 128, 0);
                    Button launch = btnLaunch.gameObject.AddComponent<Button>();
                    launch.onClick.AddListener(() => {
                        // A mech variant must already be chosen in the MechLab. This check runs
                        // before the stage check, so the message can appear in any stage.
                        if(Main.lastMechlabVariant == null) {
                            MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
                            return;
                        }
                        if (stage==Stage.Main)
                        {
                            UIaudio.PlayOneShot(ui_sfx_button6.clip, reader.soundVolume);
                            stage = Stage.PrepareLaunch;
                            // The panel is destroyed after half a second. Removing the listeners
                            // right away stops further clicks during that delay from playing the
                            // sound again or setting the stage again.
                            Destroy(iaOccluder.gameObject,0.5f);
                            launch.onClick.RemoveAllListeners();
                        }
                    });
                    Text launchButtonLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), btnLaunch.rectTransform);
                    launchButtonLabel.verticalOverflow = VerticalWrapMode.Overflow;
                    launchButtonLabel.text = "LAUNCH";
                    launchButtonLabel.transform.localPosition = new Vector3(-15, -16, 0);

                    RawImage btnBack = CreateRawImageRect(maincontainer.rectTransform);
                    btnBack.texture = ZTexture.GetTexture(rimageTextures, "icon_replay_red");
                    SetRectSize(btnBack.rectTransform, btnBack.texture.width, btnBack.texture.height);
                    btnBack.rectTransform.pivot = new Vector2(1, 0);
                    // The pivot is bottom-right but the position mirrors the launch button's. The
                    // rect therefore extends left of -optWidth/2+128, unlike the launch button,
                    // which extends left from its own corner.
                    btnBack.rectTransform.localPosition = new Vector3(-optWidth / 2, -optHeight / 2, 0) + new Vector3(128, 128, 0);
                    Button whoops = btnBack.gameObject.AddComponent<Button>();
                    whoops.onClick.AddListener(() => {
                        if (stage == Stage.Main)
                        {
                            UISoundPlayback(UIaudio, mechlab_error.clip);
                            // The panel is destroyed at once. Both of this button's listeners are
                            // removed at the same time as the panel.
                            Destroy(iaOccluder.gameObject);
                            whoops.onClick.RemoveAllListeners();
                        }
                    });
                    Text backButtonLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), btnBack.rectTransform);
                    backButtonLabel.verticalOverflow = VerticalWrapMode.Overflow;
                    backButtonLabel.text = "BACK";
                    backButtonLabel.transform.localPosition = new Vector3(-15, -16, 0);
                }
                // This sound plays on every click, including clicks ignored because the stage is
                // not Main or a panel is already open.
                UISoundPlayback(UIaudio, ui_sfx_button6.clip);
            });

            Text btn2label = CreateTextRect(ZFont.GetByName(fonts, "main_red"), btn2.transform);
            btn2label.rectTransform.pivot = new Vector2(0, 1);
            btn2label.verticalOverflow = VerticalWrapMode.Overflow;
            btn2label.text = "I N S T A N T   A C T I O N";
            btn2label.transform.localPosition = new Vector3(47, -35, 0);

            Button btn3 = UIButtonCopy();
            btn3.transform.SetParent(page_Main.transform, false);
            SetRectSize(btn3.transform as RectTransform, 82, 82);
            btn3.transform.localPosition = origin + new Vector3(20, -170, 0);
            btn3.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            // The click only moves the stage to MultiplayerSetup_Goto. Nothing here moves the
            // setup page.
            btn3.onClick.AddListener(()=> { if (stage == Stage.Main) { stage = Stage.MultiplayerSetup_Goto; UISoundPlayback(UIaudio, ui_sfx_button6.clip);  } });

            Text btn3label = CreateTextRect(ZFont.GetByName(fonts, "main_red"), btn3.transform);
            btn3label.rectTransform.pivot = new Vector2(0, 1);
            btn3label.verticalOverflow = VerticalWrapMode.Overflow;
            btn3label.text = "M U L T I P L A Y E R";
            btn3label.transform.localPosition = new Vector3(47, -35, 0);

            Button btn4 = UIButtonCopy();
            btn4.transform.SetParent(page_Main.transform, false);
            SetRectSize(btn4.transform as RectTransform, 82, 82);
            btn4.transform.localPosition = origin + new Vector3(92, -245, 0);
            btn4.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            // Before switching stage, the options occludables are turned on. They are turned off
            // once at startup, after the options pages are built at 411.
            btn4.onClick.AddListener(()=> { if (stage == Stage.Main) {stage = Stage.Options_Goto; OptionsMenu.SetOccludables(true); UISoundPlayback(UIaudio, ui_sfx_button6.clip); } });

            Text btn4label = CreateTextRect(ZFont.GetByName(fonts, "main_red"), btn4.transform);
            btn4label.rectTransform.pivot = new Vector2(0, 1);
            btn4label.verticalOverflow = VerticalWrapMode.Overflow;
            btn4label.text = "O P T I O N S";
            btn4label.transform.localPosition = new Vector3(47, -35, 0);

            Button btn5 = UIButtonCopy();
            btn5.transform.SetParent(page_Main.transform, false);
            SetRectSize(btn5.transform as RectTransform, 82, 82);
            btn5.transform.localPosition = origin + new Vector3(20, -320, 0);
            btn5.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            // This handler has no stage check, so it runs from any stage whenever the button can
            // be clicked.
            btn5.onClick.AddListener(() => { 
                UISoundPlayback(UIaudio, ui_sfx_button6.clip);
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // The working directory is two levels above Application.dataPath, and the
                    // batch file is looked up there.
                    startInfo.WorkingDirectory = Application.dataPath + "/../../";
                    startInfo.FileName = "UnMechUpdater2.bat";
                    startInfo.Arguments = "x";
                    startInfo.CreateNoWindow = false;

                    Process.Start(startInfo);
                    // The application quits only after Process.Start returns without throwing. If
                    // starting the process fails, the catch shows a message box and the game keeps
                    // running.
                    Application.Quit();
                }
                catch
                {
                    MessageBox.QuickMessageBox("Updater batch file not found!");
                }
            });

            Text btn5label = CreateTextRect(ZFont.GetByName(fonts, "main_red"), btn5.transform);
            btn5label.rectTransform.pivot = new Vector2(0, 1);
            btn5label.verticalOverflow = VerticalWrapMode.Overflow;
            btn5label.text = "U P D A T E";
            btn5label.transform.localPosition = new Vector3(47, -35, 0);

            Button btn6 = UIButtonCopy();
            btn6.transform.SetParent(page_Main.transform, false);
            SetRectSize(btn6.transform as RectTransform, 82, 82);
            btn6.transform.localPosition = origin + new Vector3(432, -395, 0);
            btn6.gameObject.AddComponent<UIHoverTool>().HoverCommands += () => { UISoundPlayback(UIaudio, ui_sfx_button2.clip); };
            // QUIT calls Application.Quit from any stage and plays no sound. In the editor,
            // Application.Quit has no effect.
            btn6.onClick.AddListener(()=> { 
            Application.Quit(); 
            });

            Text btn6label = CreateTextRect(ZFont.GetByName(fonts, "main_red"), btn6.transform);
            btn6label.rectTransform.pivot = new Vector2(0, 1);
            btn6label.verticalOverflow = VerticalWrapMode.Overflow;
            btn6label.text = "Q U I T";
            btn6label.transform.localPosition = new Vector3(47, -35, 0);
            Transform cont = page_Main.transform;


            //Options Pages
            ControlsOptions(cont);
            OptionsMenu.SetOccludables(false);










            HUDdock = HDock.Create();



            // Later siblings draw on top. The pages go last, with the setup page in front, and the
            // backgrounds go first. commonBG is moved after bannerBG, so commonBG ends up at index
            // 0, behind the banner.
            page_Main.SetAsLastSibling();
            page_MultiplayerSetup.SetAsLastSibling();
            bannerBG.rectTransform.SetAsFirstSibling();
            commonBG.rectTransform.SetAsFirstSibling();

            GameObject versionLabel = UnityEngine.Object.Instantiate(prefabs[(int)ObjPrefabMenus.VERSION], gameCanvas.transform);
            // Application.version is appended to whatever text the prefab already holds.
            versionLabel.GetComponent<Text>().text += Application.version;


            //Loading bar
            loadingBar1 = CreateImageRect(gameCanvas.transform);
            loadingBar1.sprite = sprite_progressFilled;
            SetRectSizeToSprite(loadingBar1);
            loadingBar1.raycastTarget = false;
            loadingBar1.type = Image.Type.Filled;
            loadingBar1.fillMethod = Image.FillMethod.Horizontal;
            loadingBar1.fillAmount = 0.0f;
            loadingBar1.rectTransform.localPosition = Vector3.zero;

            // The copy is made after the fill settings are in place, so it inherits the Filled
            // type. It is reset to Simple at 450, which makes it the full unfilled background.
            loadingBar1Parent = UnityEngine.Object.Instantiate(loadingBar1.gameObject).GetComponent<Image>();
            loadingBar1Parent.sprite = sprite_progressUnfilled;
            loadingBar1Parent.rectTransform.SetParent(gameCanvas.transform, false);
            SetRectSizeToSprite(loadingBar1Parent);
            loadingBar1Parent.type = Image.Type.Simple;
            loadingBar1Parent.raycastTarget = false;
            loadingBar1Parent.rectTransform.localPosition = Vector3.zero;
            // The filled bar becomes a child of the background. Deactivating the parent hides
            // both, and the bar starts hidden with a fill of 0.
            loadingBar1.rectTransform.SetParent(loadingBar1Parent.rectTransform, false);
            loadingBar1Parent.gameObject.SetActive(false);

            gameCanvas.updateRectTransformForStandalone = StandaloneRenderResize.Disabled;

            swipe = GameObject.Instantiate(prefabs[(int)ObjPrefabMenus.SWIPE], gameCanvas.transform).GetComponent<Image>();
            swipeMat = new Material(Shader.Find("UnMech3/UI/Swipe"));
            swipe.material = swipeMat;
            // Shader property names are turned into IDs once. SwipeReset is called only after the
            // material and these IDs are set.
            mat_swipeOpen = Shader.PropertyToID("_SwipeOpen");
            mat_swipeClose = Shader.PropertyToID("_SwipeClose");
            mat_swipeLetterOpen = Shader.PropertyToID("_LetterOpen");
            mat_swipeColor = Shader.PropertyToID("_Color");
            SwipeReset();





            //2DSkin
            ZFont defFont = ZFont.GetByName(fonts, "main_darkgreen");
            // Resources.Load returns null if the asset is missing, and the next line would then
            // throw. The edits that follow change the loaded skin asset itself, so every user of
            // this skin sees them.
            default2DSkin = Resources.Load("UIPrefabs/2DSkin") as GUISkin;
            // Custom styles are used by index: style 0 gets the drop-down background and style 1
            // gets the font color, so the skin asset's style order matters.
            default2DSkin.customStyles[0].normal.background = sprite_dropDownGraphic2.texture;
            default2DSkin.font = defFont.typeFace;
            default2DSkin.customStyles[1].normal.textColor = defFont.color;

            SatMap.LoadSatmaps();

            //if started from a protocol launcher, join the game
            if(NetWrapper.uriData != null)
            {
                // This is the only call that passes true. The CONNECT button at 78 passes false,
                // along with the IP and port field text.
                MultiplayerLobbyJoin(NetWrapper.uriData.server, NetWrapper.uriData.port, true);
            }
        }
        else
        {
            // Destroying the game object also removes this component, so none of the UI is
            // created.
            Destroy(gameObject);
        }
    }
}
