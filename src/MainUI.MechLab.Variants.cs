/*
 * Keeps the mech lab's variant data and the widgets that show it in step. Variant sets are read
 * per chassis into a shared static cache: bundled stock resources first, then JSON files under the
 * persistent data path. The cache feeds the scrollable variant list and the lance icon strip.
 * Choosing a list row or a lance icon runs a change action. If the edited variant is modified,
 * that action first asks whether to discard the edits and, if so, reloads the variant from its
 * file. ResetVariantDiagram swaps the edited variant and schedules one lance icon rebuild at end
 * of frame, and Update drives the panels every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using Mech3DotNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		/// <summary>
		/// Puts a naming field at the top of the variant list. Once editing ends, it saves the
		/// current variant as a new JSON file for the working chassis, adds it to the cache and
		/// makes it the edited variant. Nothing happens when no variant is loaded.
		/// </summary>
		private void CloneAction(MainUI.MechlabLayoutDiagram diagram, ScrollRect variantsList, UnityAction onEndNamingAction = null)
		{
			if (diagram != null && diagram.variant != null)
			{
				InputField iField = MainUI.mainUI.NewInputField();
				iField.transform.SetParent(this.varContent.transform, false);
				// The default name is the chassis name followed by " cloned variant", which the
				// user edits before confirming.
				iField.text = this.workingChassis.ToString() + " cloned variant";
				iField.ForceLabelUpdate();
				iField.characterLimit = 24;
				iField.onEndEdit.AddListener(delegate(string a)
				{
					bool isClearToAdd = true;
					Dictionary<string, Variant> dictionary;
                      // Names are checked against the cache keys for this chassis. File-loaded
                      // variants are keyed by their JSON name and stock ones by their resource
                      // file name.
                      if (MechLab.allVariants.TryGetValue(this.workingChassis, out dictionary) && dictionary.ContainsKey(iField.text))
					{
						isClearToAdd = false;
					}
					if (isClearToAdd)
					{
						// The diagram's variant goes through the VariantMini conversion and back
						// to Variant, and only the result is renamed.
						Variant newClone = (VariantMini)diagram.variant;
						newClone.name = iField.text;
						string path = Application.persistentDataPath + "/variants/";
						string directory = path + this.workingChassis.ToString() + "/";
						if (!Directory.Exists(directory))
						{
							Directory.CreateDirectory(directory);
						}
						// JsonUtility serializes the VariantMini form, so that is the shape
						// written to disk and read back by ReadChassisVariants.
						VariantMini mini = newClone;
						newClone.filename = directory + "/" + iField.text + ".json";
						File.WriteAllText(newClone.filename, JsonUtility.ToJson(mini, true));
						// The chassis may never have been read, so its dictionary is created here
						// if missing.
						Dictionary<string, Variant> results = null;
						MechLab.allVariants.TryGetValue(this.workingChassis, out results);
						if (results == null)
						{
							results = new Dictionary<string, Variant>();
							MechLab.allVariants.Add(this.workingChassis, results);
						}
						// The name check above ensures the key is absent, so Add does not throw
						// here.
						results.Add(iField.text, newClone);
						this.ResetVariantDiagram(newClone);
						// The refill destroys every child of varContent, including this input
						// field, so the field disappears once the clone is listed.
						this.VarlistRefill(this.workingChassis, false);
						if (onEndNamingAction != null)
						{
							onEndNamingAction();
						}
					}
					else
					{
						MessageBox.QuickMessageBox("That name already exists!");
					}
				});
				iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32f;
				// Selecting the field lets the user type at once, and scrolling to 1 keeps the new
				// top row in view.
				EventSystem.current.SetSelectedGameObject(iField.gameObject);
				variantsList.verticalNormalizedPosition = 1f;
				iField.transform.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Tears down the lab UI, runs the close callback if one is set, and clears the global
		/// reference so the lab is seen as closed.
		/// </summary>
		internal void CloseLab()
		{
			UnityEngine.Object.Destroy(this.main.gameObject);
			if (this.CloseDelegate != null)
			{
				this.CloseDelegate();
			}
			MainUI.mainUI.mechLab = null;
		}

		/// <summary>
		/// Shows the model for a chassis from a per-chassis cache and keeps the old model's
		/// rotation so the view doesn't jump. With forceReload the cached model is destroyed and
		/// rebuilt, so a new skin takes effect.
		/// </summary>
		private void MechVisualUpdate(Mech.Chassis chas, bool forceReload = false)
		{
			Quaternion rot = Quaternion.identity;
			if (this.mechVisual != null)
			{
				rot = this.mechVisual.transform.rotation;
				this.mechVisual.SetActive(false);
			}
			bool forceReload2 = forceReload;
			if (forceReload2)
			{
				// TryGetValue writes straight into mechVisual. If it fails the field becomes null,
				// and the lookup below recreates the model.
				if (this.mechVisuals.TryGetValue(chas, out this.mechVisual))
				{
					UnityEngine.Object.Destroy(this.mechVisual);
					this.mechVisuals.Remove(chas);
				}
			}
			if (!this.mechVisuals.TryGetValue(chas, out this.mechVisual))
			{
				// The skin comes from the current diagram's variant, so the diagram must already
				// hold the variant being shown.
				this.mechVisual = Mech.MechModel(chas, this.diagram.variant.skin);
				this.mechVisuals.Add(chas, this.mechVisual);
			}
			this.mechVisual.SetActive(true);
			this.mechVisual.transform.SetParent(this.mechPoseStage.transform);
			this.mechVisual.transform.localPosition = Vector3.zero;
			this.mechVisual.transform.rotation = rot;
		}

		internal void TopLeftInfoUpdate()
		{
			// Shows "chassis: name" in the second child of the top-left info block.
			this.topLeftInfo.GetChild(1).GetComponent<Text>().text = this.diagram.variant.chassis.ToString() + ": " + this.diagram.variant.name;
		}

		public Main reader
		{
			get
			{
				return Main.reader;
			}
		}

		public void Sound_Select()
		{
			MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_select.clip, 1f, 0f);
		}

		public void Sound_Rollover()
		{
			MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_rollover.clip, 1f, 0f);
		}

		public void Sound_Move()
		{
			MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_move.clip, 1f, 0f);
		}

		/// <summary>
		/// The tick is skipped while any UI sound is playing, so fast rollovers don't cut each
		/// other off.
		/// </summary>
		public void Sound_RolloverTick()
		{
			if (MainUI.UIaudio.isPlaying)
			{
				return;
			}
			MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.mechlab_rolloverTick.clip, 1f, 0f);
		}

		/// <summary>
		/// Replaces any existing armor panel with a fresh one parented to the center area. Its
		/// transform is reset, it is bound to the current diagram, and it is sized to the shared
		/// panel height.
		/// </summary>
		public void ArmorUI_Reset()
		{
			if (this.armorUI != null)
			{
				UnityEngine.Object.Destroy(this.armorUI.gameObject);
				this.armorUI = null;
			}
			this.armorUI = MechlabArmorUI.Create();
			this.armorUI.transform.SetParent(this.center.rectTransform);
			this.armorUI.transform.localPosition = Vector3.zero;
			this.armorUI.transform.localRotation = Quaternion.identity;
			this.armorUI.transform.localScale = Vector3.one;
			this.armorUI.labVariant = this.diagram;
			this.armorUI.main.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, MainUI.MechLab.panelAverageTallest);
		}

		/// <summary>
		/// Lazily created cache, keyed by chassis and then by variant name. ReadChassisVariants
		/// fills it, and the clone and discard paths edit it.
		/// </summary>
		public static Dictionary<Mech.Chassis, Dictionary<string, Variant>> allVariants
        {
			get
            {
				if (MechLab._allVariants == null)
				{
					MechLab._allVariants = new Dictionary<Mech.Chassis, Dictionary<string, Variant>>();
				}
				return MechLab._allVariants;
			}
		}

		/// <summary>
		/// When a variant is loaded, the chassis comes from it. Otherwise the stored fallback is
		/// used.
		/// </summary>
		public Mech.Chassis workingChassis
        {
			get
            {
				Mech.Chassis result;
				if (this.diagram != null && this.diagram.variant != null)
				{
					result = this.diagram.variant.chassis;
				}
				else
				{
					result = this._workingVoidChassis;
				}
				return result;
			}
			set
			{
				// Setting this does nothing while a variant is loaded, because the getter would
				// ignore the stored value anyway.
				if (!(this.diagram != null && this.diagram.variant != null))
				{
					this._workingVoidChassis = value;
				}
			}
		}

		public static void ReadAllVariants()
        {
            // Tries chassis indices 0 through 31 and reads only those that Mech.ChassisAvailable
            // accepts.
            for(int chassisIndex = 0; chassisIndex < 32; chassisIndex++)
            {
				if (Mech.ChassisAvailable((Mech.Chassis)chassisIndex))
				{
					MechLab.ReadChassisVariants((Mech.Chassis)chassisIndex, false);
				}
            }
        }
		/// <summary>
		/// Fills the cache for one chassis unless it is already there. hardReset drops the cached
		/// set first, forcing a reread from resources and disk.
		/// </summary>
		public static void ReadChassisVariants(Mech.Chassis forChassis, bool hardReset = false)
        {
				if (hardReset && allVariants.ContainsKey(forChassis))
				{
					allVariants.Remove(forChassis);
				}
			Dictionary<string, Variant> variants = null;
			allVariants.TryGetValue(forChassis, out variants);

			if (variants == null)
			{
				allVariants.Add(forChassis, new Dictionary<string, Variant>());
				variants = allVariants[forChassis];
                if (Main.reader.loadStockMechs)
                {
					// Stock variants are read-only and keyed by resource file name. Only entries
					// whose chassis matches are kept, and the first one read under a name wins.
					foreach (TextAsset file in Resources.LoadAll<TextAsset>("Variants/" + forChassis.ToString()))
					{
						VariantMini miniMech = null;
						try
						{
							miniMech = JsonUtility.FromJson<VariantMini>(file.text);
						}
						catch
						{
							// A parse failure only logs, and miniMech stays null, so that resource
							// is skipped.
							Debug.LogError("Could not read variant for chassis ID " + forChassis.ToString());
						}
						if (miniMech != null)
						{
							Variant checkMech = miniMech;
							if (checkMech.chassis == forChassis)
							{
								string name = miniMech.name;
								if (name == null || name == "")
								{
									miniMech.name = Path.GetFileNameWithoutExtension(file.name);
								}
								// Whatever the JSON name was, the stored name becomes the resource
								// file name.
								checkMech.name = file.name;
								checkMech.readOnly = true;
								Variant lookup = null;
								variants.TryGetValue(file.name, out lookup);
								if (lookup == null)
								{
									variants.Add(file.name, checkMech);
								}
							}
						}
						Resources.UnloadAsset(file);
					}
				}
				string path = Application.persistentDataPath + "/variants";
				string directory = path + "/" + forChassis.ToString();
				if (!Directory.Exists(directory))
				{
					// The user folder is created even when empty, so later writes to it succeed.
					Directory.CreateDirectory(directory);
				}
				string[] variantFiles = Directory.GetFiles(directory);
				if (variantFiles.Length >= 1)
				{
					foreach (string file2 in variantFiles)
					{
						VariantMini miniMech2 = null;
						try
						{
							miniMech2 = JsonUtility.FromJson<VariantMini>(File.ReadAllText(file2));
						}
						catch
						{
							Debug.LogError("Could not read variant for chassis ID " + forChassis.ToString());
						}
						if (miniMech2 != null)
						{
							string name = miniMech2.name;
							if (name == null || name == "")
							{
								miniMech2.name = Path.GetFileNameWithoutExtension(file2);
							}
							Variant lookup = null;
							// User files are keyed by their JSON name, or by the file name if that
							// is empty. A name already in the set, such as a stock key, is not
							// replaced.
							if (!variants.TryGetValue(miniMech2.name, out lookup))
							{
								Variant checkMech = miniMech2;
								if (checkMech.chassis == forChassis)
								{
									variants.Add(miniMech2.name, checkMech);
									// The stored name loses any extension-like suffix while the
									// key does not. For example, a name of "Alpha.v2" stays under
									// key "Alpha.v2" but becomes "Alpha".
									variants[miniMech2.name].name = Path.GetFileNameWithoutExtension(miniMech2.name);
									// Recording the source file lets the discard path reload this
									// variant from disk.
									variants[miniMech2.name].filename = file2;
								}
							}
						}
					}
                }
			}
		}

		/// <summary>
		/// Rebuilds the variant list for a chassis from the cache and returns the variant of the
		/// last row built. Each row is moved to the top as it is made, so the last entry read ends
		/// up first and selected.
		/// </summary>
		private Variant VarlistRefill(Mech.Chassis forChassis, bool hardReset = false)
		{
			foreach (object obj in this.varContent.transform)
			{
				Transform t = (Transform)obj;
				UnityEngine.Object.Destroy(t.gameObject);
			}
			MechLab.ReadChassisVariants(forChassis, hardReset);
			Dictionary<string, Variant> list2 = null;
			MechLab.allVariants.TryGetValue(forChassis, out list2);
			Variant returnVar = null;
			// When a chassis has no variants, an in-memory "Empty" variant is listed under a key
			// ending in "/Empty.json". Nothing is written to disk for it.
			if (list2.Count <= 0)
			{
				returnVar = new Variant(forChassis, true);
				string path = Application.persistentDataPath + "/variants";
				string directory = path + "/" + forChassis.ToString();
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				string path2 = directory + "/Empty.json";
				returnVar.name = "Empty";
				list2.Add(path2, returnVar);
			}
			if (list2.Count > 0)
			{
				// Maps each variant to its row. After a discard reload, the row can then be
				// repointed to the fresh object.
				Dictionary<Variant, VariantListItem> variantsAndTheirButt = new Dictionary<Variant, VariantListItem>();
				foreach (KeyValuePair<string, Variant> item in list2)
				{
					returnVar = item.Value;
					// The row label is the key without folder or extension, so the Empty key shows
					// "Empty".
					string file = Path.GetFileNameWithoutExtension(item.Key);
					Image container = MainUI.CreateImageRect(this.varContent.rectTransform);
					container.sprite = MainUI.mainUI.mLabContainer4;
					VariantListItem vli = container.gameObject.AddComponent<VariantListItem>();
					vli.myVariant = item.Value;
					MechLabLitItem mli = container.gameObject.AddComponent<MechLabLitItem>();
					mli.litItemType = MechLabLitItem.LitItemType.Variant;
					mli.myRef = item.Value;
					RectTransform containerRect = container.rectTransform;
					HorizontalLayoutGroup mHoriLayout = containerRect.gameObject.AddComponent<HorizontalLayoutGroup>();
					mHoriLayout.childForceExpandHeight = false;
					mHoriLayout.childForceExpandWidth = false;
					mHoriLayout.childControlHeight = true;
					mHoriLayout.childControlWidth = true;
					mHoriLayout.childAlignment = TextAnchor.MiddleCenter;
					containerRect.gameObject.AddComponent<LayoutElement>().preferredHeight = 32f;
					Text text = MainUI.CreateTextRect(MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "lab_large_green"), containerRect);
					text.gameObject.AddComponent<LayoutElement>();
					text.text = file;
					bool readOnly = returnVar.readOnly;
					if (readOnly)
					{
						// Read-only stock variants get a distinct amber label.
						text.color = new Color(0.7921569f, 0.5529412f, 0f);
					}
					Button entryButton = container.gameObject.AddComponent<Button>();
					entryButton.onClick.AddListener(delegate ()
						{
							UnityAction DoChange = delegate()
							{
								// The previous skin is captured before the diagram changes, so the
								// skin list and model update only when the skin differs.
								int pSkin = this.diagram.variant.skin;
								this.ResetVariantDiagram(vli.myVariant);
								// The chosen variant also replaces the lance slot being edited.
								Main.variantSelection[this.editingIndex] = vli.myVariant;
								entryButton.Select();
								if (vli.myVariant.skin != pSkin)
								{
									this.skinsList.SetValueWithoutNotify(vli.myVariant.skin);
									this.MechVisualUpdate(vli.myVariant.chassis, true);
								}
							};
							// With no variant in the diagram, a click does nothing.
							bool hasVariant = this.diagram.variant != null;
							if (hasVariant)
							{
								bool modified = this.diagram.variant.modified;
								if (modified)
								{
									UnityAction a = delegate()
									{
										try
										{
											// The current variant is found by chassis and name.
											// For the Empty placeholder this fails, because its
											// key is the path rather than "Empty", so it lands in
											// the catch.
											string filename = MechLab.allVariants[this.diagram.variant.chassis][this.diagram.variant.name].filename;
											VariantMini miniMech = JsonUtility.FromJson<VariantMini>(File.ReadAllText(filename));
											if (miniMech != null)
											{
												Variant checkMech2 = miniMech;
												checkMech2.filename = filename;
												// The reloaded variant replaces the edited one in
												// the cache, which throws away the unsaved edits.
												MechLab.allVariants[this.diagram.variant.chassis][this.diagram.variant.name] = checkMech2;
												VariantListItem vli2;
												// If the clicked row is the modified one, its
												// myVariant now points to the reloaded object.
												// DoChange then loads that fresh copy, which differs
												// from the diagram's, so the diagram is rebuilt.
												if (variantsAndTheirButt.TryGetValue(this.diagram.variant, out vli2))
												{
													variantsAndTheirButt.Remove(this.diagram.variant);
													vli2.myVariant = checkMech2;
													variantsAndTheirButt.Add(checkMech2, vli2);
												}
											}
											else
											{
												MessageBox.QuickMessageBox("Failed to restore " + this.diagram.variant.name + "\nfrom archive!");
											}
										}
										catch
										{
											MessageBox.QuickMessageBox("Incorrect filename operation.");
										}
										// DoChange also runs after a failed reload, so the switch
										// happens either way.
										DoChange();
									};
									MessageBox.QuickDialog("Changes have been made to " + this.diagram.variant.name + ".\nWould you like to discard them?", a, delegate()
									{
										Debug.Log("Cancel change variant");
									}, "OK", "CANCEL");
								}
								else
								{
									DoChange();
								}
							}
						});
					entryButton.Select();
					MainUI.CreateImageRect(containerRect).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
					container.rectTransform.SetAsFirstSibling();
					variantsAndTheirButt.Add(item.Value, vli);
				}
			}
			return returnVar;
		}

		/// <summary>
		/// Builds one lance icon per entry in Main.variantSelection. It clones a hidden template
		/// child and destroys the template afterwards.
		/// </summary>
		private void LanceIconsCreate()
		{
			Main.VariantSelectionClamp();
			this.partySel = UnityEngine.Object.Instantiate<GameObject>(MainUI.mainUI.prefabs[7]).GetComponent<RectTransform>();
			this.partySel.SetParent(this.center.rectTransform, false);
			this.partySel.localPosition = new Vector3(0f, MainUI.uiHeight / 2f, 0f);
			GameObject listingPref = this.partySel.transform.GetChild(0).gameObject;
			listingPref.SetActive(false);
			int i2 = 0;
			foreach (Variant lv in Main.variantSelection)
			{
				GameObject listing = UnityEngine.Object.Instantiate<GameObject>(listingPref);
				listing.transform.SetParent(listingPref.transform.parent, false);
				listing.SetActive(true);
				// Chassis from this game group take both icons from the reader's definition and
				// drop the replacer. Others get a yellow icon for the slot being edited and green
				// for the rest.
				if (Mech.ChassisFromGame(lv.chassis) == Mech.ChassisGame.UnMech3)
				{
					UnityEngine.Object.DestroyImmediate(listing.GetComponent<ZImageReplacer>());
					listing.GetComponent<Image>().sprite = this.reader.GetNewMechDFN(lv.chassis).icons[0];
				}
				else
				{
					ZImageReplacer repl = listing.GetComponent<ZImageReplacer>();
					if (this.editingIndex == i2)
					{
						repl.replaceWith = MainUI.MechIcon_Yellow(lv.chassis);
					}
					else
					{
						repl.replaceWith = MainUI.MechIcon_Green(lv.chassis);
					}
				}
				// The loop counter is shared by every closure, so each button keeps its own copy
				// of the slot index.
				int thisEdIndex = i2;
				Button selButt = listing.AddComponent<Button>();
				selButt.onClick.AddListener(delegate ()
					{
						UnityAction DoChange = delegate()
						{
							int pSkin = this.diagram.variant.skin;
							// DoChange lists the slot's chassis, loads its variant, makes it the
							// edited slot, syncs the skin list and rebuilds the model. The icon
							// rebuild it schedules runs at end of frame, after editingIndex is
							// set, so the yellow icon moves.
							this.VarlistRefill(lv.chassis, false);
							this.ResetVariantDiagram(lv);
							this.editingIndex = thisEdIndex;
							this.skinsList.SetValueWithoutNotify(lv.skin);
							this.MechVisualUpdate(lv.chassis, true);
						};
						MainUI.mainUI.StartCoroutine(this.ChangeAndCheck(DoChange));
					});
				selButt.transition = Selectable.Transition.SpriteSwap;
				SpriteState mySpriteState = default(SpriteState);
				if (Mech.ChassisFromGame(lv.chassis) == Mech.ChassisGame.UnMech3)
				{
					mySpriteState.pressedSprite = this.reader.GetNewMechDFN(lv.chassis).icons[1];
				}
				else
				{
					mySpriteState.pressedSprite = MainUI.mainUI.cachedSprites.GetByName(MainUI.MechIcon_Yellow(lv.chassis));
				}
				// Pressed, selected and highlighted all show the same sprite.
				mySpriteState.selectedSprite = mySpriteState.pressedSprite;
				mySpriteState.highlightedSprite = mySpriteState.pressedSprite;
				selButt.spriteState = mySpriteState;
				i2++;
			}
			UnityEngine.Object.Destroy(listingPref);
		}

		/// <summary>
		/// Returns to the overview page first, then waits for the end of the frame before running
		/// the discard check and the change.
		/// </summary>
		private IEnumerator ChangeAndCheck(UnityAction DoChange)
        {
			if (this.page != MainUI.MechLab.Page.Overview)
            {
				this.page = MainUI.MechLab.Page.Overview;
			}
			yield return new WaitForEndOfFrame();
			this.ChangeChassis(DoChange);
			yield break;
		}

		/// <summary>
		/// Runs DoChange at once when the edited variant is unmodified. Otherwise it asks before
		/// discarding the edits, and cancelling leaves everything as it is.
		/// </summary>
		private void ChangeChassis(UnityAction DoChange)
		{
			bool modified = this.diagram.variant.modified;
			if (modified)
			{
				UnityAction a = delegate()
				{
					// As in the list-button path, a missing or unreadable file lands in the catch
					// below, and DoChange still runs.
					try
					{
						string filename = MechLab.allVariants[this.diagram.variant.chassis][this.diagram.variant.name].filename;
						VariantMini miniMech = JsonUtility.FromJson<VariantMini>(File.ReadAllText(filename));
						if (miniMech != null)
						{
							Variant checkMech = miniMech;
							checkMech.filename = filename;
							MechLab.allVariants[this.diagram.variant.chassis][this.diagram.variant.name] = checkMech;
						}
						else
						{
							MessageBox.QuickMessageBox("Failed to restore " + this.diagram.variant.name + "\nfrom archive!");
						}
					}
					catch
					{
						MessageBox.QuickMessageBox("Incorrect filename operation.");
					}
					DoChange();
				};
				MessageBox.QuickDialog("Changes have been made to " + this.diagram.variant.name + ".\nWould you like to discard them?", a, delegate()
				{
					Debug.Log("Cancel change variant");
				}, "OK", "CANCEL");
			}
			else
			{
				DoChange();
			}
		}

		/// <summary>
		/// Asks for a lance icon rebuild. The flag makes repeated calls within one frame lead to a
		/// single rebuild.
		/// </summary>
		private void LanceIconsUpdate()
		{
			if (!this._updatingLanceIcons)
			{
				this._updatingLanceIcons = true;
				this.main.StartCoroutine(this.LanceIconsUpdateC());
			}
		}

		private IEnumerator LanceIconsUpdateC()
		{
			yield return new WaitForEndOfFrame();
			if (this.partySel != null)
			{
				UnityEngine.Object.Destroy(this.partySel.gameObject);
				this.partySel = null;
			}
			this.LanceIconsCreate();
			// The flag clears only after the rebuild, so later calls schedule a new one.
			this._updatingLanceIcons = false;
			yield break;
		}

		/// <summary>
		/// Swaps in a new diagram and armor panel only when a diagram exists and v is a different
		/// variant. The header, lance icons and loadout scroll always refresh.
		/// </summary>
		public void ResetVariantDiagram(Variant v)
		{
			if (this.diagram != null && v != this.diagram.variant)
			{
                this.diagram.Destroy();
                Main.lastMechlabVariant = v;
				if (v != null)
				{
					this.diagram = new MainUI.MechlabLayoutDiagram(v);
					this.ArmorUI_Reset();
				}
			}
			this.TopLeftInfoUpdate();
			this.LanceIconsUpdate();
			this.loadoutScrollView.verticalNormalizedPosition = 1f;
		}

		/// <summary>
		/// Hides only stockpile items that have a blueprint. Others keep their state, and nothing
		/// happens without a stockpile UI.
		/// </summary>
		public void HideAllStockpileItems()
        {
			if (this.stockpileUI != null)
            {
				foreach (MainUI.CriticalLabItem item in this.stockpileUI.items)
				{
					if (item.blueprint != null)
					{
						item.main.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Per-frame driver that assumes the diagram, stockpile UI, armor panel and mech model all
		/// exist.
		/// </summary>
		public void Update()
		{
			this.diagram.Update();
			this.stockpileUI.Update();
			if (this.page == MainUI.MechLab.Page.Overview)
			{
				this.variantsPanel.gameObject.SetActive(true);
				this.chassisPanel.gameObject.SetActive(true);
				this.loadoutPanel.gameObject.SetActive(true);
			}
			else
			{
				this.variantsPanel.gameObject.SetActive(false);
				this.chassisPanel.gameObject.SetActive(false);
				this.loadoutPanel.gameObject.SetActive(false);
			}
			(this.armorUI.transform as RectTransform).localPosition = Vector3.zero;
			// The armor panel shows only in armor display mode off the overview. It is toggled
			// only when its state differs.
			bool armorPageShown = this.displayType == MainUI.MechLab.ItemDisplayType.Armor && this.page != MainUI.MechLab.Page.Overview;
			if (armorPageShown != this.armorUI.gameObject.activeInHierarchy)
			{
				this.armorUI.gameObject.SetActive(armorPageShown);
			}
			this.mechImg.transform.localPosition = new Vector3(0f, MainUI.uiHeight * 0.125f);
			// Spins the model at 45 degrees a second, one full turn every 8 seconds.
			this.mechVisual.transform.Rotate(0f, -45f * Time.deltaTime, 0f, Space.Self);
			if (Keyboard.current[Key.Escape].wasPressedThisFrame)
			{
				// Escape closes the lab from the overview and returns at once, since the lab is
				// being torn down. From any other page it goes back to the overview.
				if (this.page == MainUI.MechLab.Page.Overview)
				{
					this.CloseLab();
					return;
				}
				this.page = MainUI.MechLab.Page.Overview;
			}
		}
	}
}
