/*
 * Builds the whole mech lab screen inside the MechLab constructor: a black root image holding
 * right, center and left panels plus a bottom navigation bar. Button listeners read and write
 * shared fields such as workingChassis, diagram, allVariants, skinsList and editingIndex. The
 * right panel lists each available chassis, sortable by name or tonnage, and the variants of the
 * working chassis, with New, Clone, Save and Delete actions that write or delete JSON files under
 * the persistent data path and then refill the list. The center shows a skin dropdown, stats text
 * and a render texture fed by a camera on a lit pose stage. The diagram, stockpile UI and 3D stage
 * are built only after every panel exists, and editingIndex is set last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Networking;

using Object = UnityEngine.Object;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		/// <summary>
		/// Keyed by chassis, so it holds at most one GameObject per Mech.Chassis value.
		/// </summary>
		Dictionary<Mech.Chassis, GameObject> mechVisuals = new Dictionary<Mech.Chassis, GameObject>();
		/// <summary>
		/// m may be null and is replaced by a fallback; preselMech is stored into editingIndex only
		/// at the very end, after all panels, the diagram and the render stage exist.
		/// </summary>
		public MechLab(Variant m, int preselMech = 0)
		{
			// Clears the backing field before any later read of allVariants in this constructor or
			// its handlers (VarlistRefill, New, Save, Delete and the final name lookup).
			_allVariants = null;

			// Missing the inputted variant, for whatever reason?
			if (m == null) {
				// Builds the fallback from the quick-settings chassis, so every later step that
				// reads m.chassis and m.name has a variant to work with.
				m = new Variant(Main.reader.quickSettings.chassis, true);
				m.name = "Dummy Mech";
			}

			// Setting some important initial values.
			if (m != null) {
				// workingChassis is the chassis that the New, Save and Delete handlers use to
				// build file paths and to pick the per-chassis dictionary in allVariants.
				workingChassis = m.chassis;
			}

			//will host the mechlab.
			main = CreateImageRect(mainUI.transform);
			main.color = Color.black;
			// Every other panel is sized as a fraction of uiWidth and uiHeight, so changing these
			// two values rescales the whole layout.
			SetRectSize(main.rectTransform, uiWidth, uiHeight); //This is the primary point for MechLab's layout system.

			//Here's the pesky fonts important for this page's visual style!
			ZFont font_large_white = ZFont.GetByName(mainUI.fonts, "lab_large_white");
			ZFont font_large_green = ZFont.GetByName(mainUI.fonts, "lab_large_green");
			ZFont font_wepstring_green = ZFont.GetByName(mainUI.fonts, "wepstring_green");

			// Declared outside the block below so that the Clone and Customize handlers created
			// further down can capture it after it is assigned.
			UnityEngine.UI.ScrollRect variantsList; // need this to set the selected button highlight.

			//this is our "Right" panel. In the first page, it holds all of our first page's controls.
			right = CreateImageRect(main.rectTransform);
			right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
			// wrapMode is a property of the texture itself, so this setting applies to every
			// sprite that shares that texture.
			right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
			right.gameObject.name = "Right";

			// One third of the root width, with its pivot on its right edge placed half the root
			// width right of the root's pivot; for uiWidth 1920 the panel is 640 wide and its
			// right edge sits at x = 960.
			SetRectSize(right.rectTransform, uiWidth / 3f, uiHeight);
			right.rectTransform.pivot = new Vector2(1f, 0.5f);
			right.rectTransform.localPosition = new Vector3 (uiWidth / 2f, 0f, 0f);

			chassisPanel = CreateEmptyRect(right.rectTransform);

			// Read after SetRectSize, so these are uiWidth / 3 and uiHeight; they set the chassis
			// panel's offset inside the right panel.
			var chassisPanelTransformHeight = right.rectTransform.rect.height;
			var chassisPanelTransformWidth = right.rectTransform.rect.width;
			// For a 1920 by 1080 root the panel is 1920 / 3 * 0.85 = 544 wide and (540 - 270) *
			// 1.2 = 324 tall, and it is pushed up by 540 * 0.38 = 205.2.
			SetRectSize(chassisPanel, uiWidth / 3f * 0.85f, ((uiHeight / 2f) - (uiHeight / 4f )) * 1.2f);
			//BANDAGE LOL
			chassisPanel.localPosition = new Vector3(-(chassisPanelTransformWidth / 2f) * 0.925f, (chassisPanelTransformHeight / 2) * 0.38f, 0);

			// Children control their height without forced expansion, so the header keeps its
			// preferred height and the scroll rect with flexibleHeight 1 takes the rest of the 324
			// units.
			VerticalLayoutGroup leftPanelLayout = chassisPanel.gameObject.AddComponent<VerticalLayoutGroup>();
			leftPanelLayout.childForceExpandHeight = false;
			leftPanelLayout.childForceExpandWidth = true;
			leftPanelLayout.childControlHeight = true;
			leftPanelLayout.spacing = 8;

			// The sort listeners below take child 0 and child 2 of this prefab as Text objects
			// that also carry a Button; a prefab with another child order breaks both sort
			// handlers.
			RectTransform leftPanelHeader = Instantiate(mainUI.prefabs[28], chassisPanel, false).GetComponent<RectTransform>();
			var headerText = leftPanelHeader.GetChild(0).GetComponent<Text>();
			var headerText2 = leftPanelHeader.GetChild(2).GetComponent<Text>();

			{
				// Chassis list: a transparent scroll rect whose content grows with the cards added
				// in the loop below.
				ScrollRect scr = mainUI.NewScrollRect();
				scr.transform.SetParent(chassisPanel, false);
				scr.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;
				scr.gameObject.GetComponent<Image>().color = Color.clear;
				scr.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
				scr.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
				scr.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;

				//clear is because we don't need anything in this container.
				Image varContentBackground = CreateImageRect(scr.content);
				// The content size fitter sets the content height to its preferred height, so the
				// scroll range ends exactly after the last card.
				scr.content.gameObject.AddComponent<VerticalLayoutGroup>();
				//Actually lets us know how much content we have.
				var contentSF = scr.content.gameObject.AddComponent<ContentSizeFitter>();
				//Vertical content length is growing with our variants to let us know where to end our list.
				contentSF.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				contentSF.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

				//a clear panel to host our variant buttons and select statuses
				varContentBackground.color = Color.clear;
				// The transparent host does not catch pointer events itself; clicks go to the card
				// buttons parented under it.
				varContentBackground.raycastTarget = false;
				//Padding to keep content inside boundaries.
				VerticalLayoutGroup varScrollRectVertLayout = varContentBackground.gameObject.AddComponent<VerticalLayoutGroup>();
				varScrollRectVertLayout.padding.right = 4;
				varScrollRectVertLayout.padding.left = 4;
				varScrollRectVertLayout.spacing = 2;
				// Cards are stacked 2 units apart with 4 units of side padding, and their heights
				// come from their LayoutElement preferredHeight of 32.
				varScrollRectVertLayout.childControlHeight = true;

	            //Add the hoverable mechs.

	            Dictionary<Mech.Chassis, Image> addedMeks = new Dictionary<Mech.Chassis, Image>();

	            // Walks enum values 0 to 31 by casting the integer; only values that
	            // Mech.ChassisAvailable accepts get a card, so no chassis numbered 32 or above is
	            // ever listed.
	            for (int i = 0; i < 32; i += 1)
	            {
	                // Declared inside the loop body, so each click and sort closure below captures
	                // its own chassis value rather than the final loop value.
	                Mech.Chassis enumChas = (Mech.Chassis)i;

	                if (Mech.ChassisAvailable(enumChas))
	                {
	                    Image mekCard = CreateImageRect(varContentBackground.rectTransform);
	                    mekCard.sprite = mainUI.mLabContainer4;
	                    mekCard.type = Image.Type.Simple;
	                    // The card image stays transparent; what is seen are its text children.
	                    mekCard.color = Color.clear;

	                    MechLabLitItem mli = mekCard.gameObject.AddComponent<MechLabLitItem>();
	                    mli.litItemType = MechLabLitItem.LitItemType.Chassis;
	                    // Tags the card with its chassis through MechLabLitItem.
	                    mli.myRef = enumChas;

	                    RectTransform mekCardRT = mekCard.rectTransform;
	                    // Each card is a row of name text, a flexible filler, the tonnage text and
	                    // a 20-unit spacer, 32 units tall, with 12 units of left padding.
	                    HorizontalLayoutGroup mekCardHoriLayout = mekCardRT.gameObject.AddComponent<HorizontalLayoutGroup>();
	                    mekCardHoriLayout.childForceExpandHeight = false;
	                    mekCardHoriLayout.childForceExpandWidth = false;
	                    mekCardHoriLayout.childControlHeight = true;
	                    mekCardHoriLayout.childControlWidth = true;
	                    mekCardHoriLayout.childAlignment = TextAnchor.MiddleCenter;
	                    mekCardHoriLayout.padding.left = 12;
	                    mekCardRT.gameObject.AddComponent<LayoutElement>().preferredHeight = 32;

	                    Text mekCardText = CreateTextRect(font_large_green, mekCardRT);
	                    mekCardText.gameObject.AddComponent<LayoutElement>();

	                    // The shown name depends on the team type of the quick-settings team, so
	                    // the same chassis can read differently per team; the name sort uses the
	                    // same call.
	                    mekCardText.text = Mech.ChassisLoreName(enumChas, IFF.teams[Main.reader.quickSettings.team].teamType);

	                    // Each i gives a different enum value, so Add never meets a duplicate key
	                    // here; the dictionary is what both sort handlers reorder.
	                    addedMeks.Add(enumChas, mekCard);

	                    // On click the callback handed to ChangeChassis refills the variant list
	                    // for this chassis, shows the returned variant, stores the diagram's
	                    // variant in the editing slot, syncs the skin dropdown and refreshes the
	                    // 3D model. ResetVariantDiagram must run before diagram.variant is read.
	                    // SetValueWithoutNotify keeps the dropdown's own listener from firing and
	                    // writing the skin back.
	                    mekCard.gameObject.AddComponent<Button>().onClick.AddListener(() => {
							ChangeChassis(() => {
								Variant chassisVariant = VarlistRefill(enumChas, false);
								ResetVariantDiagram(chassisVariant);
								Main.variantSelection[editingIndex] = diagram.variant;
								skinsList.SetValueWithoutNotify(chassisVariant.skin);
								MechVisualUpdate(enumChas, true);
							});
						});

						// Flexible width 1 lets this filler take all spare width, pushing the
						// tonnage text and spacer to the card's right edge.
						Image mekCardBg = CreateImageRect(mekCardRT);
						mekCardBg.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;
						mekCardBg.raycastTarget = false;

	                    Text mekCardText2 = CreateTextRect(font_large_green, mekCardRT);
	                    mekCardText2.gameObject.AddComponent<LayoutElement>();
	                    // Tonnage comes from the chassis definition file and is shown with float
	                    // ToString, e.g. 55 shows as "55".
	                    float mekTonnage = Mech.TonnageFromDFN(enumChas, Mech.GetMechDFN(enumChas));
	                    mekCardText2.text = mekTonnage.ToString();
	                    mekCardText2.raycastTarget = false;

	                    // Fixed 20-unit gap between the tonnage and the card's right edge.
	                    GameObject mekCardSpacer = CreateEmptyRect(mekCardRT).gameObject;
	                    mekCardSpacer.AddComponent<LayoutElement>().preferredWidth = 20;
	                }
	            }

	            //add sort methods to the header "buttons"
	            headerText.gameObject.GetComponent<Button>().onClick.AddListener(() =>{
	                // Sorting by the chassis names.
	                SortedList <string, List<Image>> addedMekNames = new SortedList<string, List<Image>>();

	                // Name sort: groups cards by shown name in a SortedList (a list per name,
	                // since two chassis may share a name), then moves each card to the end in key
	                // order. Since the host holds only cards, moving "Atlas" and then "Hunchback"
	                // last leaves them in that order at the bottom, so the list ends up
	                // alphabetical.
	                foreach (KeyValuePair<Mech.Chassis, Image> mekImg in addedMeks) {
	                    string newName = Mech.ChassisLoreName(mekImg.Key, IFF.teams[reader.quickSettings.team].teamType);

	                    List<Image> addedList = null;
	                    if (!addedMekNames.TryGetValue(newName, out addedList)) {
	                        addedList = new List<Image>();
	                        addedMekNames.Add(newName, addedList);
	                    }
	                    addedList.Add(mekImg.Value);
	                }
	                // Calling SetAsLastSibling in ascending key order rebuilds the whole sibling
	                // order, and the vertical layout draws siblings top to bottom.
	                foreach (KeyValuePair<string, List<Image>> aL in addedMekNames) {
	                    foreach (Image mt in aL.Value) {
	                        mt.rectTransform.SetAsLastSibling();
	                    }
	                }
	            });
	            // Tonnage sort, same method as the name sort, but the key is the tonnage cast to
	            // int, which truncates, e.g. 37.5 becomes 37; cards with the same key keep the
	            // order in which addedMeks gives them.
	            headerText2.gameObject.GetComponent<Button>().onClick.AddListener(() => {
	                // Sorting by the chassis tonnages.
	                SortedList<int, List<Image>> addedMekTons = new SortedList<int, List<Image>>();

	                foreach (KeyValuePair<Mech.Chassis, Image> mekImg in addedMeks) {
	                    int newTon = (int)Mech.TonnageFromDFN(mekImg.Key, Mech.GetMechDFN(mekImg.Key));

	                    List<Image> addedList = null;
	                    if (!addedMekTons.TryGetValue(newTon, out addedList)) {
	                        addedList = new List<Image>();
	                        addedMekTons.Add(newTon, addedList);
	                    }
	                    addedList.Add(mekImg.Value);
	                }
	                foreach (KeyValuePair<int, List<Image>> aL in addedMekTons) {
	                    foreach (Image mt in aL.Value)
	                    {
	                        mt.rectTransform.SetAsLastSibling();
	                    }
	                }
	            });


				// The variants panel has the chassis panel's size and the mirrored vertical
				// offset; for uiHeight 1080 it sits at y = -205.2 against the chassis panel's
				// +205.2.
				variantsPanel = CreateEmptyRect(right.rectTransform);

				var variantsPanelTransformHeight = right.rectTransform.rect.height;
                var variantsPanelTransformWidth = right.rectTransform.rect.width;
                SetRectSize(variantsPanel, uiWidth / 3f * 0.85f, ((uiHeight / 2f) - (uiHeight / 4f) ) * 1.2f);
                //BANDAGE LOL
                variantsPanel.localPosition = new Vector3(-(variantsPanelTransformWidth / 2f) * 0.925f, -(variantsPanelTransformHeight / 2) * 0.38f, 0);

                // Same layout as the chassis panel: the header keeps its height and the scroll
                // list with flexibleHeight 1 fills what is left.
                VerticalLayoutGroup variantPanelLayout = variantsPanel.gameObject.AddComponent<VerticalLayoutGroup>();
                variantPanelLayout.childForceExpandHeight = false;
                variantPanelLayout.childForceExpandWidth = true;
                variantPanelLayout.childControlHeight = true;
                variantPanelLayout.spacing = 8;


                // Plain heading with raycasts off, so it never blocks clicks on the list below it.
                Text variantsListHeader = CreateTextRect(font_large_white, variantsPanel);
				variantsListHeader.raycastTarget = false;
                variantsListHeader.gameObject.AddComponent<LayoutElement>();
                variantsListHeader.text = "VARIANTS";

				{
					// Variants scroll list, built like the chassis list but with a
					// half-transparent black background.
					variantsList = mainUI.NewScrollRect();
					variantsList.transform.SetParent(variantsPanel, false);
					variantsList.gameObject.GetComponent<Image>().color = new Color(0f,0f,0f,0.5f);
					variantsList.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
					variantsList.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
					variantsList.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;

					//clear is because we don't need anything in this container.
					varContent = CreateImageRect(variantsList.content);
					variantsList.content.gameObject.AddComponent<VerticalLayoutGroup>();
					//Actually lets us know how much content we have.
					var varContentSF = variantsList.content.gameObject.AddComponent<ContentSizeFitter>();
					//Vertical content length is growing with our variants to let us know where to end our list.
	                varContentSF.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
	                varContentSF.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

					//a clear panel to host our variant buttons and select statuses
					varContent.color = Color.clear;
					// The host image is transparent and takes no raycasts, so clicks reach the
					// rows inside it.
					varContent.raycastTarget = false;
					//Padding to keep content inside boundaries.
					VerticalLayoutGroup varListVertLayout = varContent.gameObject.AddComponent<VerticalLayoutGroup>();
					varListVertLayout.padding.right = 4;
					varListVertLayout.padding.left = 4;
					varListVertLayout.spacing = 2;
					// Rows stack 2 units apart with 4 units of side padding and their heights come
					// from their own layout elements.
					varListVertLayout.childControlHeight = true;

					variantsList.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;
				}

                // Fills the list for the starting chassis now, before the diagram exists; the
                // returned variant is not used here.
                VarlistRefill(m.chassis, false);

				// Row of text buttons under the variants list, 24 units apart, each kept at its
				// preferred width.
				RectTransform varButtons = CreateEmptyRect(variantsPanel);
				HorizontalLayoutGroup varButtonsLayout = varButtons.gameObject.AddComponent<HorizontalLayoutGroup>();
				varButtonsLayout.childControlHeight = true;
				varButtonsLayout.childForceExpandHeight = false;
				varButtonsLayout.childControlWidth = true;
				varButtonsLayout.childForceExpandWidth = false;
				varButtonsLayout.spacing = 24;

				varButtons.gameObject.AddComponent<LayoutElement>();

				Text varButton = CreateTextRect(font_wepstring_green, varButtons);
				varButton.text = "New";
                // New: puts an editable name field at the top of the variants list, prefilled with
                // the chassis name plus " variant" and limited to 24 characters. When editing
                // ends, a taken name is refused; otherwise an empty variant is written as JSON,
                // added to allVariants, shown in the diagram and the list is refilled.
                varButton.gameObject.AddComponent<Button>().onClick.AddListener(() => {
                    // Editable name:
                    InputField newVarField = mainUI.NewInputField();

                    // Var content rect.
                    newVarField.transform.SetParent(varContent.transform, false);
                    // For example, a working chassis whose enum name is "Raven" gives the starting
                    // text "Raven variant".
                    newVarField.text = workingChassis.ToString() + " variant";
                    newVarField.ForceLabelUpdate();
                    newVarField.characterLimit = 24;

                    newVarField.onEndEdit.AddListener(delegate (string val) {
                        // As Clone does, a name that is taken is refused.
                        Dictionary<string, Variant> taken;
                        // Names are unique per chassis; on a clash the handler returns without
                        // writing anything and the field stays in place, so ending the edit again
                        // retries with the new text.
                        if (allVariants.TryGetValue(workingChassis, out taken) && taken.ContainsKey(newVarField.text))
                        {
                            MessageBox.QuickMessageBox("That name already exists!");
                            return;
                        }
                        Variant emptyVariant = new Variant(workingChassis, true);
                        emptyVariant.name = newVarField.text;

                        // One folder per chassis under the persistent data path, created on first
                        // use.
                        string saveDir = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
                        if (!Directory.Exists(saveDir))
                        {
                            Directory.CreateDirectory(saveDir);
                        }
                        // The VariantMini conversion is what gets serialized, with pretty
                        // printing; the typed name is used as the file name, e.g. "<chassis
                        // folder>/Raven variant.json", and stored on the variant.
                        VariantMini variantMini = (VariantMini)emptyVariant;
                        emptyVariant.filename = saveDir + "/" + newVarField.text + ".json";
                        File.WriteAllText(emptyVariant.filename, JsonUtility.ToJson(variantMini, true));

                        // The per-chassis dictionary may not exist yet for a chassis with no saved
                        // variants, so it is created and registered before the new entry is added.
                        Dictionary<string, Variant> foundVarFromFile = null;
                        allVariants.TryGetValue(workingChassis, out foundVarFromFile);
                        if (foundVarFromFile == null) {
                            foundVarFromFile = new Dictionary<string, Variant>();
                            allVariants.Add(workingChassis, foundVarFromFile);
                        }

                        // Add throws on a duplicate key, which the check at the start of this
                        // handler rules out.
                        foundVarFromFile.Add(newVarField.text, emptyVariant);

                        // The new variant is shown first, then the list is rebuilt to include it.
                        ResetVariantDiagram(emptyVariant);

                        VarlistRefill(workingChassis, false);
                    });

					// With the added background layer, it'll need to pass its own top-down
					// minimum height value to the button, so that it will grow with the text
					// as it does without a layer in the middle.

					LayoutElement inputSize = newVarField.gameObject.AddComponent<LayoutElement>();
					// Gives the input field the same 32-unit height as the other list rows.
					inputSize.preferredHeight = 32;


					// Focuses the new field so typing goes straight into it; the list is then
					// scrolled to the top and the field is made the first child, so it shows above
					// the existing rows.
					EventSystem.current.SetSelectedGameObject(newVarField.gameObject);

					// Programmatically refocus on the created input field.
					variantsList.verticalNormalizedPosition = 1;

					// Since I can't get the variants list to target the new child object with indices, let's
					// just force the input field to position itself as the first child on its reference transform.
					newVarField.transform.SetAsFirstSibling();
				});


				Text varButtonClone = CreateTextRect(font_wepstring_green, varButtons);
				varButtonClone.text = "Clone";
                varButtonClone.gameObject.AddComponent<Button>().onClick.AddListener(() => {

                    // Clone passes null as the follow-up action, while the Customize button passes
                    // an action that opens the edit page.
                    CloneAction(diagram, variantsList, null);
				});

                Text varButtonSave = CreateTextRect(font_wepstring_green, varButtons);
				varButtonSave.text = "Save";
                // Save works only on non-read-only variants. It looks for the dictionary entry
                // whose value is the current variant object (reference equality), writes that
                // entry's JSON, and points the dictionary entry, the editing slot and
                // Main.lastMechlabVariant at the result. If no entry holds this object, nothing is
                // written and no message is shown.
                varButtonSave.gameObject.AddComponent<Button>().onClick.AddListener(() => {

                    if (null != diagram) {
                        Debug.Log("Saving variant " + diagram.variant.name + "...");
                        if (!diagram.variant.readOnly) {
                            Dictionary<string, Variant> foundVarFromFile = null;
                            allVariants.TryGetValue(workingChassis, out foundVarFromFile);
                            if (null != foundVarFromFile) {
                                foreach (KeyValuePair<string, Variant> saveVar in foundVarFromFile) {
                                    if (saveVar.Value == diagram.variant) {
                                        // The modified flag is cleared first, before the variant
                                        // is converted and shown again.
                                        diagram.variant.modified = false;
                                        string saveDir2 = Application.persistentDataPath + "/variants/" + workingChassis.ToString();

                                        if (!Directory.Exists(saveDir2))
                                        {
                                            Directory.CreateDirectory(saveDir2);
                                        }

                                        // Round-trips through VariantMini: ResetVariantDiagram
                                        // gets a Variant rebuilt from the mini, so from here on
                                        // diagram.variant refers to whatever that call set, and it
                                        // gets the file name keyed by the dictionary entry.
                                        VariantMini variantMini2 = (VariantMini)diagram.variant;

                                        ResetVariantDiagram((Variant)variantMini2);
                                        diagram.variant.filename = saveDir2 + "/" + saveVar.Key + ".json";
                                        File.WriteAllText(diagram.variant.filename, JsonUtility.ToJson(variantMini2, true));
                                        MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(saveVar.Key) + " saved");

                                        // This changes the dictionary being enumerated; the break
                                        // just below ends the loop, so enumeration never continues
                                        // after the change.
                                        foundVarFromFile[saveVar.Key] = diagram.variant;
                                        Main.variantSelection[editingIndex] = diagram.variant;
                                        Main.lastMechlabVariant = diagram.variant;

                                        // Resets the diagram with the stored variant so that the
                                        // diagram, the dictionary and the selection all refer to
                                        // one object.
                                        ResetVariantDiagram(diagram.variant);

                                        VarlistRefill(workingChassis, false);

                                        break;
                                    }
                                }
                            }
                        }
                        else {
                            // Read-only variants are never written; the only way to keep changes
                            // is cloning.
                            MessageBox.QuickMessageBox("Stock variants must be cloned before\ndoing any changes to them.");
                        }
                    }
				});

                Text varButtonDelete = CreateTextRect(font_wepstring_green, varButtons);
				varButtonDelete.text = "Delete";
                // Delete finds the dictionary entry holding the current variant by reference,
                // deletes the file built from that entry's key, then shows the first remaining
                // variant and refills the list. If the file does not exist, nothing is removed and
                // no message appears.
                varButtonDelete.gameObject.AddComponent<Button>().onClick.AddListener(delegate {
                    if (null != diagram && null != diagram.variant) {
                        if (!diagram.variant.readOnly) {
                            Dictionary<string, Variant> foundVarFromFile = null;
                            allVariants.TryGetValue(workingChassis, out foundVarFromFile);
                            // The key is recorded and removed only after the loop, so the
                            // dictionary is not changed while it is enumerated.
                            string deleteKey_hahawtf = null;
                            if (null != foundVarFromFile) {
                                foreach (KeyValuePair<string, Variant> saveVar in foundVarFromFile) {
                                    if (saveVar.Value == diagram.variant) {
                                        string removePath = Application.persistentDataPath + "/variants/" + workingChassis.ToString() + "/" + saveVar.Key + ".json";

                                        // The path is rebuilt from the key, not taken from
                                        // variant.filename; the entry is only marked for removal
                                        // when that file exists.
                                        if (File.Exists(removePath))
                                        {
                                            File.Delete(removePath);

                                            deleteKey_hahawtf = saveVar.Key;

                                            MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(saveVar.Key) + " deleted.");
                                        }
                                        break;
                                    }
                                }
                            }
                            if (null != deleteKey_hahawtf)
                            {
                                foundVarFromFile.Remove(deleteKey_hahawtf);

                                // The loop runs at most once and takes the first remaining value
                                // in dictionary order; if no variant is left, the diagram keeps
                                // showing the one just removed.
                                foreach (Variant nextVar in foundVarFromFile.Values)
                                {
                                    ResetVariantDiagram(nextVar);
                                    break;
                                }

                                VarlistRefill(workingChassis, false);

                                return;
                            }
                        }
                        else {
                            // Stock variants cannot be deleted; only the message is shown.
                            MessageBox.QuickMessageBox(diagram.variant.name + " is a stock variant\nand cannot be removed.");
                        }
                    }
                });
			}

            //this is our "Mid" panel. In the first page it has the name and tonnage of the targeted Chassis and Variant.
			//It also has a drop-down to change the skin.
            center = CreateImageRect(main.rectTransform);
			center.sprite = mainUI.cachedSprites.GetByName("lab_panel_center");
			center.sprite.texture.wrapMode = TextureWrapMode.Clamp;
			center.gameObject.name = "Mid";

			// The center panel is one third wide and centered on the root; its vertical layout
			// places only children that do not ignore layout.
			SetRectSize(center.rectTransform, uiWidth / 3f, uiHeight);
			center.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            center.rectTransform.localPosition = new Vector3(0f, 0f, 0f);
			VerticalLayoutGroup centerLayout = center.gameObject.AddComponent<VerticalLayoutGroup>();
			centerLayout.childForceExpandWidth = true;
			centerLayout.childForceExpandHeight = false;
			// Heights are not controlled, so children keep the sizes they were given.
			centerLayout.childControlHeight = false;
			centerLayout.childAlignment = TextAnchor.MiddleLeft;

            // Parented to the root rather than the center panel, so the center's layout group does
            // not move it. Bottom pivot at y = -(uiHeight / 2 - uiHeight * 0.125): for uiHeight
            // 1080 that is -405, which puts it directly above the 135-tall bottom bar, and it is
            // 270 * 0.76 = 205.2 tall.
            RectTransform middleBottomPanel = CreateEmptyRect(center.rectTransform.parent);
            middleBottomPanel.pivot = new Vector2(0.5f, 0f);
			middleBottomPanel.localPosition = new Vector3(0f, -(uiHeight/2f - uiHeight * 0.125f), 0f);
			SetRectSize(middleBottomPanel, uiWidth / 3f, (uiHeight / 4f) * 0.76f);

            VerticalLayoutGroup middlePanelInfoHostVertLayout = middleBottomPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            middlePanelInfoHostVertLayout.childControlHeight = true;
            middlePanelInfoHostVertLayout.childControlWidth = true;
            middlePanelInfoHostVertLayout.childForceExpandHeight = false;
            middlePanelInfoHostVertLayout.childForceExpandWidth = true;
            // Padding of 32 on all four sides, each copied from the left value.
            middlePanelInfoHostVertLayout.padding.left = 32;
            middlePanelInfoHostVertLayout.padding.right = middlePanelInfoHostVertLayout.padding.left;
            middlePanelInfoHostVertLayout.padding.top = middlePanelInfoHostVertLayout.padding.left;
            middlePanelInfoHostVertLayout.padding.bottom = middlePanelInfoHostVertLayout.padding.left;

            Text mechDataHeader = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_white"), middleBottomPanel);
			mechDataHeader.text = "'MECH DATA";
			mechDataHeader.alignment = TextAnchor.UpperLeft;
            mechDataHeader.raycastTarget = false;

            // mainStats is a field filled elsewhere; overflow lets longer text run past the rect's
            // bottom instead of being clipped.
            mainStats = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), middleBottomPanel);
			mainStats.text = "Tons used:";

			mainStats.alignment = TextAnchor.UpperRight;
            mainStats.raycastTarget = false;
            mainStats.gameObject.AddComponent<Shadow>();
            mainStats.verticalOverflow = VerticalWrapMode.Overflow;

            // errorStats starts empty in a red font, with the same alignment and overflow as
            // mainStats.
            errorStats = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_red"), middleBottomPanel);
			errorStats.text = "";
            errorStats.alignment = TextAnchor.UpperRight;
            errorStats.raycastTarget = false;
            errorStats.gameObject.AddComponent<Shadow>();
            errorStats.verticalOverflow = VerticalWrapMode.Overflow;

			skinsList = mainUI.DropDownCopy();
			skinsList.transform.SetParent(center.rectTransform, false);

			LayoutElement skinsListLayout = skinsList.gameObject.AddComponent<LayoutElement>();
			// The dropdown sits inside the center panel but ignores its layout, so its position is
			// set by hand.
			skinsListLayout.ignoreLayout = true;//Allows us to set an absolute position.

			skinsList.ClearOptions();

			List<Dropdown.OptionData> skinOptions = new List<Dropdown.OptionData>();
			// Exactly eight options, so dropdown index i is skin i; the value listener and the
			// chassis click rely on this when they copy between variant.skin and the dropdown
			// value.
			for (int i = 0; i < 8; i += 1) {
				Dropdown.OptionData nextOption = new Dropdown.OptionData(Mech.SkinName(i));
				skinOptions.Add(nextOption);
			}
			skinsList.AddOptions(skinOptions);

			// Writes the chosen skin into the shown variant and redraws the model; does nothing
			// while diagram.variant is null.
			skinsList.onValueChanged.AddListener(delegate (int val) {
				if (null != diagram.variant) {
					diagram.variant.skin = skinsList.value;
					MechVisualUpdate(diagram.variant.chassis, true);
				}
			});

            //down a little.
			skinsList.transform.localPosition = new Vector3(0f, -((uiHeight / 2) * 0.25f), 0f);


			//this is our "Left" panel. In the first page, it hosts the loadout panel.

			left = CreateImageRect(center.rectTransform);
			// Created under the center panel and then moved under the root, keeping its world
			// position; the local position set right after then places it.
			left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
			left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
			left.gameObject.name = "Left";

			SetRectSize(left.rectTransform, uiWidth / 3f, uiHeight);
			// Pivot on the left edge at -uiWidth / 2, so for uiWidth 1920 the panel spans x -960
			// to -320.
			left.rectTransform.pivot = new Vector2(0f, 0.5f);
			left.rectTransform.SetParent(main.rectTransform);
			left.rectTransform.localPosition = new Vector3(-(uiWidth / 2f), 0f, 0f);

			// Top info bars from prefabs 5 and 6, placed at the top edge of the left and right
			// panels; LanceIconsCreate runs only after both are parented.
			topLeftInfo = Instantiate(mainUI.prefabs[5]).GetComponent<RectTransform>();
			topLeftInfo.SetParent(left.rectTransform, false);
			topLeftInfo.localPosition = new Vector3(0f, uiHeight/2f, 0f);
			topRightInfo = Instantiate(mainUI.prefabs[6]).GetComponent<RectTransform>();
			topRightInfo.SetParent(right.rectTransform, false);
			topRightInfo.localPosition = new Vector3(0f, uiHeight/2f, 0f);
			LanceIconsCreate();

			loadoutPanel = Instantiate(mainUI.prefabs[19]).GetComponent<RectTransform>();
			loadoutPanel.SetParent(left.rectTransform, false);
            // For 1920 by 1080 the loadout panel is 576 wide and 729 tall, centered in the left
            // panel.
            SetRectSize(loadoutPanel, uiWidth / 3f * 0.9f, uiHeight * 0.675f);
            loadoutPanel.localPosition = new Vector3(0f, 0f, 0f);

			// Hard-coded child paths into the loadout prefab: child 1, then 0, 0, 0 holds the
			// stats Text, its sibling at index 1 the description InputField, and child 1 the
			// ScrollRect; changing the prefab's hierarchy breaks these lookups.
			loadoutStats = loadoutPanel.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Text>();
            loadoutDescription = loadoutStats.transform.parent.GetChild(1).gameObject.GetComponent<InputField>();
            loadoutScrollView = loadoutPanel.transform.GetChild(1).gameObject.GetComponent<ScrollRect>();
            // The description is stored only for non-read-only variants; on a stock variant the
            // typed text is not stored.
            loadoutDescription.onEndEdit.AddListener(delegate(string s) {
                if (null != diagram.variant && !diagram.variant.readOnly) {
                    diagram.variant.description = loadoutDescription.text;
                }
            });

			//this is our "Bottom" panel. It holds all the navigation to the other mechlab pages,
			//and the button to save and close the mechlab when first beginning the game!

			bottom = CreateImageRect(main.rectTransform);
			// The bottom bar is 90% of the width and one eighth of the height, with its bottom
			// pivot on the root's bottom edge: 1728 by 135 at y = -540 for a 1920 by 1080 root.
			SetRectSize(bottom.rectTransform, uiWidth * 0.9f, uiHeight * 0.125f);
			bottom.rectTransform.pivot = new Vector2(0.5f, 0f);
			bottom.rectTransform.localPosition = new Vector3(0f, -uiHeight/2f, 0f);
			bottom.color = Color.clear;

			// Buttons are bottom-centered 96 units apart and keep their own heights because height
			// is not controlled.
			HorizontalLayoutGroup bottomButtonLayout = bottom.gameObject.AddComponent<HorizontalLayoutGroup>();
            bottomButtonLayout.childControlHeight = false;
            bottomButtonLayout.childForceExpandHeight = false;
            bottomButtonLayout.childForceExpandWidth = false;
            bottomButtonLayout.childAlignment = TextAnchor.LowerCenter;
            bottomButtonLayout.spacing = 96;

			Image bottomButtonSpacer = CreateImageRect(bottom.rectTransform);
			bottomButtonSpacer.color = Color.clear;
			LayoutElement bottomButtonSpacerLayout = bottomButtonSpacer.gameObject.AddComponent<LayoutElement>();
			// The only flexible child; it takes all spare width, which pushes the Done button to
			// the far right once the sibling order below is set.
			bottomButtonSpacerLayout.flexibleWidth = 1;
			bottomButtonSpacerLayout.preferredWidth = 0;

			{
				// The labels are placed above their buttons by this offset.
				Vector3 belowButtonPos = bottom.rectTransform.TransformVector(new Vector3(0f, 64, 0f));

				// Shared locals captured by the button closures: all four glow images are assigned
				// before any click can happen, so each page handler can clear the others' glows.
				Image glowothree = null;
				Image glowotwo = null;
				Image glowone = null;

				Image glowclose = null;
				Image glowInstance = null;
				Sprite iconSprite = null;
				Image thisButton = null;

				// Reads glowInstance and iconSprite and writes thisButton, so both must be set
				// right before each call and thisButton read right after. The icon is sized to its
				// sprite, bottom-pivoted and placed 16 units below the glow's pivot.
				UnityAction GenerateThisButton = delegate {
					thisButton = CreateImageRect(glowInstance.rectTransform);
					thisButton.color = Color.white;
					thisButton.sprite = iconSprite;
					SetRectSize(thisButton.rectTransform, thisButton.sprite.rect.width, thisButton.sprite.rect.height);
					thisButton.rectTransform.pivot = new Vector2(0.5f, 0f);
					thisButton.rectTransform.localPosition = new Vector3(0f, -16, 0f);
				};

				#region Weapon page button
				{
				// The glow starts transparent, so this page is not shown as active at first.
				glowothree = CreateImageRect(bottom.rectTransform);
				glowothree.color = Color.clear;
				glowothree.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glowothree);
				
				glowInstance = glowothree;
				iconSprite = mainUI.sprite_Mechlab_Groups_green;
				GenerateThisButton();

				// The hover label is a child of the icon, raised by the offset converted from the
				// bar's local space, and stays hidden until the pointer enters.
				Text thisLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				thisLabel.rectTransform.localPosition = Vector3.zero;
				thisLabel.text = "Weapon grouping";
				thisLabel.alignment = TextAnchor.MiddleCenter;
				thisLabel.rectTransform.Translate(belowButtonPos);
				thisLabel.raycastTarget = false;
				thisLabel.gameObject.SetActive(false);

				// Preferred width equals the glow sprite's width, so the layout reserves exactly
				// that much room.
				LayoutElement thisLayoutElement = glowothree.gameObject.AddComponent<LayoutElement>();
					thisLayoutElement.flexibleWidth = 0;
					thisLayoutElement.preferredWidth = glowothree.sprite.rect.width;

				Button thisButtonItem = thisButton.gameObject.AddComponent<Button>();
					// Weapon grouping page: switches the page, hides stockpile items and lights
					// only this glow.
					thisButtonItem.onClick.AddListener(() => {
						page = MechLab.Page.Groups;
						HideAllStockpileItems();
						glowotwo.color = Color.clear;
						glowone.color = Color.clear;
						glowothree.color = Color.white;
						Sound_Select();
					});
					//this makes it so the sprite is switched out when pressed.
					thisButtonItem.transition = Selectable.Transition.SpriteSwap;
					// Pressed, highlighted and selected all show the same red sprite in place of
					// the green one.
					SpriteState thisButtonSpriteSwap = new SpriteState();
						thisButtonSpriteSwap.pressedSprite = mainUI.sprite_Mechlab_Groups_red;
						thisButtonSpriteSwap.highlightedSprite = thisButtonSpriteSwap.pressedSprite;
						thisButtonSpriteSwap.selectedSprite = thisButtonSpriteSwap.pressedSprite;
					thisButtonItem.spriteState = thisButtonSpriteSwap;

					// Hovering plays a rollover sound and shows the label; leaving hides it.
					UIHoverTool thisButtonItemHoverHandle = thisButtonItem.gameObject.AddComponent<UIHoverTool>();
						thisButtonItemHoverHandle.HoverCommands += delegate {
							Sound_Rollover();
							thisLabel.gameObject.SetActive(true);
						};
						thisButtonItemHoverHandle.ExitCommands += delegate {
							thisLabel.gameObject.SetActive(false);
						};
				}
				#endregion

				// Moves this glow to the front of the bar.
				glowothree.rectTransform.SetAsFirstSibling();

				#region Mech edit page button
				{
				glowotwo = CreateImageRect(bottom.rectTransform);
				glowotwo.color = Color.clear;
				glowotwo.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glowotwo);
				
				glowInstance = glowotwo;
				iconSprite = mainUI.sprite_Mechlab_mainEdit_green;
				GenerateThisButton();

				Text thisLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				thisLabel.rectTransform.localPosition = Vector3.zero;
				thisLabel.text = "Customize";
				thisLabel.alignment = TextAnchor.MiddleCenter;
				thisLabel.rectTransform.Translate(belowButtonPos);
				thisLabel.raycastTarget = false;
				thisLabel.gameObject.SetActive(false);

				LayoutElement thisLayoutElement = glowotwo.gameObject.AddComponent<LayoutElement>();
				thisLayoutElement.flexibleWidth = 0;
				thisLayoutElement.preferredWidth = glowotwo.sprite.rect.width;

				Button thisButtonItem = thisButton.gameObject.AddComponent<Button>();
				// Customize goes straight to the Weapons page for editable variants; a stock
				// variant gets a dialog whose YES runs CloneAction with editStart as its
				// follow-up, and whose CANCEL runs an empty action.
				thisButtonItem.onClick.AddListener(delegate {

					UnityAction editStart = delegate {
						page = MechLab.Page.Weapons;
						glowone.color = Color.clear;
						glowothree.color = Color.clear;
						glowotwo.color = Color.white;
						Sound_Select();
					};
					UnityAction cloneAction = delegate {
						CloneAction(diagram, variantsList, editStart);
					};
					UnityAction closewindow = delegate {

					};

					if (!diagram.variant.readOnly) {
						editStart();
					}
					else {
						MessageBox.QuickDialog("This is a stock mech and cannot be edited. Would you like to copy it?", cloneAction, closewindow, "YES", "CANCEL");
					}
			});
				//this makes it so the sprite is switched out when pressed.
				thisButtonItem.transition = Selectable.Transition.SpriteSwap;
				SpriteState thisButtonSpriteSwap = new SpriteState();
				thisButtonSpriteSwap.pressedSprite = mainUI.sprite_Mechlab_mainEdit_red;
				thisButtonSpriteSwap.highlightedSprite = thisButtonSpriteSwap.pressedSprite;
				thisButtonSpriteSwap.selectedSprite = thisButtonSpriteSwap.pressedSprite;
				thisButtonItem.spriteState = thisButtonSpriteSwap;

				UIHoverTool thisButtonItemHoverHandle = thisButtonItem.gameObject.AddComponent<UIHoverTool>();
				thisButtonItemHoverHandle.HoverCommands += delegate {
					Sound_Rollover();
					thisLabel.gameObject.SetActive(true);
				};
				thisButtonItemHoverHandle.ExitCommands += delegate {
					thisLabel.gameObject.SetActive(false);
				};
				}
			#endregion

				// Moved to the front, ahead of the weapon grouping glow.
				glowotwo.rectTransform.SetAsFirstSibling();

				#region Overview page button
				{
				// Unlike the other glows, this one's color is not cleared here, so it keeps the
				// color CreateImageRect gives it.
				glowone = CreateImageRect(bottom.rectTransform);
				glowone.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glowone);
				
				glowInstance = glowone;
				iconSprite = mainUI.sprite_Mechlab_overview_green;
				GenerateThisButton();

				Text thisLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				thisLabel.rectTransform.localPosition = Vector3.zero;
				thisLabel.text = "Chassis and overview";
				thisLabel.alignment = TextAnchor.MiddleCenter;
				thisLabel.rectTransform.Translate(belowButtonPos);
				thisLabel.raycastTarget = false;
				thisLabel.gameObject.SetActive(false);

				LayoutElement thisLayoutElement = glowone.gameObject.AddComponent<LayoutElement>();
				thisLayoutElement.flexibleWidth = 0;
				thisLayoutElement.preferredWidth = glowone.sprite.rect.width;

				Button thisButtonItem = thisButton.gameObject.AddComponent<Button>();
				// Overview page: switches the page, lights only this glow and refreshes the
				// overview text.
				thisButtonItem.onClick.AddListener(() => { 
					page = MechLab.Page.Overview;
					glowotwo.color = Color.clear;
					glowothree.color = Color.clear;
					glowone.color = Color.white;
					Sound_Select();
					OverviewText();
				});
				//this makes it so the sprite is switched out when pressed.
				thisButtonItem.transition = Selectable.Transition.SpriteSwap;
				SpriteState thisButtonSpriteSwap = new SpriteState();
					thisButtonSpriteSwap.pressedSprite = mainUI.sprite_Mechlab_overview_red;
					thisButtonSpriteSwap.highlightedSprite = thisButtonSpriteSwap.pressedSprite;
					thisButtonSpriteSwap.selectedSprite = thisButtonSpriteSwap.pressedSprite;
				thisButtonItem.spriteState = thisButtonSpriteSwap;

				UIHoverTool thisButtonItemHoverHandle = thisButtonItem.gameObject.AddComponent<UIHoverTool>();
					thisButtonItemHoverHandle.HoverCommands += delegate {
						Sound_Rollover();
						thisLabel.gameObject.SetActive(true);
					};
					thisButtonItemHoverHandle.ExitCommands += delegate {
						thisLabel.gameObject.SetActive(false);
					};
				}
				#endregion

				// Moved to the front, ahead of the customize glow.
				glowone.rectTransform.SetAsFirstSibling();

				#region Close button
				{
				glowclose = CreateImageRect(bottom.rectTransform);
				glowclose.color = Color.clear;
				glowclose.sprite = mainUI.sprite_Mechlab_glow;
				SetRectSizeToSprite(glowclose);
				
				glowInstance = glowclose;
				iconSprite = mainUI.sprite_Mechlab_AcceptGreen;
				GenerateThisButton();

				Text thisLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "mech_string"), thisButton.transform);
				thisLabel.rectTransform.localPosition = Vector3.zero;
				thisLabel.text = "Done";
				thisLabel.alignment = TextAnchor.MiddleCenter;
				thisLabel.rectTransform.Translate(belowButtonPos);
				thisLabel.raycastTarget = false;
				thisLabel.gameObject.SetActive(false);

				LayoutElement thisLayoutElement = glowclose.gameObject.AddComponent<LayoutElement>();
				thisLayoutElement.flexibleWidth = 0;
				thisLayoutElement.preferredWidth = glowclose.sprite.rect.width;

				Button thisButtonItem = thisButton.gameObject.AddComponent<Button>();
				// Closing is blocked while the shown variant has its modified flag set, with a
				// separate message for stock variants; with no variant, or an unmodified one,
				// CloseLab runs.
				thisButtonItem.onClick.AddListener(() => {
					bool closeOk = true;
					if (null != diagram.variant && diagram.variant.modified) {
						closeOk = false;
						if (diagram.variant.readOnly) {
							MessageBox.QuickMessageBox("You've made some changes to a stock config.\nYou must clone it in order to save it.");
						}
						else {
							MessageBox.QuickMessageBox("You've made some unsaved changes to this config...");
						}
					}
					if (closeOk) {
						CloseLab();
					}
				});
				//this makes it so the sprite is switched out when pressed.
				thisButtonItem.transition = Selectable.Transition.SpriteSwap;
				SpriteState thisButtonSpriteSwap = new SpriteState();
					thisButtonSpriteSwap.pressedSprite = mainUI.sprite_Mechlab_AcceptRed;
					thisButtonSpriteSwap.highlightedSprite = thisButtonSpriteSwap.pressedSprite;
					thisButtonSpriteSwap.selectedSprite = thisButtonSpriteSwap.pressedSprite;
				thisButtonItem.spriteState = thisButtonSpriteSwap;

				UIHoverTool thisButtonItemHoverHandle = thisButtonItem.gameObject.AddComponent<UIHoverTool>();
					thisButtonItemHoverHandle.HoverCommands += delegate {
						Sound_Rollover();
						thisLabel.gameObject.SetActive(true);
					};
					thisButtonItemHoverHandle.ExitCommands += delegate {
						thisLabel.gameObject.SetActive(false);
					};
				}
				#endregion

				// Final order after the three SetAsFirstSibling calls: Overview, Customize, Weapon
				// grouping, spacer, Done; the spacer is the second child before them and Done is
				// moved last.
				glowclose.rectTransform.SetAsLastSibling();

			}

			// Registered on mainUI before the diagram and stockpile UI are created;
			// ItemStockpileUI also receives this instance.
			mainUI.mechLab = this;
			Dictionary<string, Variant> variants = null;
			// If allVariants holds an entry under m's name that is a different object, that entry
			// replaces m, so the diagram edits the instance stored in the dictionary, which is
			// what Save and Delete find by reference; the fallback "Dummy Mech" is only replaced
			// if such an entry exists.
			if (m != null && allVariants.TryGetValue(m.chassis, out variants) && variants != null) {
				Variant givenVar = null;
				if (m.name != null && variants.TryGetValue(m.name, out givenVar) && givenVar != m) {
					m = givenVar;
				}
			}
			// Diagram, stockpile UI and top-left info are created in this order, after every panel
			// they use exists.
			diagram = new MechlabLayoutDiagram(m);
			stockpileUI = new ItemStockpileUI(this);
			TopLeftInfoUpdate();

			// An empty object parented to the root keeps its world position and hosts the lights
			// and the render camera.
			mechPoseStage = new GameObject();
			mechPoseStage.transform.SetParent(main.transform);

			// Created at the world origin, kept there by SetParent, then moved by (0, 13, -5) in
			// world space: a point light above and in front of the origin, range 28, intensity 2.
			Light mechLabLight = new GameObject().AddComponent<Light>();
			mechLabLight.transform.SetParent(mechPoseStage.transform);
			//Light Position
			mechLabLight.transform.Translate(0,13,-5,Space.World);
			//Light Type
			mechLabLight.type = LightType.Point;
			//Light Range
			mechLabLight.range = 28;
			//Light Intensity
			mechLabLight.intensity = 2;

			// Second point light moved to (0, 0, -2) in world space, with range 28 and the default
			// intensity.
			Light mechLabLight2 = new GameObject().AddComponent<Light>();
			mechLabLight2.transform.SetParent(mechPoseStage.transform);
			//Light Position
			mechLabLight2.transform.Translate(0, 00, -2, Space.World);
			//Light Type
			mechLabLight2.type = LightType.Point;
			//Light Range
			mechLabLight2.range = 28f;

            // Runs before the first MechVisualUpdate call below.
            Main.reader.MechMaterialDataSetup();

			// m.chassis is the same chassis even if m was swapped, since the lookup above used it
			// as the key.
			MechVisualUpdate(m.chassis, false);


			mechImg = CreateRawImageRect(center.rectTransform);
			// The cast binds to uiWidth before the integer math, so uiWidth 1920 gives 1920 * 768
			// / 1920 = 768 and uiWidth 1366.7 gives 1366 * 768 / 1920 = 546, the division
			// truncating.
			var lv = (int)uiWidth * 768/1920;
			var ml = lv;
			// Ignores the center layout and is placed at the panel's center as a square of side
			// lv, with raycasts off so it never blocks clicks.
			mechImg.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			mechImg.rectTransform.localPosition = Vector3.zero;
			mechImg.raycastTarget = false;
			SetRectSize(mechImg.rectTransform, lv, ml);

			// It renders to mechImg.
			RenderTexture mechImgTex = new RenderTexture(lv, ml, 16);
			// The render texture matches the image size, lv by lv, with a 16-bit depth buffer.
			mechImg.texture = mechImgTex;

			// The camera draws into the texture shown by mechImg; it is a child of the pose stage,
			// 5 up and 15 back with no rotation, so it looks along +z toward the origin.
			Camera mechImgCam = new GameObject().AddComponent<Camera>();
			mechImgCam.rect = new Rect(0,0,lv,ml);
			mechImgCam.forceIntoRenderTexture = true;
			mechImgCam.targetTexture = mechImgTex;
			mechImgCam.gameObject.transform.SetParent(mechPoseStage.transform);
			mechImgCam.gameObject.transform.localRotation = Quaternion.identity;
			mechImgCam.gameObject.transform.localPosition = new Vector3(0f, 5, -15);

			// Mech info text
			info = CreateImageRect(main.rectTransform);
			// Info box 192 wide, pivoted at its top-left corner; its height follows its text
			// through the content size fitter added below.
			info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 192);
			info.rectTransform.pivot = new Vector2(0f, 1f);
			info.raycastTarget = false;
			VerticalLayoutGroup infoLayout = info.gameObject.AddComponent<VerticalLayoutGroup>();
			infoText = CreateTextRect(font_wepstring_green, info.rectTransform);
			infoText.horizontalOverflow = HorizontalWrapMode.Wrap;
			
			infoLayout.childControlWidth = true;
			infoLayout.childForceExpandWidth = false;
			infoLayout.childControlHeight = true;
			infoLayout.childForceExpandHeight = false;
			// Padding of 4 on all sides, each copied from the left value, with 4 units of spacing.
			infoLayout.padding.left = 4;
			infoLayout.padding.right = infoLayout.padding.left;
			infoLayout.padding.top = infoLayout.padding.left;
			infoLayout.padding.bottom = infoLayout.padding.left;
			infoLayout.spacing = 4;

            info.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			// Hidden at start.
			info.gameObject.SetActive(false);

			// mechImg was added to the center panel after the dropdown; moving the dropdown last
			// draws it above the render image, which would otherwise cover it.
			skinsList.transform.SetAsLastSibling();

			ArmorUI_Reset();

			// Initial values
			displayType = ItemDisplayType.Weapon;
			// Starting filters for the item display, set after everything they might affect has
			// been built.
			weaponTypeDisplay = CriticalBlueprint.WeaponType.Energy;
			// Set last; the handlers that write Main.variantSelection[editingIndex] run only on
			// clicks after construction, so they always see this value.
			editingIndex = preselMech;
		}
	}
}
