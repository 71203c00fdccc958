/*
 * Builds and runs an options panel with four tabbed sections. Start wires the tab buttons, fills
 * the Graphics, Audio and Controls panels with rows of labels, dropdowns, sliders, toggles and
 * input-binding editors, and then registers the menu as ui.optionsMenu. Each control reads its
 * first value from Main.reader.quickSettings without firing its listener, and its listener writes
 * changes back there; some also call SaveSettings, and some refuse to act while
 * stage_returnFromOptions is InGame. TabChange swaps the visible panel and the tab styling, and it
 * creates or destroys an AxisDebugger for the Controls tab. A file picker and TestPMLocation check
 * a data location by loading from it, and they can offer to enable it and quit.
 */
using SFB;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Samples.RebindUI;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour for the options panel. Start builds its layout in code, while the section panels,
/// tab buttons, pmLocation field, usePM toggle and tab colours come from the serialized fields near
/// the end of the class.
/// </summary>
public class OptionsMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The list is created first because the sections built below add their dropdowns or rows
        // to it.
        optionsPanelOccludables = new List<GameObject>();
        // Each tab button passes its own Section to TabChange. Clicking the tab that is already
        // active does nothing there.
        tabButton_Graphics.onClick.AddListener(() => TabChange(Section.Graphics));
        tabButton_Audio.onClick.AddListener(() => TabChange(Section.Audio));
        tabButton_Controls.onClick.AddListener(() => TabChange(Section.Controls));
        tabButton_System.onClick.AddListener(() => TabChange(Section.System));

        // When an edit ends, the typed path is tested by loading from it. A failed test blanks the
        // field without re-firing any listener, because TestPMLocation has already shown an error.
        // Only a passing path is stored in quickSettings and saved.
        pmLocation.onEndEdit.AddListener(a =>
        {
            if (!TestPMLocation(pmLocation.text))
            {
                pmLocation.SetTextWithoutNotify("");
            }
            else
            {
                reader.quickSettings.pmLocation = pmLocation.text;
                Main.reader.SaveSettings();
            }
        }
        );

        // Turning the toggle on is accepted only when a stored location exists and still passes
        // TestPMLocation. Otherwise the toggle is set back off without re-entering this listener,
        // and usePMData is forced false. Turning it off always clears usePMData. TestPMLocation
        // can itself show a dialog whose OK button saves and quits.
        usePM.onValueChanged.AddListener(a =>
        {
            if (usePM.isOn)
            {
                var pml = reader.quickSettings.pmLocation;
                // Empty and null both count as no location, so TestPMLocation is never called with
                // a null path from here.
                if (pml == "" || pml == null)
                {
                    usePM.SetIsOnWithoutNotify(false);
                    reader.quickSettings.usePMData = false;
                }
                else
                {
                    if (!TestPMLocation(reader.quickSettings.pmLocation))
                    {
                        usePM.SetIsOnWithoutNotify(false);
                        reader.quickSettings.usePMData = false;
                    }
                    else
                    {
                        reader.quickSettings.usePMData = true;
                    }
                }

            }
            else reader.quickSettings.usePMData = false;

        });

        // Initial values are pushed after the listeners are attached. The WithoutNotify setters
        // therefore stop startup from running TestPMLocation and its message boxes.
        pmLocation.SetTextWithoutNotify(reader.quickSettings.pmLocation);
        usePM.SetIsOnWithoutNotify(reader.quickSettings.usePMData);

        #region Graphics

        #region Graphics_Setup
        // These values are shared by every section. Rows are width − offset·4 wide, so with offset
        // 64 a uiWidth of 1024 gives 768-pixel rows, and toggle rows use width·2 − 256 instead.
        // Each setting that is blocked during a mission reuses the warning text.
        var width = MainUI.uiWidth;
        var onMissionWarning = "Exit the ongoing mission before changing this setting.";
        var font_MainDarkGreen = MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen");
        var offset = 64;
        {
            // Quality row: AutoHTab makes a horizontal row under the Graphics panel and its
            // background Image is made transparent. The label, a flexible spacer and the dropdown
            // are then added from left to right.
            var t = MainUI.AutoHTab(section_Graphics);
            MainUI.SetRectSize(t, width - offset * 4, 64);
            t.gameObject.GetComponent<Image>().color = Color.clear;
            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Quality: ";
            tl.gameObject.AddComponent<LayoutElement>();

            // The spacer's flexibleWidth of 1 takes up the leftover row width, which pushes the
            // dropdown to the right edge.
            var empty_ = MainUI.CreateEmptyRect(t);
            var tle_ = empty_.gameObject.AddComponent<LayoutElement>();
            tle_.flexibleWidth = 1;

            // A new copy of MainUI's shared dropdown is reparented into the row with
            // worldPositionStays false, so it takes the row's local space. Its LayoutElement then
            // fixes its preferred width at 224.
            var quals = ui.DropDownCopy();
            {
                var dd = quals;
                dd.gameObject.transform.SetParent(t, false);
                dd.transform.localPosition = new Vector3(-uiWidth / 2, uiHeight / 2, 0);
                dd.transform.Translate(0, 0, 0, Space.Self);
                var dde = dd.gameObject.AddComponent<LayoutElement>();
                dde.preferredWidth = 224;


                quals.ClearOptions();
                var opts = new List<Dropdown.OptionData>();
                Dropdown.OptionData opt = null;

                // Options are added in QualitySettings.names order, so a dropdown index equals a
                // quality level index and GetQualityLevel can select the current level directly.
                foreach (var lv in QualitySettings.names)
                {
                    opt = new Dropdown.OptionData(lv);
                    opts.Add(opt);

                }
                quals.AddOptions(opts);
                // Setting the value without notify keeps the startup selection from running the
                // mission check and SetQualityLevel.
                quals.SetValueWithoutNotify(QualitySettings.GetQualityLevel());
                quals.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>((int a) =>
                {
                    // If the options were opened from a mission (stage_returnFromOptions is
                    // InGame), only the warning is shown and the quality level stays as it is.
                    // Otherwise the chosen index is applied.
                    if (ui.stage_returnFromOptions == MainUI.Stage.InGame)
                    {
                        MessageBox.QuickMessageBox(onMissionWarning);
                    }
                    else
                    {
                        QualitySettings.SetQualityLevel(quals.value);
                    }

                }));
                optionsPanelOccludables.Add(dd.gameObject);
            }
            //Resolutions
            {
                // Resolutions row, laid out like the quality row: transparent background, label,
                // flexible spacer, then a 224-wide dropdown.
                var ts = MainUI.AutoHTab(section_Graphics);
                MainUI.SetRectSize(ts, width - offset * 4, 64);
                ts.gameObject.GetComponent<Image>().color = Color.clear;
                var tls = MainUI.CreateTextRect(font_MainDarkGreen, ts);
                tls.text = "Resolutions: ";
                tls.gameObject.AddComponent<LayoutElement>();

                var empty = MainUI.CreateEmptyRect(ts);
                var tle = empty.gameObject.AddComponent<LayoutElement>();
                tle.flexibleWidth = 1;

                //Resolutions
                var reses = ui.DropDownCopy();
                {
                    var dd = reses;
                    dd.gameObject.transform.SetParent(ts, false);
                    dd.transform.localPosition = new Vector3(-uiWidth / 2, uiHeight / 2, 0);
                    dd.transform.Translate(0, 0, 0, Space.Self);
                    var dde = dd.gameObject.AddComponent<LayoutElement>();
                    dde.preferredWidth = 224;


                    // Keys are positions in Screen.resolutions and are kept even though small
                    // modes are skipped, because ChangeResExt is given that position. For example,
                    // modes [800x600, 1024x768, 1920x1080] give keys 1 and 2, and the dropdown
                    // shows two entries.
                    Dictionary<int, Resolution> resolutions = new Dictionary<int, Resolution>(); // Convention - <device LISTING index>, <corresponding resolution>
                    int i = 0;
                    foreach (Resolution res in Screen.resolutions)
                    {
                        // Only modes at least 1024 wide and 768 high are offered. i still advances
                        // for skipped modes, so the keys stay aligned with Screen.resolutions.
                        if (res.width >= 1024 && res.height >= 768)

                            resolutions.Add(i, res);

                        i++;
                    }

                    // Option text has the form 1920 x 1080 at 60Hz, listed in the dictionary's
                    // enumeration order.
                    reses.ClearOptions();
                    var opts = new List<Dropdown.OptionData>();
                    Dropdown.OptionData opt = null;
                    // wIndex records the dropdown position j, not the Screen.resolutions key, of
                    // the mode that matches the current resolution in width, height and refresh
                    // rate. It stays -1 if nothing matches, for example below 1024x768, and the
                    // selection is then not set.
                    var wIndex = -1;
                    int j = 0;
                    foreach (var kv in resolutions)
                    {
                        var res = kv.Value;
                        opt = new Dropdown.OptionData(res.width + " x " + res.height + " at " + res.refreshRate + "Hz");
                        opts.Add(opt);


                        if (Screen.currentResolution.width == res.width &&
                            Screen.currentResolution.height == res.height &&
                            Screen.currentResolution.refreshRate == res.refreshRate
                        )
                        {
                            wIndex = j;
                        }
                        j++;
                    }

                    reses.AddOptions(opts);
                    if (wIndex != -1)
                    {
                        reses.SetValueWithoutNotify(wIndex);
                    }
                    // The dropdown position is mapped back to its key by walking the same
                    // unchanged dictionary, so positions line up with how the options were built.
                    // In the example above, position 1 yields key 2. index stays -1 only for a
                    // position past the last entry.
                    reses.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<int>((int a) =>
                    {
                        if (ui.stage_returnFromOptions == MainUI.Stage.InGame)
                        {
                            MessageBox.QuickMessageBox(onMissionWarning);
                        }
                        else
                        {
                            var index = -1;
                            int ii = 0;
                            foreach (var kv in resolutions)
                            {
                                if (ii == reses.value)
                                {
                                    index = kv.Key;
                                    break;
                                }
                                ii++;
                            }


                            // The stage is switched to ChangeRes before ChangeResExt receives the
                            // Screen.resolutions index, and the settings are saved afterwards.
                            MainUI.mainUI.stage = MainUI.Stage.ChangeRes;
                            Main.reader.ChangeResExt(index);
                            reader.SaveSettings();
                        }

                    }));
                    optionsPanelOccludables.Add(dd.gameObject);
                }

                // Proportional UI size shows as on exactly when uiScale equals 1.
                var toggle0 = QuickToggle("Proportional UI size  ", font_MainDarkGreen, section_Graphics, width * 2 - offset * 4);
                toggle0.SetIsOnWithoutNotify(this.reader.quickSettings.uiScale == 1);
                toggle0.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>((bool a) =>
                {
                    // The listener acts only while MainUI is on the Options stage. Outside a
                    // mission it flips uiScale between 1 and 0, so any value other than 1 becomes
                    // 1. It then runs the same ChangeRes stage and ChangeResExt call as the
                    // resolution dropdown, without an index, and saves.
                    if (MainUI.mainUI.stage == MainUI.Stage.Options)
                    {
                        if (ui.stage_returnFromOptions == MainUI.Stage.InGame)
                        {
                            MessageBox.QuickMessageBox(onMissionWarning);
                        }
                        else
                        {
                            if (this.reader.quickSettings.uiScale == 1) this.reader.quickSettings.uiScale = 0;
                            else this.reader.quickSettings.uiScale = 1;
                            MainUI.mainUI.stage = MainUI.Stage.ChangeRes;
                            Main.reader.ChangeResExt();
                            Main.reader.SaveSettings();
                        }

                    }

                }));
            }
        }
        #endregion

        #region Audio
        {
            // The audio rows share one layout: a left-aligned label, a dark flexible bar (black at
            // half alpha, 8 high) filling the middle, a right-aligned number, then a 224-wide
            // slider.
            var t = MainUI.AutoHTab(section_Audio);
            MainUI.SetRectSize(t, width - offset * 4, 64);
            t.gameObject.GetComponent<Image>().color = Color.clear;
            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Master volume";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            {
                // Volume sliders run from 0 to 1. The number shows the value rounded to two
                // decimals: 0.736 becomes Round(73.6) = 74, which gives 0.74.
                var slider = ui.SliderCopy();
                slider.minValue = 0;
                slider.maxValue = 1;
                slider.transform.SetParent(t, false);
                MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
                var sle = slider.gameObject.AddComponent<LayoutElement>();
                sle.preferredWidth = 224;
                slider.SetValueWithoutNotify(reader.quickSettings.masterVolume);
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.masterVolume * 100) / 100).ToString();
                slider.onValueChanged.AddListener((float a) =>
                {
                    // The listener stores the slider's value in quickSettings and refreshes the
                    // number. This listener does not call SaveSettings.
                    reader.quickSettings.masterVolume = slider.value;
                    number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.masterVolume * 100) / 100).ToString();
                });
            }
        }
        {
            // Sound volume row, with the same structure, range and rounding as master volume.
            var t = MainUI.AutoHTab(section_Audio);
            MainUI.SetRectSize(t, width - offset * 4, 64);
            t.gameObject.GetComponent<Image>().color = Color.clear;
            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Sound volume";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var slider = ui.SliderCopy();
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(reader.quickSettings.soundVolume);
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.soundVolume * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                reader.quickSettings.soundVolume = slider.value;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.soundVolume * 100) / 100).ToString();
            });
        }
        {
            // Music volume row. Unlike the two rows above, this row's background Image colour is
            // not changed.
            var t = MainUI.AutoHTab(section_Audio);
            MainUI.SetRectSize(t, width - offset * 4, 64);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Music volume";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var slider = ui.SliderCopy();
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(reader.quickSettings.musicVolume);
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.musicVolume * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                reader.quickSettings.musicVolume = slider.value;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.musicVolume * 100) / 100).ToString();
            });
        }

        {
            // Speech toggle built with QuickToggle. It saves the settings on each change.
            var toggle = QuickToggle("Betty weapon speech  ", font_MainDarkGreen, section_Audio, width * 2 - offset * 4);
            toggle.SetIsOnWithoutNotify(this.reader.quickSettings.bettyWeapons);
            toggle.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>((bool a) =>
            {
                this.reader.quickSettings.bettyWeapons = toggle.isOn;
                this.reader.SaveSettings();
            }));


        }
        #endregion

        #region Controls
        // The Controls section goes into a scroll rect. Its content has a vertical layout with 16
        // padding left and right, and a ContentSizeFitter that sets its height from the rows'
        // preferred heights, so the list can grow past the panel and scroll. rowsize is 40 for the
        // binding rows and changes to 64 for the axis rows.
        var rowsize = 40;
        var scrollrect = ui.NewScrollRect();
        scrollrect.transform.SetParent(section_Controls, false);
        var content = scrollrect.content;
        scrollrect.gameObject.GetComponent<Image>().color = Color.clear;
        var cvlg = content.gameObject.AddComponent<VerticalLayoutGroup>();
        cvlg.padding.left = 16;
        cvlg.padding.right = 16;
        var cct = content.gameObject.AddComponent<ContentSizeFitter>();
        cct.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        cct.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        // The sprite goes to the Image that the scrollbar's Selectable targets. GetComponent on
        // the scrollbar object finds that object's own Image and makes it transparent.
        scrollrect.verticalScrollbar.image.sprite = ui.mLabContainer3;

        scrollrect.verticalScrollbar.GetComponent<Image>().color = Color.clear;
        TitleLabel("C O N T R O L S   S E T U P", font_MainDarkGreen, content);


        #region trapMouse
        {
            // Mouse-confinement row: a right-aligned label 200 wide followed by a 16-wide toggle.
            // The value only goes into quickSettings.trapMouse, which ReEnablePMBrowseAfter reads
            // when it restores the cursor.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width * 2 - offset * 4, rowsize);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Confine mouse to game window";
            tl.alignment = TextAnchor.MiddleRight;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;
            tl.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);

            var toggle = ui.CreateToggle();
            toggle.transform.SetParent(t, false);
            toggle.SetIsOnWithoutNotify(this.reader.quickSettings.trapMouse);
            toggle.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>((bool a) =>
            {
                this.reader.quickSettings.trapMouse = toggle.isOn;
            }));

            var tgle = toggle.gameObject.AddComponent<LayoutElement>();
            tgle.preferredWidth = 16;

            optionsPanelOccludables.Add(t.gameObject);
        }
        // A transparent separator row 4 wide and 16 high that spaces the groups apart.
        QuickSeparator(content, 16, 4);
        #endregion

        #region BindingEntry
        // axisSpriteOverlay is Main.reader.inputs. A binding row is built below for every action
        // of its currentActionMap.
        var axisSpriteOverlay = Main.reader.inputs;

        // One shared dimming overlay (black at half alpha) covers the whole UI size and sits at x
        // = -uiWidth, the same offset Update gives this panel. It starts hidden and is handed to
        // each RebindActionUI as its rebind overlay, with the centred prompt text inside it.
        var rebindPromptField = MainUI.CreateImageRect(ui.page_Main.transform);
        rebindPromptField.gameObject.SetActive(false);
        MainUI.SetRectSize(rebindPromptField.rectTransform, uiWidth, uiHeight);
        rebindPromptField.transform.localPosition = new Vector3(-uiWidth, 0, 0);
        rebindPromptField.color = new Color(0, 0, 0, 0.5f);

        var rebindPrompt = MainUI.CreateTextRect(font_MainDarkGreen, rebindPromptField.transform);
        rebindPrompt.horizontalOverflow = HorizontalWrapMode.Overflow;
        rebindPrompt.verticalOverflow = VerticalWrapMode.Overflow;
        rebindPrompt.alignment = TextAnchor.MiddleCenter;
        foreach (var action in axisSpriteOverlay.currentActionMap.actions)
        {
            // Each row holds the action name (192 wide), a 192-wide line image with a Button used
            // only for highlight colours, one box per binding, and finally a flexible transparent
            // spacer.
            var bindBar = MainUI.AutoHTab(content);
            MainUI.SetRectSize(bindBar, width, rowsize);
            bindBar.gameObject.GetComponent<Image>().color = Color.clear;

            var t = MainUI.CreateTextRect(font_MainDarkGreen, bindBar);
            t.text = action.name;
            t.alignment = TextAnchor.MiddleLeft;
            var tle = t.gameObject.AddComponent<LayoutElement>();
            tle.preferredWidth = 192;
            var im0 = MainUI.CreateImageRect(bindBar);
            im0.sprite = ui.main_line1;
            im0.type = Image.Type.Sliced;
            MainUI.SetRectSize(im0.rectTransform, 128, 24);
            var imleb0 = im0.gameObject.AddComponent<LayoutElement>();
            imleb0.preferredHeight = 2;
            imleb0.preferredWidth = 192;
            imleb0.flexibleWidth = 0;
            var buttn0 = im0.gameObject.AddComponent<Button>();
            buttn0.colors = new ColorBlock { highlightedColor = Color.white, normalColor = Color.clear, pressedColor = Color.white, selectedColor = Color.white, colorMultiplier = 1, fadeDuration = 0.125f };
            // bi counts every entry in action.bindings, composite parts included, so it always
            // equals the binding's index for ApplyBindingOverride.
            if (action.bindings.Count > 0)
            {
                int bi = 0;
                foreach (var binding in action.bindings)
                {
                    // Composite parts get no box of their own. The composite's head binding gets
                    // one box, and its clear button clears all of the composite's parts.
                    if (binding.isPartOfComposite)
                    {; }
                    else


                    {
                        // The binding box is a 128×32 sliced image. Its HorizontalLayoutGroup
                        // lines up the binding text and the two small buttons with 8 padding on
                        // each side, without stretching them.
                        var dfSRImage = MainUI.CreateImageRect(bindBar);
                        dfSRImage.sprite = ui.sprite_dropDownGraphic1;
                        dfSRImage.type = Image.Type.Sliced;
                        MainUI.SetRectSize(dfSRImage.rectTransform, 128, 32);
                        var dfImle = dfSRImage.gameObject.AddComponent<LayoutElement>();
                        dfImle.preferredHeight = 32;
                        dfImle.preferredWidth = 128;
                        dfImle.flexibleWidth = 0;
                        var hzgr = dfSRImage.gameObject.AddComponent<HorizontalLayoutGroup>();
                        hzgr.childForceExpandWidth = false;
                        hzgr.childForceExpandHeight = false;
                        hzgr.childAlignment = TextAnchor.MiddleLeft;
                        hzgr.padding.left = 8;
                        hzgr.padding.right = hzgr.padding.left;
                        // A separate RebindActionUI is added to the row for each binding, so a row
                        // with several bindings carries several of these components. Each one is
                        // tied to one binding id below.
                        var rauu = bindBar.gameObject.AddComponent<RebindActionUI>();
                        var xmarkImage = MainUI.CreateImageRect(dfSRImage.transform);
                        MainUI.SetRectSize(xmarkImage.rectTransform, 18, 18);
                        xmarkImage.sprite = ui.sprite_checked;
                        var xbutt = xmarkImage.gameObject.AddComponent<Button>();
                        // The checked-sprite button restores the binding's default through its own
                        // RebindActionUI.
                        xbutt.onClick.AddListener(() =>
                        {
                            rauu.ResetToDefault();
                        });
                        RectTransformToolTip.Create("Reset this binding", xmarkImage.rectTransform, new Vector3());

                        var setNullImage = MainUI.CreateImageRect(dfSRImage.transform);
                        MainUI.SetRectSize(setNullImage.rectTransform, 18, 18);
                        setNullImage.sprite = ui.sprite_unchecked;
                        var nulbutt = setNullImage.gameObject.AddComponent<Button>();
                        {
                            // bi is copied because the closure would otherwise read the counter
                            // after the loop has advanced it. binding is copied too, so the
                            // closure holds this iteration's binding.
                            var inputSystemIsTerrible = bi;
                            var horrible = binding;
                            nulbutt.onClick.AddListener(() =>
                            {
                                // Clearing a composite writes an empty override to each following
                                // binding while it is a composite part, and stops at the first one
                                // that is not. With bindings [0 composite, 1–4 its parts, 5 a
                                // stick], clearing index 0 overrides 1 to 4 and leaves 5 alone.
                                // For a plain binding, the action is disabled first and only its
                                // own index is overridden.
                                if (horrible.isComposite)
                                {
                                    for (var part = inputSystemIsTerrible + 1; part < action.bindings.Count
                                        && action.bindings[part].isPartOfComposite; part++)
                                        action.ApplyBindingOverride(part, "");
                                }
                                else
                                {
                                    rauu.actionReference.action.Disable();
                                    action.ApplyBindingOverride(inputSystemIsTerrible, "");
                                }
                            });
                            RectTransformToolTip.Create("Clear this binding", setNullImage.rectTransform, new Vector3());
                            // Both small buttons share the same colours: half-transparent white at
                            // rest, full white on hover or press, and invisible when disabled.
                            var sccb = new ColorBlock { normalColor = new Color(1, 1, 1, 0.5f), selectedColor = new Color(1, 1, 1, 0.5f), disabledColor = Color.clear, pressedColor = Color.white, highlightedColor = new Color(1, 1, 1, 1), colorMultiplier = 1 };
                            xbutt.colors = sccb;
                            nulbutt.colors = sccb;
                        }
                        // The binding label uses the main_green font and starts as N/A. Clicking
                        // it disables the action and starts interactive rebinding through the
                        // RebindActionUI.
                        var bindingText = MainUI.CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "main_green"), dfSRImage.transform);
                        bindingText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 96);
                        bindingText.text = "N/A";
                        bindingText.alignment = TextAnchor.MiddleLeft;
                        var btle4 = bindingText.gameObject.AddComponent<LayoutElement>();
                        btle4.flexibleWidth = 1;
                        bindingText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 24);

                        // The RebindActionUI receives a new InputActionReference for this action,
                        // the action-name label, this binding's id as a string, the shared overlay
                        // and prompt, and the text in which to show the binding.
                        var ara = InputActionReference.Create(action);
                        rauu.actionReference = ara;
                        rauu.actionLabel = t;
                        rauu.bindingId = binding.id.ToString();
                        rauu.rebindOverlay = rebindPromptField.gameObject;
                        rauu.rebindPrompt = rebindPrompt;
                        rauu.bindingText = bindingText;
                        bindingText.gameObject.AddComponent<Button>().onClick.AddListener(() =>
                        {
                            rauu.actionReference.action.Disable();
                            rauu.StartInteractiveRebind();
                        });

                        // The children were created in the order reset, clear, text. Moving clear
                        // and then reset to the end leaves text, clear, reset from left to right.
                        setNullImage.transform.SetAsLastSibling();
                        xmarkImage.transform.SetAsLastSibling();
                    }
                    bi++;
                }
            }
            // A transparent spacer with flexibleWidth 1 takes the row's remaining width after the
            // binding boxes.
            var rt0 = MainUI.CreateImageRect(bindBar);
            rt0.color = Color.clear;
            MainUI.SetRectSize(rt0.rectTransform, 128, 24);
            var imle0 = rt0.gameObject.AddComponent<LayoutElement>();
            imle0.preferredHeight = 2;
            imle0.preferredWidth = 192;
            imle0.flexibleWidth = 1;
            // The whole row, not each box, goes into the occludables list.
            optionsPanelOccludables.Add(bindBar.gameObject);
        }
        #endregion cAxisSetup
        TitleLabel("M O V E M E N T   A X E S", font_MainDarkGreen, content);

        // Axis rows from here on are 64 high.
        rowsize = 64;
        #region TorsoTwistSens
        {
            // Torso twist row. The sign of axisZsens stores inversion and its magnitude stores the
            // sensitivity: the toggle shows whether it is negative, and the slider shows its
            // absolute value.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Torso twist sensitivity";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var toggle = ui.CreateToggle();
            toggle.transform.SetParent(t, false);
            // isOn is set before the listener is attached, so no handler runs at this point.
            toggle.isOn = reader.quickSettings.axisZsens < 0 ? true : false;
            var tgle = toggle.gameObject.AddComponent<LayoutElement>();
            tgle.preferredWidth = 16;
            // The toggle flips the sign only when the sign disagrees with the toggle, so repeated
            // or redundant events leave the value alone. A sensitivity of 0 becomes -0, which is
            // not below 0.
            toggle.onValueChanged.AddListener((bool a) =>
            {
                if (toggle.isOn)
                {
                    if (reader.quickSettings.axisZsens >= 0)
                        reader.quickSettings.axisZsens *= -1;
                }
                else
                {
                    if (reader.quickSettings.axisZsens < 0)
                        reader.quickSettings.axisZsens *= -1;
                }
            });


            var invert = MainUI.CreateTextRect(font_MainDarkGreen, t);
            invert.text = "Invert";
            invert.alignment = TextAnchor.MiddleRight;
            var itle = invert.gameObject.AddComponent<LayoutElement>();
            itle.flexibleWidth = 0;
            invert.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);

            // Clicking the Invert label changes the toggle through isOn, so the toggle's listener
            // runs and flips the sign.
            invert.gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                toggle.isOn = !toggle.isOn;
            });

            var slider = ui.SliderCopy();
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            // The slider shows the magnitude, and the number shows the rounded magnitude: -0.456
            // gives Round(-45.6) = -46, then -0.46, shown as 0.46.
            slider.SetValueWithoutNotify(Mathf.Abs(reader.quickSettings.axisZsens));
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZsens * 100) / 100).ToString();
            // The slider writes its value back with the toggle's sign, then re-syncs the toggle
            // from the result, so the toggle listener finds the sign already matching. At 0 with
            // invert on, the stored -0 is not below 0, so the toggle turns itself off.
            slider.onValueChanged.AddListener((float a) =>
            {
                if (toggle.isOn)
                    reader.quickSettings.axisZsens = -slider.value;
                else reader.quickSettings.axisZsens = slider.value;

                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZsens * 100) / 100).ToString();
                toggle.isOn = reader.quickSettings.axisZsens < 0 ? true : false;
            });

            // The toggle and the Invert label are moved to the end of the row, after the slider
            // and number.
            toggle.transform.SetAsLastSibling();
            invert.transform.SetAsLastSibling();
            optionsPanelOccludables.Add(t.gameObject);

        }
        {
            // Deadzone row for the same axis. No min or max is set here, so the slider keeps the
            // range of the copy returned by ui.SliderCopy. The stored value is applied both
            // without and with notification, and the row ends with an empty spacer 64 wide.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Deadzone";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var slider = ui.SliderCopy();
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(reader.quickSettings.axisZdeadZone);
            slider.value = reader.quickSettings.axisZdeadZone;
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZdeadZone * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                reader.quickSettings.axisZdeadZone = slider.value;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisZdeadZone * 100) / 100).ToString();
            });
            var sp3 = MainUI.CreateEmptyRect(t);
            sp3.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            var spLe3 = sp3.gameObject.AddComponent<LayoutElement>();
            spLe3.preferredWidth = 64;

            optionsPanelOccludables.Add(t.gameObject);
        }
        QuickSeparator(content, 16, 4);
        #endregion

        #region TorsoPitchSens
        {
            // The torso pitch rows follow the torso twist pattern, using axisYsens for the signed
            // sensitivity and axisYdeadZone for the deadzone.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);
            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Torso pitch sensitivity";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var toggle = ui.CreateToggle();
            toggle.transform.SetParent(t, false);
            toggle.isOn = reader.quickSettings.axisYsens < 0 ? true : false;
            var tgle = toggle.gameObject.AddComponent<LayoutElement>();
            tgle.preferredWidth = 16;
            toggle.onValueChanged.AddListener((bool a) =>
            {
                if (toggle.isOn)
                {
                    if (reader.quickSettings.axisYsens >= 0)
                        reader.quickSettings.axisYsens *= -1;
                }
                else
                {
                    if (reader.quickSettings.axisYsens < 0)
                        reader.quickSettings.axisYsens *= -1;
                }
            });


            var invert = MainUI.CreateTextRect(font_MainDarkGreen, t);
            invert.text = "Invert";
            invert.alignment = TextAnchor.MiddleRight;
            var itle = invert.gameObject.AddComponent<LayoutElement>();
            itle.flexibleWidth = 0;
            invert.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);

            invert.gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                toggle.isOn = !toggle.isOn;
            });

            var slider = ui.SliderCopy();
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(Mathf.Abs(reader.quickSettings.axisYsens));
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYsens * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                if (toggle.isOn)
                    reader.quickSettings.axisYsens = -slider.value;
                else
                    reader.quickSettings.axisYsens = slider.value;

                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYsens * 100) / 100).ToString();
                toggle.isOn = reader.quickSettings.axisYsens < 0 ? true : false;
            });

            toggle.transform.SetAsLastSibling();
            invert.transform.SetAsLastSibling();
            optionsPanelOccludables.Add(t.gameObject);
        }
        {
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Deadzone";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var slider = ui.SliderCopy();
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(reader.quickSettings.axisYdeadZone);
            slider.value = reader.quickSettings.axisYdeadZone;
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYdeadZone * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                reader.quickSettings.axisYdeadZone = slider.value;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisYdeadZone * 100) / 100).ToString();
            });
            var sp3 = MainUI.CreateEmptyRect(t);
            sp3.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            var spLe3 = sp3.gameObject.AddComponent<LayoutElement>();
            spLe3.preferredWidth = 64;

            optionsPanelOccludables.Add(t.gameObject);

        }
        QuickSeparator(content, 16, 4);
        #endregion
        #region LegTurningSens
        {
            // The leg turning rows follow the same pattern, using axisXsens and axisXdeadZone.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);
            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Leg turning sensitivity";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var toggle = ui.CreateToggle();
            toggle.transform.SetParent(t, false);
            toggle.isOn = reader.quickSettings.axisXsens < 0 ? true : false;
            var tgle = toggle.gameObject.AddComponent<LayoutElement>();
            tgle.preferredWidth = 16;
            toggle.onValueChanged.AddListener((bool a) =>
            {
                if (toggle.isOn)
                {
                    if (reader.quickSettings.axisXsens >= 0)
                        reader.quickSettings.axisXsens *= -1;
                }
                else
                {
                    if (reader.quickSettings.axisXsens < 0)
                        reader.quickSettings.axisXsens *= -1;
                }
            });


            var invert = MainUI.CreateTextRect(font_MainDarkGreen, t);
            invert.text = "Invert";
            invert.alignment = TextAnchor.MiddleRight;
            var itle = invert.gameObject.AddComponent<LayoutElement>();
            itle.flexibleWidth = 0;
            invert.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);

            invert.gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                toggle.isOn = !toggle.isOn;
            });

            var slider = ui.SliderCopy();
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(Mathf.Abs(reader.quickSettings.axisXsens));
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXsens * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                if (toggle.isOn)
                    reader.quickSettings.axisXsens = -slider.value;
                else reader.quickSettings.axisXsens = slider.value;

                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXsens * 100) / 100).ToString();
                toggle.isOn = reader.quickSettings.axisXsens < 0 ? true : false;
            });

            toggle.transform.SetAsLastSibling();
            invert.transform.SetAsLastSibling();
            optionsPanelOccludables.Add(t.gameObject);
        }
        {
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Deadzone";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var slider = ui.SliderCopy();
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(reader.quickSettings.axisXdeadZone);
            slider.value = reader.quickSettings.axisXdeadZone;
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXdeadZone * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                reader.quickSettings.axisXdeadZone = slider.value;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.axisXdeadZone * 100) / 100).ToString();
            });
            var sp3 = MainUI.CreateEmptyRect(t);
            sp3.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            var spLe3 = sp3.gameObject.AddComponent<LayoutElement>();
            spLe3.preferredWidth = 64;

            optionsPanelOccludables.Add(t.gameObject);

        }
        QuickSeparator(content, 16, 4);
        #endregion

        #region MouseTorsoTwistSens
        {
            // Mouse twist sensitivity has no invert toggle, and its slider runs from 0.25 to 1.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width - offset * 4, rowsize);
            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Mouse torso twist sensitivity (Experimental)";
            tl.alignment = TextAnchor.MiddleLeft;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;


            var im = MainUI.CreateImageRect(t);
            im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            im.color = new Color(0, 0, 0, 0.5f);
            var imle = im.gameObject.AddComponent<LayoutElement>();
            imle.flexibleWidth = 1;

            var number = MainUI.CreateTextRect(font_MainDarkGreen, t);
            number.alignment = TextAnchor.MiddleRight;
            var nlle = number.gameObject.AddComponent<LayoutElement>();
            nlle.flexibleWidth = 0;

            var slider = ui.SliderCopy();
            slider.minValue = .25f;
            slider.maxValue = 1;
            slider.transform.SetParent(t, false);
            MainUI.SetRectSize(slider.transform as RectTransform, 128, 18);
            var sle = slider.gameObject.AddComponent<LayoutElement>();
            sle.preferredWidth = 224;
            slider.SetValueWithoutNotify(reader.quickSettings.torsoTwistMouseSens);
            slider.value = reader.quickSettings.torsoTwistMouseSens;
            number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.torsoTwistMouseSens * 100) / 100).ToString();
            slider.onValueChanged.AddListener((float a) =>
            {
                reader.quickSettings.torsoTwistMouseSens = slider.value;
                number.text = Mathf.Abs(Mathf.Round(reader.quickSettings.torsoTwistMouseSens * 100) / 100).ToString();
            });
            var sp3 = MainUI.CreateEmptyRect(t);
            sp3.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 8);
            var spLe3 = sp3.gameObject.AddComponent<LayoutElement>();
            spLe3.preferredWidth = 64;

            optionsPanelOccludables.Add(t.gameObject);

        }
        #endregion
        QuickSeparator(content, 16, 4);
        #region AutoTorsoReturnReq
        {
            // Auto-return row, built like the mouse-confinement row but 64 high. It writes only to
            // quickSettings.torsoAutoReturn.
            var t = MainUI.AutoHTab(content);
            MainUI.SetRectSize(t, width * 2 - offset * 4, rowsize);

            var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
            tl.text = "Torso auto-return";
            tl.alignment = TextAnchor.MiddleRight;
            var tle = tl.gameObject.AddComponent<LayoutElement>();
            tle.flexibleWidth = 0;
            tl.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);

            var toggle = ui.CreateToggle();
            toggle.transform.SetParent(t, false);
            toggle.SetIsOnWithoutNotify(this.reader.quickSettings.torsoAutoReturn);
            toggle.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<bool>((bool a) =>
            {
                this.reader.quickSettings.torsoAutoReturn = toggle.isOn;
            }));

            var tgle = toggle.gameObject.AddComponent<LayoutElement>();
            tgle.preferredWidth = 16;

            optionsPanelOccludables.Add(t.gameObject);

        }
        // A separator one row high pads the end of the scrolling content.
        QuickSeparator(content, rowsize, 4);
        #endregion
        #endregion
        #endregion

        // The menu registers itself with MainUI only after every section has been built.
        ui.optionsMenu = this;
    }

    /// <summary>
    /// Builds a transparent row 64 high and w wide under the given parent, with a right-aligned
    /// label 200 wide and a 16-wide toggle. It returns the toggle with no state and no listener,
    /// and callers set both. Despite the parameter name, it is also used for the Audio section.
    /// </summary>
    Toggle QuickToggle(string v, MainUI.ZFont font_MainDarkGreen, RectTransform section_Graphics, float w)
    {
        var t = MainUI.AutoHTab(section_Graphics);
        MainUI.SetRectSize(t, w, 64);
        t.gameObject.GetComponent<Image>().color = Color.clear;
        var tl = MainUI.CreateTextRect(font_MainDarkGreen, t);
        tl.text = v;
        tl.alignment = TextAnchor.MiddleRight;
        var tle = tl.gameObject.AddComponent<LayoutElement>();
        tle.flexibleWidth = 0;
        tl.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 200);

        var toggle0 = ui.CreateToggle();
        toggle0.transform.SetParent(t, false);

        var tgle0 = toggle0.gameObject.AddComponent<LayoutElement>();
        tgle0.preferredWidth = 16;

        return toggle0;
    }

    /// <summary>
    /// Adds a transparent row v wide and tabHeight high. The parent's vertical layout uses the
    /// LayoutElement's preferred height to space it.
    /// </summary>
    private void QuickSeparator(RectTransform srParent, float tabHeight, float v)
    {
        var sp = MainUI.AutoHTab(srParent);
        MainUI.SetRectSize(sp, v, tabHeight);
        sp.gameObject.GetComponent<Image>().color = Color.clear;
        var sple = sp.gameObject.AddComponent<LayoutElement>();
        sple.preferredHeight = tabHeight;
    }

    /// <summary>
    /// Adds a left-aligned heading directly to the parent. The rect is 128 square, but the layout
    /// gives it its preferred height of 64.
    /// </summary>
    private void TitleLabel(string v, MainUI.ZFont font_MainDarkGreen, RectTransform srParent)
    {

        var t = MainUI.CreateTextRect(font_MainDarkGreen, srParent);
        t.text = v;
        t.alignment = TextAnchor.MiddleLeft;
        MainUI.SetRectSize(t.rectTransform, 128, 128);
        var tle = t.gameObject.AddComponent<LayoutElement>();
        tle.preferredHeight = 64;

    }

    // Update is called once per frame
    void Update()
    {
        // Every frame the panel is pinned at x = -uiWidth and sized to the full UI width by
        // uiHeight − 256, so it follows changes in MainUI's size. With uiHeight 1080 it is 824
        // high.
        transform.localPosition = new Vector3(-uiWidth, 0, 0);
        MainUI.SetRectSize(transform as RectTransform, uiWidth, uiHeight - 256);
    }
    /// <summary>
    /// The values match the four tab buttons and section panels. Graphics is the default value of
    /// an unset section field.
    /// </summary>
    public enum Section
    {
        Graphics,
        Audio,
        Controls,
        System
    }

    /// <summary>
    /// Steps before the assignment to section act on the old tab and panel, because sectionTab and
    /// sectionPanel look up section on every access. Steps after the assignment act on the new
    /// ones. The old tab gets ColorTint, tabColors and a white image back, and the new tab loses
    /// its transition and turns black.
    /// </summary>
    internal void TabChange(Section s)
    {
        if (s != this.section)
        {
            this.sectionTab.transition = Selectable.Transition.ColorTint;
            this.sectionTab.colors = this.tabColors;
            this.sectionTab.image.color = Color.white;
            this.sectionPanel.gameObject.SetActive(false);
            this.section = s;
            this.sectionTab.transition = Selectable.Transition.None;
            this.sectionTab.image.color = Color.black;
            this.sectionPanel.gameObject.SetActive(true);
            switch (s)
            {
                case Section.Controls:
                    // Entering Controls creates an AxisDebugger from prefabs[2] under MainUI,
                    // unless AxisDebugger.main already exists. Any other tab destroys it, unless
                    // its keepVisible toggle is on.
                    if (AxisDebugger.main == null)
                    {
                        var axDebuggerMain = Instantiate(MainUI.mainUI.prefabs[2]);
                        axDebuggerMain.transform.SetParent(MainUI.mainUI.gameObject.transform, false);
                    }
                    break;
                default:
                    if (AxisDebugger.main != null)
                        if (!AxisDebugger.main.keepVisible.isOn)
                            Destroy(AxisDebugger.main.gameObject);
                    break;
            }
        }
    }

    /// <summary>
    /// Panels and buttons for the four sections, picked by section in sectionPanel and sectionTab.
    /// </summary>
    public RectTransform section_Graphics;
    public RectTransform section_Audio;
    public RectTransform section_Controls;
    public RectTransform section_System;
    public Button tabButton_Graphics;
    public Button tabButton_Audio;
    public Button tabButton_Controls;
    public Button tabButton_System;
    /// <summary>
    /// Field showing the configured location. TestPMLocation writes the tested path into it on
    /// success.
    /// </summary>
    public InputField pmLocation;
    /// <summary>
    /// Colours given back to a tab when it stops being the selected one.
    /// </summary>
    public ColorBlock tabColors;
    public ColorBlock tabColorsSel;
    /// <summary>
    /// Collects the quality and resolution dropdowns and the Controls rows built in Start.
    /// </summary>
    private List<GameObject> optionsPanelOccludables;
    internal static void SetOccludables(bool t)
    {
    }

    /// <summary>
    /// Toggle bound to quickSettings.usePMData in Start.
    /// </summary>
    public Toggle usePM;


    /// <summary>
    /// Shortcuts to MainUI's size, MainUI.mainUI and Main.reader, read fresh on each access.
    /// </summary>
    internal float uiWidth => MainUI.uiWidth;

    internal float uiHeight => MainUI.uiHeight;
    internal MainUI ui => MainUI.mainUI;
    internal Main reader => Main.reader;


    /// <summary>
    /// Panel for the current section, or null for a value outside the enum. TabChange relies on
    /// this being recomputed after section changes.
    /// </summary>
    private RectTransform sectionPanel
    {
        get
        {
            switch (section)
            {
                case Section.Graphics:
                    return section_Graphics;
                case Section.Audio:
                    return section_Audio;
                case Section.Controls:
                    return section_Controls;
                case Section.System:
                    return section_System;
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Tab button for the current section, or null for a value outside the enum.
    /// </summary>
    private Button sectionTab
    {
        get
        {
            switch (section)
            {
                case Section.Graphics:
                    return tabButton_Graphics;
                case Section.Audio:
                    return tabButton_Audio;
                case Section.Controls:
                    return tabButton_Controls;
                case Section.System:
                    return tabButton_System;
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Current section. Start neither calls TabChange nor changes panel visibility.
    /// </summary>
    public Section section;


    /// <summary>
    /// Set while a file panel request is recent, and cleared by ReEnablePMBrowseAfter one second
    /// later.
    /// </summary>
    private bool dontOpenAgain = false;
    /// <summary>
    /// Passes the application's persistent data folder to OpenInFileBrowser.
    /// </summary>
    public void OpenMetadata()
    {
        OpenInFileBrowser.Open(Application.persistentDataPath);
    }

    /// <summary>
    /// Shows the cursor and opens an asynchronous panel filtered to .exe files, starting in
    /// Application.dataPath with single selection. Further calls are ignored until the coroutine
    /// resets dontOpenAgain one second later, whether or not the panel has closed by then.
    /// </summary>
    public void SelectPMFolder()
    {
        if (!dontOpenAgain)
        {

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            dontOpenAgain = true;
            var extensions = new[] {
                new ExtensionFilter("Executable", "exe")
            };
            StandaloneFileBrowser.OpenFilePanelAsync("Select Pirate's Moon Mech3.exe", Application.dataPath, extensions, false, (string[] paths) =>
            {
                // Cancelling yields null or no paths and changes nothing. Only the first path is
                // used, and it is the directory that gets tested, not the executable: a file
                // D/x.exe tests D. Only a passing directory is stored and saved.
                if (paths != null && paths.Length > 0)
                {
                    var dirName = System.IO.Path.GetDirectoryName(paths[0]);
                    if (TestPMLocation(dirName))
                    {
                        reader.quickSettings.pmLocation = dirName;
                        Main.reader.SaveSettings();
                    }
                }
            }

        );
            StartCoroutine(ReEnablePMBrowseAfter());


        }

    }

    /// <summary>
    /// Returns true if loading the library from trimmed + "/zbd" throws nothing. Any exception is
    /// caught, reported in a message box, and gives false. On success the field is updated and a
    /// message or dialog is shown.
    /// </summary>
    private bool TestPMLocation(string trimmed)
    {
        bool result = false;
        try
        {
            reader.LoadMechlibPM(trimmed + "/zbd");
            // The field shows the tested path; setting its text does not run its onEndEdit
            // listener.
            pmLocation.text = trimmed;
            string response = "Pirate's Moon successfully located!";
            bool needSave = false;
            // When reader.usePMData is false, the message becomes a dialog. OK sets
            // quickSettings.usePMData, saves and quits the application, while LATER does nothing.
            if (!reader.usePMData)
            {
                needSave = true;
                response += "\n\nIt is however not enabled. Would you like to do so now?" +
                    "\nThis requires a game restart.";
            }
            if (!needSave)
                MessageBox.QuickMessageBox(response);
            else MessageBox.QuickDialog(response, () =>
            {
                reader.quickSettings.usePMData = true;
                reader.SaveSettings();
                Application.Quit();
            }, () =>
            {
            }, "OK", "LATER");
            result = true;
        }
        catch
        {
            MessageBox.QuickMessageBox("Selected location doesn't look like a\nPirate's Moon setup folder...");
        }
        return result;
    }

    /// <summary>
    /// Runs one second after the panel request. It hides the cursor again, confines it only if
    /// trapMouse is set, and lets SelectPMFolder open a panel again.
    /// </summary>
    IEnumerator ReEnablePMBrowseAfter()
    {
        yield return new WaitForSeconds(1);
        Cursor.visible = false;
        if (reader.quickSettings.trapMouse)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
        dontOpenAgain = false;
    }

    /// <summary>
    /// Forwards to MainUI's ReturnFromOptions.
    /// </summary>
    public void ReturnFromOptions()
    {
        MainUI.mainUI.ReturnFromOptions();
    }
}
