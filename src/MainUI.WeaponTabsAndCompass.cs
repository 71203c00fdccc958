/*
 * Builds and refreshes a mech's HUD pieces: weapon rack rows, a heading compass tape, and the
 * radar circle. A WeaponInfTab owns one Wepstring row and two arrow images. Its per-frame Update
 * reads the owning mech's fire mode, current weapon and active group mask to show the arrows,
 * group numbers and highlights, then passes a 0..1 progress to Wepstring.Update. Wepstring.Update
 * splits the row's label into green and red masked parts. CompassUI scrolls a repeated tape by
 * heading and slides its frame between powered and unpowered positions. RadarUI's setters turn a
 * display mode or range into target sizes and label text.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using System;
using static Mech;
using static Radar;

public partial class MainUI : MonoBehaviour
{
	public partial class WeaponInfTab
    {
    	/// <summary>
    	/// UI is built only for a non-null weapon. Both arrows are parented to rackUi, but
    	/// ignoreLayout stops the rack's layout group from giving them a slot, so WeapArrowPlace
    	/// can position them freely.
    	/// </summary>
    	public WeaponInfTab(Weapon w, Transform rackUi)
    	{
    		wep = w;
			if(wep != null == true)
			{
				ZFont fontGreen = ZFont.GetByName(mainUI.fonts, "wepstring_green");
				ZFont fontRed = ZFont.GetByName(mainUI.fonts, "wepstring_red");
				nameTab = new Wepstring(rackUi, fontGreen, fontRed, Wepstring.Style.Weapon);
				redArrow = CreateRawImageRect (rackUi);
				redArrow.texture = ZTexture.GetTexture (mainUI.rimageTextures, "hud_weapon_select");
				SetRectSize (redArrow.rectTransform, redArrow.texture.width, redArrow.texture.height);
				redArrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
				chainArrow = CreateRawImageRect (rackUi);
				chainArrow.texture = ZTexture.GetTexture (mainUI.rimageTextures, "hud_weapon_chain");
				SetRectSize (chainArrow.rectTransform, chainArrow.texture.width, chainArrow.texture.height);
				chainArrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
				// Group numbers are filled once here so they show before the first Group-mode
				// Update refreshes them.
				nameTab.NumerizeLabel(wep, Critical.Group.Group1);
				nameTab.NumerizeLabel(wep, Critical.Group.Group2);
				nameTab.NumerizeLabel(wep, Critical.Group.Group3);
				nameTab.NumerizeLabel(wep, Critical.Group.Group4);
				nameTab.NumerizeLabel(wep, Critical.Group.Group5);
				nameTab.NumerizeLabel(wep, Critical.Group.Group6);
			}
    	}
    	
    	/// <summary>
    	/// Resets rotation and scale, activates the arrow and puts it left of the name tab. pos is
    	/// main's position moved 63 local units left. pos2 moves half of main's width plus 13.5
    	/// further left. For a 100-wide tab that is -63 + (-50 - 13.5) = -126.5 local units from
    	/// main's pivot.
    	/// </summary>
    	void WeapArrowPlace(RawImage arrow)
    	{
    		arrow.transform.localRotation = Quaternion.identity;
    		arrow.transform.localScale = Vector3.one;
    		arrow.gameObject.SetActive(true);
    		
    		Vector3 pos = nameTab.main.transform.position - nameTab.main.transform.TransformVector(new Vector3(63, 0f, 0f));
    		Vector3 pos2 = new Vector3(-nameTab.main.rectTransform.sizeDelta.x / 2 - 5.5f - 8, 0, 0);
    		pos2 = nameTab.main.rectTransform.TransformVector(pos2);
    		arrow.transform.position = pos + pos2;
    	}
    	
    	public void Update()
    	{
			if (wep.mechOwner != null)
			{
				// Linked and Single share a branch: the current weapon gets the red arrow. Fire
				// modes not listed in the switch leave both arrows as they were.
				switch(wep.mechOwner.fireMode)
				{
				case UnitEntity.FireMode.Linked:
				case UnitEntity.FireMode.Single:
				if(wep.mechOwner.currentWeapon == wep)
				{
					redArrow.gameObject.SetActive(true);
					chainArrow.gameObject.SetActive(false);
					WeapArrowPlace (redArrow);
				}
				else
				{
					redArrow.gameObject.SetActive(false);
					// WeapArrowPlace shows the arrow it places, so only a linked weapon's chain arrow
					// is placed.
					if (wep.mechOwner.fireMode == UnitEntity.FireMode.Linked)
					{
						chainArrow.gameObject.SetActive(true);
						WeapArrowPlace (chainArrow);
					}
					else
						chainArrow.gameObject.SetActive(false);
				}
				break;
				// In Group mode the red arrow marks any weapon whose group bits overlap the
				// owner's active weaponGroup mask. Labels are renumbered every frame so regrouping
				// shows at once.
				case UnitEntity.FireMode.Group:
				chainArrow.gameObject.SetActive(false);
				if((wep.crit.group & wep.mechOwner.weaponGroup) != 0)
				{
					redArrow.gameObject.SetActive(true);
					WeapArrowPlace(redArrow);
				}
				else
					redArrow.gameObject.SetActive(false);
				nameTab.NumerizeLabel(wep, Critical.Group.Group1);
				nameTab.NumerizeLabel(wep, Critical.Group.Group2);
				nameTab.NumerizeLabel(wep, Critical.Group.Group3);
				nameTab.NumerizeLabel(wep, Critical.Group.Group4);
				nameTab.NumerizeLabel(wep, Critical.Group.Group5);
				nameTab.NumerizeLabel(wep, Critical.Group.Group6);
				nameTab.HighlightGroup(wep.mechOwner.weaponGroup);
				break;
				}
			}
			else
			{
				// A weapon with no owning mech shows neither arrow.
				chainArrow.gameObject.SetActive(false);
				redArrow.gameObject.SetActive(false);
			}
			
    		// Ammo texts change only when the ammo in use has a different blueprint from the
    		// weapon's own. Otherwise they keep their last values, which start as empty strings.
    		if (wep.ammoUsed != null && wep.ammoUsed.blueprint != wep.crit.blueprint)
    		{
    			nameTab.ammo.text = wep.crit.totalAmmo.ToString();
    			nameTab.ammoType.text = wep.ammoUsed.blueprint.displayName;
    		}
    		
    		// For a solo beam, progress is the first burst task's timer over laserFireTime, and
    		// the loop stops after that one task. With no tasks, the row is not updated this
    		// frame, and OSdepleted does not affect the colour.
    		if(wep.soloBeam != null)
    		{
    			foreach (Weapon.BurstFireTask t in wep.burstFireTasks)
    			{
    				nameTab.Update(t.timer / wep.laserFireTime, wep.crit.functional);
    				break;
    			}
    		}
    		else
    		nameTab.Update(wep.recharge, wep.crit.functional == true && wep.OSdepleted == false);
    		// RoundToInt is stored in a float so it compares directly with _aRangeSaved. For
    		// example, 249.6 becomes 250 and shows as "250m ".
    		float f = Mathf.RoundToInt(wep.actualRange);
    		
    		if(f != _aRangeSaved) //minimizing mesh rebuilds
    		{
    			_aRangeSaved = f;
    			nameTab.range.text = f.ToString() + "m ";
    		}
    	}
    }
	
	/// <summary>
	/// One HUD row. A Weapon-style row shows six group tiles, a two-colour name label, ammo count,
	/// ammo type and range, laid out left to right by superMain's HorizontalLayoutGroup.
	/// </summary>
	public class Wepstring
	{
		public Style style;
		
		public RectTransform superMain;
		public Image main;
		public Image greenMaskImg, redMaskImg;
		public Text greenText, redText, range, ammo, ammoType;
		public float progress;
		
		Color enabledColor, disabledColor;
		public Text group1, group2, group3, group4, group5, group6;
		public Image group1_frame, group2_frame, group3_frame, group4_frame, group5_frame, group6_frame;
		
		/// <summary>
		/// Returns null for any value that is not exactly one of the six single flags, such as a
		/// combined mask. NumerizeLabel and HighlightSpecific must therefore be given single flags.
		/// </summary>
		public Text LabelByGroup(Critical.Group g)
		{
			switch(g)
			{
			case Critical.Group.Group1:
				return group1;
			case Critical.Group.Group2:
				return group2;
			case Critical.Group.Group3:
				return group3;
			case Critical.Group.Group4:
				return group4;
			case Critical.Group.Group5:
				return group5;
			case Critical.Group.Group6:
				return group6;
			}
			return null;
		}
		public Image FrameByGroup(Critical.Group g)
		{
			switch(g)
			{
			case Critical.Group.Group1:
				return group1_frame;
			case Critical.Group.Group2:
				return group2_frame;
			case Critical.Group.Group3:
				return group3_frame;
			case Critical.Group.Group4:
				return group4_frame;
			case Critical.Group.Group5:
				return group5_frame;
			case Critical.Group.Group6:
				return group6_frame;
			}
			return null;
		}
		
		/// <summary>
		/// Children are added to superMain in layout order: group tiles plus a blank tile (Weapon
		/// style only), main, a flexible spacer, ammo, a 16-wide gap, a 48-wide ammoType and range.
		/// In Equipment style the group fields stay null, so NumerizeLabel and HighlightGroup need
		/// Weapon style.
		/// </summary>
		public Wepstring(Transform parent, ZFont fontGreen, ZFont fontRed, Style s = Style.Weapon)
		{
			style = s;
			
			superMain = CreateEmptyRect (parent);
			
			HorizontalLayoutGroup hlg = superMain.gameObject.AddComponent<HorizontalLayoutGroup>();
			hlg.childControlHeight = true;
			hlg.childControlWidth = true;
			hlg.childForceExpandWidth = false;
			
			if(style == Style.Weapon)
			{
				group1 = GroupNumberTile("·");
				group2 = GroupNumberTile("·");
				group3 = GroupNumberTile("·");
				group4 = GroupNumberTile("·");
				group5 = GroupNumberTile("·");
				group6 = GroupNumberTile("·");
				Text GroupSpacing = GroupNumberTile(" ");
				
				// GroupNumberTile nests each label in a tile Image, so the parent is the frame
				// that HighlightSpecific colours.
				group1_frame = group1.rectTransform.parent.GetComponent<Image>();
				group2_frame = group2.rectTransform.parent.GetComponent<Image>();
				group3_frame = group3.rectTransform.parent.GetComponent<Image>();
				group4_frame = group4.rectTransform.parent.GetComponent<Image>();
				group5_frame = group5.rectTransform.parent.GetComponent<Image>();
				group6_frame = group6.rectTransform.parent.GetComponent<Image>();
			}

			main = CreateImageRect(superMain);
			main.color = Color.clear;
			main.gameObject.name = "wepstringContainer";
			main.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
			
			GameObject spacing = CreateEmptyRect(superMain).gameObject;
			spacing.AddComponent<LayoutElement>().flexibleWidth = 1;
			
			// Two masks sit side by side inside main's layout, and each clips its own copy of the
			// same text. Update sets their widths so the left part shows green text and the right
			// part shows red.
			greenMaskImg = CreateImageRect(main.transform);
			redMaskImg = CreateImageRect(main.transform);
			redMaskImg.rectTransform.anchoredPosition = new Vector2(1f, 0.5f);
			
			HorizontalLayoutGroup outerContainerHLG = main.gameObject.AddComponent<HorizontalLayoutGroup>();
			outerContainerHLG.childControlHeight = true;
			outerContainerHLG.childForceExpandHeight = true;
			//need to give all children heights granted by this parent
			outerContainerHLG.childControlWidth = false;
			outerContainerHLG.childForceExpandWidth = false;
			
			VerticalLayoutGroup greenMaskImgVLG = greenMaskImg.gameObject.AddComponent<VerticalLayoutGroup>();
			greenMaskImgVLG.childControlHeight = true;
			greenMaskImgVLG.childForceExpandHeight = true;
			greenMaskImgVLG.childControlWidth = false;
			greenMaskImgVLG.childForceExpandWidth = false;

			VerticalLayoutGroup redMaskImgHLG = redMaskImg.gameObject.AddComponent<VerticalLayoutGroup>();
			redMaskImgHLG.childControlHeight = true;
			redMaskImgHLG.childForceExpandHeight = true;
			redMaskImgHLG.childControlWidth = false;
			redMaskImgHLG.childForceExpandWidth = false;
			// UpperRight alignment keeps the red text's right end at the red mask's right edge.
			// Update gives redText the full label width, so the clipped red part lines up with the
			// green part.
			redMaskImgHLG.childAlignment = TextAnchor.UpperRight;
			
			Mask greenMask = greenMaskImg.gameObject.AddComponent<Mask>();
			Mask redMask = redMaskImg.gameObject.AddComponent<Mask>();
			// The mask images stay invisible but still clip their text.
			greenMask.showMaskGraphic = false;
			redMask.showMaskGraphic = false;
			
			greenText = CreateTextRect(fontGreen, greenMaskImg.transform);
			redText = CreateTextRect(fontRed, redMaskImg.transform);
			
			ammo = CreateTextRect(fontGreen, superMain);
			ammo.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
			ammo.text = "";
			ammo.raycastTarget = false;
			LayoutElement le = CreateEmptyRect(superMain).gameObject.AddComponent<LayoutElement>();
			le.flexibleWidth = 0;
			le.preferredWidth = 16;
			ammoType = CreateTextRect (fontGreen, superMain);
			le = ammoType.gameObject.AddComponent<LayoutElement>();
			le.flexibleWidth = 0;
			le.preferredWidth = 16*3;
			ammoType.text = "";
			ammoType.raycastTarget = false;
			
			range = CreateTextRect(fontGreen, superMain);
			range.gameObject.AddComponent<LayoutElement>().flexibleWidth = 0;
			range.text = "";
			range.raycastTarget = false;
			
			greenText.text = "Text line";
			redText.text = greenText.text;
			
			// Colours come from the font assets. The disabled colour uses the yellow font, and
			// only greenText is recoloured.
			enabledColor = ZFont.GetByName (mainUI.fonts, "wepstring_green").color;
			disabledColor = ZFont.GetByName (mainUI.fonts, "wepstring_yellow").color;
		}
		
		/// <summary>
		/// Makes a transparent 10x10 tile with centred text and returns the text. The caller
		/// reaches the tile through the text's parent.
		/// </summary>
		Text GroupNumberTile(string g)
		{
			Image i = CreateImageRect(superMain);
			LayoutElement le = i.gameObject.AddComponent<LayoutElement>();
			le.preferredWidth = 10;
			le.preferredHeight = 10;
			le.flexibleWidth = 0;
			HorizontalLayoutGroup hlg = i.gameObject.AddComponent<HorizontalLayoutGroup>();
			hlg.childControlHeight = true;
			hlg.childControlWidth = true;
			i.color = Color.clear;
			i.raycastTarget = false;
			Text t = CreateTextRect(ZFont.GetByName (mainUI.fonts, "wepstring_green"), i.rectTransform);
			t.text = g;
			t.verticalOverflow = VerticalWrapMode.Overflow;
			t.raycastTarget = false;
			t.alignment = TextAnchor.MiddleCenter;
			return t;
		}
		
		/// <summary>
		/// Sizes main to greenText's preferred size, then splits its width by pr. For a 120-wide
		/// label with pr 0.25, the green mask is 30 wide and the red mask is 90. At pr 1 the red
		/// mask is zero wide and the whole label is green.
		/// </summary>
		public void Update(float pr, bool enabled)
		{
			progress = pr;
			main.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, greenText.preferredWidth);
			main.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, greenText.preferredHeight);
			greenMaskImg.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * progress);
			redMaskImg.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x*(1-progress));
			redText.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, greenText.preferredWidth);
			if(enabled)
				greenText.color = enabledColor;
			else
				greenText.color = disabledColor;
		}
		
		/// <summary>
		/// Shows the group's number from Critical.NumerizedGroup when the weapon's group bits
		/// include g, otherwise a dot.
		/// </summary>
		internal void NumerizeLabel(Weapon wep, Critical.Group g)
		{
			if((wep.crit.group & g) != 0)
				LabelByGroup(g).text = Critical.NumerizedGroup(g).ToString();
			else
				LabelByGroup(g).text = "·";
		}
		
		/// <summary>
		/// g may hold several bits, and each of the six tiles is tested on its own.
		/// </summary>
		internal void HighlightGroup(Critical.Group g)
		{
			HighlightSpecific(Critical.Group.Group1, g);
			HighlightSpecific(Critical.Group.Group2, g);
			HighlightSpecific(Critical.Group.Group3, g);
			HighlightSpecific(Critical.Group.Group4, g);
			HighlightSpecific(Critical.Group.Group5, g);
			HighlightSpecific(Critical.Group.Group6, g);
		}
		
		private void HighlightSpecific(Critical.Group g2, Critical.Group g)
		{
			if((g2 & g) != 0)
			{
				// Selected tiles get a dark green frame and a white label. Unselected tiles get a
				// clear frame and a green label.
				FrameByGroup(g2).color = new Color(0, 0.125f, 0, 1);
				LabelByGroup(g2).color = Color.white;
			}
			else
			{
				FrameByGroup(g2).color = Color.clear;
				LabelByGroup(g2).color = Color.green;
			}  
		}
		public enum Style
		{
			Weapon, //has 6 group indicators
			Equipment
		}
	}
	
	public class CompassUI
	{
		public Mech owner;
		public Image tapeFrame, mainTape;
		public Material mainMat;
		
		/// <summary>
		/// Two copies of the tape are placed one texture width to the left and right as children of
		/// mainTape. Shifting mainTape then scrolls a strip three tapes wide with no gap at either
		/// end.
		/// </summary>
		public CompassUI(Mech owner)
		{
			this.owner = owner;
			
			tapeFrame = CreateImageRect(mainUI.HUD.transform);
			mainTape = CreateImageRect(mainUI.HUD.transform);
			mainMat = Instantiate(mainUI.defaultMaterial);
			mainTape.material = mainMat;
			mainTape.sprite = mainUI.hud_compass;
			tapeFrame.sprite = mainUI.hud_compassMask;
			mainTape.gameObject.name = "Compass";
			
			SetRectSizeToSprite (mainTape);
			SetRectSizeToSprite (tapeFrame);
			
			GameObject l = Instantiate(mainTape.gameObject);
			l.transform.SetParent(mainTape.transform);
			l.transform.Translate(-mainTape.sprite.texture.width, 0f, 0f);
			
			GameObject r = Instantiate(mainTape.gameObject);
			r.transform.SetParent(mainTape.transform);
			r.transform.Translate(+mainTape.sprite.texture.width, 0f, 0f);
			
			// The frame sits 3 units above the tape. The tape becomes a child of the masked frame,
			// so it shows only within the frame sprite's area.
			tapeFrame.transform.localPosition = new Vector3(0, uiHeight/2 - 64+3, 0);
			mainTape.transform.localPosition = new Vector3(0, uiHeight/2 - 64, 0); 
			mainTape.transform.SetParent(tapeFrame.transform);
			tapeFrame.gameObject.AddComponent<Mask>();
			
			// The powered position is recorded first, then the frame moves 256 world units up to
			// get the shut-down position. The compass starts shut down and slides in once powered.
			powerUpPosition = tapeFrame.transform.localPosition;
			tapeFrame.transform.Translate(0, 256, 0, Space.World);
			shutDownPosition = tapeFrame.transform.localPosition;
			curPosition = shutDownPosition;
		}
		
		Vector3 powerUpPosition, shutDownPosition, curPosition;
		
		public void Update()
		{
			float w = 648;
			// Heading is the negated signed angle from world forward to the mech's forward plus
			// torso twist. Converting through atan2(sin, cos) wraps it to -180..180, so 370
			// becomes 10.
			float mslp = -(Main.SignedVectorAngle (owner.transform.forward, Vector3.forward, Vector3.up) + owner.torsoTwist.x);
			mslp = mslp * Mathf.Deg2Rad;
			mslp = Mathf.Atan2(Mathf.Sin(mslp), Mathf.Cos(mslp)) * Mathf.Rad2Deg;
			
			// Maps the 0..180 degree range onto 0..648 tape units of horizontal offset.
			mslp = Main.Remap(mslp, 0f, 180, 0, w);
			mainTape.transform.localPosition = new Vector2(mslp, mainTape.transform.localPosition.y);
			// The frame rises at 512 units per second when powered and not destroyed. Otherwise it
			// falls back at 256 units per second.
			if(owner.power == true && owner.state != State.Destroyed)
			curPosition = Vector3.MoveTowards(curPosition, powerUpPosition, Time.deltaTime*512);
			else
			curPosition = Vector3.MoveTowards(curPosition, shutDownPosition, Time.deltaTime*256);
			tapeFrame.transform.localPosition = curPosition;
		}
		
		/// <summary>
		/// Destroying the frame also removes the tape and its copies, since they are its children.
		/// mainUI.compassUI is cleared only if it still points here. The material made by
		/// Instantiate is destroyed separately.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy(tapeFrame.gameObject);
			if(mainUI != null && mainUI.compassUI == this)
			mainUI.compassUI = null;
			UnityEngine.Object.Destroy(mainMat);
		}
	}
	
	public partial class RadarUI
	{
		public Mech owner;
		public Image mainCircle, maskedArea;
		public float targetDiameter, diameter;
		int lineThickness, twist;
		float _range;
		
		/// <summary>
		/// Radar needs an owner with sensors and power both on.
		/// </summary>
		bool enable{get{return owner != null && owner.sensors == true && owner.power == true;}}
		
		
		/// <summary>
		/// The label is rewritten only on a change and once it exists. Since _range starts at 0,
		/// the constructor's 1000 gives "1km range" followed by the radar feed line. A value of
		/// 2500 gives "2.5km".
		/// </summary>
		internal float range
		{
			set
			{
				if(value != _range)
				{
					if(rangeLabel != null)
						rangeLabel.text = (value/1000f).ToString() + "km range\n" + Radar.radarFeed;
				}
				_range = value;
			}
			get{return _range;}
		}
		
		Text rangeLabel;
    	
    	Vector3 screenPosTarget, screenPos;
    	float smallDefaultDiameter = 192;
    	DisplayMode _displayMode;
    	
    	/// <summary>
    	/// Sets only the target diameter and position. Compact gives a 192 diameter centred 96 + 32
    	/// = 128 units from each edge. Large centres the radar on the screen with diameter uiHeight
    	/// - 192. _displayMode is stored even when unchanged.
    	/// </summary>
    	public DisplayMode displayMode
    	{
    		set
    		{
    			if(value != _displayMode)
					switch (value)
					{
					case DisplayMode.Compact:
						targetDiameter = smallDefaultDiameter;
						screenPosTarget.x = targetDiameter/2 + 32;
						screenPosTarget.y = targetDiameter/2 + 32;
						break;
					case DisplayMode.Large:
						targetDiameter = uiHeight - smallDefaultDiameter;
						screenPosTarget = new Vector3(uiWidth/2, uiHeight/2, 0);
						break;
					}
				_displayMode = value;
    		}
    		get{return _displayMode;}
    	}
    	
    	/// <summary>
    	/// The circle starts at size 0 with line thickness 0, and its diameter target is 192.
    	/// radarMat is mainUI's shared material, so SetFloat affects every image that uses it.
    	/// </summary>
    	public RadarUI(Mech owner)
    	{
    		this.owner = owner;
    		mainCircle = CreateImageRect(mainUI.HUD.transform);
    		mainCircle.raycastTarget = false;
    		mainCircle.material = mainUI.radarMat;
    		
    		mainCircle.color = new Color(0, 1, 0, 1);
			mainCircle.gameObject.name = "Radar";
    		
    		maskedArea = CreateImageRect(mainCircle.rectTransform);
    		maskedArea.material = mainUI.radarMaskMat;
    		maskedArea.color = new Color(0, 1, 0, 1);
    		maskedArea.gameObject.name = "RadarMaskedContainer";
    		maskedArea.gameObject.AddComponent<Mask>().showMaskGraphic = false;
    		
    		// Property IDs are looked up once so later material writes skip string lookups.
    		lineThickness = Shader.PropertyToID("_Thickness");
    		twist = Shader.PropertyToID("_Twist");
    		
    		targetDiameter = smallDefaultDiameter;
			mainUI.radarMat.SetFloat(lineThickness, 0);
    		SetRectSize(mainCircle.rectTransform, 0, 0);
    		
    		screenPosTarget.x = targetDiameter/2 + 32;
			screenPosTarget.y = targetDiameter/2 + 32;
			screenPos = screenPosTarget;
			rangeLabel = CreateTextRect(ZFont.GetByName (mainUI.fonts, "wepstring_green"), mainCircle.rectTransform);
			rangeLabel.verticalOverflow = VerticalWrapMode.Overflow;
			rangeLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
			range = 1000;
    	}
	}
}
