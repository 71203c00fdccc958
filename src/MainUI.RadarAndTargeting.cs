/*
 * Draws a mech's cockpit HUD pieces: a radar circle with unit icons, a targeting triangle, an
 * off-screen arrow and a heat bar. It also builds the font table and holds the mech lab's fields.
 * All of these reach shared state through the MainUI.mainUI singleton and Main.reader.
 * RadarUI.Update eases the radar diameter and then calls UpdatePosition, which places every
 * RadarIcon inside the masked area. TargetingTriangle reads its owner mech's target body each
 * frame and converts it to HUD coordinates. HeatBar and TargetingTriangle own their GameObjects
 * and clear their singleton reference when they are torn down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mech3AxInterop;
using SimpleJSON;
using UnityEngine;
using UnityEngine.InputSystem;
using Mech3DotNet;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Constants = Mech3AxInterop.Wrapper.Constants;

public partial class MainUI: MonoBehaviour {
	
	public partial class RadarUI {
		/// <summary>
		/// Toggled between its two values by the "Radar zoom" action in Update.
		/// </summary>
		public enum DisplayMode {
			Compact,
			Large
		}

		/// <summary>
		/// The radar centre slides toward screenPosTarget at 2×meanDiagScreenSize units per second.
		/// Each other unit's position is taken into the owner's mNode space and scaled so that a
		/// unit at `range` lands on the rim. Example: diameter 200, range 1000, unit 500 ahead →
		/// relLoc.z 500×0.1 = 50, so the icon sits halfway to the 100-unit rim.
		/// </summary>
		void UpdatePosition() {
			screenPos = Vector3.MoveTowards(screenPos, screenPosTarget, Time.deltaTime*2f*MainUI.meanDiagScreenSize);
			
			// Moves the origin from the UI centre to the top-left and negates y, because screenPos
			// grows downward. Example: 1920×1080 with screenPos (100,50) gives
			// (-960,540)+(100,-50) = (-860,490).
			Vector3 off = new Vector3(-MainUI.uiWidth/2, MainUI.uiHeight/2, 0);
			Vector3 pos = new Vector3(screenPos.x, -screenPos.y, 0);
			mainCircle.rectTransform.localPosition = off +pos;
			// Puts the range label on the lower-right diagonal, at 80% of the radius.
			rangeLabel.transform.localPosition = new Vector3(diameter/2*0.8f, -diameter/2*0.8f, 0);

			CustomAreaData.RadarFeed radarFeed = Radar.radarFeed;
			if (owner != null) {
				foreach (UnitEntity en in Main.reader.units) {
					if (en != owner.unit && en.radarIcon != null && en.radarIcon.main != null) {
						// True means the icon stays visible. Every branch that scales the icon to
						// zero clears it, so only visible icons get a sprite below.
						bool hideOthers = true;
						// The owner node's local x/z plane becomes the radar's x/y, so the radar
						// turns with mNode.
						Vector3 relLoc = owner.mNode.transform.InverseTransformPoint(en.transform.position);
						relLoc *= (diameter/2)/range;
						relLoc = new Vector3(relLoc.x, relLoc.z, 0);
						en.radarIcon.main.transform.localPosition = relLoc;
						bool isTargeted = owner.targetUnit == en;
						bool inRange = false;
						// Dead units are never in range, so their icons are hidden.
						if (en.alive) {
							inRange = owner.unit.CanDetectOnRadar(en, radarFeed);
						}
						if (inRange) {
							if (en.owner is Mech) {
								Mech mech = en.mechOwner;
								// A powered mech always shows, and an unpowered one shows only
								// while the owner's active probe is on. The current target is
								// drawn 1.5× larger.
								if (mech.power || (!mech.power && owner.activeProbe)) {
									if (!isTargeted) {
										en.radarIcon.main.transform.localScale = Vector3.one;
									}else{
										en.radarIcon.main.transform.localScale = Vector3.one*1.5f;
									}
								}else{
									hideOthers = false;
									en.radarIcon.main.transform.localScale = Vector3.zero;
								}
								// Only mech icons are rotated: 45° marks the current target, and
								// the others are reset to upright, even while scaled to zero.
								if (isTargeted) {
									en.radarIcon.main.transform.localRotation = Quaternion.Euler(0,0,45);
								}else{
									en.radarIcon.main.transform.localRotation = Quaternion.identity;
								}
							}else if (en.power || (!en.power && owner.activeProbe)) {
								if (!isTargeted) {
									en.radarIcon.main.transform.localScale = Vector3.one;
								}else{
									en.radarIcon.main.transform.localScale = Vector3.one*1.5f;
								}
							}else{
								hideOthers = false;
								en.radarIcon.main.transform.localScale = Vector3.zero;
							}
						}else{
							en.radarIcon.main.transform.localScale = Vector3.zero;
							hideOthers = false;
						}
						if (hideOthers) {
							// The limit is the full diameter, which is twice the rim radius. Icons
							// somewhat beyond the rim still get their sprite refreshed.
							if ((relLoc.magnitude < diameter)) {
									// The allied test runs first, so a unit that passes both tests
									// is treated as an ally. -1 means neither.
									int allyLoc = -1;
									if (owner.iff.IsAllied(en.iff)) {
										allyLoc = 0;
									} else if (owner.iff.IsEnemy(en.iff)) {
										allyLoc = 1;
									}
									// Each case picks the small sprite by owner type. An owner
									// that is none of the three keeps its current sprite. The
									// sprite setter resizes the image only when the sprite
									// actually changes.
									switch (allyLoc) {
									case 0:
										if (en.owner is Mech) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_mech_ally_sm;
										}
										if (en.owner is Vehicle) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_veh_ally_sm;
										}
										if (en.owner is Turret) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_target_ally_sm;
										}
										break;
									case 1:
										if (en.owner is Mech) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_mech_enemy_sm;
										}
										if (en.owner is Vehicle) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_veh_enemy_sm;
										}
										if (en.owner is Turret) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_target_enemy_sm;
										}
										break;
									default:
										if (en.owner is Mech) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_mech_other_sm;
										}
										if (en.owner is Vehicle) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_veh_other_sm;
										}
										if (en.owner is Turret) {
											en.radarIcon.sprite = MainUI.mainUI.sprite_hud_target_other_sm;
										}
										break;
									}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Work runs in a fixed order: toggle the mode, ease the diameter toward targetDiameter (or
		/// toward 0 when disabled) at 0.75×meanDiagScreenSize per second, resize the rects, then
		/// place the icons so they use this frame's diameter.
		/// </summary>
		public void Update() {
			if (Main.reader.inputs.actions["Radar zoom"].WasPressedThisFrame() && !MainUI.interfaceBusy) {
				switch (displayMode){
				case DisplayMode.Large:
					displayMode = DisplayMode.Compact;
					break;
				case DisplayMode.Compact:
					displayMode = DisplayMode.Large;
					break;
				}
			}
			if (enable) {
				diameter = Mathf.MoveTowards(diameter, targetDiameter, Time.deltaTime*0.75f*MainUI.meanDiagScreenSize);
				if (!rangeLabel.gameObject.activeInHierarchy) {
					rangeLabel.gameObject.SetActive(true);
				}
			}else{
				diameter = Mathf.MoveTowards(diameter, 0, Time.deltaTime*0.75f*MainUI.meanDiagScreenSize);
				if (rangeLabel.gameObject.activeInHierarchy) {
					rangeLabel.gameObject.SetActive(false);
				}
			}
			// The shader takes line thickness as a fraction of the radius for a ring about 3 units
			// wide. Example: diameter 200 → outer 100, inner 97, thickness 1−0.97 = 0.03.
			float outer = Mathf.Ceil(diameter/2);
			float inner = Mathf.Ceil((diameter-6)/2);
			MainUI.mainUI.radarMat.SetFloat(lineThickness, 1f-(inner/outer));
			// Passes the owner's torso yaw in degrees to the radar material.
			MainUI.mainUI.radarMat.SetFloat(twist, owner.torsoTwistRotation.eulerAngles.y);
			
			MainUI.SetRectSize(mainCircle.rectTransform, diameter, diameter);
			MainUI.SetRectSize(maskedArea.rectTransform, diameter, diameter);

			UpdatePosition();
		}
		
		/// <summary>
		/// Removes the radar icons of mechs only, then the circle, then clears the singleton
		/// reference if it still points here.
		/// </summary>
		public void Destroy() {
			foreach (Mech mech in Main.reader.mechs) {
				mech.unit.DestroyRadarIcon();
			}
			GameObject.Destroy(mainCircle.gameObject);
			if (MainUI.mainUI != null && MainUI.mainUI.radarUI == this) {
				MainUI.mainUI.radarUI = null;
			}
		}
	}
	
	/// <summary>
	/// Wraps one unit's radar marker, a RectTransform under the radar's masked area. The typed
	/// owner accessors return null when owner holds a different type.
	/// </summary>
	public class RadarIcon {
		public RectTransform main;
		
		internal Image mainIcon;
		internal Image selected;
		
		public object owner;

		Sprite _sprite;
		/// <summary>
		/// _sprite starts null while mainIcon already shows the default sprite, so the first
		/// assignment always applies. After that, equal assignments skip the resize.
		/// </summary>
		internal Sprite sprite {
			get {
				return _sprite;
			}
			set {
				if (value != _sprite) {
					mainIcon.sprite = value;
					MainUI.SetRectSizeToSprite(mainIcon);
					_sprite = value;
				}
			}
		}
		public Mech ownerMech {get{
				if (owner is Mech) {
					return owner as Mech;
				}
				return null;
			}
		}
		public Turret ownerTurret {get{
				if (owner is Turret) {
					return owner as Turret;
				}
				return null;
			}
		}
		public Vehicle ownerVehicle {get{
				if (owner is Vehicle) {
					return owner as Vehicle;
				}
				return null;
			}
		}
		public OpPointNode ownerOpPoint {get{
				if (owner is OpPointNode) {
					return owner as OpPointNode;
				}
				return null;
			}
		}
	
		/// <summary>
		/// Needs MainUI.mainUI.radarUI to exist already. The icon starts at the radar centre with
		/// the default sprite until UpdatePosition moves it.
		/// </summary>
		public RadarIcon(object ownr) {
			owner = ownr;
			main = new GameObject("Rect", typeof(RectTransform)).GetComponent<RectTransform>(); 
			main.SetParent(MainUI.mainUI.radarUI.maskedArea.rectTransform);
			main.localPosition = Vector3.zero;
			main.localRotation = Quaternion.identity;
			main.localScale = Vector3.one;

			mainIcon = MainUI.CreateImageRect(main);
			mainIcon.sprite = MainUI.mainUI.sprite_hud_mech_other_sm;
			MainUI.SetRectSizeToSprite(mainIcon);
		}
	}
	
	/// <summary>
	/// Draws the targeting reticle over the owner mech's target, scaled to the target's on-screen
	/// size. It shows an edge arrow when the target is off-screen.
	/// </summary>
	public class TargetingTriangle {
		public GameObject noCan;
		
		public object owner;
		public UnitEntity claimingUnit;
		Transform _targetTransform;
		/// <summary>
		/// The target's centre in its main body's local space, so currentTargetPos follows the body
		/// as it moves and turns.
		/// </summary>
		Vector3 offset;
		
		public Image triangle;
		public Image outOfViewArrow;
		
		int lineThickness;

		/// <summary>
		/// sizeMult starts at 10 and eases to sizeMultTarget: 1 while tracking, 0 when the HUD is
		/// disabled.
		/// </summary>
		float sizeMultTarget = 1, sizeMult = 10;
		float projectedSize;
		
		public Mech hudOwner {get{
				if (owner != null) {
					if (owner is Mech) {
						return owner as Mech;
					}
					return null;
				}
				return null;
			}
		}
		public UnitEntity targetedUnit {get{
				if (hudOwner != null) {
					return hudOwner.targetUnit;
				}
				return null;
			}
		}
		/// <summary>
		/// The getter has side effects: when the target body changes, it recomputes offset and
		/// resets sizeMult to 10. With no body, offset becomes zero.
		/// </summary>
		public Transform targetTransform {get{
				Transform newMb = null;
				
				if (hudOwner != null) {
					newMb = hudOwner.targetMainBody;
				}
				
				if (newMb != _targetTransform) {
					Vector3 nOffset = Vector3.zero;
					_targetTransform = newMb;
					if (newMb != null) {
						sizeMult = 10; // Adds the effect of the ret zooming in
						nOffset = newMb.InverseTransformPoint(hudOwner.targetMainBodyCenter);
					}
					offset = nOffset;
				}
				return _targetTransform;
			}
		}
		/// <summary>
		/// Returns MainUI.mainUI.retZoom, or null when either that or the singleton is missing.
		/// </summary>
		ReticleZoom retZoom {get{if (MainUI.mainUI != null && MainUI.mainUI.retZoom != null) {return MainUI.mainUI.retZoom;}else {return null;}}}
		
		public TargetingTriangle(object ownr) {
			owner = ownr;
			triangle = MainUI.CreateImageRect(MainUI.mainUI.HUD.transform);
			triangle.material = MainUI.mainUI.targetingTriangleMat;
			triangle.raycastTarget = false;
			lineThickness = Shader.PropertyToID("_Thickness");
			
			outOfViewArrow = MainUI.CreateImageRect(MainUI.mainUI.HUD.transform);
			outOfViewArrow.raycastTarget = false;
			outOfViewArrow.sprite = MainUI.mainUI.sprite_HUD_enArrowUp;
			MainUI.SetRectSizeToSprite(outOfViewArrow);
			outOfViewArrow.gameObject.SetActive(false);
			
			// Parented to the triangle so it follows it. Update shows it only while the target is
			// claimed.
			noCan = GameObject.Instantiate(MainUI.mainUI.prefabs[25]);
			noCan.transform.SetParent(triangle.rectTransform, false);
		}
		
		/// <summary>
		/// True only for a Mech owner that has sensors and power.
		/// </summary>
		bool enable {
			get {
				var owner = this.hudOwner;
				if (owner != null) {
					return (owner.sensors) && hudOwner.power;
				}else {
					return false;
				}
			}
		}

		/// <summary>
		/// Callers must first see a non-null targetTransform, as Update does.
		/// </summary>
		public Vector3 currentTargetPos {
			get {
				return targetTransform.TransformPoint(offset);
			}
		}
		
		/// <summary>
		/// Strict bounds test on the triangle's local position. Example: uiWidth 1920 → width 960,
		/// so the parking spot x = -1920 used for targets behind the camera reads as off-screen.
		/// </summary>
		public bool onScreen {
			get {
				if	(targetTransform != null && enable) {
					int width = (int)Math.Floor(MainUI.uiWidth/2);
					int height = (int)Math.Floor(MainUI.uiHeight/2);
					Vector3 pos = triangle.rectTransform.localPosition;
					return pos.x > -width && pos.x < width && pos.y > -height && pos.y < height;
				}else{
					return false;
				}
			}
		}
		
		public void Update() {			
			projectedSize = 256;
			if (enable) {

				if (targetTransform != null) {
					var LocalToWorld = Camera.main.gameObject.transform;
					var bodyPosLocalToCamera = LocalToWorld.InverseTransformPoint(currentTargetPos);

					var pos = Camera.main.WorldToScreenPoint(currentTargetPos);
					var posP = Camera.main.WorldToScreenPoint(currentTargetPos + Camera.main.gameObject.transform.up * 15f); 
					// The reticle size is the screen distance covered by 15 world units along the
					// camera's up axis, with a floor of 16. projectedSize is reset to 256 at the
					// top of each frame.
					projectedSize = Math.Max(Vector3.Distance(pos, posP), 256/16);
					pos = triangle.rectTransform.parent.InverseTransformPoint(pos);
					pos.z = 0;
					
					int width = (int)Math.Floor(MainUI.uiWidth/2);
					int height = (int)Math.Floor(MainUI.uiHeight/2);
					// A positive camera-space z means the target is in front of the camera.
					if (bodyPosLocalToCamera.z > 0) {
						sizeMultTarget = 1;
						triangle.rectTransform.localPosition = pos;
						
						// When the zoom lens is open and the triangle falls inside the lens rect,
						// the target is reprojected through the zoom camera. Those screen
						// coordinates are read as lens-local, then shifted by half the lens size
						// so they are centred. A result outside the lens sets projectedSize to 0,
						// which hides the triangle.
						if (retZoom != null && retZoom.mode == ReticleZoom.Mode.Open) {
							var posRelToLens = retZoom.lens.rectTransform.InverseTransformPoint(triangle.rectTransform.position);
							if (posRelToLens.x > -retZoom.lens.rectTransform.rect.width/2) {
								if (posRelToLens.x < retZoom.lens.rectTransform.rect.width/2) {
									if (posRelToLens.y > -retZoom.lens.rectTransform.rect.height/2) {
										if (posRelToLens.y < retZoom.lens.rectTransform.rect.height/2) {
											pos = retZoom.zoomCamera.WorldToScreenPoint(currentTargetPos);
											
											pos = retZoom.lens.rectTransform.TransformPoint(pos);
											pos -= retZoom.lens.rectTransform.TransformVector(retZoom.lens.rectTransform.rect.size/2);
											triangle.rectTransform.position = pos;
											
											posRelToLens = retZoom.lens.rectTransform.InverseTransformPoint(triangle.rectTransform.position);
											if ((posRelToLens.x < -retZoom.lens.rectTransform.rect.width/2) || (posRelToLens.x > retZoom.lens.rectTransform.rect.width/2) || 
											(posRelToLens.y < -retZoom.lens.rectTransform.rect.height/2) || (posRelToLens.y > retZoom.lens.rectTransform.rect.height/2)) {
												projectedSize = 0;
											}
										}
									}
								}
							}
						}
					}else{
						// A target behind the camera parks the triangle one full UI width to the
						// left, which makes onScreen false.
						triangle.rectTransform.localPosition = new Vector3(-MainUI.uiWidth, 0, 0);
					}
					
					if (!onScreen) {
						outOfViewArrow.gameObject.SetActive(true);
					    Vector3 screenPos = currentTargetPos;
					    Vector3 screenPoint = Camera.main.WorldToScreenPoint(screenPos);

					    if (!Mathf.Approximately(screenPoint.z, 0)) {
					        float width1 = Screen.width;
					        float height1 = Screen.height;

					        Vector3 screenHalf = new Vector3(width1, height1) / 2f;

					        Vector3 circleDirection = screenPoint;
					        circleDirection.z = 0f;
					        Vector3 directionToCircle = circleDirection - screenHalf;

					        // Behind the camera the projection is mirrored, so the direction from
					        // the screen centre is flipped.
					        if (screenPoint.z < 0f) {
					            directionToCircle *= -1f;
					        }

					        bool isOnScreen = screenPoint.z >= 0 && screenPoint.x <= width1 &&
					                          screenPoint.x >= 0 && screenPoint.y <= height1 &&
					                          screenPoint.y >= 0;

					        if (!isOnScreen) {
					            // The direction from the centre is scaled to reach a vertical edge
					            // (scaledX) and a horizontal edge (scaledY), and the shorter one
					            // is the edge hit first. Example: 1920×1080 with direction
					            // (0.8,0.6) → scaledX (960,720), scaledY (720,540), so the point
					            // is (1680,1080) on the top edge.
					            Vector3 normalized = directionToCircle.normalized;

					            // Replaces a zero component with 0.01 so the divisions below never
					            // divide by zero.
					            if (normalized.x == 0) normalized.x = 0.01f;
					            if (normalized.y == 0) normalized.y = 0.01f;

					            // Calculate scaled vectors
					            Vector3 scaledX = normalized * (screenHalf.x / Mathf.Abs(normalized.x));
					            Vector3 scaledY = normalized * (screenHalf.y / Mathf.Abs(normalized.y));

					            // Pick smaller
					            if (scaledX.sqrMagnitude < scaledY.sqrMagnitude) {
					                screenPoint = screenHalf + scaledX;
					            } else {
					                screenPoint = screenHalf + scaledY;
					            }
					            screenPoint.z = 0;
					        }

					        // Clamp to screen bounds with a small border
					        float borderSize = 70f;
					        screenPoint.z = 0;
					        // Keeps the arrow 70 pixels in from every edge. The example's y of
					        // 1080 becomes 1010.
					        screenPoint.x = Mathf.Clamp(screenPoint.x, borderSize, width1 - borderSize);
					        screenPoint.y = Mathf.Clamp(screenPoint.y, borderSize, height1 - borderSize);

					        // Set position
					        outOfViewArrow.rectTransform.position = screenPoint;
						   
						    if (hudOwner != null && targetedUnit != null) {
							    Sprite right, left;
							    if (hudOwner.iff.IsEnemy(targetedUnit.iff)) {
							    	right = MainUI.mainUI.sprite_HUD_enArrowRight;
							    	left = MainUI.mainUI.sprite_HUD_enArrowLeft;
							    }else {
							    	right = MainUI.mainUI.sprite_HUD_allyArrowRight;
							    	left = MainUI.mainUI.sprite_HUD_allyArrowLeft;
							    }
							    
							    Sprite newSprite = null;
							    // The arrow points right on the right half of the screen and left
							    // otherwise, using the enemy or ally set. The rect is resized only
							    // when the sprite changes.
							    if (screenPoint.x >= screenHalf.x) {
							    	newSprite = right;
							    }else{
							    	newSprite = left;
							    }
							    if (outOfViewArrow.sprite != newSprite) {
							    	outOfViewArrow.sprite = newSprite;
							    	MainUI.SetRectSizeToSprite(outOfViewArrow);
							    }
						    }
						}
					}else {
						outOfViewArrow.gameObject.SetActive(false);
					}
					
					// Red for an enemy target or when the target is unknown, blue for any other
					// target.
					if (hudOwner != null && targetedUnit != null) {
						if (hudOwner.iff.IsEnemy(targetedUnit.iff)) {
							triangle.color = Color.red;
						}else{
							triangle.color = Color.blue;
						}
					}else{
						triangle.color = Color.red;
					}
					
					// Moves the triangle to the end of its siblings so it draws above the other
					// HUD children.
					triangle.rectTransform.SetAsLastSibling();
				}else{
					outOfViewArrow.gameObject.SetActive(false);
					triangle.rectTransform.localPosition = new Vector3(-MainUI.uiWidth, 0, 0);
				}
				
				// hudOwner is non-null here because enable was true.
				noCan.gameObject.SetActive(hudOwner.targetClaimed);
			}else{
				noCan.gameObject.SetActive(false);
				sizeMultTarget = 0;
			}
			
			// At 50 per second, the zoom-in from 10 to 1 takes 0.18 s.
			sizeMult = Mathf.MoveTowards(sizeMult, sizeMultTarget, Time.deltaTime*50f);
			
			MainUI.SetRectSize(triangle.rectTransform, projectedSize*sizeMult, projectedSize*sizeMult);
			// Icon scale is projectedSize/256, clamped to 0.125–0.25. Example: 16 → 0.0625 →
			// 0.125, and 256 → 1 → 0.25.
			noCan.transform.localScale = Vector3.one*(Mathf.Clamp(projectedSize/256, 1f/8f, 0.25f));

			// A ring about 4 units wide. Example: 256×1 → outer 128, inner 124, thickness 0.03125.
			float outer = Mathf.Ceil((projectedSize*sizeMult)/2);
			float inner = Mathf.Ceil(((projectedSize*sizeMult)-8)/2);
			MainUI.mainUI.targetingTriangleMat.SetFloat(lineThickness, 1f-(inner/outer));
		}
		
		/// <summary>
		/// The noCan object goes with the triangle because it is the triangle's child.
		/// </summary>
		public void Destroy() {
			GameObject.Destroy(triangle.gameObject);
			GameObject.Destroy(outOfViewArrow.gameObject);
			if (MainUI.mainUI != null && MainUI.mainUI.targeting == this) {
				MainUI.mainUI.targeting = null;
			}
		}
	}
	
	/// <summary>
	/// Shows the owner mech's heat as a vertical fill with a frame. `show` fades the whole bar in
	/// and out as power and stage change.
	/// </summary>
	public class HeatBar {
		public object owner;
		public Mech mechOwner {get{
				if (owner != null) {
					if (owner is Mech) {
						return owner as Mech;
					}
					return null;
				}
				return null;
			}
		}
		
		public RawImage mainBar;
		public RawImage frameBar;
		public Text heatLabel;
		Material juiceMat;
		Material frameMat;
		
		int fill;
		
		float show;
		
		public HeatBar(object ownr) {
			owner = ownr;
			mainBar = MainUI.CreateRawImageRect(MainUI.mainUI.transform);
			mainBar.rectTransform.pivot = new Vector2(0, 0.5f);
			
			frameBar = MainUI.CreateRawImageRect(mainBar.transform);
			frameBar.rectTransform.pivot = new Vector2(0, 0.5f);
			
			// Two separate material instances, so the bar and the frame hold independent _Fill
			// values.
			juiceMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
			frameMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
			
			fill = Shader.PropertyToID("_Fill");
			mainBar.texture = ZTexture.GetTexture(MainUI.mainUI.rimageTextures, "hud_heat_bar");
			MainUI.SetRectSize(mainBar.rectTransform, mainBar.texture.width, mainBar.texture.height);
			mainBar.material = juiceMat;
			
			frameBar.texture = ZTexture.GetTexture(MainUI.mainUI.rimageTextures, "hud_heat_meter");
			MainUI.SetRectSize(frameBar.rectTransform, frameBar.texture.width, frameBar.texture.height);
			frameBar.material = frameMat;
			
			// The left-middle pivot anchors the bar 16 units in from the left edge. The frame is a
			// child at its origin.
			mainBar.rectTransform.localPosition = new Vector3(-MainUI.uiWidth/2+16, 0, 0);
			frameBar.rectTransform.localPosition = Vector3.zero;
			
			heatLabel = MainUI.CreateTextRect(MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "ia_small_green"), mainBar.rectTransform);
			heatLabel.text = "Heat:";
			heatLabel.alignment = TextAnchor.LowerLeft;
			heatLabel.rectTransform.pivot = new Vector2(0,0);
			heatLabel.rectTransform.localPosition = new Vector3(16, -mainBar.rectTransform.rect.height/2, 0);
		}
		
		/// <summary>
		/// Last heat written to the label, so the text is rebuilt only when heat changes while
		/// powered.
		/// </summary>
		float _heat;
		
		public void Update() {
			if (mechOwner != null) {
				if (mechOwner.power && MainUI.mainUI.stage == MainUI.Stage.InGame) {
					// At 2 per second, a full fade takes 0.5 s.
					show = Mathf.MoveTowards(show, 1, Time.deltaTime*2f);
					if (!heatLabel.gameObject.activeInHierarchy) {
						heatLabel.gameObject.SetActive(true);
					}
				}else{
					show = Mathf.MoveTowards(show, 0, Time.deltaTime*2f);
					if (heatLabel.gameObject.activeInHierarchy) {
						heatLabel.gameObject.SetActive(false);
					}
				}
				//juice should be considered 1 at max heat, but we don't wish to display a full bar at max heat. So lets compensate with actualMaxHeat
				juiceMat.SetFloat(fill, Math.Min(mechOwner.heat/(55*Main.heatMultiplier), show));
				// Maps show 0.5–0.75 onto 0–1, so the frame fills during the second quarter of the
				// fade. Example: show 0.6 → 0.4.
				frameMat.SetFloat(fill, Mathf.Clamp01(Main.Remap(show, 0.5f, 0.75f, 0, 1)));
				if (_heat != mechOwner.heat && mechOwner.power) {
					Color col = Color.green;
					string newText = "Heat: ";
					if (mechOwner.shutdownOverride) {
						col = Color.red;
						newText = "(OVERRIDDEN) "+newText;
					}
					heatLabel.color = col;
					// Heat is rounded to one decimal, divided by the multiplier and rounded up.
					// Example: heat 43.26, multiplier 2 → 43.3/2 = 21.65 → 22.
					heatLabel.text = newText + Mathf.CeilToInt((Mathf.RoundToInt(mechOwner.heat*10)/10f)/Main.heatMultiplier);
					_heat =mechOwner.heat;
				}
			}else {
				// Without a mech owner, the bar removes itself. Destroying mainBar also removes
				// the frame and label, which are its children.
				MainUI.mainUI.heatBar = null;
				GameObject.Destroy(mainBar.gameObject);
			}
		}
	}

	public class ZFont {
		public string name;
		public Font typeFace;
		public int height;
		public Color color;
		public bool shadow;
		
		/// <summary>
		/// Parses the "fonts" block as JSON. Node [0][3] is read as alternating name and body
		/// entries. Returns null when there is no reader, the parse fails, or there are no entries,
		/// and a repeated name makes Add throw.
		/// </summary>
		public static Dictionary<string, ZFont> GetAllFonts() {
			Dictionary<string, ZFont> output = null;
			if (Main.reader != null) {
				JSONNode topNode = JSON.Parse(Wrapper.GetBlockEntry(Main.reader.rawMainReaderData, "fonts").dataAsText);
				if (topNode != null) {
					topNode = topNode[0][3];
					for (int i = 0; i < topNode.Count; i += 2) {
						ZFont newFont = new ZFont();
						newFont.name = topNode[i];
						
						var body = topNode[i+1];
						string typeString = ZMechDFN.ZRDnode(topNode, newFont.name+"/face")[0];
						typeString = typeString.Replace("\"", "");
						newFont.typeFace = UnityEngine.Resources.Load("Fonts/" + typeString) as Font;
						// Stores the absolute value of the height.
						newFont.height = Mathf.Abs(ZMechDFN.ZRDnode(topNode, newFont.name+"/height")[0]);
						// The colour values are read as 0–255 and divided down to 0–1, so alpha
						// becomes 1.
						newFont.color = new Color(ZMechDFN.ZRDnode(topNode, newFont.name+"/color")[0], ZMechDFN.ZRDnode(topNode, newFont.name+"/color")[1], ZMechDFN.ZRDnode(topNode, newFont.name+"/color")[2], 255);
						newFont.color /= 255;
						// Shadow is optional: a failed lookup leaves it false.
						try {
							newFont.shadow = ZMechDFN.ZRDnode(topNode, newFont.name+"/shadow")[0];
						}catch{}
						
						if (output == null) {
							output = new Dictionary<string, ZFont>();
						}
						output.Add(newFont.name, newFont);
					}
				}
			}
			return output;
		}
		
		/// <summary>
		/// Returns an exact match, otherwise the first entry the dictionary enumerates. Returns
		/// null for a null or empty list.
		/// </summary>
		public static ZFont GetByName(Dictionary<string, ZFont> fontList, string name) {
			ZFont output = null;
			if (fontList != null) {	
				if (fontList.ContainsKey(name)) {
					output = fontList[name];
				}else{
					foreach (var pair in fontList) {
						output = pair.Value;
						break;
					}
				}
			}
			return output;
		}
	}
	public partial class MechLab {
		public MultiDelegate CloseDelegate;

		GameObject mechPoseStage;
		GameObject mechVisual;
		RawImage mechImg;
		
		MechlabLayoutDiagram _diagram;
		public ItemStockpileUI stockpileUI;
		public MechlabArmorUI armorUI;
		
		public bool armorChangeWarning;

		public RectTransform variantsPanel;
		public RectTransform chassisPanel;
		public RectTransform loadoutPanel;
		
		Image varContent;
		
		public Image main;
		public Image right;
		public Image center;
		public Image left;
		public Image bottom;
		public Image top;
		
		public Text mainStats;
		public Text loadoutStats;
		public Text errorStats;
		public InputField loadoutDescription;
		
		ScrollRect loadoutScrollView;
		Page _page;
		CriticalBlueprint.EquipmentType _equipmentDisplay;
		CriticalBlueprint.WeaponType _weaponTypeDisplay;
		ItemDisplayType _displayType;
		
		/// <summary>
		/// Static, so every MechLab shares it. It is keyed by chassis and then by a string.
		/// </summary>
		static Dictionary<Mech.Chassis, Dictionary<string, Variant>> _allVariants;
		Mech.Chassis _workingVoidChassis;
		
		bool _updatingLanceIcons = false;
		
		internal Image info;
		internal Text infoText;
		RectTransform topLeftInfo, topRightInfo;
		RectTransform partySel;
		int editingIndex = 0;
		
		/// <summary>
		/// Null until it is assigned.
		/// </summary>
		Dictionary<CriticalBlueprint, int> _tempAmmoDisplayDict = null;

		internal Dropdown skinsList;
	}
}
