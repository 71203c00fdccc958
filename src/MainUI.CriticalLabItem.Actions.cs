/*
 * Runs one mech-lab equipment entry: it shows and hides a shared info panel, builds weapon-group
 * toggles, moves a critical to another mech part, and animates the entry's height and label
 * colours every frame. ShowInfo fills the panel owned by the lab and may attach a named ammo grid,
 * which HideInfo later finds and destroys, so the two calls must stay paired. Update sets the
 * displayed height first, and only then switches the group checkboxes or stat labels through their
 * cached-state toggles. The file also holds a sprite cache keyed by texture name and border
 * vector, and the list of UI stages.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class MainUI : MonoBehaviour
{
	public partial class CriticalLabItem
	{
		/// <summary>
		/// Height limits for an entry: minSize is one slot's height, maxSize is the expanded height
		/// (Update recomputes it from the crit count), and itemSpacing is the gap added between
		/// stacked slots.
		/// </summary>
		public struct ItemTabSizes
		{
			public ItemTabSizes(float sizeMin, float sizeMax, float spacing)
			{
				minSize = sizeMin;
				maxSize = sizeMax;
				itemSpacing = spacing;
			}

			public float minSize;
			public float maxSize;
			public float itemSpacing;
		}
		/// <summary>
		/// Chooses which side the info panel opens on, which ammo rows ShowInfo lists, and which
		/// branch Update runs.
		/// </summary>
		public enum Storage
		{
			Installed,
			Stockpile
		}

		/// <summary>
		/// Write-only; sets one colour on the label, crit, quantity and tonnage texts, but not on
		/// tek.
		/// </summary>
		public Color allLabelsColor { set { label.color = value; crt.color = value; qty.color = value; ton.color = value; } }

		/// <summary>
		/// Gathers every jump-jet critical in the current variant, then clears each one's owner;
		/// the message box appears only when v is true and at least one jet was found. With no jets
		/// the list stays null and nothing changes.
		/// </summary>
		void EngineJJRemoval(bool v)
		{
			List<Critical> jetsRemoved = null;
			foreach (var critical in mechLab.diagram.variant.criticals)
			{
				if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet)
				{
					if (jetsRemoved == null) jetsRemoved = new List<Critical>();
					jetsRemoved.Add(critical);
				}
			}
			if (jetsRemoved != null)
			{
				foreach (var c in jetsRemoved)
				{
					c.owner = null;
				}
				if (v) MessageBox.QuickMessageBox("Engine changes require jumpjet re-install.");
			}
		}


		/// <summary>
		/// Puts the shared panel in front of its siblings and places it 12 units outside the entry,
		/// level with the entry's top: to the right with a top-left pivot for installed items, to
		/// the left with a top-right pivot for stockpile items.
		/// </summary>
		void ShowInfo()
		{
			info.gameObject.SetActive(true);
			info.rectTransform.SetAsLastSibling();
			if (storage == Storage.Installed)
			{
				info.rectTransform.pivot = new Vector2(0, 1);
				// TransformVector turns the local offset into world space so the gap scales with
				// the canvas; for a 200×40 entry the local offset is (112, 20) from its centre.
				info.rectTransform.position = main.rectTransform.position + main.rectTransform.TransformVector(new Vector3(main.rectTransform.rect.width / 2 + 12, main.rectTransform.rect.height / 2, 0));
			}
			else
			{
				info.rectTransform.pivot = new Vector2(1, 1);
				info.rectTransform.position = main.rectTransform.position + main.rectTransform.TransformVector(new Vector3(-(main.rectTransform.rect.width / 2 + 12), main.rectTransform.rect.height / 2, 0));
			}
			
			info.color = main.color;
			if (blueprint != null)
			{
				string NL = "\n";
				string tab = "\t";
				string s = blueprint.specificType.ToString();
				s += " " + blueprint.criticalType;

				//Weapon ammo
				bool weapWithAmmo = false;
				List<CriticalBlueprint> ammoList = null;
				// The flag goes true for any non-null list, even an empty one, and it removes the
				// damage and range lines from the weapon text; the grid below is built only for a
				// non-empty list.
				if (blueprint.canSometimesUseAmmo && blueprint.ammoTypesUsed != null)
				{
					weapWithAmmo = true;
					ammoList = blueprint.ammoTypesUsed;
				}


				ZFont f1 = ZFont.GetByName(mainUI.fonts, "wepstring_green");
				ZFont f2 = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");
				// Widens the panel from 192 to 288 and adds a grid under a fixed name so HideInfo
				// can find it; multiplying the colour by 0.5 halves alpha as well as RGB.
				if (ammoList != null && ammoList.Count > 0)
				{
					info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 288);
					Image ammoGrid = CreateImageRect(info.rectTransform);
					ammoGrid.gameObject.name = "DRHHiGrid";
					ammoGrid.color = info.color * 0.5f;
					ammoGrid.raycastTarget = false;
					VerticalLayoutGroup lg = ammoGrid.gameObject.AddComponent<VerticalLayoutGroup>();
					lg.childControlWidth = true; lg.childControlHeight = true; lg.childForceExpandHeight = false; lg.childForceExpandWidth = false;
					if (storage == Storage.Stockpile)
					{
						WeaponAmmoInfoRow("Compatible Ammo:", "Damage", "Range", "Heat inflicted", f2, ammoGrid.rectTransform);

						foreach (CriticalBlueprint a in ammoList)
						{
							if (blueprint.weaponDfn != null)
							{
								float range;
								// Missile launchers take range from the ammo; every other weapon
								// uses the weapon definition's range.
								if (blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher) range = a.ammoRange; else range = blueprint.weaponDfn.range;
								float maxDmg = a.ammoDamage;
								string ammoDmg = maxDmg.ToString();
								// With a gradient, the shown damage is the plain average of its
								// keyframe values with a ≈ prefix: keys 10, 6 and 2 give ≈6.
								if (a.damageGradient != null)
								{
									float median = 0;
									foreach(Keyframe k in a.damageGradient.keys)
									{
										median += k.value;
									}
									median = median / a.damageGradient.keys.Length;
									ammoDmg = "≈" + median.ToString();
								}

								WeaponAmmoInfoRow(a.name.Replace(" Ammo", ""), ammoDmg, range.ToString(), a.heatInflict.ToString(), f1, ammoGrid.rectTransform);
							}
						}
					}
					else if (storage == Storage.Installed && critical != null)
					{
						// Refreshes the ammo state before currentAmmo and ammoBins are read; one
						// row is added per bin, so two bins of the same ammo give two rows.
						critical.RefetchAmmo();
						WeaponAmmoInfoRow("Using Ammo:", "Damage", "Range", "Heat inflicted", f2, ammoGrid.rectTransform);
						if (critical.currentAmmo != null)
						{
							if (critical.ammoBins != null && critical.ammoBins.Count > 0)
							{
								foreach (Critical ammoBin in critical.ammoBins)
								{
									CriticalBlueprint a = ammoBin.blueprint;
									if (blueprint.weaponDfn != null)
									{
										float range = blueprint.weaponDfn.range;
										if (blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher) range = a.ammoRange;
										float maxDmg = a.ammoDamage;
										string ammoDmg = maxDmg.ToString();
										if (a.damageGradient != null)
										{
											float median = 0;
											foreach (Keyframe k in a.damageGradient.keys)
											{
												median += k.value;
											}
											median = median / a.damageGradient.keys.Length;
											ammoDmg = "≈" + median.ToString();
										}
										WeaponAmmoInfoRow(a.name.Replace(" Ammo", ""), ammoDmg, range.ToString(), a.heatInflict.ToString(), f1, ammoGrid.rectTransform);
									}
								}
							}
						}
					}
				}

				// Weapons add text lines; ammo builds a "Used by" grid; other critical types add
				// nothing in this switch.
				switch (blueprint.criticalType)
				{
					case CriticalBlueprint.CriticalType.Weapon:
						if (!weapWithAmmo)
						{
							if (blueprint.damageGradient != null)
							{
								s += NL + "Damage:" + tab + tab + tab + blueprint.damageGradientString;
							}
							else
							{
								s += NL + "Damage:" + tab + tab + tab + blueprint.damage.ToString();
							}
						}
						s += NL + "Heat:  " + tab + tab + tab + tab + blueprint.heat.ToString();
						s += NL + "Recycle time: " + tab + blueprint.projectileBasedRecycleType.ToString();
						if (!weapWithAmmo) s += NL + "Range: " + tab + tab + tab + blueprint.weaponDfn.range.ToString();
						break;

					// Ammo gets its own grid under the same name, so HideInfo's lookup removes it
					// too.
					case CriticalBlueprint.CriticalType.Ammo:
						info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 288);
						Image usedbyGrid = CreateImageRect(info.rectTransform);
						usedbyGrid.gameObject.name = "DRHHiGrid";
						usedbyGrid.color = info.color * 0.5f;
						usedbyGrid.raycastTarget = false;
						VerticalLayoutGroup usedbyLayoutGroup = usedbyGrid.gameObject.AddComponent<VerticalLayoutGroup>();
						usedbyLayoutGroup.childControlWidth = true; usedbyLayoutGroup.childControlHeight = true; usedbyLayoutGroup.childForceExpandHeight = false; usedbyLayoutGroup.childForceExpandWidth = false;
						CriticalBlueprint ammo = blueprint;
						// For installed ammo, collects the distinct ids of ammo-capable weapons on
						// subjectMech so that only mounted users are listed; the ContainsKey check
						// stops Add from throwing when the same weapon is fitted twice.
						Dictionary<int, CriticalBlueprint> weapInstalled = new Dictionary<int, CriticalBlueprint>();
						if (storage == Storage.Installed)
						{
							foreach (var c in subjectMech.criticals)
							{
								if (c.blueprint.canSometimesUseAmmo && c.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon)
								{
									if (!weapInstalled.ContainsKey(c.blueprint.id)) weapInstalled.Add(c.blueprint.id, c.blueprint);
								}
							}
						}

						if (ammo.ammoUsers.Count > 0)
						{
							WeaponAmmoInfoRow("Used by:", "Damage", "Range", "Heat inflicted", f2, usedbyGrid.rectTransform);
							foreach (CriticalBlueprint a in ammo.ammoUsers)
							{
								bool display = true;
								
								if (storage == Storage.Installed)
								{
									display = weapInstalled.ContainsKey(a.id);
								}
								if (display)
								{
									float range = 0;
									float maxDmg = 0;
									float heatInf = 0;
									string ammoString = "";
									// Machine guns and bullet cannons scale damage by the ammo's
									// projectilesPerShot; missile launchers scale damage and heat
									// by the launcher's: ammoDamage 2, heatInflict 1 and 10
									// projectiles give 20 and 10. Any other weapon type shows
									// zeros.
									switch (a.specificType)
									{
										case CriticalBlueprint.SpecificType.MachineGun:
										case CriticalBlueprint.SpecificType.BulletCannon:
											range = a.weaponDfn.range;
											if (ammo.damageGradient != null)
											{
												foreach (Keyframe k in ammo.damageGradient.keys)
												{
													maxDmg += k.value;
												}
												// Evaluated as (sum / count) × projectiles: keys 4
												// and 2 with 3 projectiles give ≈9.
												maxDmg = maxDmg / ammo.damageGradient.keys.Length * ammo.projectilesPerShot;
												ammoString = "≈";
											}
											else
											{
												maxDmg = ammo.ammoDamage * ammo.projectilesPerShot;
											}
											heatInf = ammo.heatInflict;
											break;
										
										case CriticalBlueprint.SpecificType.MissileLauncher:
											range = ammo.ammoRange;
											if (ammo.damageGradient != null)
											{
												foreach (Keyframe k in ammo.damageGradient.keys)
												{
													maxDmg += k.value;
												}
												maxDmg = maxDmg / ammo.damageGradient.keys.Length * a.projectilesPerShot;
												ammoString = "≈";
											}
											else
											{
												maxDmg = ammo.ammoDamage * a.projectilesPerShot;
											}
											heatInf = ammo.heatInflict * a.projectilesPerShot;
											break;
									}

									WeaponAmmoInfoRow(a.displayName, ammoString + maxDmg.ToString(), range.ToString(), heatInf.ToString(), f1, usedbyGrid.rectTransform);

								}
							}
						}
						break;
				}

				// Worth and date appear only for stockpile entries.
				if (storage == Storage.Stockpile)
				{
					if (!string.IsNullOrEmpty(blueprint.complexInt5) && blueprint.complexInt5 != "") s += NL + "Worth: " + tab + tab + tab + tab + blueprint.complexInt5;
					s += NL + "Date:  " + tab + tab + tab + tab + blueprint.date.ToString();
				}

				// Notes follow a blank line after the stats.
				if (!string.IsNullOrEmpty(blueprint.ingameNotes))
				{
					s += NL + NL + blueprint.ingameNotes;
				}

				infoText.text = s;
			}
		}

		/// <summary>
		/// Builds one transparent row of four text cells: the name cell stretches to fill the
		/// width, damage and range are fixed at 48, heat at 60, with 8 units between cells;
		/// raycasts are off so the row does not take pointer hits.
		/// </summary>
		void WeaponAmmoInfoRow(string name, string dmg, string range, string heatInf, ZFont font, RectTransform parent)
		{
			Image iRow = CreateImageRect(parent);
			iRow.color = Color.clear;
			iRow.raycastTarget = false;
			HorizontalLayoutGroup hRow = iRow.gameObject.AddComponent<HorizontalLayoutGroup>();
			hRow.childControlWidth = true; hRow.childControlHeight = true; hRow.childForceExpandHeight = false; hRow.childForceExpandWidth = false;
			hRow.spacing = 8;

			Text tName = CreateTextRect(font, iRow.rectTransform);
			tName.text = name;
			LayoutElement le;
			le = tName.gameObject.AddComponent<LayoutElement>(); le.flexibleWidth = 1f;
			
			
			Text tDmg = CreateTextRect(font, iRow.rectTransform);
			tDmg.text = dmg;
			le = tDmg.gameObject.AddComponent<LayoutElement>(); le.flexibleWidth = 0; le.preferredWidth = 48;

			Text tRan = CreateTextRect(font, iRow.rectTransform);
			tRan.text = range;
			le = tRan.gameObject.AddComponent<LayoutElement>(); le.flexibleWidth = 0; le.preferredWidth = 48;

			Text tHeat = CreateTextRect(font, iRow.rectTransform);
			tHeat.text = heatInf;
			le = tHeat.gameObject.AddComponent<LayoutElement>(); le.flexibleWidth = 0; le.preferredWidth = 60;
		}

		void HideInfo()
		{
			// destroy the dynamic ammo list and reset the gameobject size
			Transform ammoGrid = Main.FindByName(info.rectTransform, "DRHHiGrid");
			if (ammoGrid != null)
			{
				GameObject.Destroy(ammoGrid.gameObject);
			}

			info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 192);
			info.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// One panel owned by the lab and shared by every entry, so each ShowInfo overwrites
		/// whatever the last one showed.
		/// </summary>
		internal Image info { get { return mechLab.info; } }
		internal Text infoText { get { return mechLab.infoText; } }

		/// <summary>
		/// critical.group is a bit mask, and this toggle's start state is whether forGroup's bit is
		/// set; an unset bit draws the digit half-way between green and black, a set bit draws it
		/// black.
		/// </summary>
		Toggle GroupToggle(Critical.Group forGroup, RectTransform parent)
		{
			bool t = (critical.group & forGroup) != 0;

			Toggle tgl = mainUI.CreateWeapGroupToggle();
			tgl.transform.SetParent(parent, false);
			Text number = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), tgl.transform as RectTransform);
			number.raycastTarget = false;
			switch (forGroup)
			{
				case Critical.Group.None:
					number.text = "";
					break;
				case Critical.Group.Group1:
					number.text = "1";
					break;
				case Critical.Group.Group2:
					number.text = "2";
					break;
				case Critical.Group.Group3:
					number.text = "3";
					break;
				case Critical.Group.Group4:
					number.text = "4";
					break;
				case Critical.Group.Group5:
					number.text = "5";
					break;
				case Critical.Group.Group6:
					number.text = "6";
					break;
				default:
					break;
			}
			if (!t)
			{
				number.color = Color.Lerp(Color.green, Color.black, 0.5f);
			}
			else
			{
				number.color = Color.black;
			}
			number.alignment = TextAnchor.MiddleCenter;
			
			// The listener reads tgl.isOn and sets or clears only this group's bit: with
			// Group1|Group3, unticking 3 leaves Group1.
			tgl.onValueChanged.AddListener((bool a) => 
			{ 
				if (tgl.isOn)
				{
					critical.group |= forGroup;
					number.color = Color.black;
				}
				else
				{
					critical.group &= ~forGroup;
					number.color = Color.Lerp(Color.green, Color.black, 0.5f);
				}
			});

			LayoutElement le = tgl.gameObject.AddComponent<LayoutElement>();
			le.preferredWidth = 16;
			le.flexibleWidth = 0;
			// Set after the listener is attached but without notifying, so the start state does
			// not write back to critical.group; the toggle starts hidden until
			// GroupCheckboxes_DisplayToggle shows it.
			tgl.SetIsOnWithoutNotify(t);
			tgl.gameObject.SetActive(false);
			return tgl;
		}

		/// <summary>
		/// MechPart.None only plays the error sound. Otherwise the part is updated first, so
		/// ArrangeCriticals receives the new part; then the entry leaves the diagram's list, gets a
		/// MechlabItemRemoval component, and the move sound plays at 0.75.
		/// </summary>
		void RelocateCritical(Critical.MechPart movedTo)
		{
			if (movedTo == Critical.MechPart.None)
			{
				UISoundPlayback(UIaudio, mechlab_error.clip, 1, 0);
			}
			else
			{
				critical.mechPart = movedTo;
				mainUI.mechLab.diagram.items.Remove(this);
				main.gameObject.AddComponent<MechlabItemRemoval>();
				mechLab.diagram.ArrangeCriticals(critical.mechPart, critical);
				UISoundPlayback(UIaudio, mechlab_move.clip, 0.75f, 0);
			}
		}

		/// <summary>
		/// Each frame a target height is chosen, and height moves toward it by 4 × maxSize per
		/// second, so a full collapse takes a quarter second.
		/// </summary>
		public void Update()
		{
			float speed = 4;
			float tarH = (float)0;
			if (mechLab != null)
			{
				switch (storage)
				{
					case Storage.Installed:
						// On the groups page only the weapon types below stay at slot height;
						// everything else falls to 0 and is deactivated.
						if (mechLab.page == MechLab.Page.Groups)
						{
							switch (blueprint.specificType)
							{
								case CriticalBlueprint.SpecificType.Laser:
								case CriticalBlueprint.SpecificType.ParticleCannon:
								case CriticalBlueprint.SpecificType.PlasmaCannon:
								case CriticalBlueprint.SpecificType.GaussCannon:
								case CriticalBlueprint.SpecificType.SmallLaser:
								case CriticalBlueprint.SpecificType.MediumLaser:
								case CriticalBlueprint.SpecificType.LargeLaser:
								case CriticalBlueprint.SpecificType.MachineGun:
								case CriticalBlueprint.SpecificType.BulletCannon:
								case CriticalBlueprint.SpecificType.MissileLauncher:
									tarH = minMaxHeight.minSize;
									break;
								default:
									break;
							}
						}
						else
						{
							// Armor display shows only ModularArmor, at slot height; other
							// displays expand to maxSize.
							if (mechLab.displayType == MechLab.ItemDisplayType.Armor)
							{
								if (blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor) tarH = minMaxHeight.minSize;
							}
							else
							{
								tarH = minMaxHeight.maxSize;
							}
						}
						height = Mathf.MoveTowards(height, tarH, Time.deltaTime * speed * minMaxHeight.maxSize);
						if (height > 0.0f)
						{
							main.gameObject.SetActive(true);

							// Expanded height is one slot per crit plus spacing between slots,
							// using the larger of factoryCrits and crits: minSize 20, spacing 2
							// and 3 crits give 64. The 6-slot engine floor only counts when
							// localcrits exceeds 1, and the new maxSize takes effect on the next
							// frame.
							float newMaxHeight = minMaxHeight.minSize;
							int localcrits = Math.Max(factoryCrits, crits);
							int conditionalcrits = localcrits;
							if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
								conditionalcrits = Mathf.Max(conditionalcrits, 6);
							if (localcrits > 1) newMaxHeight += minMaxHeight.minSize * (conditionalcrits - 1) + minMaxHeight.itemSpacing * (conditionalcrits - 1);
							minMaxHeight.maxSize = newMaxHeight;
							switch (critical.blueprint.specificType)
							{
								case CriticalBlueprint.SpecificType.EndoSteel:
								case CriticalBlueprint.SpecificType.Ferro_Fibrous:
									// Endo steel and ferro-fibrous show no tonnage; their crit
									// text is the count mounted on this part, hidden at zero.
									ton.text = null;
									break;
								default:
									ton.text = critical.weight.ToString();
									break;
							}
							string critsText = localcrits.ToString();

							// A heat sink with any of the three engine flags shows no crit count.
							switch (critical.blueprint.specificType)
							{
								case CriticalBlueprint.SpecificType.HeatSink:
									if (critical.engineHeatsink || critical.engineStoredHeatsink || critical.extraEngineHeatsink) critsText = null;
									break;

								case CriticalBlueprint.SpecificType.EndoSteel:
								case CriticalBlueprint.SpecificType.Ferro_Fibrous:
									int mountedCrits = critical.CriticalsUsedOnPart(critical.mechPart);
									if (mountedCrits > 0) { critsText = mountedCrits.ToString(); } else { critsText = null; }
									break;


								default:
									break;
							}

							crt.text = critsText;

							// Ammo weapons are green when ammo is assigned and yellow otherwise;
							// engines are green only in a TorsoC panel; an engine heat sink is
							// green when foulEngineHeatSink is set; other types keep their current
							// colour.
							switch (blueprint.specificType)
							{
								case CriticalBlueprint.SpecificType.MachineGun:
								case CriticalBlueprint.SpecificType.BulletCannon:
								case CriticalBlueprint.SpecificType.MissileLauncher:
									if (critical.currentAmmo != null) allLabelsColor = textColorGreen; else allLabelsColor = textColorYellow;
									break;
								case CriticalBlueprint.SpecificType.Engine:
									if (panel.part == Critical.MechPart.TorsoC) allLabelsColor = textColorGreen; else allLabelsColor = textColorGray;
									break;
								default:
									
									if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink && critical.engineHeatsink) // engine heatsinks treats as engine
									{
										if (critical.foulEngineHeatSink) allLabelsColor = textColorGreen; else allLabelsColor = textColorGray;
									}
									
									break;
							}
						}
						else
						{
							main.gameObject.SetActive(false);
						}
						break;

					// Stockpile entries animate the same way but are never deactivated.
					case Storage.Stockpile:
						if (mechLab.displayType == MechLab.ItemDisplayType.Armor)
						{
							tarH = minMaxHeight.minSize;
						}
						else
						{
							tarH = minMaxHeight.maxSize;
						}
						height = Mathf.MoveTowards(height, tarH, Time.deltaTime * speed * minMaxHeight.maxSize);
						if (blueprint != null)
						{
							bool validHighlight = false;
							// Green marks a part that can take the item; jump jets also need the
							// variant's mechWeight inside customInt1..customInt2 inclusive, so
							// with 20..55 a weight of 60 turns the label gray.
							if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.variant))
							{
								validHighlight = true;
								switch (blueprint.specificType)
								{
									case CriticalBlueprint.SpecificType.JumpJet:
										if (mechLab.diagram.variant.mechWeight >= blueprint.customInt1 && mechLab.diagram.variant.mechWeight <= blueprint.customInt2) validHighlight = true; else validHighlight = false;
										break;
									default:
										break;
								}
							}
							if (validHighlight) { label.color = textColorGreen; } else { label.color = textColorGray; }
						}
						break;
				}
			}
			
			main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
			// The exact comparison holds because MoveTowards lands on the target itself. Once
			// settled, the groups page shows checkboxes and other pages show stats; while moving,
			// both are hidden.
			if (height == tarH) GroupCheckboxes_DisplayToggle(mechLab.page == MechLab.Page.Groups); else GroupCheckboxes_DisplayToggle(false);
			if (height == tarH) StatsLabels_DisplayToggle(!(mechLab.page == MechLab.Page.Groups)); else StatsLabels_DisplayToggle(false);
		}

		/// <summary>
		/// _groupsDisplay remembers the last state so SetActive runs only on change; forced skips
		/// that check. With a null critical neither the toggles nor the cache change.
		/// </summary>
		internal void GroupCheckboxes_DisplayToggle(bool t, bool forced = false)
		{
			if (_groupsDisplay != t || forced)
			{
				if (critical != null)
				{
					group1.gameObject.SetActive(t);
					group2.gameObject.SetActive(t);
					group3.gameObject.SetActive(t);
					group4.gameObject.SetActive(t);
					group5.gameObject.SetActive(t);
					group6.gameObject.SetActive(t);
					_groupsDisplay = t;
				}
			}
		}
		/// <summary>
		/// The same cached switch for the stat labels, which also covers tek.
		/// </summary>
		internal void StatsLabels_DisplayToggle(bool t, bool forced = false)
		{
			if (_statLabelDisplay != t || forced)
			{
				crt.gameObject.SetActive(t);
				tek.gameObject.SetActive(t);
				qty.gameObject.SetActive(t);
				ton.gameObject.SetActive(t);
				_statLabelDisplay = t;
			}
		}

		
	}

	/// <summary>
	/// Sprites are cached per texture name and then per border vector, so one texture with
	/// different nine-slice borders yields separate sprites.
	/// </summary>
	public class CachedSprites
	{
		public class CachedSprite
		{
			public Sprite sprite;
			public string name;
		}
		/// <summary>
		/// Outer key is the texture name; inner key is the border vector passed to Sprite.Create.
		/// </summary>
		public Dictionary<string, Dictionary<Vector4, CachedSprite>> sprites = new Dictionary<string, Dictionary<Vector4, CachedSprite>>();

		public Sprite GetByName(string n)
		{
			return GetByName(n, new Vector4(0, 0, 0, 0));
		}
		public Sprite GetByName(string n, Vector4 borders)
		{
			Texture2D t2d;

			Dictionary<Vector4, CachedSprite> variants;
			CachedSprite cached;
			if (sprites.TryGetValue(n, out variants) && variants.TryGetValue(borders, out cached))
			{				
				return cached.sprite;
			}
			// After a cache miss the main texture set is searched first, and the PM set only when
			// Main.reader.usePMData is true; a failed lookup is not cached, so later calls search
			// again and return null.
			t2d = ZTexture.GetTexture(mainUI.rimageTextures, n);
			if (t2d == null)
			{
				if (Main.reader.usePMData)
				{
					t2d = ZTexture.GetTexture(mainUI.rimageTexturesPM, n);
				}
			}
			if (n != null && t2d != null)
			{
				CachedSprite cn = new CachedSprite();
				// The clamp wrap modes are set on the texture itself, so every other use of that
				// texture gets them too; the sprite covers the whole texture with a centre pivot
				// and 100 pixels per unit.
				t2d.wrapModeU = TextureWrapMode.Clamp;
				t2d.wrapModeV = TextureWrapMode.Clamp;
				cn.sprite = Sprite.Create(t2d, new Rect(0, 0, t2d.width, t2d.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, borders);
				cn.name = n;
				Dictionary<Vector4, CachedSprite> vars = null;
				if (!sprites.TryGetValue(n, out vars))
				{
					vars = new Dictionary<Vector4, CachedSprite>();
					sprites.Add(n, vars);
				}
				vars.Add(borders, cn);
				return cn.sprite;
			}

			return null;
		}
	}

	/// <summary>
	/// Values are numbered by declaration order, so inserting a member in the middle shifts the
	/// integer value of every member after it.
	/// </summary>
	public enum Stage
	{
		Splash,
		Main_GoTo,
		Main,

		PrepareLaunch,
		LoadWorld_GoTo,
		LoadWorld,
		WorldReady,
		InGame,

		BackToMain, // Return from any single player configuration to main

		MultiplayerSetup_Goto,
		MultiplayerSetup,
		MultiplayerJoining,
		MultiplayerLobby_Goto,
		MultiplayerLobby,
		MultiplayerAreaSetup,

		ChangeRes,

		Options_Goto,
		Options,
		Options_BackToMain,

		Pause,

		MultiplayerSetup_BackToMain,
		InGameHighLight,

		InitSplash,
		EngineSplash,
		InGameEscapeQuit,
		Salvage_DestroyAllergicCriticals,
		Salvage_Map4b_InterimMenu,
		Salvage_Map4b_SummaryScreen
	}
}
