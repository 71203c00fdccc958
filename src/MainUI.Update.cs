/*
 * Runs the menu and in-game HUD each frame as a state machine keyed on the `stage` field. Update
 * places the software cursor, sets the OS cursor lock and visibility, switches between the HUD and
 * the menu GUI, and pins menu pages for settled stages. It then advances the transition stages
 * through the shared `timer` field and the swipe material, moving to the next stage when `timer`
 * reaches 1. After that it creates HUD widgets for the player mech once one exists, updates them,
 * and toggles the sliding dev console, whose log lines are appended at end of frame; LateUpdate
 * then refreshes the reticle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour {

    /// <summary>
    /// True offline; in a networked session it is true only when the bench wrapper reports admin
    /// rights.
    /// </summary>
    internal static bool cheatsAllowed { 
		get {
			bool allowed = true;
			if (Main.reader.networked) {
                if (!Main.reader.netBenchWrapper.admin)
                {
                    allowed = false;
                }
            }
			return allowed;
		} 
	}

    private void Update() {
        // The software cursor follows the mouse in every menu stage, and in game only while the
        // console is open; otherwise it is parked ten UI widths and heights off-screen.
        if (stage != Stage.InGame || stage == Stage.InGame && console) {
            cursorUI.transform.localPosition = transform.InverseTransformPoint(new Vector3(Main.mousePosition.x, Main.mousePosition.y));
            // Moving it to the last sibling draws it above every other element under the same
            // parent.
            cursorUI.transform.SetAsLastSibling();
            // Mapping the unit vector into the parent's local space gives the inverse of the
            // parent's scale, so the cursor keeps roughly unit world size whatever the canvas
            // scale is.
            Vector3 ntra = cursorUI.transform.parent.InverseTransformVector(Vector3.one);
			cursorUI.transform.localScale = ntra;
		} else {
			cursorUI.transform.localPosition = new Vector3(-uiWidth*10, -uiHeight*10, 0);
		}

        // Background UV scrolls with the main page for a parallax effect: page_Main at
        // (-uiWidth,0,0) gives (-1,0,0), negated (1,0,0), divided by 16 gives an offset of 0.0625.
        commonBG.material.SetVector("_UVOffset", -(page_Main.localPosition / uiWidth) / 16);
        bannerBG.material.SetVector("_UVOffset", -(page_Main.localPosition / uiWidth) / 16);

        // Outside the mech lab, the OS cursor shows in commander mode or for a networked admin,
        // and lock follows the trapMouse setting; inside the mech lab it is always shown and
        // unlocked.
        bool activateCursor = true;
        if (mechLab == null)
        {
            if (!reader.commanderMode)
            {
                activateCursor = false;
            }
            else {
                activateCursor = true;
            }
            if (reader.networked && reader.netBenchWrapper.admin)
            {
                activateCursor = true;
            }

            if (reader.quickSettings.trapMouse)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
            else {
                Cursor.lockState = CursorLockMode.None;

            }
        }
        else {
            activateCursor = true;
            Cursor.lockState = CursorLockMode.None;

        }

        Cursor.visible = activateCursor;

		// The HUD is live during the splash stages and in game; every other stage, Pause included,
		// shows the menu GUI instead.
		switch (stage) {
			case Stage.InitSplash:
			case Stage.EngineSplash:
			case Stage.InGame:
				HUD.gameObject.SetActive(true);
				rGUI.gameObject.SetActive(false);
				break;
			default:
				HUD.gameObject.SetActive(false);
				rGUI.gameObject.SetActive(true);
				break;
		}
		// Settled stages snap pages to whole-pixel multiples of the width, matching the end points
		// of the slide transitions below.
		int intUIWidth = (int)uiWidth;
		switch (stage) {
			case Stage.Main:
				SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
				break;
			case Stage.Options:
				page_Main.localPosition = new Vector3(intUIWidth, 0, 0);
				break;
			case Stage.MultiplayerSetup:

				page_Main.localPosition = new Vector3(-intUIWidth, 0, 0);
				page_MultiplayerSetup.localPosition = new Vector3(intUIWidth, 0, 0);
				SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);

				break;
			case Stage.MultiplayerLobby:

				page_Main.localPosition = new Vector3(-(intUIWidth * 2), 0, 0);
				page_MultiplayerSetup.localPosition = new Vector3(intUIWidth, 0, 0);
				SetRectSize(mpBGBanner.rectTransform, uiWidth, 256);
				break;
			default:
				break;
		}

		// Escape in menu stages steps back one level; in game it is handled separately inside the
		// InGame case.
		if (Keyboard.current[UnityEngine.InputSystem.Key.Escape].wasPressedThisFrame) {
			switch (stage) {

				case Stage.MultiplayerSetup:
					stage = Stage.MultiplayerSetup_BackToMain;
					break;
				case Stage.Options:
					optionsMenu.ReturnFromOptions();
					break;
				case Stage.Main:
					if (iaOccluder != null)
					{
						Destroy(iaOccluder.gameObject);
					}
					break;
			}

		}


        // Most transitions advance `timer` toward 1 at 4 per second, so they take 0.25 s when
        // starting from 0.
        switch (stage) {
            case Stage.Options_Goto:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                // Slides the main page from 0 to +uiWidth; at timer 0.5 it sits at half the width.
                Vector3 transition = Vector3.Lerp(Vector3.zero, new Vector3(intUIWidth, 0, 0), timer);
                page_Main.localPosition = transition;
                if (timer >= 1)
                {
                    stage = Stage.Options;
                    timer = 0;
                }
                break;
            case Stage.Options_BackToMain:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                // Runs the Options slide in reverse: 1 - timer moves the page from +uiWidth back
                // to 0.
                Vector3 transition3 = Vector3.Lerp(Vector3.zero, new Vector3(intUIWidth, 0, 0), 1 - timer);
                page_Main.localPosition = transition3;
                if (timer >= 1)
                {
                    stage = Stage.Main;
                }
                break;
            case Stage.MultiplayerSetup_BackToMain:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                // Reverse of MultiplayerSetup_Goto, returning the page from -uiWidth to 0.
                Vector3 transition4 = Vector3.Lerp(Vector3.zero, new Vector3(-intUIWidth, 0, 0), 1 - timer);
                page_Main.localPosition = transition4;
                if (timer >= 1)
                {
                    stage = Stage.Main;
                }
                break;
            case Stage.MultiplayerSetup_Goto:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                Vector3 transition2 = Vector3.Lerp(Vector3.zero, new Vector3(-intUIWidth, 0, 0), timer);
                page_Main.localPosition = transition2;
                
                if (timer >= 1)
                {
                    stage = Stage.MultiplayerSetup;
                }
                break;

            case Stage.MultiplayerLobby_Goto:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                // Continues from the setup page position (-uiWidth) to the lobby position (-2 *
                // uiWidth).
                Vector3 transition6 = Vector3.Lerp(new Vector3(-intUIWidth, 0, 0), new Vector3(-(intUIWidth * 2), 0, 0), timer);
                page_Main.localPosition = transition6;
                if (timer >= 1)
                {
                    stage = Stage.MultiplayerLobby;
                }
                break;
            case Stage.Splash:
                // Splash holds for 0.5 s before opening the swipe into the main menu.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 2);
                if (timer >= 1)
                {
                    timer = 0;
                    stage = Stage.Main_GoTo;
                    SwipeReset();
                }
                break;
            case Stage.Main_GoTo:
                // This stage lasts 1 s, while the swipe-close value eases to 0 at 2 per second and
                // is fully open after 0.5 s when starting from 1.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime);
                swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0, Time.deltaTime * 2));
                if (timer >= 1)
                {
                    timer = 0;
                    // Networked sessions go straight to the lobby slide and refresh its area list;
                    // offline play lands on the main menu.
                    if (!networked)
                    {
                        stage = Stage.Main;
                    }
                    else {
                        stage = Stage.MultiplayerLobby_Goto;
                        mainUI.AreaListMP_Refresh();
                    }
                    // On return to the menu, the last mech-lab variant is fully repaired and
                    // stored back into Main.lastMechlabVariant.
                    if (Main.lastMechlabVariant != null)
                    {
                        VariantMini mini = (VariantMini)Main.lastMechlabVariant;
                        mini.FullRepair();
                        Main.lastMechlabVariant = mini;
                    }
                }
                break;
            case Stage.ChangeRes:
                // Drives the swipe fully closed and opening over 0.25 s; this stage has no exit
                // here.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, timer);
                break;
            case Stage.PrepareLaunch:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, timer);
                // Once the swipe is done, sets up the loading screen and starts the letter-open
                // step.
                if (timer >= 1)
                {
                    stage = Stage.LoadWorld_GoTo;
                    // Starting at -0.5 makes the next stage take 1.5 / 4 = 0.375 s, and its letter
                    // value starts at -0.25.
                    timer = -0.5f;
                    RectTransform mapParent = null;
                    // Shows the satellite map for the current world at half scale, if one is
                    // registered, with the swipe kept on top of it.
                    SatMap.satmapParents.TryGetValue(Main.NametoWorldID(reader.cWorld), out mapParent);
                    if (mapParent != null)
                    {
                        satMapScreen.gameObject.SetActive(true);
                        mapParent.gameObject.SetActive(true);
                        mapParent.localScale = Vector3.one * 0.5f;
                        swipe.rectTransform.SetAsLastSibling();
                        if (reader.cCustomArea != null)
                        {
                            Vector3 totalSpawn = Vector3.zero;
                            if (reader.cCustomArea.spawnPoints != null)
                            {
                                int amt = 0;
                                if (reader.netBenchWrapper != null)
                                {

                                    AreaAsset[] assets = reader.netBenchWrapper.customAreaAssets.Values.ToArray();
                                    foreach (AreaAsset aa in assets)
                                    {
                                        if (aa.pdu.shardChannel == reader.cCustomArea.ID)
                                        {
                                            totalSpawn += aa.spawnLocation;
                                            amt++;
                                        }
                                    }
                                }
                                if (amt == 0)
                                {
                                    foreach (SerVector3 spa in reader.cCustomArea.spawnPoints)
                                    {
                                        totalSpawn += spa;
                                        amt++;
                                    }
                                }
                                if (amt > 0)
                                {
                                    // Example: spawns (100,0,200) and (300,0,400) average to
                                    // (200,0,300); with y dropped and scaled by 0.5 that is
                                    // (100,0,150), so the map moves to (-100,-150).
                                    totalSpawn /= amt;
                                    totalSpawn.y = 0;
                                    totalSpawn *= mapParent.localScale.x;
                                    mapParent.localPosition = new Vector3(-totalSpawn.x, -totalSpawn.z);
                                }
                            }
                        }
                    }
                    loadingLogos.gameObject.SetActive(true);
                    bool loadingSpecialImage = false;
                    int cTeam = 0;
                    // Children of loadingLogos are indexed by team number: only the player's team
                    // logo is enabled, and the last child is then forced on regardless.
                    foreach (Transform team in loadingLogos.transform)
                    {
                        if (cTeam == reader.quickSettings.team)
                        {
                            team.gameObject.SetActive(true);
                            loadingSpecialImage = true;
                        }
                        else {
                            team.gameObject.SetActive(false);
                        }
                        cTeam++;


                    }
                    loadingLogos.transform.GetChild(loadingLogos.transform.childCount - 1).gameObject.SetActive(true);
                    // With a team logo showing, the loading bar moves below centre to -uiHeight/4
                    // + 32.
                    if (loadingSpecialImage)
                    {
                        loadingBar1Parent.gameObject.transform.localPosition = (Vector3.zero) + new Vector3(0, -uiHeight / 4 + 32);
                    }
                    // Sibling order leaves the swipe topmost, above the bar and logos.
                    loadingLogos.gameObject.transform.SetAsLastSibling();
                    loadingBar1Parent.gameObject.transform.SetAsLastSibling();
                    swipe.transform.SetAsLastSibling();
                }
                break;
            case Stage.LoadWorld_GoTo:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, 1);
                // The letter-open value is half the timer, reaching 0.5 when the stage ends and
                // the world load coroutine starts.
                swipeMat.SetFloat(mat_swipeLetterOpen, timer * 0.5f);
                if (timer >= 1)
                {
                    stage = Stage.LoadWorld;
                    StartCoroutine(reader.LoadWorld());
                }
                break;
            case Stage.WorldReady:
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 4);
                swipeMat.SetFloat(mat_swipeClose, 1);
                swipeMat.SetFloat(mat_swipeOpen, 1);
                // Closes the letter opening back toward 0 as timer rises, while holding on the
                // loading screen until Main.loadingWorld clears.
                swipeMat.SetFloat(mat_swipeLetterOpen, (1 - timer) * 0.5f);
                loadingBar1Parent.gameObject.SetActive(false);

                if (!Main.loadingWorld)
                {
                    // Every registered satellite map is hidden, not just the one shown, before
                    // play begins.
                    foreach (RectTransform rt in SatMap.satmapParents.Values)
                    {
                        rt.gameObject.SetActive(false);
                    }
                    satMapScreen.gameObject.SetActive(false);
                    loadingLogos.gameObject.SetActive(false);
                    stage = Stage.InGame;
                    timer = 1;
                }
                break;
            case Stage.InGame:
                Color swipeColor = swipeMat.GetColor(mat_swipeColor);
                // In game, the swipe colour fades toward fully transparent at 2 units per second
                // per channel.
                swipeColor = (Vector4)Vector4.MoveTowards(swipeColor, new Vector4(0, 0, 0, 0), Time.deltaTime * 2);
                swipeMat.SetColor(mat_swipeColor, swipeColor);
                if (Keyboard.current[UnityEngine.InputSystem.Key.Escape].wasPressedThisFrame) {
                    // Escape opens the pause menu only if no message box is already up, so
                    // repeated presses do not stack menus.
                    if (mBox == null)
                    {
                        if (reader.playerMech != null)
                        {
                            // The player mech's throttle is set to zero while paused, and the main
                            // page is pushed two UI heights up.
                            reader.playerMech.ThrottleSetAuto(0);
                        }
                        page_Main.localPosition = new Vector3(0, uiHeight * 2, 0);
                        Dictionary<string, UnityAction> buttons = new Dictionary<string, UnityAction>();
                        buttons.Add("Resume", () =>
                        {
                            // Each button checks it is still in Pause, so a click that lands after
                            // the stage has changed does nothing.
                            if (stage == Stage.Pause)
                            {
                                stage = Stage.InGame;
                            }
                        });
                        buttons.Add("Options", () =>
                        {
                            if (stage == Stage.Pause)
                            {
                                stage = Stage.Options_Goto;
                                OptionsMenu.SetOccludables(true);
                                optionsMenu.TabChange(OptionsMenu.Section.Controls);
                            }
                        });
                        buttons.Add("Exit", () =>
                        {
                            if (stage == Stage.Pause)
                            {
                                stage = Stage.BackToMain;
                            }
                        });
                        // Quitting disconnects cleanly when networked, then closes the swipe and
                        // exits once AutoSwipeClose finishes.
                        buttons.Add("Quit to desktop", () => {
                            if (networked)
                            {
                                reader.netBenchWrapper.ProperDisconnect();
                            }
                            SwipeReset();
                            StartCoroutine(AutoSwipeClose(true));
                        });
                        stage = Stage.Pause;
                        mBox = MessageBox.QuickMiniMenu(buttons);
                        // Closing the mini menu by other means behaves like Resume.
                        mBox.miniMenuClose = buttons["Resume"];
                    }

                }
                break;
            case Stage.BackToMain:
                // Over 0.5 s the swipe darkens from clear to black, with timer remapped over
                // 0..0.75 and clamped into 0..1.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime * 2);
                Color swipeColor2 = swipeMat.GetColor(mat_swipeColor);
                swipeColor2 = Color.Lerp(Color.clear, Color.black, Mathf.Clamp01(Main.Remap(timer, 0, 0.75f, 0, 1)));
                swipeMat.SetColor(mat_swipeColor, swipeColor2);
                if (timer >= 1)
                {
                    timer = 0;

                    // With no uriData, the world is torn down and the menu reopens; otherwise the
                    // application exits instead.
                    if (NetWrapper.uriData == null)
                    {

                        stage = Stage.Main_GoTo;
                        SwipeReset();
                        if (networked)
                        {
                            reader.netBenchWrapper.ReleaseNetworkedDependencies();
                        }
                        reader.DeleteWorld();
                        page_Main.localPosition = Vector3.zero;
                    }
                    else
                    {
                        Application.Quit();
                    }

                }
                break;
            case Stage.InGameHighLight:
                break;
        }
		// Each HUD widget is built lazily on the first frame a player mech exists and updated on
		// every later frame.
		if (weaponsRack != null) {
			weaponsRack.Update();
		} else if (Main.reader != null && Main.reader.playerMech != null) {
			weaponsRack = new WeaponRackUI(Main.reader.playerMech);
		}
		if (equipmentRack != null) {
			equipmentRack.Update();
		} else if (Main.reader != null && Main.reader.playerMech != null) {
			equipmentRack = new EquipmentRackUI(Main.reader.playerMech);
		}
		{
			if (Main.reader.playerMech != null) {
				// The jump jet bar is created only for mechs with at least one jump jet.
				if (JumpJetUI == null && Main.reader.playerMech.maxjumpjets > 0) {
					JumpJetUI = JJBar.CreateNew(Main.reader.playerMech);
				}
				if (speedBarUI == null) {
					speedBarUI = SpeedBar.CreateNew(Main.reader.playerMech);
				}
			}
		}
		if (radarUI != null) {
			radarUI.Update();
		} else if (Main.reader.playerMech != null) {
			radarUI = new RadarUI(Main.reader.playerMech);
			foreach (Mech m in Main.reader.mechs) {
				if (m.radarIcon == null) {

				}
			}
		}
		if (compassUI != null) {
			compassUI.Update();
		} else if (Main.reader.playerMech != null) {
			compassUI = new CompassUI(Main.reader.playerMech);
		}
		// The player panel sits at the bottom-right corner, offset by its pivot of (1.25, -0.25).
		// It is destroyed when the mech's variant changes or the mech is gone; Unity's
		// destroyed-object equality then reads it as null, so a later frame recreates it.
		if (htalPlayer == null) {
			if (Main.reader.playerMech != null) {
				htalPlayer = HTALPanel.Create();
				htalPlayer.subject = Main.reader.playerMech.variant;
				htalPlayer.transform.SetParent(HUD.transform, false);
				htalPlayer.rectTransform.pivot = new Vector2(1+0.25f, -0.25f);
				htalPlayer.transform.localPosition = new Vector3((uiWidth / 2), -(uiHeight / 2), 0);
			}
		} else {
			if (Main.reader.playerMech != null) {
				if (htalPlayer.subject != Main.reader.playerMech.variant) {
					Destroy(htalPlayer.gameObject);
				}
			} else {
				Destroy(htalPlayer.gameObject);
			}
		}
		// The target panel mirrors the player panel at the bottom-left. It exists only while a
		// mech is targeted and is destroyed when the target changes to another variant, becomes a
		// non-mech, or is cleared.
		if (targeting != null) {
			targeting.Update();
			if (targeting.targetedUnit != null) {
				if (htalOther == null) {
					if (targeting.targetedUnit.unitType == UnitEntity.UnitType.Mech) {
						htalOther = HTALPanel.Create();
						htalOther.transform.SetParent(HUD.transform, false);
						htalOther.rectTransform.pivot = new Vector2(-0.25f, -0.25f);
						htalOther.transform.localPosition = new Vector3(-(uiWidth / 2), -(uiHeight / 2), 0);
						htalOther.subject = targeting.targetedUnit.mechOwner.variant;
					}
				} else {
					if (targeting.targetedUnit.unitType == UnitEntity.UnitType.Mech) {
						if (htalOther.subject != targeting.targetedUnit.mechOwner.variant) {
							Destroy(htalOther.gameObject);
						}
					} else {
						Destroy(htalOther.gameObject);
					}
				}
			} else {
				if (htalOther != null)
				{
					Destroy(htalOther.gameObject);
				}
			}
		}
		if (heatBar != null) {
			heatBar.Update();
		}
		if (mechLab != null) {
			mechLab.Update();
		}
		// The DevConsole action toggles the console; the panel and its fields are built only the
		// first time it opens.
		if (Main.reader.inputs.actions["DevConsole"].WasPressedThisFrame()) {
			if (!console) {
				console = true;
				if (consoleScreen == null) {
					// The panel is full UI width and consoleHeight tall, pinned by its top-centre
					// pivot to the top edge. Its vertical layout gives the read-only log all
					// flexible height and the input a fixed 32.
					consoleScreen = CreateImageRect(gameCanvas.transform);
					SetRectSize(consoleScreen.rectTransform, uiWidth, consoleHeight);
					consoleScreen.rectTransform.pivot = new Vector2(0.5f, 1);
					consoleScreen.rectTransform.localPosition = new Vector3(0, uiHeight / 2);
					consoleScreen.color = new Color(0.125f, 0.125f, 0.125f, 1);
					VerticalLayoutGroup vlg = consoleScreen.gameObject.AddComponent<VerticalLayoutGroup>();
					vlg.childForceExpandHeight = false;
					consoleLog = NewInputField();
					consoleLog.lineType = InputField.LineType.MultiLineNewline;
					consoleLog.transform.SetParent(consoleScreen.transform, false);
					(consoleLog.transform as RectTransform).pivot = new Vector2(0, 1);
					consoleLog.transform.localPosition = new Vector3(-uiWidth / 2, (uiHeight / 2) - 32, 0);
					consoleLog.readOnly = true;
					SetRectSize(consoleLog.gameObject.transform as RectTransform, 512, 32);
					LayoutElement consoleLog_le = consoleLog.gameObject.AddComponent<LayoutElement>();
					consoleLog_le.flexibleHeight = 1;
					// The log starts with the header text asset followed by the application
					// version.
					consoleLog.text = (Resources.Load("WeldatraHeader") as TextAsset).text + Application.version + "\n\n";
					consoleInput = NewInputField();
					consoleInput.transform.SetParent(consoleScreen.transform, false);
					(consoleInput.transform as RectTransform).pivot = new Vector2(0, 1);
					consoleInput.transform.localPosition = new Vector3(-uiWidth / 2, (uiHeight / 2) - 32, 0);
					SetRectSize(consoleInput.gameObject.transform as RectTransform, 512, 32);
					LayoutElement consoleInput_le = consoleInput.gameObject.AddComponent<LayoutElement>();
					consoleInput_le.flexibleHeight = 0;
					consoleInput_le.preferredHeight = 32;
                    // Moves the cursor above the newly added console so it stays visible over it.
                    cursorUI.rectTransform.SetAsLastSibling();
					// Submitting echoes the line to the log, runs it, clears the field and
					// refocuses it so typing can continue.
					consoleInput.onSubmit.AddListener((string a) => {
						ConsoleAddLineHere(consoleInput.text);
						ConsoleExecute(consoleInput.text);
						consoleInput.SetTextWithoutNotify("");
						consoleInput.ActivateInputField();
					});
				}
				EventSystem.current.SetSelectedGameObject(consoleInput.gameObject);
				// Both slide coroutines are stopped before a new one starts, so two coroutines
				// never drive the panel position at once.
				if (consoleUp_rutine != null) {
					StopCoroutine(consoleUp_rutine);
					consoleUp_rutine = null;
				}
				if (consoleDown_rutine != null) {
					StopCoroutine(consoleDown_rutine);
					consoleDown_rutine = null;
				}
				consoleDown_rutine = StartCoroutine(ConsoleDown());
			} else {
				consoleLog.DeactivateInputField();
				consoleInput.DeactivateInputField();
				if (consoleUp_rutine != null) {
					StopCoroutine(consoleUp_rutine);
					consoleUp_rutine = null;
				}
				if (consoleDown_rutine != null) {
					StopCoroutine(consoleDown_rutine);
					consoleDown_rutine = null;
				}
				console = false;
				consoleUp_rutine = StartCoroutine(ConsoleUp());
			}
		}
    }

	private void LateUpdate() {
		ReticleUpdate();
	}

	private void ReticleUpdate() {
		if (reticle != null) {
			reticle.Update();
		} else if (Main.reader.playerMech != null) {
			reticle = new Reticle(Main.reader.playerMech);
		}
	}

    /// <summary>
    /// Eases the swipe-close value toward 0 for 0.5 s; the exact equality check ends the loop
    /// because MoveTowards returns the target itself on arrival.
    /// </summary>
    private IEnumerator AutoSwipeOpen() {
        float localTimer = 0;
        while (true) {
			localTimer = Mathf.MoveTowards(localTimer, 1, Time.deltaTime * 2);
			swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0, Time.deltaTime * 2));
			if (localTimer == 1) {
				break;
			}
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Eases the swipe-close value toward 1 over 0.5 s, then exits the application if quitAfter is
	/// set.
	/// </summary>
	private IEnumerator AutoSwipeClose(bool quitAfter = false) {
        float localTimer = 0;
        while (true) {
			localTimer = Mathf.MoveTowards(localTimer, 1, Time.deltaTime * 2);
			swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 1, Time.deltaTime * 2));
			if (localTimer == 1) {
				break;
			}
			yield return null;
		}
		if (quitAfter) {
			Application.Quit();
		}
		yield return null;
	}

	/// <summary>
	/// Log requests are dropped when running minimal or before the console exists; otherwise the
	/// append is deferred to end of frame.
	/// </summary>
	internal static void ConsoleAddLine(string newLine) {
        if (!Main.minimal && mainUI != null && mainUI.consoleLog != null)
        {
            mainUI.StartCoroutine(mainUI.ConsoleAddLineAfterFrame(newLine));
        }
    }

    internal void ConsoleCls() {
		consoleLog.SetTextWithoutNotify("");
    }

	IEnumerator ConsoleAddLineAfterFrame(string newLine) {
		yield return new WaitForEndOfFrame();
		ConsoleAddLineHere(newLine);
	}

	/// <summary>
	/// Appends one line, and if the log then has more than 19 lines drops the first. A 19-line log
	/// plus a new line gives 20 lines, trimmed back to 19; only one line is removed per call.
	/// </summary>
	void ConsoleAddLineHere(string newLine) {
		string input = consoleLog.text;
		input = input + "\n" + newLine;
		string[] lines = input.Split("\n".ToCharArray());
		if (lines.Length > 19) {
			input = null;
			for (int line = 1; line < lines.Length; line++) {
				if (input == null) {
					input = lines[line];
				} else {
					input = input + "\n" + lines[line];
				}
			}
		}
		consoleLog.SetTextWithoutNotify(input);

	}
	/// <summary>
	/// Hides the console over 0.25 s. consoleTransition 1 places the panel at uiHeight/2 (shown)
	/// and 0 places it consoleHeight higher (hidden). Resetting it to 1 makes each hide start from
	/// fully shown.
	/// </summary>
	IEnumerator ConsoleUp() {
		consoleTransition = 1;
		float shownPos = (uiHeight / 2);
		float hiddenPos = shownPos + consoleHeight;
		while (true) {
			consoleTransition = Mathf.MoveTowards(consoleTransition, 0, Time.deltaTime * 4);
			consoleScreen.rectTransform.localPosition = new Vector3(0, Mathf.Lerp(hiddenPos, shownPos,consoleTransition), 0);
			if (consoleTransition == 0) {
				break;
			}
			yield return null;
		}
		consoleUp_rutine = null;
		yield return null;
	}
	/// <summary>
	/// Mirror of ConsoleUp: starts at the hidden position and slides down to uiHeight/2 over 0.25
	/// s, clearing its handle when done.
	/// </summary>
	IEnumerator ConsoleDown() {
		consoleTransition = 0;
		float shownPos = (uiHeight / 2);
		float hiddenPos = shownPos + consoleHeight;
		while (true) {
			consoleTransition = Mathf.MoveTowards(consoleTransition, 1, Time.deltaTime * 4);
			consoleScreen.rectTransform.localPosition = new Vector3(0, Mathf.Lerp(hiddenPos, shownPos, consoleTransition), 0);
			if (consoleTransition == 1) {
				break;
			}
			yield return null;
		}
		consoleDown_rutine = null;
		yield return null;
	}
}
