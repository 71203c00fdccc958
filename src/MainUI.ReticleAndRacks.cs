/*
 * Checks the selected 'Mechs before a multiplayer launch, names and encodes areas, and builds and
 * sizes uGUI rects, images, text and input fields. It also reports when HUD input should count as
 * busy and defines the in-game HUD pieces: a reticle and two equipment/weapon racks. The reticle
 * follows the mouse unless torso twist is locked. Its colour shows weapon lock-on, and six pips
 * show per-group readiness and range. Both racks slide in from the right while the owner 'Mech has
 * power and slide out when it does not, and the equipment rack stacks itself below the weapons
 * rack. Each HUD piece clears its field on mainUI when destroyed, and its Update scales motion by
 * Time.deltaTime, so it needs calling every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
	/// <summary>
	/// Dark green at half alpha, used as the background tint of both racks.
	/// </summary>
	public static Color HUDcolor1 = new Color(0f,0.25f,0f,0.5f);

	private int consoleHeight = 320;

	internal Stage stage_returnFromOptions = Stage.Options_BackToMain;

	public JJBar JumpJetUI { get; set; }

	public SpeedBar speedBarUI { get; set; }

	/// <summary>
	/// Needs a variant picked in the Mechlab, then checks every selected variant against the
	/// server's free-tonnage and free-criticals flags. On success it stores the area's world
	/// codename and the custom area, saves settings and moves to PrepareLaunch; otherwise a message
	/// box lists which check failed.
	/// </summary>
	public void LaunchMP( CustomAreaData area )
	{
		if( Main.lastMechlabVariant != null )
		{
			reader.netBenchWrapper.SetMyScoreLocal(0, -2);		// don't care anymore

			bool freeTonnage = false, freeCriticals = false;
			// A flag missing from serverFlags leaves its local false, so both checks stay in
			// force.
			reader.network.serverFlags.TryGetValue("freetonnage", out freeTonnage);
			reader.network.serverFlags.TryGetValue("freecriticals", out freeCriticals);

			bool regularCriticals = true;
			bool validWeights = true;
			foreach(Variant vv in Main.variantSelection)
			{
				// Stops at the first failing variant, so the two flags keep the failing value and
				// the message can name the cause.
				if(!validWeights || !regularCriticals) break;

				// Reduces to freeCriticals || !irregularCriticals: a free-criticals server accepts
				// any placement.
				regularCriticals = ( !vv.irregularCriticals && !freeCriticals ) || freeCriticals;

				// Reduces to freeTonnage || availWeight >= 0; e.g. availWeight -0.5 fails unless
				// tonnage is free.
				validWeights = ( vv.availWeight >= 0f && !freeTonnage ) || freeTonnage;
				if(validWeights && ! freeTonnage)
				{
					float multArmor = vv.CurrentArmorType().armorTonMultiplier;
					int a = vv.totalArmorPoints;
					// Armor cap is twice the armor tonnage times the armor type's multiplier,
					// floored: 10 tons at 1.12 gives floor(22.4) = 22, so 23 points fails.
					int max = Mathf.FloorToInt( 2f*vv.armorTons * multArmor );
					if(a > max) validWeights = false;
				}

				// This engine check also runs on free-tonnage servers, because validWeights is
				// then true.
				if(validWeights)
				{
					int er = vv.engine.engineRate;
					CriticalBlueprint cb = vv.engine.blueprint;
					float ew = 0f;
					// An engine rate with no table row fails the weight check outright.
					EnginesReader.Row r = Main.engines.Find_Rate( er );

					if( r != null)
					{
						switch(cb.engineFamily)
						{
						case CriticalBlueprint.EngineFamily.Std:
							ew = r.Std;
							break;
						case CriticalBlueprint.EngineFamily.XL:
							ew = r.XL;
							break;
						case CriticalBlueprint.EngineFamily.Cell:
							ew = r.Cell;
							break;
						case CriticalBlueprint.EngineFamily.Light:
							ew = r.Light;
							break;
						case CriticalBlueprint.EngineFamily.Comp:
							ew = r.Compact;
							break;
						case CriticalBlueprint.EngineFamily.ICE:
							ew = r.ICE;
							break;
						case CriticalBlueprint.EngineFamily.Fis:
							ew = r.Fission;
							break;
						case CriticalBlueprint.EngineFamily.XXL:
							ew = r.XXL;
							break;
						default:
							break;
						}

						// Exact float comparison against the table. An unlisted engine family
						// leaves ew at 0, so it fails unless the engine weighs 0.
						if(ew != vv.engine.weight) validWeights = false;
					}
					else validWeights = false;
				}
			}

			if( validWeights && regularCriticals )
			{
				// The custom area launches on its base world's codename, and the map name is
				// cleared.
				reader.cWorld = AreaIDtoCodename( area.basedOnWorldID );
				reader.cMap = null;
				reader.quickSettings.map = reader.cWorld;
				reader.cCustomArea = area;
				reader.SaveSettings();
				stage = Stage.PrepareLaunch;
			}
			else
			{
				// The message box is attached to a fresh image rect under this UI's transform.
				MessageBox mb = CreateImageRect( transform ).gameObject.AddComponent<MessageBox>();
				mb.messageText = "Selected 'Mech errors:";
				if(!validWeights) mb.messageText += "\nSome of your 'Mechs are overweight.";
				if(!regularCriticals) mb.messageText += "\nSome of your 'Mechs have irregular item placement.";
			}
		}
		else MessageBox.QuickMessageBox( "A 'Mech must be selected on the Mechlab." );
	}

	/// <summary>
	/// Fixed display names for area ids 0 to 6; any other id gives "Unknown".
	/// </summary>
	public static string AreaName( int id )
	{
		switch(id)
		{
		case 0:
			return "Aboard dropship";
		case 1:
			return "Desert Bay";
		case 2:
			return "Western Peninsula";
		case 3:
			return "Durgan Plains";
		case 4:
			return "Highlands";
		case 5:
			return "Jaguar HQ";
		case 6:
			return "Damocles training area";
		default:
			break;
		}

		return "Unknown";
	}

	/// <summary>
	/// Only ids 1 to 6 have codenames, and id 5 maps to "c4b"; id 0 and any other id give an empty
	/// string.
	/// </summary>
	public static string AreaIDtoCodename( int id )
	{
		switch(id)
		{
		case 1:
			return "c1";
		case 2:
			return "c2";
		case 3:
			return "c3";
		case 4:
			return "c4";
		case 5:
			return "c4b";
		case 6:
			return "t1";
		default:
			break;
		}

		return "";
	}

	/// <summary>
	/// Sizes the rect to the sprite's pixel rect. A null image is ignored, but the image must have
	/// a sprite.
	/// </summary>
	public static void SetRectSizeToSprite( Image i )
	{
		if(i != null)
		{
			SetRectSize(i.rectTransform, i.sprite.rect.width, i.sprite.rect.height);
		}
	}

	/// <summary>
	/// Sets width and height relative to the current anchors; a null transform does nothing.
	/// </summary>
	public static void SetRectSize( RectTransform t, float x, float y)
	{
		if(t != null)
		{
			t.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, x);
			t.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, y);
		}
	}

	/// <summary>
	/// Size source in order: the Image's texture, then the RawImage's texture, then the rect's
	/// current size, each scaled by mult. A 128x64 texture with mult 0.5 becomes 64x32.
	/// </summary>
	public static void SetRectSizeFull( RectTransform t, float mult = 1f )
	{
		if(t != null)
		{
			float sizeX = t.rect.width;
			float sizeY = t.rect.height;
			Image img = t.gameObject.GetComponent<Image>();
			if(img != null)
			{
				sizeX = img.mainTexture.width;
				sizeY = img.mainTexture.height;
			}
			else
			{
				RawImage ri = t.gameObject.GetComponent<RawImage>();
				if(ri != null)
				{
					sizeX = ri.texture.width;
					sizeY = ri.texture.height;
				}
			}
			t.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, sizeX*mult );
			t.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, sizeY*mult );
		}
	}

	/// <summary>
	/// SetParent without a second argument keeps the world pose, so local position, rotation and
	/// scale are reset after it to sit at the parent's origin.
	/// </summary>
	public static RectTransform CreateEmptyRect( Transform parent = null )
	{
		GameObject go = new GameObject("Rect", typeof(RectTransform));
		if( parent != null )
		{
			go.transform.SetParent( parent );
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}

		return go.transform as RectTransform;
	}

	/// <summary>
	/// Parenting with worldPositionStays false keeps the new object's default local values under
	/// the parent.
	/// </summary>
	public static Image CreateImageRect( Transform parent = null )
	{
		GameObject go = new GameObject("Rect", typeof(RectTransform));
		Image img = go.AddComponent<Image>();

		if( parent != null )
		{
			go.transform.SetParent( parent, false );
		}
			
		return img;
	}

	public static RawImage CreateRawImageRect( Transform parent = null )
	{
		GameObject go = new GameObject("Rect", typeof(RectTransform));
		RawImage img = go.AddComponent<RawImage>();

		if( parent != null )
		{
			go.transform.SetParent( parent, false );
		}

		return img;
	}

	/// <summary>
	/// The placeholder "Test" gives a one-line preferred size in this font, and the rect is sized
	/// to it before the caller sets real text. Overflow stops wrapping so longer text extends past
	/// the rect.
	/// </summary>
	public static Text CreateTextRect( ZFont font, Transform parent = null )
	{
		Text text = null;
		GameObject go = new GameObject("Text", typeof(RectTransform));
		text = go.AddComponent<Text>();
		text.font = font.typeFace;
		text.text = "Test";
		text.fontSize = font.height;
		text.color = font.color;
		if(font.shadow)
		{
			Shadow s = go.AddComponent<Shadow>();
			s.effectColor = Color.black;
		}

		text.horizontalOverflow = HorizontalWrapMode.Overflow;
		if( parent != null )
		{
			go.transform.SetParent( parent, false );
		}

		SetRectSize( go.transform as RectTransform, text.preferredWidth, text.preferredHeight );
			
		return text;
	}

	/// <summary>
	/// The text child is stretched over the whole field with zero offsets and left-middle
	/// alignment, and rich text is off so typed tags show literally. A font shadow goes on the
	/// field's own object.
	/// </summary>
	public static InputField CreateInputField( ZFont font, Transform parent = null )
	{
		InputField inpF = null;
		GameObject go = new GameObject("InputField", typeof(RectTransform));
		inpF = go.AddComponent<InputField>();
		inpF.textComponent = CreateTextRect(font, go.transform);
		inpF.textComponent.supportRichText = false;
		inpF.text = "";

		inpF.textComponent.rectTransform.anchorMin = new Vector2(0f, 0f);
		inpF.textComponent.rectTransform.anchorMax = new Vector2(1f, 1f);
		inpF.textComponent.alignment = TextAnchor.MiddleLeft;
		inpF.textComponent.rectTransform.offsetMin = new Vector2();
		inpF.textComponent.rectTransform.offsetMax = new Vector2();

		if(font.shadow)
		{
			Shadow s = go.AddComponent<Shadow>();
			s.effectColor = Color.black;
		}

		inpF.textComponent.horizontalOverflow = HorizontalWrapMode.Overflow;
		if( parent != null )
		{
			go.transform.SetParent( parent, false );
		}

		SetRectSize( go.transform as RectTransform, inpF.preferredWidth, inpF.preferredHeight );

		return inpF;
	}

	/// <summary>
	/// True when the chat input has focus, the console is open, or the stage is one of the listed
	/// menu or salvage screens. False when there is no mainUI.
	/// </summary>
	public static bool interfaceBusy
	{
		get
		{
			bool busy = false;
			if(mainUI != null)
			{
				if(mainUI.HUDdock != null)
				{
					if(mainUI.HUDdock.chatInputField.isFocused || mainUI.console) busy = true;
				}

				if(!busy)
				{
					Stage s = mainUI.stage;
					if(
						s == Stage.InGameEscapeQuit
						|| s == Stage.Salvage_DestroyAllergicCriticals
						|| s == Stage.Salvage_Map4b_InterimMenu
						|| s == Stage.Salvage_Map4b_SummaryScreen
						|| s == Stage.InGameHighLight
					)
					{
						busy = true;
					}
				}
			}
			return busy;
		}
	}

	/// <summary>
	/// Diagonal of the UI size, used by the racks as slide speed per second: 1920x1080 gives about
	/// 2203 units per second.
	/// </summary>
	public static float meanDiagScreenSize
	{
		get
		{
			return new Vector2(uiWidth, uiHeight).magnitude;
		}
	}

    public class Reticle
    {

    	/// <summary>
    	/// Reticle tint: Green when no weapon is locking on, Yellow while locking, Red once a lock
    	/// completes; Blue is only the initial value.
    	/// </summary>
    	public enum Mode
    	{
    		Blue,
    		Green,
    		Yellow,
    		Red
    	}

		public Image main;
		public Image pips;

		public Image pip1;
		public Image pip2;
		public Image pip3;
		public Image pip4;
		public Image pip5;
		public Image pip6;

		public Mech owner;

		private Mode _mode = Mode.Blue;
		/// <summary>
		/// The sprite changes only on a real change of mode; if the sprite for a mode is missing,
		/// the old sprite stays but the mode still updates.
		/// </summary>
		public Mode mode
		{
			get
			{
				return _mode;
			}
			set
			{
				if(value != _mode)
				{
					Sprite i = null;
					switch(value)
					{
					case Mode.Blue:
						i = mainUI.sprite_HUD_reticleBlue;
						break;
					case Mode.Green:
						i = mainUI.sprite_HUD_reticleGreen;
						break;
					case Mode.Yellow:
						i = mainUI.sprite_HUD_reticleYellow;
						break;
					case Mode.Red:
						i = mainUI.sprite_HUD_reticleRed;
						break;
					default:
						break;
					}

					if(i != null)
					{
						main.sprite = i;
					}
				}
				_mode = value;
			}
		}

		internal Vector2 savedMousePosition = Vector2.zero;

		/// <summary>
		/// The main image starts at zero radial fill so it draws itself in after power-up. The pips
		/// come from prefab 16 at zero scale, and its first six children in order become pip1 to
		/// pip6, so that prefab needs at least six children.
		/// </summary>
		public Reticle( Mech ownr )
		{
			owner = ownr;

			main = MainUI.CreateImageRect( mainUI.transform );
			main.sprite = mainUI.sprite_HUD_reticleGreen;
			main.raycastTarget = false;
			MainUI.SetRectSize( main.rectTransform, main.sprite.rect.width, main.sprite.rect.height );
			main.type = Image.Type.Filled;
			main.fillMethod = Image.FillMethod.Radial360;
			main.fillAmount = 0f;

			pips = UnityEngine.Object.Instantiate(mainUI.prefabs[16]).GetComponent<Image>();
			pips.rectTransform.SetParent( main.rectTransform, false );
			pips.rectTransform.localPosition = Vector3.zero;
			pips.rectTransform.localScale = Vector3.zero;

			pip1 = pips.rectTransform.GetChild(0).GetComponent<Image>();
			pip2 = pips.rectTransform.GetChild(1).GetComponent<Image>();
			pip3 = pips.rectTransform.GetChild(2).GetComponent<Image>();
			pip4 = pips.rectTransform.GetChild(3).GetComponent<Image>();
			pip5 = pips.rectTransform.GetChild(4).GetComponent<Image>();
			pip6 = pips.rectTransform.GetChild(5).GetComponent<Image>();
		}

		public void Update()
		{

			if(owner != null)
			{
				Vector3 sp = main.transform.localPosition;
				// With torso twist locked the reticle stays where it was and the saved mouse
				// position is left untouched.
				if(! owner.torsoTwistLock)
				{
					savedMousePosition.x = Main.mousePosition.x;
					savedMousePosition.y = Main.mousePosition.y;
					sp = mainUI.transform.InverseTransformPoint(new Vector3(Main.mousePosition.x, Main.mousePosition.y, 0f));
				}

				main.transform.localPosition = sp;
				// Moving it last among its siblings draws the reticle above other HUD elements.
				main.transform.SetAsLastSibling();
				
				if(owner.power)
				{
					// Fill rises at 2 per second, so the ring completes in half a second.
					main.fillAmount = Mathf.MoveTowards( main.fillAmount, 1f, Time.deltaTime*2f);

					bool lm = false; bool lkon = false;
					// Any weapon with lockOn above zero makes the reticle yellow; it turns red as
					// soon as one weapon's lockOn reaches its blueprint's customFloat9.
					foreach(Weapon w in owner.weapons.Values)
					{
						if(w.lockOn > 0f)
						{
							lkon = true;
							if(w.crit.blueprint.customFloat9 <= w.lockOn)
							{
								lm = true;
								break;
							}
						}
					}

					if(lkon)
					{
						if(lm) mode = Mode.Red;
						else mode = Mode.Yellow;
					}
					else
					{
						mode = Mode.Green;
					}

					// Pips stay at zero scale until the ring is half filled, then grow as fill
					// goes from 0.5 to 1.
					pips.rectTransform.localScale = Vector3.Lerp( Vector3.zero, Vector3.one, Main.Remap(main.fillAmount, 0.5f, 1f, 0f, 1f) );

					// Every pip is cleared each frame, so a group with no functional weapon stays
					// invisible.
					Color cDefault = Color.clear;
					pip1.color = cDefault;
					pip2.color = cDefault;
					pip3.color = cDefault;
					pip4.color = cDefault;
					pip5.color = cDefault;
					pip6.color = cDefault;
					float d = Vector3.Distance( owner.aimPoint.position, owner.torso.transform.position );
					Dictionary<Critical.Group, List<Weapon>> dict = new Dictionary<Critical.Group, List<Weapon>>();
					// Groups 1 to 6 are gathered from functional weapons only, and a weapon in
					// several groups is listed under each.
					for(int i=1;i<7;i++)
					{
						foreach(Weapon w in owner.weapons.Values)
						{
							if(w.crit.functional)
							{
								Critical.Group gr = Critical.NumerizedGroup(i);

								if((w.crit.group & gr) != 0)
								{
									List<Weapon> ls = null;
									if(! dict.TryGetValue(gr, out ls))
									{
										ls = new List<Weapon>();
										dict.Add(gr, ls);
									}
									ls.Add(w);
								}
							}
						}
					}

					foreach(KeyValuePair<Critical.Group, List<Weapon>> k in dict)
					{
						Image pip = null;
						switch(k.Key)
						{
						case Critical.Group.Group1:
							pip = pip1;
							break;
						case Critical.Group.Group2:
							pip = pip2;
							break;
						case Critical.Group.Group3:
							pip = pip3;
							break;
						case Critical.Group.Group4:
							pip = pip4;
							break;
						case Critical.Group.Group5:
							pip = pip5;
							break;
						case Critical.Group.Group6:
							pip = pip6;
							break;
						default:
							break;
						}

						if(pip != null)
						{
							float r = 0f;
							float avgRange = 0f;
							float maxOptRange = 0f;
							int i=0;
							bool isCurrentGroup = false;
							bool containsCurrentWeapon = false;

							foreach(Weapon w in k.Value)
							{
								r += w.recharge;
								float opr = w.actualRange;
								avgRange += opr;
								if( opr > maxOptRange) maxOptRange = opr;
								i++;
								// Holds the result for the last weapon in the list only, while
								// containsCurrentWeapon latches once any weapon matches.
								isCurrentGroup = (w.crit.group & owner.weaponGroup) != 0;
								if(!containsCurrentWeapon) containsCurrentWeapon = w == owner.currentWeapon;
							}

							if(i > 0)
							{
								avgRange /= i;

								// When average recharge is exactly 1 and the target is within the
								// longest range, the pip blends from yellow to green as distance
								// drops below average range. With average range 300, d 150 gives
								// the midpoint, and d at or beyond 300 gives yellow. Beyond the
								// longest range the pip is black; any other recharge shows red.
								if(r/i == 1f)
								{
									if(d <= maxOptRange)
									{
										pip.color = Color.Lerp(Color.yellow, Color.green, 1f-d/avgRange);
									}
									else
									{
										pip.color = Color.black;
									}
								}
								else pip.color = Color.red;
							}

							pip.rectTransform.localRotation = Quaternion.identity;
							pip.rectTransform.localScale = Vector3.one;
							// The highlight is a 45 degree turn at 1.5x scale. In linked fire it
							// marks the group holding the current weapon, otherwise the selected
							// weapon group.
							if(owner.fireMode == UnitEntity.FireMode.Linked)
							{
								if(containsCurrentWeapon)
								{
									pip.rectTransform.localRotation = Quaternion.Euler(0f,0f,45f);
									pip.rectTransform.localScale = Vector3.one*1.5f;
								}
							}
							else
							{
								if(isCurrentGroup)
								{
									pip.rectTransform.localRotation = Quaternion.Euler(0f,0f,45f);
									pip.rectTransform.localScale = Vector3.one*1.5f;
								}
							}
						}
					}
				}
				else
				{
					// Unpowered, the ring drains at 2 per second, and the pips shrink from full at
					// fill 1 to zero at fill 0.5.
					main.fillAmount = Mathf.MoveTowards( main.fillAmount, 0f, Time.deltaTime*2f);

					pips.rectTransform.localScale = Vector3.Lerp( Vector3.zero, Vector3.one, Main.Remap(main.fillAmount, 1f, 0.5f, 1f, 0f) );
				}
			}
			else if(mainUI.reticle == this) Destroy();
		}

		/// <summary>
		/// The pips are children of main, so destroying main removes them too; mainUI.reticle is
		/// cleared unconditionally.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy(main.gameObject);
			mainUI.reticle = null;
		}

		/// <summary>
		/// Resets the saved position to the camera's pixel centre and the reticle to the UI origin;
		/// forceMouse also warps the real cursor there.
		/// </summary>
		internal void ToCenter(bool forceMouse = false)
		{
			savedMousePosition = new Vector2(Camera.main.pixelWidth/2f, Camera.main.pixelHeight/2f); 
			main.transform.localPosition = Vector3.zero;
			if(forceMouse) MouseWrapper.SetMouse(savedMousePosition);
		}
    }

    /// <summary>
    /// Shows one tab for each targeting, sensor, ECM, C3, MASC or AMS critical of the owner.
    /// </summary>
    public class EquipmentRackUI
    {

    	public Mech owner;

		public Image rack;

		private float rackWidth = 229f;

		public List<EquipmentInfTab> _equipments;

		private bool enable
		{
    		get
    		{
				return owner != null && owner.power;
    		}
		}

    	public List<EquipmentInfTab> equipments
    	{
    		get
    		{
    			if(_equipments == null)
    			{
    				_equipments = new List<EquipmentInfTab>();
    			}

    			return _equipments;
    		}
    	}

		private Vector3 onPosition;
		private Vector3 offPosition;

		private float verticalOffset = 0f;

		/// <summary>
		/// The vertical layout and size fitter grow the rack's height to fit its tabs; it starts at
		/// the hidden position.
		/// </summary>
		public EquipmentRackUI(Mech owner)
		{
			this.owner = owner;

			rack = MainUI.CreateImageRect( mainUI.HUD.transform );
			rack.color = HUDcolor1;
			rack.rectTransform.pivot = new Vector2(0f, 1f);
			MainUI.SetRectSize(rack.rectTransform, rackWidth, 110f);
			rack.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 2f;
			rack.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			foreach(Critical crit in owner.criticals)
			{
				switch(crit.blueprint.specificType)
				{
				case CriticalBlueprint.SpecificType.TargetingComputer:
				case CriticalBlueprint.SpecificType.BAP:
				case CriticalBlueprint.SpecificType.ECM:
				case CriticalBlueprint.SpecificType.C3Master:
				case CriticalBlueprint.SpecificType.C3Slave:
				case CriticalBlueprint.SpecificType.MASC:
				case CriticalBlueprint.SpecificType.AMS:
					EquipmentInfTab w = new EquipmentInfTab(crit, rack.rectTransform);
					string s = crit.blueprint.displayName;
					w.nameTab.greenText.text = s;
					w.nameTab.redText.text = s;
					equipments.Add(w);
					break;
				default:
					break;
				}
			}

			// Pivot is top-left, so the on position puts the rack rackWidth in from the right edge
			// and 30 below the top. The off position is rackWidth + 32 further right; at uiWidth
			// 1920 that is x 731 on and 992 off.
			onPosition = new Vector3(MainUI.uiWidth/2f - rackWidth, MainUI.uiHeight/2f - 30f, 0);
			offPosition = onPosition;
			offPosition.x += rackWidth + 32;
			rack.transform.localPosition = offPosition;
		}

		public void Update()
		{

			// Stacks below the weapons rack with a 16 unit gap when that rack exists, using its
			// current laid-out height.
			verticalOffset = 0;
			if(MainUI.mainUI.weaponsRack != null)
			{
				verticalOffset = MainUI.mainUI.weaponsRack.rack.rectTransform.rect.height + 16;
			}

			Vector3 vertOffset = new Vector3(0f,-verticalOffset,0f);

			if(enable)
			{
				// Moves by at most the screen diagonal per second toward the on or off slot, so it
				// slides rather than jumps.
				rack.transform.localPosition = Vector3.MoveTowards( rack.transform.localPosition, onPosition + vertOffset, Time.deltaTime * MainUI.meanDiagScreenSize);
			}
			else
			{
				rack.transform.localPosition = Vector3.MoveTowards( rack.transform.localPosition, offPosition + vertOffset, Time.deltaTime * MainUI.meanDiagScreenSize);
			}

	    	foreach(EquipmentInfTab et in equipments)
	    	{
	    		et.Update();
	    	}
		}

		/// <summary>
		/// Clears mainUI.equipmentRack only if it still points to this rack.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy(rack.gameObject);
			if(mainUI != null)
			{
				if(mainUI.equipmentRack == this) mainUI.equipmentRack = null;
			}
		}
    }

    public class EquipmentInfTab
    {

    	public Wepstring nameTab;
		public Critical crit;

    	public EquipmentInfTab( Critical w, Transform rackUi )
    	{
			crit = w;
			// A null critical leaves nameTab null.
			if(crit != null)
			{
				nameTab = new Wepstring( rackUi, ZFont.GetByName(mainUI.fonts, "wepstring_green"), ZFont.GetByName(mainUI.fonts, "wepstring_red"), Wepstring.Style.Equipment );
			}
    	}

		public void Update()
		{
			// Shows the current ammo's round count when there is one. MASC lights by its engaged
			// state, any other item by whether it still works.
			Critical ammo = crit.currentAmmo;
			if(ammo != null)
			{
				nameTab.ammo.text = ammo.ammoRounds.ToString();
			}

			if(crit.blueprint.specificType == CriticalBlueprint.SpecificType.MASC)
			{
				nameTab.Update( 1f, crit.mascEngaged );
			}
			else
			{
				nameTab.Update( 1f, crit.functional );
			}
    	}

		/// <summary>
		/// Places the arrow 63 world units left of the tab's centre. It then moves further left in
		/// its own space by half the tab width plus 5.5, after resetting rotation and scale.
		/// </summary>
		private void WeapArrowPlace( RawImage arrow )
		{
			arrow.transform.localRotation = Quaternion.identity;
	    	arrow.transform.localScale = Vector3.one;
			arrow.gameObject.SetActive(true);
			arrow.transform.position = nameTab.main.transform.position - new Vector3( 63f, 0f, 0f);
			arrow.transform.Translate( -nameTab.main.rectTransform.sizeDelta.x / 2f - 5.5f, 0f, 0f, Space.Self);
		}
    }

    /// <summary>
    /// One tab per owner weapon, sliding in and out like the equipment rack but with no vertical
    /// offset.
    /// </summary>
    public class WeaponRackUI
    {

    	public Mech owner;

    	public Image rack;

		private float rackWidth = 270f;

		public List<WeaponInfTab> _weapons;

		private bool enable
		{
    		get
    		{
				return owner != null && owner.power;
    		}
		}

    	public List<WeaponInfTab> weapons
    	{
    		get
    		{
    			if(_weapons == null)
    			{
    				_weapons = new List<WeaponInfTab>();
    			}

    			return _weapons;
    		}
    	}

		private Vector3 onPosition;
		private Vector3 offPosition;

		public WeaponRackUI(Mech owner)
		{
			this.owner = owner;

			rack = MainUI.CreateImageRect( mainUI.HUD.transform );
			rack.color = HUDcolor1;
			rack.rectTransform.pivot = new Vector2(0f, 1f);
			MainUI.SetRectSize(rack.rectTransform, rackWidth, 110f);
			rack.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 2f;
			rack.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			foreach(Weapon w in owner.weapons.Values)
			{
				WeaponInfTab wt = new WeaponInfTab(w, rack.rectTransform);
				string s = w.crit.blueprint.displayName;
				wt.nameTab.greenText.text = s;
				wt.nameTab.redText.text = s;
				weapons.Add(wt);
			}

			onPosition = new Vector3(MainUI.uiWidth/2f - rackWidth, MainUI.uiHeight/2f - 30f, 0);
			offPosition = onPosition;
			offPosition.x += rackWidth + 32;
			rack.transform.localPosition = offPosition;
		}

		public void Update()
		{

			if(enable)
			{
				rack.transform.localPosition = Vector3.MoveTowards( rack.transform.localPosition, onPosition, Time.deltaTime * MainUI.meanDiagScreenSize);
			}
			else
			{
				rack.transform.localPosition = Vector3.MoveTowards( rack.transform.localPosition, offPosition, Time.deltaTime * MainUI.meanDiagScreenSize);
			}

	    	foreach(WeaponInfTab wt in weapons)
	    	{
	    		wt.Update();
	    	}
		}

		/// <summary>
		/// Clears mainUI.weaponsRack only if it still points to this rack; the equipment rack reads
		/// it each frame to position itself.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy(rack.gameObject);
			if(mainUI != null)
			{
				if(mainUI.weaponsRack == this) mainUI.weaponsRack = null;
			}
		}
    }

    public partial class WeaponInfTab
    {

    	public Wepstring nameTab;
		public Weapon wep;

		public RawImage redArrow;

		public RawImage chainArrow;

		private float _aRangeSaved;
    }
}
