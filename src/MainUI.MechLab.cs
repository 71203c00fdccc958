/*
 * Builds the mech lab's text readouts and its item stockpile list. OverviewText walks the current
 * variant's criticals once to gather weapons, ammo, engine, heatsinks and equipment, then writes
 * the loadout, description, weight and error texts. ColumnLabels makes the header row whose "Item"
 * and "Tech" labels ItemStockpileUI turns into sort buttons. ItemStockpileUI builds the filter
 * tabs and a scroll list of vault items available in the current year. Each tab click rewrites the
 * filters property, whose setter shows or hides every list item and switches the mech lab between
 * weapon and armor display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour {
    public partial class MechLab {
        /// <summary>
        /// Lazily created and reused across calls; OverviewText clears it first so ammo counts from
        /// an earlier refresh do not carry over.
        /// </summary>
        Dictionary<CriticalBlueprint, int> tempAmmoDisplayDict {
            get {
                if (_tempAmmoDisplayDict == null) _tempAmmoDisplayDict = new Dictionary<CriticalBlueprint, int>();
                return _tempAmmoDisplayDict;
            }
        }
        /// <summary>
        /// Fills loadoutStats, loadoutDescription, mainStats and errorStats from diagram.variant in
        /// one call. The first pass only counts criticals whose blueprint date is at or before
        /// Main.year and that are still functional. The weight pass on non-weapons pages rescans
        /// every critical with neither check.
        /// </summary>
        internal void OverviewText() {
            string weaponsString = "";
            string mechInternalsString = "";
            string equipment = default(string);
            string mechEngineString = "NONE";

            Critical heatsinkCrit = null;
            Critical internalStructureCrit = null;
            Critical internalArmorCrit = null;
            Critical cockpitEquipmentSpecial = null;

            float heatsinkCapacity = 0;
            int heatsink_numberInstalled = 0;
            int specialEquipment_coolantPods = 0;

            int boolJumpJets = 0;
            bool anyWeapons = false;
            bool equipmentFound = false;

            // Must run before the loop below, which increments counts per ammo blueprint.
            tempAmmoDisplayDict.Clear();

            String tab = "\n\t";

            // A single critical can feed both the type switch and the weapon or ammo blocks below,
            // because those blocks test mechlabItemType independently of specificType.
            foreach (var crit in diagram.variant.criticals) {
                //Check crits first
                if (Main.year >= crit.blueprint.date && crit.functional) {//If the current game-year is past the item's time-period AND the crit is still functional
                    switch (crit.blueprint.specificType) {
                        case CriticalBlueprint.SpecificType.HeatSink:
                            // Only the first heatsink's name is shown, but every functional
                            // heatsink adds its absolute customFloat2 to the total and bumps the
                            // count.
                            if (heatsinkCrit == null) heatsinkCrit = crit;
                            heatsinkCapacity += Mathf.Abs(crit.blueprint.customFloat2);
                            heatsink_numberInstalled++;
                            break;
                        // Every functional Special critical is counted as a coolant pod, whatever
                        // its name.
                        case CriticalBlueprint.SpecificType.Special: specialEquipment_coolantPods++; break;
                        
                        case CriticalBlueprint.SpecificType.JumpJet: boolJumpJets++; break;

                        case CriticalBlueprint.SpecificType.Engine:
                            int num = crit.engineRate;
                            mechEngineString = num.ToString() + " " + crit.blueprint.name + (crit.blueprint.tech == CriticalBlueprint.Tech.Clan ? " (Clan)" : "");
                            // Rounds the run speed to one decimal: 64.83 becomes 648.3, rounds to
                            // 648, and prints as 64.8. If several engine criticals exist, the last
                            // one seen sets the string.
                            mechEngineString += ", " + (Mathf.Round(Mech.RunSpeed(crit.engineRate, diagram.variant.tonnage)*10)/10).ToString() + " Kph";
                            break;
                        
                        // Only the first Artemis critical is listed. The listed types below it add
                        // one line per critical. Because equipment starts as null and string
                        // concatenation treats null as empty, equipment stays null only when none
                        // of these types is found.
                        case CriticalBlueprint.SpecificType.ArtemisFCS: if (!equipmentFound) { equipment += tab + crit.blueprint.name; equipmentFound = true; } break;
                        case CriticalBlueprint.SpecificType.TargetingComputer:
                        case CriticalBlueprint.SpecificType.BAP: 
                        case CriticalBlueprint.SpecificType.ECM: 
                        case CriticalBlueprint.SpecificType.C3Master: 
                        case CriticalBlueprint.SpecificType.C3Slave: 
                        case CriticalBlueprint.SpecificType.MASC: 
                        case CriticalBlueprint.SpecificType.AMS: 
                        case CriticalBlueprint.SpecificType.TAG: equipment += tab + crit.blueprint.name; break;

                        // These three keep the first matching critical. The CASE critical is
                        // reported later as an "installed" equipment line.
                        case CriticalBlueprint.SpecificType.ModularInternal: if (internalStructureCrit == null) internalStructureCrit = crit; break;
                        case CriticalBlueprint.SpecificType.ModularArmor: if (internalArmorCrit == null) internalArmorCrit = crit; break;
                        case CriticalBlueprint.SpecificType.CASE: if (cockpitEquipmentSpecial == null) cockpitEquipmentSpecial = crit; break;
                    }

                    // Show all weapon systems
                    if (crit.blueprint.mechlabItemType == MechLab.ItemDisplayType.Weapon) {
                        // Writes the "Weapons:" header once, before the first weapon entry.
                        if (!anyWeapons) {
                            anyWeapons = true;
                            weaponsString += "\nWeapons:";
                        }
                        weaponsString += tab;

                        // Writes a location code, then a tab, then the name with a "Clan " prefix
                        // for Clan tech. Parts not listed get no code.
                        switch (crit.mechPart) {
                            case Critical.MechPart.Head: weaponsString += "H  "; break;
                            case Critical.MechPart.TorsoC: weaponsString += "CT"; break;
                            case Critical.MechPart.TorsoL: weaponsString += "LT "; break;
                            case Critical.MechPart.TorsoR: weaponsString += "RT"; break;
                            case Critical.MechPart.ArmL: weaponsString += "LA"; break;
                            case Critical.MechPart.ArmR: weaponsString += "RA"; break;
                            case Critical.MechPart.LegL: weaponsString += "LL"; break;
                            case Critical.MechPart.LegR: weaponsString += "RL"; break;
                        }
                        weaponsString += "\t";
                        if (crit.blueprint.tech == CriticalBlueprint.Tech.Clan) weaponsString += "Clan ";
                        weaponsString += crit.blueprint.name;
                    }

                    if (crit.blueprint.mechlabItemType == MechLab.ItemDisplayType.Ammo) {
                        // Counts criticals per ammo blueprint. Each critical is later shown as one
                        // ton of that ammo.
                        if (tempAmmoDisplayDict.ContainsKey(crit.blueprint)) {
                            tempAmmoDisplayDict[crit.blueprint] += 1;
                        } else {
                            tempAmmoDisplayDict.Add(crit.blueprint, 1);
                        }
                    }
                }
            }

            //Build the first string first
            mechInternalsString += "\nInternals\t\t";
            // Structure weight comes from the structure critical's own weight field.
            if (internalStructureCrit != null) {
                mechInternalsString += internalStructureCrit.blueprint.name + " structure (" + internalStructureCrit.weight.ToString() + " Ton)";
            } else {
                mechInternalsString += "NONE";
            }

            mechInternalsString += "\nArmor\t\t\t";
            // The armor line is written only when an armor critical exists. Its tonnage comes from
            // the variant's armorTons and is shown only if a structure critical was also found,
            // otherwise "???".
            if (internalArmorCrit != null) {
                if (internalStructureCrit != null ) {
                    mechInternalsString += internalArmorCrit.blueprint.name + " (" + diagram.variant.armorTons.ToString() + " Ton)";
                } else {
                    mechInternalsString += "???";
                }
            }

            mechInternalsString += "\nEngine\t\t\t"+mechEngineString;
            mechInternalsString += "\nHeatsinks \t";
            // Shows the summed capacity and the first heatsink's name, e.g. "20(Double Heat
            // Sink)", or NONE when no functional heatsink was found.
            if (heatsinkCrit != null) mechInternalsString = mechInternalsString + heatsinkCapacity.ToString() + "(" + heatsinkCrit.blueprint.name + ")"; else mechInternalsString += "NONE";

            if (tempAmmoDisplayDict.Values.Count > 0) {
                mechInternalsString += "\n\nAmmo:";
                foreach (var pair in tempAmmoDisplayDict) {
                    // Rounds are the critical count times the blueprint's customInt4. For example,
                    // two critical slots of a blueprint with customInt4 of 20 print "2t" and "40
                    // rounds".
                    mechInternalsString += tab + pair.Value + "t \t" + pair.Key.name + ", " + (pair.Value * pair.Key.customInt4) + " rounds";
                }
            }




            //Now the second 
            string mechEquipmentString = "";
            {
                string tabEquipment = "\t";
                bool foundEquipment = false;

                // Chooses the singular or plural wording for jump jets.
                if (boolJumpJets > 1) {
                    mechEquipmentString += "\n" + tabEquipment + boolJumpJets + " jumpjets.";
                    foundEquipment = true;
                } else if (boolJumpJets == 1) {
                    mechEquipmentString += "\n" + tabEquipment + boolJumpJets + " jumpjet.";
                    foundEquipment = true;
                }

                // Non-null only when the type switch appended at least one equipment name, since
                // each name already starts with its own newline and tab.
                if (equipment != null) {
                    mechEquipmentString += equipment;
                    foundEquipment = true;
                }

                if (cockpitEquipmentSpecial != null) {
                    mechEquipmentString += "\n" + tabEquipment + cockpitEquipmentSpecial.blueprint.name + " installed.";
                    foundEquipment = true;
                }
                // Pods are appended to the equipment text but do not set foundEquipment. They
                // appear only when some other entry also makes the Equipment section print.
                if (specialEquipment_coolantPods > 0) {
                    mechEquipmentString += "\n" + tabEquipment + specialEquipment_coolantPods + " coolant pods.";
                }

                // With no equipment a single newline still separates the internals block from the
                // weapons block.
                if (foundEquipment) {
                    mechInternalsString += "\n\nEquipment:" + mechEquipmentString + "\n";
                } else {
                    mechInternalsString += "\n";
                }

                //Now actually apply the info to the screen
                if (!anyWeapons) { mechInternalsString += "\nNo weapons installed"; } else { mechInternalsString += weaponsString; }
                // The weapons list, or the no-weapons note, is always the last part of the loadout
                // text.
                loadoutStats.text = mechInternalsString + "\n";
                // Description
                if (diagram.variant.description == null || diagram.variant.description == "") 
                    loadoutDescription.text = "No description available.";
                else
                    loadoutDescription.text = diagram.variant.description;

                float usedWeight = diagram.variant.usedWeight;
                float freeWeight = diagram.variant.tonnage - usedWeight;
                string mainStatsString = "Mech tonnage: " + diagram.variant.tonnage + " Tons";

                // On the weapons page only tonnage, free weight and free criticals are shown.
                // Other pages add a breakdown of internal, engine and armor weights.
                if (page != Page.Weapons) {
                    //MECH STATS: Spell out the internals stats when not on the weapons page
                    bool foundInternal = false;
                    bool foundArmor = false;
                    // This pass has no year or functional check, so it reports weights for every
                    // installed critical.
                    foreach (var crit in diagram.variant.criticals) {
                        switch (crit.blueprint.specificType) {
                            case CriticalBlueprint.SpecificType.ModularInternal:
                                if (!foundInternal) {
                                    foundInternal = true;
                                    mainStatsString += "\nInternals weight: " + crit.weight + " Tons";
                                }
                                break;
                            case CriticalBlueprint.SpecificType.Engine:
                                // Every engine critical adds its own weight line. foundInternal is
                                // also set here, which keeps a later structure critical from
                                // printing its line.
                                foundInternal = true;
                                mainStatsString += "\nEngine weight: " + crit.weight + " Tons";
                                break;
                            // Armor tonnage is printed once, taken from the variant rather than
                            // from the critical.
                            case CriticalBlueprint.SpecificType.ModularArmor: if (!foundArmor) {
                                        foundArmor = true;
                                        mainStatsString += "\nArmor weight: " + diagram.variant.armorTons + " Tons";
                                    } break;
                        }
                    }
                }

                // A negative free weight shows the overweight amount in red. For example, a 50-ton
                // mech with 52.5 used tons prints "Overweight: 2.5 Tons".
                if (freeWeight >= 0) {
                    mainStats.color = Color.white;
                    mainStatsString += "\nAvailable weight: " + freeWeight + " Tons";
                } else {
                    mainStats.color = Color.red;
                    mainStatsString += "\nOverweight: " + Mathf.Abs(freeWeight) + " Tons";
                }

                //ERROR
                float freeCrits = diagram.variant.freeCriticalSpace;
                // The free-criticals line is skipped when space is negative or items overflow
                // their locations. The overflow message below then takes its place.
                bool overflow = diagram.variant.irregularCriticals;
                if (freeCrits >= 0 && !overflow)
                    mainStatsString += "\n" + diagram.variant.freeCriticalSpace + " criticals free";
                mainStats.text = mainStatsString;

                // Starts as null so that errorStats shows nothing when no check fails. Each
                // missing part appends a line starting with a newline.
                string errorString = null;
                if (overflow) { errorString = "Item overflow: check criticals"; }
                if (diagram.variant.lifeSupport == null) errorString += "\nLife support not installed";
                if (diagram.variant.cockpit == null) errorString += "\nCockpit not installed";
                if (diagram.variant.sensors == null) errorString += "\nSensors not installed";
                if (diagram.variant.engine == null) errorString += "\nEngine not installed";
                if (diagram.variant.gyro == null) errorString += "\nGyro not installed";
                errorStats.text = errorString;
            }
        }

        /// <summary>
        /// Builds a fixed 24-unit-high header row under main, padded 24 on each side. The Item
        /// label stretches, and Tech, Qty, Tons and Crit each get a fixed 32-unit column. The
        /// returned image is added as a child of main's layout.
        /// </summary>
        public static Image ColumnLabels(Image main, string lblFont = "wepstring_green") {
            Image header = CreateImageRect(main.rectTransform);
            header.color = Color.clear;
            var hle = header.gameObject.AddComponent<LayoutElement>();
            hle.flexibleHeight = 0;
            hle.preferredHeight = 24;

            var hl = header.gameObject.AddComponent<HorizontalLayoutGroup>();
            hl.childForceExpandWidth = false;
            hl.padding.left = 24;
            hl.padding.right = 24;

            float weightColSize = 32;

            Text NameLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), header.rectTransform);
            // Each label's GameObject name doubles as its text. ItemStockpileUI looks up "Item"
            // and "Tech" by these names to attach sort buttons, so renaming them disconnects those
            // buttons.
            NameLabel.gameObject.name = "Item";
            NameLabel.text = NameLabel.gameObject.name;
            NameLabel.alignment = TextAnchor.MiddleLeft;
            NameLabel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;

            Text TechLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), header.rectTransform);
            TechLabel.gameObject.name = "Tech";
            TechLabel.text = TechLabel.gameObject.name;
            TechLabel.alignment = TextAnchor.MiddleRight;
            var techLayout = TechLabel.gameObject.AddComponent<LayoutElement>();
            techLayout.flexibleWidth = 0;
            techLayout.preferredWidth = weightColSize;

            Text QtyLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), header.rectTransform);
            QtyLabel.gameObject.name = "Qty";
            QtyLabel.text = QtyLabel.gameObject.name;
            QtyLabel.alignment = TextAnchor.MiddleRight;
            var ql = QtyLabel.gameObject.AddComponent<LayoutElement>();
            ql.flexibleWidth = 0;
            ql.preferredWidth = weightColSize;

            Text TonsLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), header.rectTransform);
            TonsLabel.gameObject.name = "Tons";
            TonsLabel.text = TonsLabel.gameObject.name;
            TonsLabel.alignment = TextAnchor.MiddleRight;
            var tonsLayout = TonsLabel.gameObject.AddComponent<LayoutElement>(); 
            tonsLayout.flexibleWidth = 0;
            tonsLayout.preferredWidth = weightColSize;

            Text CritLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, lblFont), header.rectTransform);
            CritLabel.gameObject.name = "Crit";
            CritLabel.text = CritLabel.gameObject.name;
            CritLabel.alignment = TextAnchor.MiddleRight;
            var cl = CritLabel.gameObject.AddComponent<LayoutElement>();
            cl.flexibleWidth = 0;
            cl.preferredWidth = weightColSize;

            return header;
        }
        /// <summary>
        /// Static, so it is computed once from uiHeight when the class is initialised and does not
        /// follow later changes to uiHeight.
        /// </summary>
        public static float panelAverageTallest = uiHeight * 0.7f;
        public partial class ItemStockpileUI {
            public Image main;
            public Image listColumnLabels;

            public Image tabs;

            public Image vault;
            public ScrollRect vanilla;
            public Image vanContent;

            public MechLab mechLab;

            /// <summary>
            /// Backing list for items, which creates it on first access.
            /// </summary>
            List<CriticalLabItem> _items = default(List<CriticalLabItem>);

            /// <summary>
            /// Tech group last moved to the top by the Tech sort button. Each click advances it one
            /// step around Both, Sphere and Clan.
            /// </summary>
            CriticalBlueprint.Tech lastTekSort;
            
            public List<CriticalLabItem> items { get { if (_items == null) _items = new List<CriticalLabItem>();  return _items; } }

            CriticalBlueprint.Filter _filters;
            /// <summary>
            /// Setting a different value re-evaluates visibility of every stockpile item. Setting
            /// the same value does nothing.
            /// </summary>
            public CriticalBlueprint.Filter filters {
                get { return _filters; }
                set {
                    if (value != _filters) {
                        foreach (var item in items) {
                            var bp = item.blueprint;
                            if (bp != null) {
                                //Set the mechlab mode
                                if ((int)(value & CriticalBlueprint.Filter.Armor) != 0) {
                                    // Armor is exclusive: any value containing the Armor bit is
                                    // collapsed to Armor alone before items are tested. That
                                    // collapsed value is what gets stored in _filters.
                                    value = CriticalBlueprint.Filter.Armor;
                                    mechLab.displayType = MechLab.ItemDisplayType.Armor;
                                } else {
                                    mechLab.displayType = MechLab.ItemDisplayType.Weapon;
                                }

                                //Filter the item
                                if ((bp.filter | value) == value && (int)bp.filter != 0) {

                                    // ammoCheck marks ammo items. ammoCheckFlag becomes true once
                                    // a matching weapon is found, and stays true for all non-ammo
                                    // items.
                                    bool ammoCheck = false;
                                    bool ammoCheckFlag = true;

                                    switch (item.blueprint.specificType) {
                                        case CriticalBlueprint.SpecificType.BallisticAmmo:
                                        case CriticalBlueprint.SpecificType.MissileAmmo:
                                        case CriticalBlueprint.SpecificType.PlasmaAmmo:
                                            ammoCheck = true;
                                            ammoCheckFlag = false;
                                            //Display ammo if the user is using weapons that it matches
                                            foreach (var crit in mechLab.diagram.variant.criticals) {
                                                // Scans the variant's weapons until one lists this
                                                // ammo blueprint in ammoTypesUsed. The inner loop
                                                // stops at the first match, and this check ends the
                                                // outer scan.
                                                if (crit.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon) {
                                                    if (crit.blueprint.canSometimesUseAmmo) {
                                                        if (crit.blueprint.ammoTypesUsed != null) {
                                                            foreach (var bAmmoType in crit.blueprint.ammoTypesUsed) {
                                                                if (bAmmoType == item.blueprint) {
                                                                    ammoCheckFlag = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (ammoCheckFlag) break;
                                                }
                                            }
                                            break;
                                    }
                                    // An item is shown when every bit of its filter is in the
                                    // active value. With Energy|Ballistic active, an Energy item
                                    // passes and a Missile item fails. Ammo that passes the filter
                                    // but matches no installed weapon is not touched and keeps its
                                    // current active state.
                                    if (!ammoCheck || (ammoCheck && ammoCheckFlag))
                                        item.main.gameObject.SetActive(true);
                                } else {
                                    // Items whose filter has bits outside the active set, or whose
                                    // filter is 0, are hidden.
                                    item.main.gameObject.SetActive(false);
                                }
                            }
                        }
                        // Stored after the loop, so the loop sees the old _filters. If any item
                        // had a blueprint, the stored value is the possibly collapsed one.
                        _filters = value;
                    }
                }
            }



            /// <summary>
            /// Height of one critical slot row and the gap between rows. These set the item heights
            /// built in the constructor.
            /// </summary>
            public float itemSize = 16;
            public float itemSpacing = 2;
            
            

            /// <summary>
            /// Builds the whole stockpile panel under the mech lab's right side. When ml is null it
            /// returns at once, leaving every field unset.
            /// </summary>
            public ItemStockpileUI(MechLab ml) {
                if (ml == null) return;
                mechLab = ml;

                // The panel is 70% of the UI height and 90% of a third of the UI width.
                float tallest = uiHeight * 0.7f;
                float maxWidth = uiWidth / 3 * 0.9f;

                //Make filtering tabs
                main = CreateImageRect(this.mechLab.right.transform);
                SetRectSize(main.rectTransform, maxWidth, tallest);
                // Pivot at the top right, raised by half its height, so the panel's top edge sits
                // that far above the parent's centre.
                main.rectTransform.pivot = new Vector2(1, 1);
                main.rectTransform.localPosition = new Vector3(0, tallest / 2f, 0);
                main.color = Color.clear;

                var mainV = main.gameObject.AddComponent<VerticalLayoutGroup>();
                mainV.childForceExpandHeight = false;

                
                var tabGrid = CreateEmptyRect(this.main.rectTransform);
                var tabGridLayout = tabGrid.gameObject.AddComponent<GridLayoutGroup>();
                int tabPadding = 24;
                // Four tab columns share the width left after 24 padding on each side, so the
                // twelve tabs below form three rows of four.
                tabGridLayout.cellSize = new Vector2((maxWidth - (tabPadding * 2)) / 4, 16);
                tabGridLayout.padding.left = tabPadding;
                tabGridLayout.padding.right = tabPadding;

                ZFont smallYellow = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");
                string nameAsAmmo = "Ammo";
                // Tab order fills the grid row by row, and the anchors align the outer columns to
                // the edges. Ammo tabs are relabelled "Ammo" because the column above already
                // names the weapon class.
                CreateFilterTab(CriticalBlueprint.Filter.Energy, smallYellow, tabGrid, null, TextAnchor.MiddleLeft);
                CreateFilterTab(CriticalBlueprint.Filter.Ballistic, smallYellow, tabGrid, null, TextAnchor.MiddleCenter);
                CreateFilterTab(CriticalBlueprint.Filter.Missile, smallYellow, tabGrid, null, TextAnchor.MiddleCenter);
                CreateFilterTab(CriticalBlueprint.Filter.Plasma, smallYellow, tabGrid, null, TextAnchor.MiddleRight);

                CreateFilterTab(CriticalBlueprint.Filter.Engine, smallYellow, tabGrid, null, TextAnchor.MiddleLeft);
                CreateFilterTab(CriticalBlueprint.Filter.BallisticAmmo, smallYellow, tabGrid, nameAsAmmo, TextAnchor.MiddleCenter);
                CreateFilterTab(CriticalBlueprint.Filter.MissileAmmo, smallYellow, tabGrid, nameAsAmmo, TextAnchor.MiddleCenter);
                CreateFilterTab(CriticalBlueprint.Filter.PlasmaAmmo, smallYellow, tabGrid, nameAsAmmo, TextAnchor.MiddleRight);

                CreateFilterTab(CriticalBlueprint.Filter.Gyro, smallYellow, tabGrid, null, TextAnchor.MiddleLeft);
                CreateFilterTab(CriticalBlueprint.Filter.Equipment, smallYellow, tabGrid, null, TextAnchor.MiddleCenter);
                CreateFilterTab(CriticalBlueprint.Filter.Structural, smallYellow, tabGrid, null, TextAnchor.MiddleCenter);
                CreateFilterTab(CriticalBlueprint.Filter.Armor, smallYellow, tabGrid, null, TextAnchor.MiddleRight);

                // The header must exist before the lookups below, which find its labels by
                // GameObject name.
                listColumnLabels = MechLab.ColumnLabels(main);
                {
                    //Set up the buttons to sort aplhabetically...
                    var nameButtonText_t = Main.FindByName(listColumnLabels.transform, "Item");
                    if (nameButtonText_t != null) {
                        var ll = nameButtonText_t.gameObject.AddComponent<Button>();
                        ll.onClick.AddListener(() => {
                            // Groups items by componentName, since a SortedList cannot hold
                            // duplicate keys. Moving each item to the last sibling in key order
                            // leaves the layout sorted by name.
                            SortedList<string, List<CriticalLabItem>> sorted = new SortedList<string, List<CriticalLabItem>>();

                            foreach (var item in items) {
                                List<CriticalLabItem> hereList = null;
                                if (!sorted.TryGetValue(item.componentName, out hereList)) hereList = new List<CriticalLabItem>();
                                hereList.Add(item);
                                if (!sorted.ContainsKey(item.componentName)) sorted.Add(item.componentName, hereList);
                            }

                            foreach (var entry in sorted) {
                                foreach (var item in entry.Value) {
                                    // Changing sibling order is enough to reorder the list,
                                    // because the content's VerticalLayoutGroup lays children out
                                    // in that order.
                                    item.main.rectTransform.SetAsLastSibling();
                                }
                            }

                            UISoundPlayback(UIaudio, mechlab_move.clip, volume: 1);
                        });
                    }


                    //Set up the buttons to sort by tech...
                    var tonsButtonText_t = Main.FindByName(listColumnLabels.transform, "Tech");
                    if (tonsButtonText_t != null) {
                        var tb = tonsButtonText_t.gameObject.AddComponent<Button>();
                        tb.onClick.AddListener(() => {
                            // Advances the cycle first, so the first click raises the tech group
                            // that follows the starting value.
                            switch (lastTekSort) {
                                case CriticalBlueprint.Tech.Both: lastTekSort = CriticalBlueprint.Tech.Sphere; break;
                                case CriticalBlueprint.Tech.Sphere: lastTekSort = CriticalBlueprint.Tech.Clan; break;
                                case CriticalBlueprint.Tech.Clan: lastTekSort = CriticalBlueprint.Tech.Both; break;
                            }
                            // Matching items are moved to the front one by one, so they end up at
                            // the top in reverse of their order in items.
                            foreach (var item in items) {
                                if (item.blueprint.tech == lastTekSort) {
                                    item.main.rectTransform.SetAsFirstSibling();
                                }
                            }

                            UISoundPlayback(UIaudio, mechlab_move.clip, volume: 1);
                        });
                    }
                }

                //Make a vanilla stockpile scrollview
                vanilla = mainUI.NewScrollRect();
                // Placed inside main, so the scroll view sits under the tabs and the header in
                // main's vertical layout.
                vanilla.transform.SetParent(main.rectTransform, false);
                vanilla.transform.GetComponent<RectTransform>().pivot = new Vector2(0, 0.5f);

                MainUI.SetRectSize(this.vanilla.transform as RectTransform, maxWidth, uiHeight * 0.7f);

                // This pivot replaces the one set a few lines above.
                vanilla.gameObject.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
                vanilla.transform.localPosition = Vector3.zero;

                vanilla.gameObject.GetComponent<Image>().color = Color.clear;
                vanilla.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
                vanilla.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

                // Lets the scroll view take the height main's layout has left after the tabs and
                // the header.
                vanilla.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;

                vanContent = CreateImageRect(vanilla.content);
                vanilla.content.gameObject.AddComponent<VerticalLayoutGroup>();
                
                // MinSize makes the content grow with its children, which gives the scroll view
                // its scroll range.
                var vanContentSizeFit = vanilla.content.gameObject.AddComponent<ContentSizeFitter>();
                vanContentSizeFit.verticalFit = ContentSizeFitter.FitMode.MinSize;
                vanContentSizeFit.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

                vanContent.color = Color.clear;
                vanContent.raycastTarget = false;

                var vanContentVert = vanContent.gameObject.AddComponent<VerticalLayoutGroup>();
                vanContentVert.padding.right = 24;
                vanContentVert.padding.left = 24;
                vanContentVert.spacing = 2;
                vanContentVert.childControlHeight = false;

                // Only vault items whose date is at or before the current game year get a row.
                // Later items are never created and so never appear under any filter.
                foreach (var item in Main.vault.stockpile) {
                    if (Main.year >= item.Value.date) {

                        //Set layout
                        float bigSize = itemSize;
                        if (item.Value.critsTotal > 1) {
                            int critsTotal = item.Value.critsTotal;
                            // Multi-slot items span their slots plus the gaps between them. For
                            // example, three slots at size 16 with spacing 2 give 16 + 32 + 4 =
                            // 52.
                            bigSize += itemSize * (critsTotal - 1) + itemSpacing *(critsTotal-1);
                        }

                        // The last argument marks items that take more than one critical slot.
                        CriticalLabItem vaultCrit = new CriticalLabItem(item.Value, vanContent.rectTransform, new CriticalLabItem.ItemTabSizes(itemSize, bigSize, itemSpacing), CriticalLabItem.Storage.Stockpile, item.Value.critsTotal > 1);

                        items.Add(vaultCrit);
                    }
                }
            }
            /// <summary>
            /// Adds one clickable label to the tab grid. Its click rewrites filters and recolours
            /// tabs: white marks a selected tab and the font colour marks an unselected one. The
            /// label first shows the enum name and is then replaced by specificName when one is
            /// given.
            /// </summary>
            void CreateFilterTab(CriticalBlueprint.Filter clickedFilter, ZFont smallYellow, RectTransform grid, string specificName = null, TextAnchor allignment = TextAnchor.MiddleCenter) {
                Text bapText = CreateTextRect(smallYellow, grid);
                bapText.text = clickedFilter.ToString();
                bapText.gameObject.AddComponent<Button>().onClick.AddListener(delegate {
                    // Either left Ctrl or left Shift makes the click add or remove this tab from
                    // the current set. Without a modifier the click selects this tab alone.
                    bool shift = Keyboard.current[UnityEngine.InputSystem.Key.LeftCtrl].isPressed || Keyboard.current[UnityEngine.InputSystem.Key.LeftShift].isPressed;
                    if (clickedFilter == CriticalBlueprint.Filter.Armor) {
                        // Turning armor on clears the highlight from every tab, since armor is
                        // always shown alone.
                        if ((filters & clickedFilter) == 0) {
                            //Switching to armor: undo the colors of the other tabs
                            foreach (Transform c in grid.transform) {
                                var ct = c.gameObject.GetComponent<Text>();
                                if (ct != null) ct.color = smallYellow.color;
                            }
                        }
                    }
                    if (clickedFilter != CriticalBlueprint.Filter.Armor) {
                        // With the tab already selected alongside others, a modified click removes
                        // it, and a plain click does nothing. When it is the only selected tab,
                        // the else branch runs and reassigns the same value, which the setter
                        // ignores.
                        if ((filters & clickedFilter) != 0 && filters != clickedFilter) {
                            if (shift) { //Remove the current clicked tab
                                filters &= ~clickedFilter;
                                bapText.color = smallYellow.color;
                            }
                        } else {
                            // Reached when the tab is not selected, or is the only one selected.
                            var newFilters = filters;
                            //Turn off armor
                            if (newFilters == CriticalBlueprint.Filter.Armor) {
                                //Undo armor color from before
                                foreach (Transform c in grid.transform) {
                                    var ct = c.gameObject.GetComponent<Text>();
                                    if (ct != null) ct.color = smallYellow.color;
                                }
                                // Leaving armor starts from an empty set, so a modified click
                                // cannot combine a weapon tab with armor.
                                newFilters = CriticalBlueprint.Filter.None;
                            }
                            if (shift) {
                                newFilters |= clickedFilter;
                            } else {
                                //Undo armor color from before
                                foreach (Transform c in grid.transform) {
                                    var ct = c.gameObject.GetComponent<Text>();
                                    if (ct != null) ct.color = smallYellow.color;
                                }
                                // A plain click replaces the whole set with this tab after
                                // clearing every highlight.
                                newFilters = clickedFilter;
                            }
                            bapText.color = Color.white;
                            filters = newFilters;
                        }
                    } else {
                        //Was off, now is on
                        if ((filters & clickedFilter) == 0) {
                            // Armor only reacts while off. With a modifier it is OR-ed into the
                            // set, but the setter still collapses that value to Armor alone.
                            if (shift) {
                                filters |= clickedFilter;
                            } else {
                                //Undo armor color from before
                                foreach (Transform c in grid.transform) {
                                    var ct = c.gameObject.GetComponent<Text>();
                                    if (ct != null) ct.color = smallYellow.color;
                                }
                                filters = clickedFilter;
                            }
                            //Update the colors
                            bapText.color = Color.white;
                        }
                    }
                    UISoundPlayback(UIaudio, mechlab_move.clip, volume: 1);
                });
                // Applied after the click handler is attached, so it only changes the shown label.
                // The handler still works on clickedFilter.
                if (specificName != null) {
                    bapText.text = specificName;
                }
                bapText.alignment = allignment;
            }
        }
    }
}
