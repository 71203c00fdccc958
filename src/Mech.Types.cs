/*
 * Holds the Mech's nested enums, a hand-driven animation sampler and two mechlab UI behaviours.
 * CustomAnimator's sampling methods enable one or two AnimationStates, call Sample to pose the
 * model, then disable them again, while its Update advances a shared normalizedTime clock and a
 * fall blend. Its own State setter keeps the owning Mech's coarser State in step (Motion, Fallen,
 * GetUp) and, for a networked local player, sends fall packets. MechlabArmorUI has to run SetUp,
 * which clones template rows into sliders, before a labVariant assignment fills them; each slider
 * edit moves points between its location and the unassigned None pool. MechlabItemRemoval shrinks
 * a UI image to zero height and then destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class Mech : MonoBehaviour {
	public enum CameraMode { First = 0, ThirdSide = 1, ThirdHigh = 2, Ejected = 3 }
	public enum Chassis {
		Annihilator, Avatar, Blackhawk, Bushwacker, Cauldron, Champion, Daishi, Atlas, Firefly,
		Madcat, Orion, Owens, Puma, Shadowcat, Strider, Sunder, Supernova, Thor, Vulture,
		Awesome, Centurion, Clint, Masakari, Ryoken, Catapult, Raven, Loki, Hollander, BlackHawkKU, ClintIS, BlackHawkSd, CenturionOM,
		/// <summary>
		/// Last sits after every chassis, so its int value equals the number of entries before it
		/// (32 here) as long as new chassis are inserted above it.
		/// </summary>
		Last
	}

	public enum ChassisGame { Mech3, PM, UnMech3 }

	enum LastPacketType {
		Movement,
		Rotation,
		Torso,
		VerticalSpeed,
		Heat,
		Coordinates,
		Aim,
		TurnSpeedStick
	}

	//Actually used animations in the OG; some of them are repeated, as they are seen as the "same" animation, only with different speed
	public enum MechAnimType { Generic, Stand, Step, Walk, Trot, Run, Limp, LimpB, FallenF, GetUpF, FallenB, GetUpB, Collapser }

	/// <summary>
	/// CustomAnimator moves this through Motion to Fallen to GetUp and back to Motion, and each
	/// step only happens from the expected previous state.
	/// </summary>
	public enum State { Motion, Fallen, GetUp, Destroyed	}
}

/// <summary>
/// The Animation component is used as a pose sampler: each call samples, then disables the states,
/// so the pose stays until the next sample and nothing advances unless Update and the callers drive
/// it.
/// </summary>
public class CustomAnimator {
	private float _speed = 1.0f;

	public Mech owner;
	AnimationState _lastStateBeforeFullStop;
	/// <summary>
	/// Lazily falls back to the state named after the owner's anim_Walk clip; it stays null until
	/// both owner and animComp are set.
	/// </summary>
	public AnimationState lastStateBeforeFullStop { 
		get {
			if(this._lastStateBeforeFullStop == null && this.owner != null && this.animComp != null) {
				this._lastStateBeforeFullStop = this.animComp[this.owner.anim_Walk.name];
			}
			return this._lastStateBeforeFullStop;
		}
		set {
			this._lastStateBeforeFullStop = value;
		}
    }

    public Animation animComp;
	public float normalizedTime = 0;
	//Custom anims
	public float customTimer = 0;
	/// <summary>
	/// 0 means upright and 1 fully fallen; Update recomputes it every frame from the owner's state.
	/// </summary>
	public float fallenBlend = 0;
	public bool turnInPlace = false;

	State _state;
	/// <summary>
	/// Changing to a different value restarts the animation clocks; assigning the same value only
	/// rewrites the field.
	/// </summary>
	public State state { 
		get {
			return this._state;
		} 
		set {
			if(this._state != value) {
				this.normalizedTime = 0;
				this.customTimer = 0;
				this.turnInPlace = false;
				if(this.owner != null) {
					// With no owner only the clocks reset; Collapsed has no case, so it just
					// resets them too.
					switch(value) {
						case State.FallenForward:
						case State.FallenBackward: {
							this.owner.Sound_Fallen();
							// The owner only enters Fallen from Motion, so a fall while already
							// Fallen or Destroyed leaves the Mech state unchanged.
							if(this.owner.state == Mech.State.Motion) {
								this.owner.state = Mech.State.Fallen;
							}
							// Remote peers receive the current speed, a forced main-state bundle,
							// then a FallenF or FallenB trigger matching the fall direction.
							if(this.owner.networkedLocalPlayer) {
								this.owner.netBench.SendReliableFile(this.owner.unit.Network_FloatPacket(NetWrapper.DataType.Speed, this.owner.mNode.speed, -2), 1);
								this.owner.SendMainStateBundleForced(-2);
								if(value == State.FallenForward) {
									this.owner.netBench.SendReliableFile(this.owner.unit.Network_TriggerPacket(NetWrapper.DataType.FallenF, -2), 1);
								}
								else {
									this.owner.netBench.SendReliableFile(this.owner.unit.Network_TriggerPacket(NetWrapper.DataType.FallenB, -2), 1);
								}
							}
							break;
						}
						case State.GetUpForward:
						case State.GetUpBackward:
							if(this.owner.state == Mech.State.Fallen) {
								this.owner.state = Mech.State.GetUp;
							}
						break;
						case State.Motion: {
							if(this.owner.state == Mech.State.GetUp) {
								this.owner.state = Mech.State.Motion;
							}
							// Clearing isMoving sets customTimer to 1 when it was true; the two
							// resets after it have to come second so the clocks end at 0, and
							// speed 0 freezes normalizedTime in Update.
							this.isMoving = false;
							this.normalizedTime = 0;
							this.customTimer = 0;
							this.speed = 0;
							break;
						}
					}
				}
			}
			// Stored after the switch, so Sound_Fallen and the packet calls still see the previous
			// animator state.
			this._state = value;
		}
	}

	/// <summary>
	/// Infinite values are ignored and the previous speed is kept, so Update's Repeat always gets a
	/// finite step from them.
	/// </summary>
	public float speed { 
		get {
			return _speed;
		}
		set {
			if(value != _speed && value != Mathf.Infinity && value != Mathf.NegativeInfinity) {
				_speed = value;
			}
		}
	}

	bool _startMovement;
	/// <summary>
	/// Starting movement jumps the cycle to 0.25 and zeroes customTimer; stopping sets customTimer
	/// to 1; assigning the current value again does nothing.
	/// </summary>
	public bool isMoving { 
		get {
			return _startMovement;
		}
		set {
			if(value != _startMovement) {
				if(value) {
					normalizedTime = 0.25f;
					customTimer = 0;
				}
				else {
					customTimer = 1;
				}
			}
			_startMovement = value;
		}
	}

    public void Update() {
        // Time is wrapped into 0..1; at 0.9 with speed 0.5 and a 0.4 s frame, 0.9 + 0.2 = 1.1
        // becomes 0.1.
        normalizedTime = UnityEngine.Mathf.Repeat(normalizedTime + speed * UnityEngine.Time.deltaTime, 1.0f);
		if(owner != null) {
			switch(owner.state) {
				case Mech.State.Fallen: {
					// Rises at 1 per second, so a full fall blend takes one second from upright.
					fallenBlend = UnityEngine.Mathf.MoveTowards(fallenBlend, 1, UnityEngine.Time.deltaTime);
					break;
				}
				case Mech.State.GetUp: {
					// customTimer is passed to Main.Remap with 0.75..1 mapped onto 0..1; the
					// clamped result is subtracted from 1, so the blend falls as customTimer nears
					// 1.
					fallenBlend = 1 - UnityEngine.Mathf.Clamp01(Main.Remap(customTimer, 0.75f, 1.0f, 0, 1));
					break;
				}
				default: {
					fallenBlend = 0;
					break;
				}
			}
		}
    }

    /// <summary>
    /// Leaves the state's weight untouched; a missing state logs an error and pauses the editor
    /// player instead of sampling.
    /// </summary>
    public void PlaySimple(AnimationState a, float normalizedTime) {
		if(a != null) {
			a.normalizedTime = normalizedTime;
			a.enabled = true;
			animComp.Sample ();
			a.enabled = false;
		}
		else {
			Debug.LogError("Animation state doesn't exist!");
			Debug.Break();
		}
    }

	/// <summary>
	/// Weight picks the mix: 0.3 gives a 0.7 and b 0.3, while 0 or 1 shows one clip alone; both
	/// clips share one phase.
	/// </summary>
	public void StraightBlend(AnimationState a, AnimationState b, float weight, float normalizedTime) {
		a.normalizedTime = normalizedTime;
		a.enabled = true;
		a.weight = 1.0f - weight;

		b.normalizedTime = normalizedTime;
		b.enabled = true;
		b.weight = weight;

		animComp.Sample ();

		a.enabled = false;
		b.enabled = false;
	}

	/// <summary>
	/// Same blend, but each clip has its own phase, for clips whose cycles do not line up.
	/// </summary>
	public void StraightBlend_DoubleTime(AnimationState a, AnimationState b, float weight, float normalizedTimeA, float normalizedTimeB)
	{
		a.normalizedTime = normalizedTimeA;
		a.enabled = true;
		a.weight = 1.0f - weight;

		b.normalizedTime = normalizedTimeB;
		b.enabled = true;
		b.weight = weight;

		animComp.Sample ();

		a.enabled = false;
		b.enabled = false;
	}

    /// <summary>
    /// Samples only b at the given weight; no other state is enabled for this sample.
    /// </summary>
    public void StraightBlend(AnimationState b, float weight, float normalizedTime) {
		b.normalizedTime = normalizedTime;
		b.enabled = true;
		b.weight = weight;

		animComp.Sample ();
		b.enabled = false;
	}

    /// <summary>
    /// Like PlaySimple but forces full weight and has no null check, so a null state throws.
    /// </summary>
    public void Simple(AnimationState a, float normalizedTime) {
		a.normalizedTime = normalizedTime;
		a.enabled = true;
		a.weight = 1.0f;

		animComp.Sample ();
		a.enabled = false;
    }

	/// <summary>
	/// The animator's own finer state, split by fall direction; the state setter maps it onto
	/// Mech.State.
	/// </summary>
	public enum State {
		Motion,
		FallenForward,
		GetUpForward,
		FallenBackward,
		GetUpBackward,
		Collapsed
	}
}

/// <summary>
/// The head row (partSimple) and left torso row (partTorso) are templates; SetUp clones them for
/// the other locations under the same parent.
/// </summary>
public class MechlabArmorUI : MonoBehaviour {
	MainUI.MechlabLayoutDiagram _labVariant;
	public Button decreaseArmor;
	public Button increaseArmor;
	public Text armorTonsLabel;
	public Text armorPointsLabel;
	public Text unassignedPoints;

	public RectTransform main;
	public RectTransform largeLabel;
	public RectTransform doubleLabel;
	public RectTransform partLabels;
	public RectTransform partSimple;
	public RectTransform partTorso;
	public NumericSlider head;
	public NumericSlider torsoLeft;
	public NumericSlider torsoCenter;
	public NumericSlider torsoRight;
	public NumericSlider torsoLeftB;
	public NumericSlider torsoCenterB;
	public NumericSlider torsoRightB;
	public NumericSlider armLeft;
	public NumericSlider armRight;
	public NumericSlider legLeft;
	public NumericSlider legRight;

	Text headMax;
	Text torsoLeftMax;
	Text torsoCenterMax;
	Text torsoRightMax;
	Text armLeftMax;
	Text armRightMax;
	Text legLeftMax;
	Text legRightMax;

	/// <summary>
	/// Only refreshes sliders after SetUp and when a different non-null variant arrives;
	/// reassigning the same one changes nothing, so use RefreshPointsSliders for that.
	/// </summary>
	public MainUI.MechlabLayoutDiagram labVariant {
		set {
			if(this._began && value != this._labVariant && value != null) {
				if(this.head != null) {
					// Totals are rounded up for the integer slider, so 12.3 points show as 13.
					this.head.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.Head].total);
					if (this.head.valueLabel != null) {
						this.head.valueLabel.text = this.head.numValueRaw.ToString();
					}
					headMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.Head).ToString();
				}

				if (this.torsoCenter != null) {
					this.torsoCenter.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoC].total);
					if (this.torsoCenter.valueLabel != null) {
						this.torsoCenter.valueLabel.text = this.torsoCenter.numValueRaw.ToString();
					}
					torsoCenterMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoC).ToString();
				}

				// Rear sliders have no max label of their own; the front row's Max text covers the
				// pair.
				if (this.torsoCenterB != null) {
					this.torsoCenterB.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoC_B].total);
					if (this.torsoCenterB.valueLabel != null) {
						this.torsoCenterB.valueLabel.text = this.torsoCenterB.numValueRaw.ToString();
					}
				}

				if (this.torsoRight != null) {
					this.torsoRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoR].total);
					if (this.torsoRight.valueLabel != null) {
						this.torsoRight.valueLabel.text = this.torsoRight.numValueRaw.ToString();
					}
					torsoRightMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoR).ToString();
				}

				if (this.torsoRightB != null) {
					this.torsoRightB.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoR_B].total);
					if (this.torsoRightB.valueLabel != null) {
						this.torsoRightB.valueLabel.text = this.torsoRightB.numValueRaw.ToString();
					}
				}

				if (this.torsoLeft != null) {
					this.torsoLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoL].total);
					if (this.torsoLeft.valueLabel != null) {
						this.torsoLeft.valueLabel.text = this.torsoLeft.numValueRaw.ToString();
					}
					torsoLeftMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoL).ToString();
				}
				if (this.torsoLeftB != null) {
					this.torsoLeftB.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.TorsoL_B].total);
					if (this.torsoLeftB.valueLabel != null) {
						this.torsoLeftB.valueLabel.text = this.torsoLeftB.numValueRaw.ToString();
					}
				}

				if (this.armRight != null) {
					this.armRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.ArmR].total);
					if (this.armRight.valueLabel != null) {
						this.armRight.valueLabel.text = this.armRight.numValueRaw.ToString();
					}
					armRightMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmR).ToString();
				}

				if (this.armLeft != null) {
					this.armLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.ArmL].total);
					if (this.armLeft.valueLabel != null) {
						this.armLeft.valueLabel.text = this.armLeft.numValueRaw.ToString();
					}
					armLeftMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.ArmL).ToString();
				}

				if (this.legLeft != null) {
					this.legLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.LegL].total);
					if (this.legLeft.valueLabel != null) {
						this.legLeft.valueLabel.text = this.legLeft.numValueRaw.ToString();
					} 
					legLeftMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.LegL).ToString();
				}

				if (this.legRight != null) {
					this.legRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[Critical.ArmorPointLocation.LegR].total);
					if(this.legRight.valueLabel != null) {
						this.legRight.valueLabel.text = this.legRight.numValueRaw.ToString();
					}
					legRightMax.text = value.variant.MaxAllowedArmorPoints(Critical.ArmorPointLocation.LegR).ToString();
				}
			}
			// Stored even when the refresh was skipped, so a variant set before SetUp is kept but
			// not shown until another variant is assigned.
			this._labVariant = value;
		}
		get {
			return this._labVariant;
		}
    }

    /// <summary>
    /// When built through Create, SetUp has already run and this call returns straight away because
    /// of the _began guard.
    /// </summary>
    private void Start()
    {
        this.SetUp();
    }

    void Update()
	{
		UpdateArmorLabel();
	}

	/// <summary>
	/// Loads the prefab from Resources and sets it up at once, so labVariant can be assigned in the
	/// same frame.
	/// </summary>
	public static MechlabArmorUI Create()
	{
		var gobj = GameObject.Instantiate(Resources.Load("UIPrefabs/Mechlab HTAL")) as GameObject;
		MechlabArmorUI c = gobj.GetComponent<MechlabArmorUI>();
		c.SetUp();
		return c;
	}

	bool _began = false;
	public void SetUp() {
        if (!_began) {
            Transform tf;

            // Head and left torso rows come from the inspector, so only their Max labels are
            // looked up; every clone needs children named Front, Rear, Location, Max or Slider.
            headMax = Main.FindByName(partSimple, "Max").gameObject.GetComponent<Text>();
            torsoLeftMax = Main.FindByName(partTorso, "Max").gameObject.GetComponent<Text>();

            // Clones are appended under the shared parent in this order: center torso, right
            // torso, left arm, right arm, left leg, right leg.
            GameObject gobj = GameObject.Instantiate(partTorso.gameObject, partTorso.parent);

            tf = Main.FindByName(gobj.transform, "Front");
            torsoCenter = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Rear");
            torsoCenterB = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Location");
            Text torsoCenterLabel = tf.gameObject.GetComponent<Text>();

            tf = Main.FindByName(gobj.transform, "Max");
            torsoCenterMax = tf.gameObject.GetComponent<Text>();

            torsoCenterLabel.text = "Center Torso";

            gobj = GameObject.Instantiate(partTorso.gameObject, partTorso.parent);

            tf = Main.FindByName(gobj.transform, "Front");
            torsoRight = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Rear");
            torsoRightB = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Location");
            Text torsoRightLabel = tf.gameObject.GetComponent<Text>();

            tf = Main.FindByName(gobj.transform, "Max");
            torsoRightMax = tf.gameObject.GetComponent<Text>();

            torsoRightLabel.text = "Right Torso";

            gobj = GameObject.Instantiate(partSimple.gameObject, partTorso.parent);

            tf = Main.FindByName(gobj.transform, "Slider");
            armLeft = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Location");
            Text armLeftLabel = tf.gameObject.GetComponent<Text>();

            tf = Main.FindByName(gobj.transform, "Max");
            armLeftMax = tf.gameObject.GetComponent<Text>();

            armLeftLabel.text = "Left Arm";

            gobj = GameObject.Instantiate(partSimple.gameObject, partTorso.parent);

            tf = Main.FindByName(gobj.transform, "Slider");
            armRight = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Location");
            Text armRightLabel = tf.gameObject.GetComponent<Text>();

            tf = Main.FindByName(gobj.transform, "Max");
            armRightMax = tf.gameObject.GetComponent<Text>();

            armRightLabel.text = "Right Arm";

            gobj = GameObject.Instantiate(partSimple.gameObject, partTorso.parent);

            tf = Main.FindByName(gobj.transform, "Slider");
            legLeft = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Location");
            Text legLeftLabel = tf.gameObject.GetComponent<Text>();

            tf = Main.FindByName(gobj.transform, "Max");
            legLeftMax = tf.gameObject.GetComponent<Text>();

            legLeftLabel.text = "Left Leg";

            gobj = GameObject.Instantiate(partSimple.gameObject, partTorso.parent);

            tf = Main.FindByName(gobj.transform, "Slider");
            legRight = tf.gameObject.GetComponent<NumericSlider>();

            tf = Main.FindByName(gobj.transform, "Location");
            Text legRightLabel = tf.gameObject.GetComponent<Text>();

            tf = Main.FindByName(gobj.transform, "Max");
            legRightMax = tf.gameObject.GetComponent<Text>();

            legRightLabel.text = "Right Leg";

			// Each handler passes its fixed location and slider, so every edit goes through
			// PointsChanged.
			head.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.Head, head); };
			torsoCenter.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.TorsoC, torsoCenter); };
			torsoCenterB.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.TorsoC_B, torsoCenterB); };
			torsoLeft.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.TorsoL, torsoLeft); };
			torsoLeftB.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.TorsoL_B, torsoLeftB); };
			torsoRight.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.TorsoR, torsoRight); };
			torsoRightB.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.TorsoR_B, torsoRightB); };
			armRight.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.ArmR, armRight); };
			armLeft.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.ArmL, armLeft); };
			legRight.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.LegR, legRight); };
			legLeft.EitherChangeDelegate += delegate () { this.PointsChanged(Critical.ArmorPointLocation.LegL, legLeft); };

			decreaseArmor.GetComponent<Image>().sprite = MainUI.mainUI.lab_arrow_left;
			increaseArmor.GetComponent<Image>().sprite = MainUI.mainUI.lab_arrow_right;

			ChangeSprites(head);
			ChangeSprites(torsoLeft);
			ChangeSprites(torsoLeftB);
			ChangeSprites(torsoRight);
			ChangeSprites(torsoRightB);
			ChangeSprites(torsoCenter);
			ChangeSprites(torsoCenterB);
			ChangeSprites(armRight);
			ChangeSprites(armLeft);
			ChangeSprites(legLeft);
			ChangeSprites(legRight);

			this.UpdateArmorLabel();

			// Set last, so the labVariant setter stays inert until every slider and Max label
			// exists.
			this._began = true;
		}
	}

	/// <summary>
	/// Sets the slider to 20 units tall and lets its value text overflow vertically instead of
	/// being clipped.
	/// </summary>
	private static void ChangeSprites (NumericSlider sld) {
		(sld.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20);
		sld.valueLabel.textComponent.verticalOverflow = VerticalWrapMode.Overflow;
		sld.valueLabel.image.sprite = MainUI.mainUI.sprite_dropDownGraphic1;
	}

	public float armorTons {
		get {
			if(this.labVariant != null) {
				return this.labVariant.variant.armorTons;
			}
			return 0;
		}
		set {
			// Only a real change reaches CheckModifiedML and the label refresh; with no variant
			// the set is dropped.
			if(this.labVariant != null && value != this.labVariant.variant.armorTons) {
				this.labVariant.variant.armorTons = value;
				this.variant.CheckModifiedML();
				this.UpdateArmorLabel();
			}
		}
	}

	/// <summary>
	/// Null until a labVariant is assigned; PointsChanged and RefreshPointsSliders expect it to be
	/// set.
	/// </summary>
	public Variant variant {
		get {
			if(this.labVariant != null) {
				return this.labVariant.variant;
			}
			return null;
		}
	}

	/// <summary>
	/// Returns the location's old points to the None pool, clamps the request, then takes the
	/// result back out. Example: pool 10, part 20, slider asks 35, max 40: pool becomes 30, request
	/// clamps to 35 then to 30, leaving pool 0 and part 30.
	/// </summary>
	public void PointsChanged(Critical.ArmorPointLocation armorPart, NumericSlider fromSlider) {
		int val = fromSlider.numValueRaw;
		if (val != this.variant.armor[armorPart].total) {
			this.variant.CheckModifiedML();
			this.variant.armor[Critical.ArmorPointLocation.None].total += this.variant.armor[armorPart].total;

			int newVal = Mathf.Clamp(val, 0, this.variant.MaxAllowedArmorPoints(armorPart));
			//special case for torso bits
			if (
				armorPart == Critical.ArmorPointLocation.TorsoC ||
				armorPart == Critical.ArmorPointLocation.TorsoC_B ||
				armorPart == Critical.ArmorPointLocation.TorsoL ||
				armorPart == Critical.ArmorPointLocation.TorsoL_B ||
				armorPart == Critical.ArmorPointLocation.TorsoR ||
				armorPart == Critical.ArmorPointLocation.TorsoR_B
			) {
				// Torso locations share their cap with the location from WhichRearFrontTorso: max
				// 40 with 12 there leaves at most 28.
				newVal = 
					Mathf.Clamp(
						val, 0, this.variant.MaxAllowedArmorPoints(armorPart) 
						- Mathf.CeilToInt(this.variant.armor[Variant.WhichRearFrontTorso(armorPart)].total)
					);
			}

			// No location can take more than the pool holds after the refund, rounded up.
			newVal = Mathf.Clamp(newVal, 0, Mathf.CeilToInt(this.variant.armor[Critical.ArmorPointLocation.None].total));

			this.variant.armor[Critical.ArmorPointLocation.None].total -= newVal;
			this.variant.armor[armorPart].total = newVal;

			// Writes the clamped value back; if this raises the change delegate again, the
			// equality check at the top makes that call do nothing.
			fromSlider.numValueRaw = newVal;

			UpdateUnassignedLabel();
		}
	}

	/// <summary>
	/// Steps armor by half a ton, then asks an open mechlab to redraw its overview text.
	/// </summary>
	public void Button_AddArmorTons() {
		if(this.labVariant != null) {
			this.armorTons += 0.5f;
			if(MainUI.mainUI.mechLab != null) {
				MainUI.mainUI.mechLab.OverviewText();
			}
		}
	}

	public void Button_RemArmorTons() {
		if(this.labVariant != null) {
			this.armorTons -= 0.5f;
			if(MainUI.mainUI.mechLab != null) {
				MainUI.mainUI.mechLab.OverviewText();
			}
		}
	}

	/// <summary>
	/// Runs every frame from Update; with no variant the tons label reads 0 Tons.
	/// </summary>
	void UpdateArmorLabel() {
		if(this.armorTonsLabel != null) {
			this.armorTonsLabel.text = this.armorTons.ToString() + " Tons";
		}
		if(this.labVariant != null && this.armorPointsLabel != null) {
			this.armorPointsLabel.text = this.labVariant.totalArmorPoints.ToString() + " Pts";
		}

		this.UpdateUnassignedLabel();
	}

	void UpdateUnassignedLabel() {
		if(this.unassignedPoints != null && this.labVariant != null) {
			// None holds the unassigned pool, and the label is left as is when the variant has no
			// such entry.
			if(this.labVariant.variant.armor.ContainsKey(Critical.ArmorPointLocation.None)) {
				this.unassignedPoints.text = this.labVariant.variant.armor[Critical.ArmorPointLocation.None].total.ToString() + " Pts";
			}
		}
	}

	/// <summary>
	/// Only sets slider values, not value labels or Max texts, and needs a variant and every slider
	/// present.
	/// </summary>
	public void RefreshPointsSliders() {
		this.head.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.Head));

		this.torsoCenter.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
		this.torsoCenterB.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC_B));

		this.torsoLeft.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL));
		this.torsoLeftB.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));

		this.torsoRight.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR));
		this.torsoRightB.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR_B));

		this.armLeft.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.ArmL));
		this.armRight.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.ArmR));

		this.legRight.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.LegR));
		this.legLeft.numValueRaw = Mathf.CeilToInt(this.variant.GetArmor_Total(Critical.ArmorPointLocation.LegL));
	}

	/// <summary>
	/// The variant spreads its points itself; sliders and the unassigned label are then reloaded
	/// from it.
	/// </summary>
	public void AutoDistributeArmor() {
		if(this.variant != null) {
			this.variant.AutoDistributeArmorPoints();
			this.RefreshPointsSliders();
			this.UpdateUnassignedLabel();
		}
	}
}

/// <summary>
/// Attached to a list item being removed: it disables input on it, collapses it and destroys it.
/// </summary>
public class MechlabItemRemoval: MonoBehaviour {
    Image main;
    float height;
    float maxHeight;

    void Start () {
        main = base.gameObject.GetComponent<Image>();
        height = main.rectTransform.rect.height;
        maxHeight = height;

        Button bt = main.gameObject.GetComponent<Button>();
        if(bt != null) {
            // Clears listeners and removes the Button so the item cannot be clicked again while it
            // collapses.
            bt.onClick.RemoveAllListeners();
            GameObject.Destroy(bt);
        }
        main.raycastTarget = false;
    }

    // Update is called once per frame
    void Update () {
        // Shrinks by eight times the starting height per second, so every item collapses in 1/8 s;
        // a 40-unit item loses 320 units per second.
        height = Mathf.MoveTowards(height, 0, Time.deltaTime * (maxHeight * 8.0f));
        main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        // A zero-height item is destroyed on its first frame.
        if(height <= 0) {
            GameObject.Destroy(base.gameObject);
        }
    }
}
