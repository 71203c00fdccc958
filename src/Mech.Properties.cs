/*
 * Mech's property layer wraps its own backing fields, its unit entity and its variant behind
 * accessors whose setters fire side effects only when the value actually changes. Foot step-down
 * values plant and unplant feet when they cross zero, the camera mode swaps cockpit, torso mesh
 * and head-light flare, and the torso twist lock saves and restores the mouse. Weapon selection is
 * broadcast over the network and can trigger delayed voice announcements through coroutines. The
 * state setter drives falling, getting up and destruction, and assigns _state last so every branch
 * can still read the previous state. Static helpers load and cache chassis definitions from raw
 * data blocks, build chassis models, and choose the designation shown to a team.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using BaseFloating = System.UInt32;
using BaseInteger = System.UInt32;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Planting is edge-triggered on the sign of the step-down value. For example, 0.2 then -0.1
    /// plants the foot, -0.1 then -0.3 does nothing, and -0.3 then 0 unplants it. On planting it
    /// plays the test sound at half the reader's sound volume and records the foot's rotation.
    /// </summary>
    private float footR_stepDown
    {
		get
		{
			return _footR_stepDown;
		}
		set
		{
			if(value != _footR_stepDown)
			{
				if(value < 0 && _footR_stepDown >= 0)
				{
					if(!footR_planted)
					{
						footR_planted = true;
						if(footTestSound != null)
							AudioSource.PlayClipAtPoint(footTestSound.clip, rFoot.position, 0.5f * reader.soundVolume);
                        // The planted rotation is captured once per plant. It keeps the foot's
                        // forward direction and takes the node's slope normal as up, so the foot
                        // can be aligned to the ground it landed on.
                        footR_plantedRot = Quaternion.LookRotation(rFoot.forward, mNode.slopeNormal);
                    }
				}
				else if(value >= 0 && _footR_stepDown < 0)
				{
					if(footR_planted) footR_planted = false;
				}
			}
			// The backing field is written after the transition checks, because those checks
			// compare the new value against the old one.
			_footR_stepDown = value;
		}
	}

	/// <summary>
	/// Same zero-crossing plant and unplant logic as the right foot, applied to the left foot, its
	/// planted flag and its recorded rotation.
	/// </summary>
	private float footL_stepDown
	{
		get
		{
			return _footL_stepDown;
		}
		set
		{
			if(value != _footL_stepDown)
			{
				if(value < 0 && _footL_stepDown >= 0)
				{
					if(!footL_planted)
					{
						footL_planted = true;
						if(footTestSound != null)
							AudioSource.PlayClipAtPoint(footTestSound.clip, lFoot.position, 0.5f * reader.soundVolume);

                        footL_plantedRot = Quaternion.LookRotation(lFoot.forward, mNode.slopeNormal);
                    }
				}
				else if(value >= 0 && _footL_stepDown < 0)
				{
					if(footL_planted) footL_planted = false;
				}
			}
			_footL_stepDown = value;
		}
	}

    /// <summary>
    /// Delegates to the unit, so the mech has no separate copy of the control mode that could drift
    /// out of sync.
    /// </summary>
    public UnitEntity.ControlMode controlMode
    {
        get
        {
            return unit.controlMode;
        }
        set
        {
            unit.controlMode = value;
        }
    }
    /// <summary>
    /// The cockpit object is active only in first-person mode. For the player's own mech the torso
    /// mesh is hidden while the cockpit shows, and shown again otherwise. When the cockpit is null,
    /// all of this is skipped, including the eject effect.
    /// </summary>
    public CameraMode cameraMode
	{
		get
		{
			return _cameraMode;
		}
		set
		{
			if(value != _cameraMode)
			{
				if(cockpit != null)
				{
					if(value == CameraMode.First)
					{
						cockpit.gameObject.SetActive(true);
                        if(controlMode == UnitEntity.ControlMode.Player)
                        {
                            _torsoMesh.enabled = false;
                        }
					}
					else
					{
						cockpit.gameObject.SetActive(false);
                        if(controlMode == UnitEntity.ControlMode.Player)
                        {
                            _torsoMesh.enabled = true;
                        }
                    }

					// Entering ejected mode sets the eject acceleration and attaches a
					// missile-trail particle one unit below the main camera, so it follows the
					// view. The particle is destroyed after 10 seconds.
					if(value == CameraMode.Ejected)
					{
						camEjectAccel = 1;
						GameObject fire = ParticleMachine.QuickMissileTrail();
						fire.transform.SetParent(Camera.main.transform);
						fire.transform.localPosition = Vector3.down;
						GameObject.Destroy(fire, 10.0f);
					}
				}
                // For mechs not controlled by the player, the head-light flare is removed when
                // leaving first person and restored from the reader's prefab list when entering
                // it. _cameraMode still holds the old mode at this point.
                if(controlMode != UnitEntity.ControlMode.Player && headLightComponent != null)
                {
                    if(_cameraMode == CameraMode.First)
                    {
                        headLightComponent.flare = null;
                    }
                    else if(value == CameraMode.First)
                    {
                        headLightComponent.flare = reader.prefabs[2] as Flare;
                    }
                }
			}
			// Assigned only after the checks above, which rely on comparing the old mode with the
			// new one.
			_cameraMode = value;
		}
	}

    /// <summary>
    /// Acts only on a real change, so setting true twice does not overwrite the saved mouse
    /// position. Locking remembers the mouse position. Unlocking moves the mouse back there and
    /// also gives the same position to the reticle.
    /// </summary>
    public bool torsoTwistLock
    {
        get
        {
            return _torsoTwistLock;
        }
        set
        {
            if(value != _torsoTwistLock)
            {
                if(value)
                {
                    _torsoLock_mousePosition = Main.mousePosition;
                }
                else
                {
                    MouseWrapper.SetMouse(_torsoLock_mousePosition);
                    ui.reticle.savedMousePosition = _torsoLock_mousePosition;
                }
                _torsoTwistLock = value;
            }
        }
    }

    public Transform torsoPolygons
    {
        get
        {
            return _torsoPolygons;
        }
    }
    public MeshRenderer torsoMesh
    {
        get
        {
            return _torsoMesh;
        }
    }

    /// <summary>
    /// Lazily computes and caches the chassis enum name in lowercase, for example Chassis.Madcat
    /// gives "madcat". After the first read the cached string is returned without looking at
    /// chassis again.
    /// </summary>
    private string chassisCodename
    {
        get
        {
            if (_chassisCodename == null)
            {
                _chassisCodename = chassis.ToString().ToLowerInvariant();
            }
            return _chassisCodename;
        }
    }

    public Transform aimPoint
    {
        get
        {
            return unit.aimPoint;
        }
    }

    /// <summary>
    /// On change, the cached animation reference is cleared first and then read from the new
    /// object. A null object, or an object without that component, leaves the reference null.
    /// </summary>
    public GameObject aimedObject
    {
        get
        {
            return _aimedObject;
        }
        set
        {
            if(_aimedObject != value)
            {
                aimedZAnimRef = null;
                if(value != null)
                {
                    aimedZAnimRef = value.GetComponent<ZAnimDefRefNode>();
                }
                _aimedObject = value;
            }
        }
    }

    public UnitEntity.FireMode fireMode
    {
        get
        {
            return unit.fireMode;
        }
        set
        {
            unit.fireMode = value;
        }
    }

    /// <summary>
    /// For a networked local player, a changed selection is looked up by value in the weapons
    /// dictionary and its key is sent as a reliable WeapSelect packet. The lookup scans every
    /// entry, so the last matching key wins. If nothing matches, the -1 sentinel means nothing is
    /// sent, but the local selection is still applied.
    /// </summary>
    public Weapon currentWeapon
    {
        get
        {
            return variant.currentWeapon;
        }
        set
        {
            if(networkedLocalPlayer && (value != variant.currentWeapon))
            {
                int sendableByte = -1;
                foreach(KeyValuePair<int, Weapon> kv in weapons)
                {
                    if(kv.Value == value)
                    {
                        sendableByte = kv.Key;
                    }
                }
                if(sendableByte != -1)
                {
                    NetBenchPacket p = unit.Network_IntPacket(NetWrapper.DataType.WeapSelect, sendableByte);
                    netBench.SendReliableFile(p, 1);
                }
            }
            variant.currentWeapon = value;
        }
    }

    /// <summary>
    /// Only a powered, non-destroyed, player-controlled mech reacts. Any cockpit sound is cut and
    /// the move sound plays. A pending announcement coroutine is cancelled, so only the latest
    /// selection can be spoken, and a new one starts only when the quick setting for weapon
    /// announcements is on.
    /// </summary>
    private void NewWeaponSelect_Say(Weapon newG)
    {
        if (controlMode == UnitEntity.ControlMode.Player && power && state != State.Destroyed)
        {
            if (cockpitSounds.source.isPlaying)
            {
                cockpitSounds.Stop();
            }
            cockpitSounds.Play(cockpitSounds.mechlab_move);
            if (changeWeaponSay_rutine != null)
            {
                StopCoroutine(changeWeaponSay_rutine);
                changeWeaponSay_rutine = null;
            }
            if (Main.reader.quickSettings.bettyWeapons)
            {
                betty.Stop();
                changeWeaponSay_rutine = StartCoroutine(ChangeWeapon_Say(newG));
            } 
        }
    }

    public Critical.Group weaponGroup
    {
        get
        {
            return unit.weaponGroup;
        }
        set
        {
            unit.weaponGroup = value;
        }
    }

	/// <summary>
	/// After a 0.25 second delay, it gathers the voice clips of all weapons whose group flags
	/// overlap the new group. A clip equal to the last recorded one is skipped, and whatSheSaid is
	/// updated as it goes. For example, clips A, A, B give the queue A, B. The first clip is played
	/// with a false third argument and later ones with true.
	/// </summary>
	IEnumerator ChangeGroup_Say(Critical.Group newG)
    {
		yield return new WaitForSeconds(0.25f);
		
		int i=0;
		List<ZSound> sayList = new List<ZSound>();
		foreach(Weapon w in weapons.Values)
		{
			if((w.crit.group & newG) != 0 && w.crit.bettySound != null)
			{
					if(whatSheSaid != w.crit.bettySound)
					{
						whatSheSaid = w.crit.bettySound;
						if(!sayList.Contains(w.crit.bettySound))
						{
							sayList.Add(w.crit.bettySound);
						}
					}
			}
		}
		foreach(ZSound snd in sayList)
		{
			betty.Play(snd,0,i>0);
			i++;
		}

        // The handle is cleared so callers checking it know no group announcement is pending.
        changeGroupSay_rutine = null;
        yield return null;
    }

	/// <summary>
	/// After a 0.25 second delay, it speaks the weapon's clip only if it differs from the last one
	/// spoken. Selecting two weapons that share a clip announces it only once.
	/// </summary>
	IEnumerator ChangeWeapon_Say(Weapon w)
    {
		yield return new WaitForSeconds(0.25f);

        if (w.crit.bettySound != null && (whatSheSaid != w.crit.bettySound))
			{
					whatSheSaid = w.crit.bettySound;
					betty.Play(w.crit.bettySound,0,true);
			}

        // The handle is cleared so NewWeaponSelect_Say sees no coroutine left to stop.
        changeWeaponSay_rutine = null;
        yield return null;
    }

    /// <summary>
    /// All the weapons this mech has.
    /// </summary>
    public Dictionary<int, Weapon> weapons
    {
        get
        {
            return variant.weapons;
        }
    }

	/// <summary>
	/// Defers all initialisation to SetUp.
	/// </summary>
	void Start()
    {
		SetUp();
	}
	
    /// <summary>
    /// Lazily created process-wide cache of parsed chassis definitions, shared by every Mech and
    /// filled by GetMechDFN.
    /// </summary>
    public static Dictionary<Chassis, ZMechDFN> mechDefinitions
    {
        get
        {
            if(_mechDefinitions == null)
            {
                _mechDefinitions = new Dictionary<Chassis, ZMechDFN>();
            }
            return _mechDefinitions;
        }
    }
    
    /// <summary>
    /// On a cache miss, it searches the raw data blocks for the file named "dfn_" plus the
    /// lowercase chassis name, for example "dfn_atlas". The first match is parsed as JSON. The
    /// result is cached even when nothing was found, so later calls return null for that chassis
    /// without searching again.
    /// </summary>
    public static ZMechDFN GetMechDFN(Chassis chassis)
    {
        ZMechDFN defn = null;

        if(!mechDefinitions.TryGetValue(chassis, out defn))
        {
            string str_CHAS = chassis.ToString().ToLowerInvariant();

            Mech3AxInterop.Wrapper.RawDataBlock[] sources = Main.reader.rawMainReaderData;
            // Chassis from the PM game keep their definitions in a separate block list.
            if(ChassisFromGame(chassis) == ChassisGame.PM)
            {
                sources = Main.reader.PMMainReaderData;
            }
            foreach(Mech3AxInterop.Wrapper.RawDataBlock raw in sources)
            {
                if(raw.onlyFileName == "dfn_" + str_CHAS)
                {
                    defn = new ZMechDFN();
                    defn.chassis = chassis;
                    defn.data = JSON.Parse(raw.dataAsText);
                    break;
                }
            }
            mechDefinitions.Add(chassis, defn);
        }

        return defn;
    }

    /// <summary>
    /// The model file name is "mech_" + codename + ".flt". Mech3 and PM chassis load from their own
    /// data set and material set, using the requested skin. For any other game only "catapult" is
    /// supported, by instantiating the first entry's rig; every other codename returns null before
    /// the head step.
    /// </summary>
    public static GameObject MechModel(string chassisCodename, ChassisGame fromGame, int skin = 0)
    {
        string datName = "mech_" + chassisCodename + ".flt";
        GameObject thisGame = null;
        
        switch(fromGame)
        {
            case ChassisGame.Mech3:
                thisGame = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefix(datName), Main.reader.mechMaterialsMW, skin);
                break;
            case ChassisGame.PM:
                thisGame = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefixPM(datName), Main.reader.mechMaterialsPM, skin);
                break;
            default:
                if(chassisCodename == "catapult")
                {
                    thisGame = GameObject.Instantiate(Main.reader.newMechs[0].rig);
                }
                else
                {
                    return null;
                }
                break;
        }

        if(thisGame != null)
        {
            // disable the (animated) head if present.
            Transform head = Main.FindByName(thisGame.transform, "head");
            if (head != null)
            {
                head.gameObject.SetActive(false);
            }
        }

        return thisGame;
    }

    /// <summary>
    /// Convenience overload that derives the codename and source game from the chassis enum.
    /// </summary>
    public static GameObject MechModel(Chassis chas, int skin = 0)
    {
        return MechModel(chas.ToString().ToLowerInvariant(), ChassisFromGame(chas), skin);
    }

    /// <summary>
    /// Fixed lookup table per chassis. Several chassis share a value, and any chassis not listed
    /// falls through to 3015.
    /// </summary>
    public static int ChasYear(Chassis id)
    {
        switch (id)
        {
            case Chassis.Annihilator:
                return 3005;
            case Chassis.Bushwacker:
                return 3053;
            case Chassis.Champion:
                return 2602;
            case Chassis.Atlas:
                return 2755;
            case Chassis.Firefly:
                return 2790;
            case Chassis.Orion:
                return 2525;
            case Chassis.Avatar:
            case Chassis.Owens:
            case Chassis.Strider:
            case Chassis.Sunder:
                return 3056;
            case Chassis.Awesome:
                return 2665;
            case Chassis.Centurion:
                return 2801;
            case Chassis.Catapult:
                return 2561;
            case Chassis.Raven:
                return 3024;
            case Chassis.Hollander:
                return 3054;
            case Chassis.BlackHawkSd:
                return 3073;
            case Chassis.BlackHawkKU:
                return 3055;
            case Chassis.ClintIS:
                return 2507;
            case Chassis.Blackhawk:
                return 2870;
            case Chassis.Cauldron:
                return 3049;
            case Chassis.Daishi:
            case Chassis.Puma:
                return 3010;
            case Chassis.Madcat:
                return 2945;
            case Chassis.Shadowcat:
                return 3003;
            case Chassis.Supernova:
                return 2846;
            case Chassis.Thor:
                return 2872;
            case Chassis.Vulture:
                return 2963;
            case Chassis.Clint:
                return 2842;
            case Chassis.Masakari:
                return 2999;
            case Chassis.Ryoken:
                return 2930;
            case Chassis.Loki:
                return 2926;
            default:
                return 3015;
        }
    }

    /// <summary>
    /// Clan teams, and the team with that one short name, can always identify a mech. Every other
    /// team identifies Sphere-tech chassis at any year, and Clan-tech chassis only when the year is
    /// above 3050. For example, year 3050 gives false and 3051 gives true. Any other tech value
    /// gives false.
    /// </summary>
    public static bool CanIDMech(IFF team, Chassis mech, int year)
    {
        CriticalBlueprint.Tech mechTech = Mech.ChasTech(mech);
        if (team.teamType == IFF.TeamType.Clan)
        {
            return true;
        }
        if (team.shortName == "comstar")
        {
            return true;
        }
        return (mechTech == CriticalBlueprint.Tech.Clan && year > 3050) || mechTech == CriticalBlueprint.Tech.Sphere;
    }

    /// <summary>
    /// Uses the global year. An identifiable chassis gets its lore name for the team type. An
    /// unidentified Madcat gets "MAD" or "CAT" at random on each call, because the integer Range
    /// excludes its upper bound 2. Anything else gets "???".
    /// </summary>
    public static string ChassisDesignation(Chassis chassis, IFF team)
    {
        int year = Main.year;
        IFF.TeamType teamType = team.teamType;
        if (CanIDMech(team, chassis, year))
        {
            return ChassisLoreName(chassis, teamType);
        }
        if (chassis == Chassis.Madcat)
        {
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                return "MAD";
            }
            else
            {
                return "CAT";
            }
        }
        return "???";
    }

    /// <summary>
    /// The torso collider is enabled only in Motion. The old state stays readable through _state,
    /// and through state, until the final assignment. Setting the same state again does nothing.
    /// </summary>
    public State state
    {
        get
        {
            return _state;
        }
        set
        {
            if(_state != value)
            {
                if(value != State.Motion)
                {
                    torsoCollider.enabled = false;
                }
                else
                {
                    torsoCollider.enabled = true;
                }
                switch(value)
                {
                    case State.Motion:
                        // The gyro recovery message plays only for the player and only when Motion
                        // follows GetUp.
                        if(controlMode == UnitEntity.ControlMode.Player && _state == State.GetUp)
                        {
                            betty.Play(betty.snd_gyro_ok);
                        }
                        break;
                    case State.Fallen:
                        if(controlMode == UnitEntity.ControlMode.Player)
                        {
                            betty.Play(betty.snd_gyro_overload);
                        }
                        break;
                    case State.GetUp:
                        {
                            // For the local or player mech, getting up needs at least one working
                            // leg and an animator timer of at least 1. The XOR-or-AND test is true
                            // exactly when either leg is OK. Remote mechs always qualify.
                            bool doGetUpReally = false;
                            if (isLocalOrPlayer)
                            {
                                if (leftLegOK ^ rightLegOK || (leftLegOK && rightLegOK))
                                {
                                    if (myAnimator.customTimer >= 1.0f)
                                    {
                                        doGetUpReally = true;
                                    }
                                }
                                else
                                {
                                    if (controlMode == UnitEntity.ControlMode.Player)
                                    {
                                        HDock.AddEntry("Leg actuator malfunction.", 2, float.PositiveInfinity);
                                    }
                                }
                            }
                            else
                            {
                                doGetUpReally = true;
                            }
                            // Getting up only animates when coming from Fallen. If it is refused,
                            // or the animator is in neither fallen pose, value is reset to _state
                            // so the state stays unchanged. From any other state, GetUp is
                            // accepted with no animation change.
                            if(_state == State.Fallen)
                            {
                                if(doGetUpReally)
                                {
                                    if (myAnimator.customTimer >= 1.0f)
                                    {
                                        if (myAnimator.state == CustomAnimator.State.FallenForward)
                                        {
                                            myAnimator.state = CustomAnimator.State.GetUpForward;
                                        }
                                        else if (myAnimator.state == CustomAnimator.State.FallenBackward)
                                        {
                                            myAnimator.state = CustomAnimator.State.GetUpBackward;
                                        }
                                        else
                                        {
                                            value = _state;
                                        } 
                                    }
                                    // The GetUp trigger goes out whenever the get-up is allowed,
                                    // without regard to which animator branch was taken.
                                    if (networkedLocalPlayer)
                                        netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.GetUp), 1);
                                }
                                else
                                {
                                    value = _state;
                                }
                            }
                        }
                        break;
                    case State.Destroyed:
                        {
                            // The player's own mech announces the kill whenever the destroyed mech
                            // is hostile to it.
                            Mech playerMech = Main.reader.playerMech;
                            if (playerMech != null)
                            {
                                if(iff.IsEnemy(playerMech.iff))
                                {
                                    playerMech.betty.Play(playerMech.betty.snd_targetDestroyed);
                                }
                            }
                            if(networkedLocalPlayer)
                            {
                                if(controlMode == UnitEntity.ControlMode.Player)
                                {
                                    // Defeat flavour text is chosen from the victim's and the
                                    // killer's team types, but only when a non-player unit landed
                                    // the last hit. Otherwise a generic message is shown. In both
                                    // cases the respawn countdown starts at 5 seconds.
                                    UnitEntity lastHitUnit = lastHit;
                                    if (lastHitUnit != null && lastHitUnit.controlMode != UnitEntity.ControlMode.Player)
                                    {
                                            switch (this.iff.teamType)
                                            {
                                                case IFF.TeamType.Clan:
                                                    switch (lastHitUnit.iff.teamType)
                                                    {
                                                        case IFF.TeamType.Pirate:
                                                        case IFF.TeamType.Mercenary:
                                                        case IFF.TeamType.InnerSphere:
                                                            HDock.AddEntry(lastHitUnit.iff.demonym + " freeborn trash " + lastHitUnit.pilotName + " just defeated you.", 0, float.PositiveInfinity);
                                                            if (UnityEngine.Random.Range(0, 2) == 0)
                                                            {
                                                                HDock.AddEntry("You've disgraced your bloodline.", 0, float.PositiveInfinity);
                                                            }
                                                            else
                                                            {
                                                                HDock.AddEntry("Dezgra protocol initiated.", 0, float.PositiveInfinity);
                                                            }
                                                            break;
                                                        case IFF.TeamType.Clan:
                                                            HDock.AddEntry("Clanner " + lastHitUnit.pilotName + " defeated you.", 0, float.PositiveInfinity);
                                                            HDock.AddEntry("You fell in honorable combat.", 0, float.PositiveInfinity);
                                                            break;
                                                    }
                                                    break;
                                                case IFF.TeamType.InnerSphere:
                                                    switch (lastHitUnit.iff.teamType)
                                                    {
                                                        case IFF.TeamType.Mercenary:
                                                            HDock.AddEntry("You've been wrecked by " + lastHitUnit.iff.demonym + " " + lastHitUnit.pilotName, 0, float.PositiveInfinity);
                                                            break;
                                                        case IFF.TeamType.InnerSphere:
                                                            HDock.AddEntry("You've been defeated by " + lastHitUnit.pilotName, 0, float.PositiveInfinity);
                                                            break;
                                                        case IFF.TeamType.Pirate:
                                                            HDock.AddEntry("You've been defeated by some punk named " + lastHitUnit.pilotName, 0, float.PositiveInfinity);
                                                            break;
                                                        case IFF.TeamType.Clan:
                                                            HDock.AddEntry("Comstar message: You should've paid your phone bill.", 0, float.PositiveInfinity);
                                                            HDock.AddEntry("Clanner " + lastHitUnit.pilotName + " defeated you.", 0, float.PositiveInfinity);
                                                            break;
                                                    }
                                                    if(this.iff.teamType == IFF.TeamType.Mercenary)
                                                    {
                                                        HDock.AddEntry("You will never retire like this...", 0, float.PositiveInfinity);
                                                    }
                                                    break;
                                                case IFF.TeamType.Pirate:
                                                    switch (lastHitUnit.iff.teamType)
                                                    {
                                                        case IFF.TeamType.Mercenary:
                                                            HDock.AddEntry("Capitalist scum " + lastHitUnit.pilotName + " just wrecked you.", 0, float.PositiveInfinity);
                                                            break;
                                                        case IFF.TeamType.InnerSphere:
                                                            HDock.AddEntry(lastHitUnit.iff.demonym + " spheroid snob " + lastHitUnit.pilotName + " just owned you.", 0, float.PositiveInfinity);
                                                            break;
                                                        case IFF.TeamType.Clan:
                                                            HDock.AddEntry("Comstar message: You should've paid that commission in time.", 0, float.PositiveInfinity);
                                                            HDock.AddEntry("Some furry named " + lastHitUnit.pilotName + " destroyed you.", 0, float.PositiveInfinity);
                                                            break;
                                                        case IFF.TeamType.Pirate:
                                                            HDock.AddEntry(lastHitUnit.pilotName + " just dumped a whole salvo of salt on you.", 0, float.PositiveInfinity);
                                                            break;
                                                    }
                                                    break;
                                            }
                                    }
                                    else
                                    {
                                        HDock.AddEntry("Your mech doesn't like you. Or the other way around.", 0, float.PositiveInfinity);
                                    }
                                    respawnTimer = 5f;
                                }
                            }

                            // The fire effect is parented to the cockpit without keeping its world
                            // position and zeroed, so it sits at the cockpit origin. Reparenting
                            // to the torso with the default world-position-stays keeps it in that
                            // spot.
                            GameObject chasis3Sparks = ParticleMachine.QuickFire(30);
                            chasis3Sparks.transform.SetParent(cockpit, false);
                            chasis3Sparks.transform.localPosition = Vector3.zero;
                            chasis3Sparks.transform.SetParent(torsoPolygons);

                            // This reads the previous state, so a mech destroyed while already
                            // fallen keeps its fallen pose instead of collapsing.
                            if (state != State.Fallen)
                            {
                                myAnimator.state = CustomAnimator.State.Collapsed;
                            }

                            // Going through the cameraMode setter applies its side effects.
                            // Non-Clan mechs that leave first person this way also get the eject
                            // particle trail.
                            if(cameraMode == CameraMode.First)
                            {
                                if (iff.teamType == IFF.TeamType.Clan)
                                {
                                    cameraMode = CameraMode.ThirdSide;
                                }
                                else
                                {
                                    cameraMode = CameraMode.Ejected;
                                }
                            }
                            if(sound_destroyed != null)
                                AudioSource.PlayClipAtPoint(sound_destroyed.clip, torso.position, reader.soundVolume);

                            // The local player's death broadcasts a Destroyed trigger and raises
                            // both defeat counters by one above the values held in the client's
                            // data. When a remote or AI mech is killed by the local
                            // Player-controlled unit, and not by itself, the score counters are
                            // raised instead.
                            if(networkedLocalPlayer)
                            {
                                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.Destroyed), 1);
                                NetBenchClient client_data = null;
                                reader.network.clients.TryGetValue(reader.network.myClientID, out client_data);
                                if(client_data != null)
                                {
                                    reader.netBenchWrapper.SetMyDefeats(client_data.customInt2 + 1);
                                    reader.netBenchWrapper.SetMyDefeatsLocal(client_data.customInt6 + 1);
                                }
                            }
                            else if(remoteAIorOnlinePlayer)
                            {
                                UnitEntity lastHitUnit = lastHit;
                                if (lastHitUnit != null)
                                {
                                    if (lastHitUnit != unit)
                                    {
                                        if(lastHitUnit.controlMode == UnitEntity.ControlMode.Player)
                                        {
                                            NetBenchClient client_data = null;
                                            reader.network.clients.TryGetValue(reader.network.myClientID, out client_data);
                                            if(client_data != null)
                                            {
                                                reader.netBenchWrapper.SetMyScore(client_data.customInt1 + 1);
                                                reader.netBenchWrapper.SetMyScoreLocal(client_data.customInt5 + 1);
                                            }
                                        }
                                    }
                                }
                            }

                            // Runs after every other destruction step, whichever branch was taken
                            // above.
                            RemoveAllThreat();
                        }
                        break;
                }
                // Assigned last because the branches above read the old state, and because GetUp
                // may have reset value to keep the current state.
                _state = value;
            }
        }
	}
}
