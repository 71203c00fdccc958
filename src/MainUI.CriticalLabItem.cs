/*
 * Builds one row of the mech lab component list from a prefab and wires its click and hover
 * behaviour. The constructor fills the row's name, tech, quantity, tonnage and critical-slot
 * columns. When the row is an engine installed in the centre torso, it adds a panel with engine
 * rate controls and walking and running speeds. A single click handler then either removes or
 * moves an installed critical, or installs a stockpiled blueprint on the part the diagram shows.
 * Each outcome plays a success or error sound and ends with mechLab.OverviewText() so the overview
 * stays in step.
 */
using Mech3DotNet;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Time = UnityEngine.Time;

public partial class MainUI : MonoBehaviour {
    public partial class CriticalLabItem {
        /// <summary>
        /// Takes the component, the parent panel, the tab sizes and whether the row is an installed
        /// critical or a stockpile entry, and builds the whole row at once. The storage value
        /// passed in here later picks the click behaviour. The component is kept as a plain object;
        /// the row reads it back through members such as critical and blueprint.
        /// </summary>
        public CriticalLabItem(object c, object pnl, MainUI.CriticalLabItem.ItemTabSizes tabSize, CriticalLabItem.Storage fromStorage, bool allowFatCritical = true) {
            this.storage = fromStorage;
            this.fatCritical = allowFatCritical;
            this.parentContainer = pnl;
            this.minMaxHeight = tabSize;
            // The row comes from prefab slot 15, parented under parentContainerRect. The code
            // below depends on that prefab's child order: child 0 is the name label, and children
            // 1 to 4 are the tech, quantity, tonnage and crits columns.
            GameObject itemParent = GameObject.Instantiate<GameObject>(mainUI.prefabs[15], parentContainerRect);
            this.main = itemParent.GetComponent<Image>();
            this.main.transform.localScale = Vector3.one;
            // These four column texts are fetched before the engine branch can reparent child 0.
            // Once the label moves out, the indexes of main's remaining children shift, so
            // fetching them later would pick the wrong objects.
            this.tek = this.main.transform.GetChild(1).GetComponent<Text>();
            this.qty = this.main.transform.GetChild(2).GetComponent<Text>();
            this.ton = this.main.transform.GetChild(3).GetComponent<Text>();
            this.crt = this.main.transform.GetChild(4).GetComponent<Text>();
            MainUI.SetRectSize(main.rectTransform, height, height);
            this.component = c;
            this.main.type = Image.Type.Sliced;
            // The sliced image with a dark gray tint gives the row its background behind the
            // columns.
            this.main.color = new Color(0.125f, 0.125f, 0.125f, 1f);
            HorizontalLayoutGroup horzLayout = this.main.gameObject.GetComponent<HorizontalLayoutGroup>();
            // With fat criticals the row keeps 4 pixels of padding on every side. Otherwise only
            // the left and right sides are padded, which makes the row thinner.
            if (fAllowFatCriticals) {
                horzLayout.padding = new RectOffset(4, 4, 4, 4);
            } else {
                horzLayout.padding = new RectOffset(4, 4, 0, 0);
            }
            // Green is the default colour for the engine panel's name and value texts. Only an
            // engine-stored heat sink switches them to gray.
            ZFont nameAndValueColor = mainUI.stdGreenFont;
            string customLabel = "";
            if (critical != null) {
                // Any of the three engine heat sink flags adds the "Engine " prefix to the shown
                // name, so these heat sinks stand apart from ordinary ones in the list.
                if (critical.engineStoredHeatsink || critical.foulEngineHeatSink || critical.extraEngineHeatsink) {
                    if (critical.engineStoredHeatsink) {
                        nameAndValueColor = mainUI.stdGrayFont;
                    }
                    customLabel = "Engine ";
                }
            }
            // All four value columns (tech, quantity, tonnage and crits) get this same preferred
            // width, so they line up from row to row.
            int tabWidth = 32;
            textColorGreen = mainUI.stdGreenFont.color;
            textColorGray = mainUI.stdGrayFont.color;
            textColorYellow = mainUI.stdYellowFont.color;
            bool bDefaultLabel = false;
            // Only an installed row can get the engine panel. Every other case, including a
            // stockpile row, falls back to the plain label below.
            switch (fromStorage) {
                case Storage.Installed: {
                    // The engine panel is built only when the panel's part is the centre torso and
                    // the blueprint is an engine. Other installed items use the default label.
                    if (panel.part == Critical.MechPart.TorsoC) {
                        if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine) {
                            // An invisible, vertically stacked frame holds the engine rows. Its
                            // flexible width of 1 with a preferred width of 0 lets it take the
                            // row's spare space.
                            Image engineInfoFrame = MainUI.CreateImageRect(main.rectTransform);
                            engineInfoFrame.color = Color.clear;
                            engineInfoFrame.raycastTarget = false;
                            LayoutElement automateFrameSize = engineInfoFrame.gameObject.AddComponent<LayoutElement>();
                            automateFrameSize.flexibleWidth = 1f;
                            automateFrameSize.preferredWidth = 0f;
                            VerticalLayoutGroup automateLayout = engineInfoFrame.gameObject.AddComponent<VerticalLayoutGroup>();
                            automateLayout.childForceExpandHeight = false;
                            // The prefab name label is moved into the engine frame and becomes its
                            // first row. Passing false keeps its layout values local to the new
                            // parent.
                            label = this.main.transform.GetChild(0).GetComponent<Text>();
                            label.transform.SetParent(engineInfoFrame.rectTransform, false);
                            label.text = customLabel + componentName;
                            // Both speed texts are created here, ahead of their rows, so the rate
                            // button handlers below can capture them. They are reparented into
                            // their own rows further down.
                            Text RunKphText = MainUI.CreateTextRect(nameAndValueColor, engineInfoFrame.rectTransform);
                            Text WalkKphText = MainUI.CreateTextRect(nameAndValueColor, engineInfoFrame.rectTransform);
                            Image engineRateFrame = MainUI.CreateImageRect(engineInfoFrame.rectTransform);
                            engineRateFrame.color = Color.clear;
                            engineRateFrame.raycastTarget = false;
                            LayoutElement engineRateFrameSize = engineRateFrame.gameObject.AddComponent<LayoutElement>();
                            engineRateFrameSize.flexibleHeight = 1f;
                            HorizontalLayoutGroup engineRateLayout = engineRateFrame.gameObject.AddComponent<HorizontalLayoutGroup>();
                            engineRateLayout.childForceExpandHeight = false;
                            engineRateLayout.childForceExpandWidth = false;
                            engineRateLayout.childControlHeight = false;
                            engineRateLayout.childAlignment = TextAnchor.MiddleLeft;
                            // The rate row reads, from left to right: the "Rate:" caption, the
                            // decrement arrow, the rate value and the increment arrow. The value
                            // and the increment arrow are moved into place with SetAsLastSibling
                            // later on.
                            Text textRate = MainUI.CreateTextRect(nameAndValueColor, engineRateFrame.rectTransform);
                            textRate.raycastTarget = true;
                            textRate.text = "Rate:";
                            LayoutElement textRateSize = textRate.gameObject.AddComponent<LayoutElement>();
                            textRateSize.flexibleWidth = 1f;
                            textRateSize.preferredWidth = 0f;
                            Text rateText = MainUI.CreateTextRect(nameAndValueColor, engineRateFrame.rectTransform);
                            rateText.raycastTarget = true;
                            rateText.text = critical.engineRate.ToString();
                            rateText.alignment = TextAnchor.MiddleCenter;
                            LayoutElement rateTextSize = rateText.gameObject.AddComponent<LayoutElement>();
                            rateTextSize.flexibleWidth = 0;
                            rateTextSize.preferredWidth = 48f;
                            // Each arrow is a 5 by 9 image with a fixed preferred width of 5, so
                            // the arrows never stretch.
                            Image btnRateDecrement = MainUI.CreateImageRect(engineRateFrame.rectTransform);
                            btnRateDecrement.sprite = mainUI.sprite_lab_togglel_green;
                            MainUI.SetRectSize(btnRateDecrement.rectTransform, 5f, 9f);
                            LayoutElement btnRateDecrementSize = btnRateDecrement.gameObject.AddComponent<LayoutElement>();
                            btnRateDecrementSize.flexibleWidth = 0f;
                            btnRateDecrementSize.preferredWidth = 5f;
                            // Steps the engine rate down by 5, but only while the variant that
                            // owns the critical has a gyro. Without a gyro the rate stays as it is
                            // and a red warning appears.
                            btnRateDecrement.gameObject.AddComponent<Button>().onClick.AddListener(delegate () {
                                if (critical.ownerVariant.gyro != null) {
                                    // The check is strictly greater than 10, so a rate of 15 drops
                                    // to 10. At 10, further clicks change nothing.
                                    if (critical.engineRate > 10) {
                                        critical.engineRate -= 5;
                                    }
                                    if (microWarning != null) {
                                        microWarning.text = "";
                                    }
                                } else {
                                    if (microWarning != null) {
                                        microWarning.text = "Gyro not installed!";
                                    }
                                }
                                mechLab.OverviewText();
                                // The rate text shows critical.engineRate, but the speeds are
                                // recomputed from subjectMech.engine.engineRate and
                                // subjectMech.tonnage.
                                rateText.text = critical.engineRate.ToString();
                                RunKphText.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
                                WalkKphText.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
                                return;
                            });
                            // The increment arrow mirrors the decrement one, with the same gyro
                            // rule and warning text.
                            Image btnRateIncrement = MainUI.CreateImageRect(engineRateFrame.rectTransform);
                            btnRateIncrement.sprite = mainUI.sprite_lab_toggler_green;
                            MainUI.SetRectSize(btnRateIncrement.rectTransform, 5f, 9f);
                            LayoutElement btnRateIncrementSize = btnRateIncrement.gameObject.AddComponent<LayoutElement>();
                            btnRateIncrementSize.flexibleWidth = 0f;
                            btnRateIncrementSize.preferredWidth = 5f;
                            btnRateIncrement.gameObject.AddComponent<Button>().onClick.AddListener(delegate () {
                                if (critical.ownerVariant.gyro != null) {
                                    // The cap is checked before adding, so a rate of 495 rises to
                                    // 500. At 500, further clicks leave the rate unchanged.
                                    if (critical.engineRate < 500) {
                                        critical.engineRate += 5;
                                    }
                                    if (microWarning != null) {
                                        microWarning.text = "";
                                    }
                                } else {
                                    if (microWarning != null) {
                                        microWarning.text = "Gyro not installed!";
                                    }
                                }
                                rateText.text = critical.engineRate.ToString();
                                RunKphText.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
                                WalkKphText.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
                                mechLab.OverviewText();
                                return;
                            });
                            // rateText was created before the decrement arrow. Moving it to the
                            // end and then moving the increment arrow after it gives the order
                            // caption, decrement, value, increment.
                            rateText.rectTransform.SetAsLastSibling();
                            btnRateIncrement.rectTransform.SetAsLastSibling();
                            // This clear 10 by 9 image is added after the increment arrow and acts
                            // as a fixed-width spacer at the right end of the rate row.
                            Image WalkKphFrame = MainUI.CreateImageRect(engineRateFrame.rectTransform);
                            WalkKphFrame.color = Color.clear;
                            MainUI.SetRectSize(WalkKphFrame.rectTransform, 10f, 9f);
                            LayoutElement walkKphFrameSize = WalkKphFrame.gameObject.AddComponent<LayoutElement>();
                            walkKphFrameSize.flexibleWidth = 0f;
                            walkKphFrameSize.preferredWidth = 10f;
                            // Despite its name, this row holds the walking speed. It uses the same
                            // horizontal layout settings as the rate row.
                            Image RunKphFrame = MainUI.CreateImageRect(engineInfoFrame.rectTransform);
                            RunKphFrame.color = Color.clear;
                            RunKphFrame.raycastTarget = false;
                            LayoutElement runKphFrameSize = RunKphFrame.gameObject.AddComponent<LayoutElement>();
                            runKphFrameSize.flexibleHeight = 1f;
                            HorizontalLayoutGroup runKphLayout = RunKphFrame.gameObject.AddComponent<HorizontalLayoutGroup>();
                            runKphLayout.childForceExpandHeight = false;
                            runKphLayout.childForceExpandWidth = false;
                            runKphLayout.childControlHeight = false;
                            runKphLayout.childAlignment = TextAnchor.MiddleLeft;
                            // The caption flexes to fill the row, while the value text keeps a
                            // fixed preferred width of 58 so the numbers line up across rows.
                            Text WalkKphLabel = MainUI.CreateTextRect(nameAndValueColor, RunKphFrame.rectTransform);
                            WalkKphLabel.raycastTarget = true;
                            WalkKphLabel.text = "Walking Km/h:";
                            LayoutElement walkKphLabelSize = WalkKphLabel.gameObject.AddComponent<LayoutElement>();
                            walkKphLabelSize.flexibleWidth = 1f;
                            walkKphLabelSize.preferredWidth = 0f;
                            // WalkKphText moves here from the engine frame. Setting it as last
                            // sibling keeps it to the right of the caption, and the spacer added
                            // next then follows it.
                            WalkKphText.rectTransform.SetParent(RunKphFrame.rectTransform);
                            WalkKphText.raycastTarget = true;
                            WalkKphText.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
                            WalkKphText.alignment = TextAnchor.MiddleCenter;
                            LayoutElement walkKphTextSize = WalkKphText.gameObject.AddComponent<LayoutElement>();
                            walkKphTextSize.flexibleWidth = 0;
                            walkKphTextSize.preferredWidth = 58f;
                            WalkKphText.rectTransform.SetAsLastSibling();
                            // A 10 by 9 clear spacer closes the walking row, matching the spacer
                            // in the rate row.
                            Image RunKphFrame2 = MainUI.CreateImageRect(RunKphFrame.rectTransform);
                            RunKphFrame2.color = Color.clear;
                            MainUI.SetRectSize(RunKphFrame2.rectTransform, 10f, 9f);
                            LayoutElement runKphFrameSize2 = RunKphFrame2.gameObject.AddComponent<LayoutElement>();
                            runKphFrameSize2.flexibleWidth = 0f;
                            runKphFrameSize2.preferredWidth = 10f;
                            // The running speed row is a copy of the walking row, filled with
                            // RunKphText and Mech.RunSpeed.
                            Image RunKphRow = MainUI.CreateImageRect(engineInfoFrame.rectTransform);
                            RunKphRow.color = Color.clear;
                            RunKphRow.raycastTarget = false;
                            LayoutElement runKphRowSize = RunKphRow.gameObject.AddComponent<LayoutElement>();
                            runKphRowSize.flexibleHeight = 1f;
                            HorizontalLayoutGroup runKphRowLayout = RunKphRow.gameObject.AddComponent<HorizontalLayoutGroup>();
                            runKphRowLayout.childForceExpandHeight = false;
                            runKphRowLayout.childForceExpandWidth = false;
                            runKphRowLayout.childControlHeight = false;
                            runKphRowLayout.childAlignment = TextAnchor.MiddleLeft;
                            Text RunKphLabel = MainUI.CreateTextRect(nameAndValueColor, RunKphRow.rectTransform);
                            RunKphLabel.raycastTarget = true;
                            RunKphLabel.text = "Running Km/h:";
                            LayoutElement runKphLabelSize = RunKphLabel.gameObject.AddComponent<LayoutElement>();
                            runKphLabelSize.flexibleWidth = 1f;
                            runKphLabelSize.preferredWidth = 0f;
                            RunKphText.rectTransform.SetParent(RunKphRow.rectTransform);
                            RunKphText.raycastTarget = true;
                            RunKphText.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
                            RunKphText.alignment = TextAnchor.MiddleCenter;
                            LayoutElement runKphTextSize = RunKphText.gameObject.AddComponent<LayoutElement>();
                            runKphTextSize.flexibleWidth = 0f;
                            runKphTextSize.preferredWidth = 58f;
                            RunKphText.rectTransform.SetAsLastSibling();
                            Image RunKphSpacer = MainUI.CreateImageRect(RunKphRow.rectTransform);
                            RunKphSpacer.color = Color.clear;
                            MainUI.SetRectSize(RunKphSpacer.rectTransform, 10f, 9f);
                            LayoutElement runKphSpacerSize = RunKphSpacer.gameObject.AddComponent<LayoutElement>();
                            runKphSpacerSize.flexibleWidth = 0f;
                            runKphSpacerSize.preferredWidth = 10f;
                            // The red warning line is empty at first. The rate arrows fill it when
                            // the owner variant has no gyro and clear it again on the next click
                            // that succeeds.
                            microWarning = MainUI.CreateTextRect(mainUI.stdRedFont, engineInfoFrame.rectTransform);
                            microWarning.text = "";
                            microWarning.alignment = TextAnchor.MiddleCenter;
                            LayoutElement microWarningSize = microWarning.gameObject.AddComponent<LayoutElement>();
                            microWarningSize.flexibleHeight = 0f;
                            microWarningSize.preferredHeight = 24f;
                            // Assigning this yellow "Remove engine" text also makes it the row's
                            // click target. Further down, the main Button goes on it instead of on
                            // the row background.
                            specialDeleteButtonFrame = MainUI.CreateTextRect(mainUI.stdYellowFont, engineInfoFrame.rectTransform);
                            specialDeleteButtonFrame.text = "Remove engine";
                            specialDeleteButtonFrame.alignment = TextAnchor.MiddleCenter;
                            LayoutElement specialDeleteSize = specialDeleteButtonFrame.gameObject.AddComponent<LayoutElement>();
                            specialDeleteSize.flexibleHeight = 0f;
                            specialDeleteSize.preferredHeight = 24;
                            // The engine frame moves to the front of the row, taking the place the
                            // name label held before it was reparented.
                            engineInfoFrame.transform.SetAsFirstSibling();
                        } else {
                            bDefaultLabel = true;
                        }
                    } else {
                        bDefaultLabel = true;
                    }
                    break;
                }
                default: {
                    bDefaultLabel = true;
                    break;
                }
            }
            // The default label is child 0 of the prefab. Overflow lets long names spill past the
            // row height instead of being cut off.
            if (bDefaultLabel) {
                label = this.main.transform.GetChild(0).GetComponent<Text>();
                label.text = customLabel + componentName;
                label.verticalOverflow = VerticalWrapMode.Overflow;
                // Fat rows anchor their texts at the top, and thin rows centre them vertically.
                // The same choice repeats for every column below.
                if (fAllowFatCriticals) {
                    label.alignment = TextAnchor.UpperLeft;
                } else {
                    label.alignment = TextAnchor.MiddleLeft;
                }
            }
            // The six group toggles are created only when the row has a critical.
            if (critical != null) {
                group1 = GroupToggle(Critical.Group.Group1, main.rectTransform);
                group2 = GroupToggle(Critical.Group.Group2, main.rectTransform);
                group3 = GroupToggle(Critical.Group.Group3, main.rectTransform);
                group4 = GroupToggle(Critical.Group.Group4, main.rectTransform);
                group5 = GroupToggle(Critical.Group.Group5, main.rectTransform);
                group6 = GroupToggle(Critical.Group.Group6, main.rectTransform);
            }
            // A blueprint tech outside the three listed cases leaves the tech column with the
            // prefab's own text.
            switch (blueprint.tech) {
                default: {
                    break;
                }
                case CriticalBlueprint.Tech.Both: {
                    tek.text = "All";
                    break;
                }
                case CriticalBlueprint.Tech.Clan: {
                    tek.text = "Clan";
                    break;
                }
                case CriticalBlueprint.Tech.Sphere: {
                    tek.text = "I.S.";
                    break;
                }
            }
            if (fAllowFatCriticals) {
                tek.alignment = TextAnchor.UpperRight;
            } else {
                tek.alignment = TextAnchor.MiddleRight;
            }
            tek.gameObject.GetComponent<LayoutElement>().preferredWidth = tabWidth;
            // The quantity column always starts at "0" here; this constructor never sets it to
            // anything else.
            qty.text = "0";
            if (fAllowFatCriticals) {
                qty.alignment = TextAnchor.UpperRight;
            } else {
                qty.alignment = TextAnchor.MiddleRight;
            }
            qty.gameObject.GetComponent<LayoutElement>().preferredWidth = tabWidth;
            // The weight is formatted with plain ToString.
            ton.text = weight.ToString();
            if (fAllowFatCriticals) {
                ton.alignment = TextAnchor.UpperRight;
            } else {
                ton.alignment = TextAnchor.MiddleRight;
            }
            ton.gameObject.GetComponent<LayoutElement>().preferredWidth = tabWidth;
            // A crits count of zero or less leaves the column blank rather than showing "0".
            if (crits > 0) {
                crt.text = crits.ToString();
            } else {
                crt.text = "";
            }
            crt.verticalOverflow = VerticalWrapMode.Overflow;
            if (fAllowFatCriticals) {
                crt.alignment = TextAnchor.UpperRight;
            } else {
                crt.alignment = TextAnchor.MiddleRight;
            }
            crt.gameObject.GetComponent<LayoutElement>().preferredWidth = tabWidth;
            // The row's minimum height comes from the same height used for the rect size earlier,
            // so the layout group cannot shrink it below that.
            main.gameObject.GetComponent<LayoutElement>().minHeight = height;
            // An engine row clicks through its "Remove engine" text. Every other row uses the
            // Button that is already on the prefab root.
            Button mainButton = null;
            if (specialDeleteButtonFrame != null) {
                mainButton = specialDeleteButtonFrame.gameObject.AddComponent<Button>();
            } else {
                mainButton = this.main.gameObject.GetComponent<Button>();
            }
            // Runs the install, move or remove logic for this row. It does nothing unless a mech
            // lab is open. Any storage value other than the two handled cases skips straight to
            // OverviewText.
            mainButton.onClick.AddListener(delegate () {
                if (mechLab != null) {
                    switch (storage) {
                        case Storage.Installed: {
                            // Installed rows ignore clicks on the Groups page and when there is no
                            // critical.
                            if (mechLab.page != MechLab.Page.Groups && critical != null) {
                                switch (critical.blueprint.specificType) {
                                    case CriticalBlueprint.SpecificType.AMS:
                                    case CriticalBlueprint.SpecificType.TargetingComputer: {
                                        bool itemMoveSuccessful = false;
                                        // AMS and targeting computers are never removed by a
                                        // click. They are moved instead, and only when the
                                        // blueprint is split modular customizable and the
                                        // diagram's variant still has free critical space.
                                        if (critical.blueprint.isSplitModularCustomizable && mechLab.diagram.variant.freeCriticalSpace > 0) {
                                            Critical.MechPart destPart = critical.mechPart;
                                            // Caps the outward search at 200 steps, so a part
                                            // layout that never yields a part with room cannot
                                            // loop forever.
                                            int safeGuard = 200;
                                            bool bIgnorePartFilter = false;
                                            // When the diagram shows another part with enough room
                                            // for all of this critical's slots, that part is the
                                            // target. The part filter is skipped whenever the
                                            // diagram shows another part.
                                            if (mechLab.diagram.mechPart != critical.mechPart) {
                                                if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, mechLab.diagram.mechPart) >= critical.criticals) {
                                                    destPart = mechLab.diagram.mechPart;
                                                    RelocateCritical(destPart);
                                                    itemMoveSuccessful = true;
                                                }
                                                bIgnorePartFilter = true;
                                            }
                                            // The search begins at the part just outward of the
                                            // critical's own part. It keeps going while it lands
                                            // on the critical's own part or on a part with fewer
                                            // free slots than the critical needs.
                                            if (!bIgnorePartFilter) {
                                                destPart = Critical.AdjacentPart_Outward(destPart);
                                                while (destPart == critical.mechPart || Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, destPart) < critical.criticals) {
                                                    safeGuard--;
                                                    if (safeGuard <= 0) {
                                                        destPart = Critical.MechPart.None;
                                                        break;
                                                    }
                                                    destPart = Critical.AdjacentPart_Outward(destPart);
                                                }
                                                // Running out of steps leaves the destination as
                                                // None, and nothing is moved.
                                                if (destPart != Critical.MechPart.None && destPart != critical.mechPart) {
                                                    RelocateCritical(destPart);
                                                    itemMoveSuccessful = true;
                                                }
                                            }
                                        }
                                        // Every path that does not move the item plays the error
                                        // sound, including the case where the diagram shows
                                        // another part that lacks room.
                                        if (itemMoveSuccessful == false) {
                                            MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_error.clip, 1f, 0f);
                                        }
                                        break;
                                    }
                                    default: {
                                        // For all other types, success decides between the removal
                                        // sounds and the error sound. bMechLabInstallReset picks
                                        // the relocation path instead of removal.
                                        bool success = true;
                                        bool bMechLabInstallReset = false;
                                        // A foul engine heat sink is relocated rather than
                                        // removed. An engine-stored heat sink can never be removed
                                        // by a click.
                                        if (critical.foulEngineHeatSink) {
                                            bMechLabInstallReset = true;
                                        } else {
                                            if (critical.engineStoredHeatsink) {
                                                success = false;
                                            }
                                        }
                                        if (bMechLabInstallReset) {
                                            // The heat sink goes to the diagram's part when that
                                            // part has room for all of its slots. Otherwise it is
                                            // relocated with MechPart.None as the target.
                                            Critical.MechPart mechPartTarget = Critical.MechPart.None;
                                            if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, mechLab.diagram.mechPart) >= critical.criticals) {
                                                mechPartTarget = mechLab.diagram.mechPart;
                                            }
                                            RelocateCritical(mechPartTarget);
                                        } else {
                                            if (success == true) {
                                                // Removal only succeeds for a critical that belongs
                                                // to the variant currently shown in the diagram.
                                                if (critical.ownerVariant != mechLab.diagram.variant || critical.ownerVariant == null) {
                                                    success = false;
                                                }
                                            }
                                            // This type switch runs even when success is already
                                            // false, so its side effects do not depend on the
                                            // checks above.
                                            switch (blueprint.specificType) {
                                                // Clicking a gyro detaches the diagram variant's
                                                // engine, calls EngineJJRemoval(false) and tells the
                                                // user that the engine and its bound components go
                                                // too.
                                                case CriticalBlueprint.SpecificType.Gyro: {
                                                    if (mechLab.diagram.variant.engine != null) {
                                                        mechLab.diagram.variant.engine.owner = null;
                                                        EngineJJRemoval(false);
                                                        MessageBox.QuickMessageBox("Removing a gyro also removes the engine\nand every other component bound to it.");
                                                    }
                                                    break;
                                                }
                                                // An engine can only be removed from a centre torso
                                                // row. It then goes through EngineJJRemoval(true).
                                                case CriticalBlueprint.SpecificType.Engine: {
                                                    if (panel.part != Critical.MechPart.TorsoC) {
                                                        success = false;
                                                    } else {
                                                        EngineJJRemoval(true);
                                                    }
                                                    break;
                                                }
                                                // Any of the four heat sink types makes every ammo
                                                // critical that can sometimes use ammo refetch its
                                                // ammo.
                                                case CriticalBlueprint.SpecificType.HeatSink:
                                                case CriticalBlueprint.SpecificType.HeatSinkDouble:
                                                case CriticalBlueprint.SpecificType.HeatSinkDoubleClan:
                                                case CriticalBlueprint.SpecificType.HeatSinkDoubleInner: {
                                                    foreach (Critical crt in mechLab.diagram.variant.criticals) {
                                                        if (crt.blueprint.mechlabItemType == MechLab.ItemDisplayType.Ammo && crt.blueprint.canSometimesUseAmmo == true) {
                                                            crt.RefetchAmmo();
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                            if (success == true) {
                                                // Clearing the owner is what takes the critical off
                                                // the variant. The move sound plays first, then a
                                                // weapon-type stamp for energy, Gauss or ammo items.
                                                critical.owner = null;
                                                if (MainUI.UIaudio.isPlaying) { MainUI.UIaudio.Stop(); };
                                                MainUI.UIaudio.PlayOneShot(MainUI.mechlab_move.clip, Main.reader.soundVolume);
                                                switch (critical.blueprint.mechlabItemType) {
                                                    case MechLab.ItemDisplayType.Weapon: {
                                                        switch (critical.blueprint.weaponType) {
                                                            case CriticalBlueprint.WeaponType.Energy: {
                                                                MainUI.UIaudio.PlayOneShot(MainUI.mechlab_energy.clip, Main.reader.soundVolume);
                                                                break;
                                                            }
                                                            case CriticalBlueprint.WeaponType.GaussRifle:
                                                            case CriticalBlueprint.WeaponType.ACGauss: {
                                                                MainUI.UIaudio.PlayOneShot(MainUI.mechlab_ballistic.clip, Main.reader.soundVolume);
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    }
                                                    case MechLab.ItemDisplayType.Ammo: {
                                                        MainUI.UIaudio.PlayOneShot(MainUI.mechlab_ballistic.clip, Main.reader.soundVolume);
                                                        break;
                                                    }
                                                }
                                                // Removal leaves the audio source at pitch 0.75,
                                                // while a stockpile install sets it back to 1.
                                                MainUI.UIaudio.pitch = 0.75f;
                                            } else {
                                                MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_error.clip, 1f, 0f);
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                        // Tries to install the blueprint on the diagram's part and then picks the
                        // sound from the result. modeStamp is the extra clip layered over the move
                        // sound.
                        case Storage.Stockpile: {
                            bool successInstall = false;
                            AudioClip modeStamp = MainUI.mechlab_move.clip;
                            // This holds the bonus engine space for single heat sinks. It stays 0
                            // for every other blueprint, so the extra engine heat sink flag below
                            // can only be set on a heat sink.
                            int heatsinkEngineSpaceRemaining = 0;
                            Critical.MechPart assignedMechPart = mechLab.diagram.mechPart;
                            if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink) {
                                heatsinkEngineSpaceRemaining = mechLab.diagram.variant.extraEngineHeatSinkSpaceAvailable;
                                // When the engine still has bonus heat sink space, a heat sink
                                // aimed at a part outside the torso is sent to the centre torso.
                                // Torso targets keep their part.
                                if (heatsinkEngineSpaceRemaining > 0) {
                                    switch (mechLab.diagram.mechPart) {
                                        case Critical.MechPart.TorsoL:
                                        case Critical.MechPart.TorsoC:
                                        case Critical.MechPart.TorsoR: {
                                            break;
                                        }
                                        default: {
                                            assignedMechPart = Critical.MechPart.TorsoC;
                                            // The hint is shown only once per diagram, because
                                            // hsinkHint stays true after the first time.
                                            if (mechLab.diagram.hsinkHint == false) {
                                                MessageBox.QuickMessageBox("Heatsink will be installed on the\ntorso using bonus critical space.");
                                                mechLab.diagram.hsinkHint = true;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            // Placement rules are checked against the part after any heat sink
                            // redirect, not always the diagram's part.
                            if (blueprint.AllowedInPart(assignedMechPart, mechLab.diagram.variant)) {
                                Critical crt = null;
                                switch (blueprint.specificType) {
                                    default: {
                                        // For a heat sink on a torso part, the bonus space is read
                                        // again just before Add, so the flag below reflects the
                                        // space that was free before this install.
                                        if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink) {
                                            switch (assignedMechPart) {
                                                case Critical.MechPart.TorsoL:
                                                case Critical.MechPart.TorsoC:
                                                case Critical.MechPart.TorsoR: {
                                                    heatsinkEngineSpaceRemaining = mechLab.diagram.variant.extraEngineHeatSinkSpaceAvailable;
                                                    break;
                                                }
                                            }
                                        }
                                        crt = Critical.Add(mechLab.diagram.variant, blueprint, assignedMechPart);
                                        break;
                                    }
                                    // A cockpit and its life support must match. The cockpit
                                    // installs when no life support is present, or when the life
                                    // support's customInt1 equals this cockpit's id.
                                    case CriticalBlueprint.SpecificType.Cockpit: {
                                        bool testPassed = false;
                                        Critical testLifeSupport = mechLab.diagram.variant.lifeSupport;
                                        if (testLifeSupport != null) {
                                            if (testLifeSupport.blueprint.customInt1 == blueprint.id) {
                                                testPassed = true;
                                            }
                                        } else {
                                            testPassed = true;
                                        }
                                        if (testPassed == true) {
                                            crt = Critical.Add(mechLab.diagram.variant, blueprint, assignedMechPart);
                                        }
                                        break;
                                    }
                                    // This is the mirror check: a life support installs when no
                                    // cockpit is present, or when its customInt1 equals the
                                    // installed cockpit's id.
                                    case CriticalBlueprint.SpecificType.LifeSupport: {
                                        bool testPassed = false;
                                        Critical testCockpit = mechLab.diagram.variant.cockpit;
                                        if (testCockpit != null) {
                                            if (testCockpit.blueprint.id == blueprint.customInt1) {
                                                testPassed = true;
                                            }
                                        } else {
                                            testPassed = true;
                                        }
                                        if (testPassed == true) {
                                            crt = Critical.Add(mechLab.diagram.variant, blueprint, assignedMechPart);
                                        }
                                        break;
                                    }
                                    // An engine needs a gyro already in the variant. A null result
                                    // from Add means the engine did not fit, either by size or by
                                    // weight.
                                    case CriticalBlueprint.SpecificType.Engine: {
                                        if (mechLab.diagram.variant.gyro != null) {
                                            crt = Critical.Add(mechLab.diagram.variant, blueprint, assignedMechPart);
                                            if (crt == null) {
                                                MessageBox.QuickMessageBox("This engine is either too large\nor heavy to fit in.");
                                            }
                                        } else {
                                            MessageBox.QuickMessageBox("You need to install a gyro first.");
                                        }
                                        break;
                                    }
                                    // A jump jet needs an engine first, and it is checked against
                                    // the diagram's part.
                                    case CriticalBlueprint.SpecificType.JumpJet: {
                                        if (mechLab.diagram.variant.engine != null) {
                                            if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.variant)) {
                                                if (blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet) {
                                                    // The mech's weight must fall within customInt1 to
                                                    // customInt2, both ends inclusive.
                                                    if (mechLab.diagram.variant.mechWeight >= blueprint.customInt1) {
                                                        if (mechLab.diagram.variant.mechWeight <= blueprint.customInt2) {
                                                            int jumpJetServings = 0;
                                                            foreach (Critical crt_ in mechLab.diagram.variant.criticals) {
                                                                if (crt_.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet) {
                                                                    jumpJetServings += 1;
                                                                }
                                                            }
                                                            // The existing jump jets are counted. For example,
                                                            // with a limit of 4, a mech with 3 can take one
                                                            // more, while a mech with 4 is refused and gets the
                                                            // error sound.
                                                            if (mechLab.diagram.variant.maxAllowedJumpJets > jumpJetServings) {
                                                                crt = Critical.Add(mechLab.diagram.variant, blueprint, assignedMechPart);
                                                            }
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                        } else {
                                            MessageBox.QuickMessageBox("An engine should go in before\ninstalling jumpjets.");
                                        }
                                        break;
                                    }
                                    // AMS and targeting computers set the diagram's part to the
                                    // left torso and install through ArmorInternalCriticalInstall
                                    // rather than Critical.Add.
                                    case CriticalBlueprint.SpecificType.AMS:
                                    case CriticalBlueprint.SpecificType.TargetingComputer: {
                                        mechLab.diagram.mechPart = Critical.MechPart.TorsoL;
                                        crt = Critical.ArmorInternalCriticalInstall(blueprint, mechLab.diagram.variant);
                                        break;
                                    }
                                }
                                // A null critical means one of the checks above refused the
                                // install. The error sound then plays, and a message appears only
                                // where one of the cases shows one.
                                if (crt != null) {
                                    successInstall = true;
                                    switch (crt.blueprint.mechlabItemType) {
                                        case MechLab.ItemDisplayType.Weapon: {
                                            switch (crt.blueprint.weaponType) {
                                                case CriticalBlueprint.WeaponType.Energy: {
                                                    modeStamp = MainUI.mechlab_energy.clip;
                                                    break;
                                                }
                                                case CriticalBlueprint.WeaponType.GaussRifle:
                                                case CriticalBlueprint.WeaponType.ACGauss: {
                                                    modeStamp = MainUI.mechlab_ballistic.clip;
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                        // Adding ammo makes every ammo critical that can sometimes
                                        // use ammo refetch, so the new ammo is taken into account.
                                        case MechLab.ItemDisplayType.Ammo: {
                                            foreach (Critical crt_ in mechLab.diagram.variant.criticals) {
                                                if (crt_.blueprint.mechlabItemType == MechLab.ItemDisplayType.Ammo && crt_.blueprint.canSometimesUseAmmo == true) {
                                                    crt_.RefetchAmmo();
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    switch (crt.blueprint.specificType) {
                                        case CriticalBlueprint.SpecificType.HeatSink: {
                                            // A heat sink is marked as an extra engine heat sink
                                            // only when it is not already an engine heat sink and
                                            // bonus space was free before it was added.
                                            if (crt.engineHeatsink == false && heatsinkEngineSpaceRemaining > 0) {
                                                crt.extraEngineHeatsink = true;
                                            }
                                            break;
                                        }
                                        case CriticalBlueprint.SpecificType.AMS:
                                        case CriticalBlueprint.SpecificType.TargetingComputer: {
                                            if (crt.blueprint.isSplitModularCustomizable == true) {
                                                modeStamp = MainUI.mechlab_ballistic.clip;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            if (successInstall == true) {
                                if (MainUI.UIaudio.isPlaying) { MainUI.UIaudio.Stop(); };
                                MainUI.UIaudio.PlayOneShot(MainUI.mechlab_move.clip, Main.reader.soundVolume);
                                MainUI.UIaudio.PlayOneShot(modeStamp, Main.reader.soundVolume);
                                // The move sound plays first with the type stamp over it, and the
                                // pitch returns to 1.
                                MainUI.UIaudio.pitch = 1f;
                            } else {
                                MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_error.clip, 1f, 0f);
                            }
                            break;
                        }
                    }
                    // Runs after every storage case, whether it succeeded or failed, so the
                    // overview text always matches the variant's state after the click.
                    mechLab.OverviewText();
                    return;
                }
            });
            // Hover goes on the same object as the click button, so the info panel and the
            // rollover tick follow whichever element is clickable.
            UIHoverTool hoverTool = mainButton.gameObject.AddComponent<UIHoverTool>();
            hoverTool.HoverCommands += delegate () {
                ShowInfo();
                mainUI.mechLab.Sound_RolloverTick();
                return;
            };
            hoverTool.ExitCommands += delegate () {
                HideInfo(); return;
            };
            // The group checkboxes and stats labels start hidden when the row is built.
            GroupCheckboxes_DisplayToggle(false, true);
            StatsLabels_DisplayToggle(false, true);
        }
    }
}
