/*
 * Property setters for the mech lab that act on assignment. A new layout diagram refreshes the
 * overview text, and a page change swaps the left and right panel sprites. An equipment or weapon
 * type filter shows only the matching stockpile items. Each setter stores its value alongside
 * these side effects, and display type is stored with nothing else done.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    public partial class MechLab
    {
        public MechlabLayoutDiagram diagram
        {
            get => _diagram;

            set
            {
                // Uses reference identity, so reassigning the same diagram skips the refresh;
                // assigning null is stored but updates no text.
                if (!ReferenceEquals(_diagram, value))
                {
                    // Stored before OverviewText runs so that call reads the new diagram.
                    _diagram = value;

                    if (_diagram != null)
                    {
                        OverviewText();
                    }
                }
            }
        }

        public Page page
        {
            get => _page;

            set
            {
                // Sprites change only on an actual page change: Overview gets the double right
                // panel and the other listed pages the single one, while unlisted pages keep the
                // current sprites.
                if (value != _page)
                {
                    switch (value)
                    {
                        case Page.Overview:
                            right.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_rightdouble");
                            // Wrap mode is set on the sprite's texture, so it affects every use of
                            // that texture.
                            right.sprite.texture.wrapMode = TextureWrapMode.Repeat;
                            left.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
                            left.sprite.texture.wrapMode = TextureWrapMode.Repeat;
                        break;

                        case Page.Weapons:
                        case Page.Ammo:
                        case Page.Equipment:
                        case Page.Groups:
                            right.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
                            right.sprite.texture.wrapMode = TextureWrapMode.Repeat;
                            left.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
                            left.sprite.texture.wrapMode = TextureWrapMode.Repeat;
                        break;
                    }
                }

                // Stored even when the value is unchanged.
                _page = value;
            }
        }

        public CriticalBlueprint.EquipmentType equipmentDisplay
        {
            get => _equipmentDisplay;

            set
            {
                // Filtering reruns on every assignment, even of the same value; items without a
                // CriticalBlueprint keep their visibility, and without a stockpile UI only the
                // value is stored.
                if (stockpileUI != null)
                {
                    foreach (CriticalLabItem item in stockpileUI.items)
                    {
                        if (item.blueprint is CriticalBlueprint bp)
                        {
                            if (bp.equipmentType == value)
                            {
                                item.main.gameObject.SetActive(true);
                            }
                            else
                            {
                                item.main.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                _equipmentDisplay = value;
            }
        }

        public CriticalBlueprint.WeaponType weaponTypeDisplay
        {
            get => _weaponTypeDisplay;

            set
            {
                if (stockpileUI != null)
                {
                    foreach (CriticalLabItem item in stockpileUI.items)
                    {
                        if (item.blueprint is CriticalBlueprint bp)
                        {
                            // Overwrites any visibility set by equipmentDisplay, so whichever
                            // filter was assigned last decides what shows.
                            if (bp.weaponType == value)
                            {
                                item.main.gameObject.SetActive(true);
                            }
                            else
                            {
                                item.main.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                _weaponTypeDisplay = value;
            }
        }

        public ItemDisplayType displayType
        {
            get => _displayType;

            set
            {
                _displayType = value;
            }
        }
    }
}
