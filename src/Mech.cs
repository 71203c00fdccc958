/*
 * Mech is a MonoBehaviour, split across partial files, that drives one mech unit. It builds a
 * UnitEntity on first use of `unit`, and most network identity properties here pass straight
 * through to it. Incoming hits build up per-attacker threat, and that threat can switch an AI
 * mech's target. Variant layout, damage and live state are written into binary NetBench packets.
 * Movement intents go out as edge-triggered reliable packets. Coolant pods are handed out one at a
 * time from a queue, Betty announces weapon changes, and static helpers decide which chassis can
 * be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AStar;

using UnityEngine;

public partial class Mech : MonoBehaviour {

    public GameObject headLight;
    public Light selfLightComponent;
    public Light headLightComponent;
    public Light cockpitLightComponent;

    /// <summary>
    /// Set once `unit` has been read, so the null check and component creation below run at most
    /// once per instance.
    /// </summary>
    private bool _unitSet;
    private UnitEntity _unit;
    public UnitEntity unit {
        get {
            // Lazy creation: the first read adds a UnitEntity component unless `_unit` was already
            // assigned. Type and owner are set before SetUp so that SetUp can see them. After
            // this, the cached reference is returned without further checks.
            if (!_unitSet) {
                if (_unit == null) {
                    // Create UnitEntity component
                    _unit = gameObject.AddComponent<UnitEntity>();
                    _unit.unitType = UnitEntity.UnitType.Mech;
                    _unit.owner = this;
                    _unit.SetUp();
                }
                _unitSet = true;
            }
            return _unit;
        }
    }

    /// <summary>
    /// Threat accumulated per attacking unit over this mech's lifetime. Entries are added but never
    /// removed in this code.
    /// </summary>
    private Dictionary<UnitEntity, float> _threats;
    public Dictionary<UnitEntity, float> threats { get { if (_threats == null) { _threats = new Dictionary<UnitEntity, float>(); } return _threats; } }
    /// <summary>
    /// Records a hit from another unit. Hits from this mech's own unit are ignored entirely. Every
    /// other hit updates lastHit and adds to that unit's running total. An AI mech, meaning any
    /// control mode except Player, switches target only when both the attacker and the current
    /// target are enemies by IFF and a target already exists.
    /// </summary>
    public void Threat(UnitEntity fromUnit, float threat) {
        if (fromUnit != unit) {
            // UpdateTarget
            if (!threats.ContainsKey(fromUnit)) {
                // Seeding with 0 lets the += below work on the first hit from a new unit.
                threats.Add(fromUnit, 0);
            }
            lastHit = fromUnit;
            threats[fromUnit] += threat;
            // Threat!
            if (fromUnit != targetUnit && targetUnit != null && iff.IsEnemy(fromUnit.iff) && iff.IsEnemy(targetUnit.iff) && controlMode != UnitEntity.ControlMode.Player) {
                // Is this a more promising target
                if (threats.ContainsKey(targetUnit)) {
                    // Switching compares running totals, not single hits. Example: the target
                    // holds 30, and the attacker hits for 20 and then 15. The first hit leaves 20
                    // < 30, so there is no switch. The second brings the total to 35 > 30, so the
                    // attacker becomes the target. A target with no threat entry is replaced at
                    // once.
                    if (threats[fromUnit] > threats[targetUnit]) {
                        target = fromUnit;
                    }
                } else {
                    target = fromUnit;
                }
            }
        }
    }
    internal UnitEntity lastHit;

    private float _respawnTimer;
    /// <summary>
    /// The setter acts only on real changes, so writing the same value twice has no effect.
    /// </summary>
    private float respawnTimer {
        get {
            return _respawnTimer;
        }
        set {
            if (value != _respawnTimer) {
                // The respawn hint is shown only on the transition to exactly 0, and only for the
                // networked local player under Player control. Repeated writes of 0 do not repeat
                // it.
                if (value == 0 && networkedLocalPlayer && controlMode == UnitEntity.ControlMode.Player) {
                    HDock.AddEntry("Press fire button to respawn.", 2f);
                }
                _respawnTimer = value;
            }
        }
    }

    private LinkedList<Firepoint> _firePoints_Head;
    private LinkedList<Firepoint> _firePoints_armL;
    private LinkedList<Firepoint> _firePoints_armR;
    private LinkedList<Firepoint> _firePoints_TorC;
    private LinkedList<Firepoint> _firePoints_TorL;
    private LinkedList<Firepoint> _firePoints_TorR;

    /// <summary>
    /// Maps a mech part to its firepoint collection through the `firePoints_*` properties. Both
    /// legs and any other part return null, so callers must handle null.
    /// </summary>
    internal LinkedList<Firepoint> FirepointListFromPart(Critical.MechPart part) {
        switch (part) {
            case Critical.MechPart.Head        : return firePoints_Head;
            case Critical.MechPart.TorsoC      : return firePoints_TorC;
            case Critical.MechPart.TorsoL      : return firePoints_TorL;
            case Critical.MechPart.TorsoR      : return firePoints_TorR;
            case Critical.MechPart.ArmL        : return firePoints_armL;
            case Critical.MechPart.ArmR        : return firePoints_armR;
            case Critical.MechPart.LegL        :
            case Critical.MechPart.LegR        :
            default                            : return null;
        }
    }
    /// <summary>
    /// One node reference per part that has a firepoint list. Legs have no entry here, matching
    /// FirepointListFromPart.
    /// </summary>
    private LinkedListNode<Firepoint> lastUsed_ArmR;
    private LinkedListNode<Firepoint> lastUsed_ArmL;
    private LinkedListNode<Firepoint> lastUsed_TorC;
    private LinkedListNode<Firepoint> lastUsed_TorL;
    private LinkedListNode<Firepoint> lastUsed_TorR;
    private LinkedListNode<Firepoint> lastUsed_Head;

    public Task task;
    public AudioSource engineSound;
    public AudioSource jumpJetSound;
    public Betty betty;
    public CockpitSounds cockpitSounds;
    /// <summary>
    /// The Path that this Mech is following.
    /// </summary>
    public AStar.Path path;

    #region Weapons
    private Coroutine missileLockingCoroutine;
    private Coroutine missileLockCoroutine;
    #endregion
    #region movement, collider and visual parts
    
    public MovementNode mNode;

    private float _instability;

    public CustomAnimator myAnimator;
    private Variant _variant;
    private bool _firstPowerup;

    private bool _power;
    private bool _began;
    // Animations and Animation clips
    #region animations
    [Space]
    public AnimationClip anim_Stand;
    public AnimationClip anim_Step;
    public AnimationClip anim_Walk;
    public AnimationClip anim_Trot;
    public AnimationClip anim_Run;
    public AnimationClip anim_Limp;
    public AnimationClip anim_LimpB;
    public AnimationClip anim_fallf;
    public AnimationClip anim_fallb;
    public AnimationClip anim_getupf;
    public AnimationClip anim_getupb;
    public AnimationClip anim_collapse;
    
    public AnimationCurve speedBlendCurve;
    public AnimationCurve speedBlendCurveLimp;
    public AnimationCurve footStepCurve_walk_L;
    public AnimationCurve footStepCurve_walk_R;
    public AnimationCurve footStepCurve_trot_L;
    public AnimationCurve footStepCurve_trot_R;
    
    private ZSound footTestSound;

    private ZSound sound_destroyed;
    private ZSound sound_powerup;
    private ZSound sound_shutDown;
    private ZSound sound_landing;
    private ZSound sound_fallen;
    private ZSound sound_flush;

    public Vector3 hipStandPosition;
    public Vector3 getupForwardOffset;

    // Time based run animation variables
    public float animation_Translation_Step;
    public float animation_Translation_Walk;
    public float animation_Translation_Trot;
    public float animation_Translation_Run;
    public float animation_Translation_Limp;
    public float animation_Translation_Limpb;
    public float animation_Speed_Step;
    public float animation_Speed_Walk;
    public float animation_Speed_Trot;
    public float animation_Speed_Run;
    public float animation_Speed_Limp;
    public float animation_Speed_Limpb;
    #endregion
    // The mechs transform components
    Transform head;
    Transform cockpit;
    public Transform torso;
    Transform _torsoPolygons;
    Transform _torsoShadowCaster;
    MeshRenderer _torsoMesh;
    
    public Transform rThigh;
    public Transform rCalf;
    public Transform rFoot;
    public Transform rFootLeaf;
    Vector3 legSlouch;
    float _footR_stepDown;
    float _footL_stepDown;
    
    Quaternion footL_plantedRot;
    Quaternion footR_plantedRot;

    public Transform rarm;
    public Transform rhand;
    public Transform larm;
    public Transform lhand;

    private Vector3 rarmLocPosition;
    private Vector3 larmLocPosition;

    private Vector3 rHandLocPosition;
    private Vector3 lHandLocPosition;
    private Quaternion lhandRotation;
    private Quaternion rhandRotation;

    public Transform lThigh;
    public Transform lCalf;
    public Transform lFoot;
    public Transform lFootLeaf;

    string _chassisCodename;

    public ZAnimDefRefNode aimedZAnimRef;
    GameObject _aimedObject;

    Coroutine changeGroupSay_rutine;
    Coroutine changeWeaponSay_rutine;
    ZSound whatSheSaid;

    // Calculations component
    public BoxCollider torsoCollider;
    public Rigidbody rBody;

    public UnitColliderManager unitColliderManager;
    #endregion
    /// <summary>
    /// Static, so one chassis-to-definition table is shared by every Mech instance.
    /// </summary>
    private static Dictionary<Chassis, ZMechDFN> _mechDefinitions;

    private ZMechDFN _mechDfn;
    public Chassis chassis;
    private State _state;

    #region movement speed and calcs variables
    private bool _inDeletionProcess;
    float oldThrottleStick;

    Vector3 legAutoReturnDirection;
    Coroutine legAutoRet_rutine;

    int _heatsinkNumber;
    public int maxjumpjets;
    float _heatsinkPower;

    public float jumpjetFuel;
    #endregion
    
    /// <summary>
    /// The (cached) headlight state.
    /// </summary>
    public bool headlightState;

    #region coolant and heat and things
    float _timeOverheated;
    public bool iceMode;
    private bool _forcedShutdown;
    private float forcedShutdownTimer;
    private bool _shutdownOverride;
    public bool skipCoolingThisCycle;
    List<Critical> _coolantPods;

    /// <summary>
    /// Returns the coolant pods found on the mech. The list is filled from the variant's criticals on the first call only.
    /// </summary>
    public List<Critical> coolantPods {
        // `_coolantPods` is non-null after the first read, so the scan of variant criticals runs
        // once. If the variant is null at that moment, the list stays empty for good. Pods later
        // removed by `coolantPod` are not put back.
        get {
            if (_coolantPods == null) {
                _coolantPods = new List<Critical>();
                if (!_coolantFetch) {
                    _coolantFetch = true;
                    if(variant != null) {
                        foreach (Critical c in variant.criticals) {
                            if (c.blueprint.specificType == CriticalBlueprint.SpecificType.Special) {
                                // customInt1 is reset to 0 here and serves as the use count.
                                // `coolantPod` retires a pod once this count reaches 4.
                                c.customInt1 = 0; // Initialize uses
                                _coolantPods.Add(c);
                            }
                        }
                    }
                }
            }
            return _coolantPods;
        }
    }
    private bool _coolantFetch;
    Critical _coolantPod;
    /// <summary>
    /// Returns a functional coolant pod if one exists.
    /// </summary>
    public Critical coolantPod {
        // Returns the pod currently in use, replacing it when needed. A pod is dropped once
        // customInt1 reaches 4 or it is no longer functional. The next pod is then taken from the
        // head of `coolantPods` and removed from that list. The loop repeats while the chosen pod
        // is non-functional. Example: queue [A broken, B working]. A is taken, the loop repeats, A
        // is dropped and B is taken and returned. Returns null once the queue is empty and no
        // usable pod remains.
        get {
            do {
                if (_coolantPod != null) {
                    if (_coolantPod.customInt1 >= 4 || !_coolantPod.functional) {
                        _coolantPod = null;
                    }
                }
                if (_coolantPod == null && coolantPods.Count > 0) {
                    _coolantPod = coolantPods[0];
                    coolantPods.RemoveAt(0);
                }
            } while (_coolantPod != null && !_coolantPod.functional);
            return _coolantPod;
        }
    }

    #endregion
    internal void BettyAndCockpit_WeaponGroupChange(Critical.Group newG) {
        // Nothing happens while unpowered or destroyed. A cockpit sound that is already playing is
        // stopped first, so the move sound always starts from its beginning.
        if (power && state != State.Destroyed) {
            if (cockpitSounds.source.isPlaying) {
                cockpitSounds.Stop();
            }
            cockpitSounds.Play(cockpitSounds.mechlab_move, false, 0);
            // A pending group announcement is cancelled before a new one starts. Rapid group
            // changes therefore leave only the last one spoken.
            if (changeGroupSay_rutine != null) {
                StopCoroutine(changeGroupSay_rutine);
                changeGroupSay_rutine = null;
            }
            // Betty speaks only when the bettyWeapons quick setting is on. The cockpit sound above
            // plays either way.
            if (reader.quickSettings.bettyWeapons) {
                betty.Stop();
                changeGroupSay_rutine = StartCoroutine(ChangeGroup_Say(newG));
            }
        }
    }

    /// <summary>
    /// Lets Betty announce the newly selected fire mode.
    /// </summary>
    internal void Betty_FireModeChangeNotify(UnitEntity.FireMode value, UnitEntity.FireMode previousFireMode) {
        // Only Linked, Single and Group have lines. Any other mode is silent, as is a mech with no
        // Betty.
        if (betty != null) {
            switch (value) {
                case UnitEntity.FireMode.Linked:
                    betty.Play(betty.snd_linkFire, 0, false);
                    break;
                case UnitEntity.FireMode.Single:
                    betty.Play(betty.snd_singleFire, 0, false);
                    break;
                case UnitEntity.FireMode.Group:
                    betty.Play(betty.snd_groupFire, 0, false);
                    break;
            }
        }
    }

    /// <summary>
    /// A direct reference to Main.reader. Put here for code clarity.
    /// </summary>
    public Main reader {
        get {
            return Main.reader;
        }
    }

    int rapidNetworkTimer = 0;
    int slowNetworkTimer = 0;
    Critical.Group fireNeedOld;
    Critical.Group _fireNeed;
    NBNetworkingVariables _netvars;
    /// <summary>
    /// Created on first read only for the networked local player. For any other mech this stays
    /// null. It holds the last sent values that Network_StateBundle compares against.
    /// </summary>
    NBNetworkingVariables netVars {
        get {
            if (networkedLocalPlayer && _netvars == null) {
                _netvars = new NBNetworkingVariables {
                    owner = this
                };
            }
            return _netvars;
        }
    }
    /// <summary>
    /// Convenience to fish for the NetBenchCharacter currently assigned to this mech
    /// </summary>
    public NetBenchCharacter myNetworkController {
        get { return unit.myNetworkController; }
    }

    /// <summary>
    /// Convenience to get or set the mech's raw network controller
    /// </summary>
    public NetBenchCharacter myNetworkControllerRaw {
        get { return unit.myNetworkControllerRaw; }
        set { unit.myNetworkControllerRaw = value; }
    }
    /// <summary>
    /// Returns the NetBench class altogether
    /// </summary>
    public NetBench netBench {
        // Returns null while the reader has no netBenchWrapper, rather than throwing.
        get {
            NetBench nb = null;
            if (reader.netBenchWrapper != null) {
                nb = reader.netBenchWrapper.netBench;
            }
            return nb;
        }
    }
    /// <summary>
    /// This Mech's network ID, as held by its unit
    /// </summary>
    public int validNetworkID {
        get { return unit.validNetworkID;  }
    }
    /// <summary>
    /// Returns true if this is the player's mech.
    /// </summary>
    public bool networkedLocalPlayer {
        get { return unit.networkedLocalPlayer; }
    }
    /// <summary>
    /// Returns true if this mech is the player's or a coach bot's
    /// </summary>
    public bool isLocalOrPlayer {
        get { return unit.isLocalOrPlayer; }
    }
    /// <summary>
    /// The network sub ID of this mech, as held by its unit
    /// </summary>
    public int myNetSubID {
        get { return unit.myNetSubID; }
        set { unit.myNetSubID = value; }
    }

    bool _net_jumping;
    public bool net_jumpNeed;
    /// <summary>
    /// Edge-triggered: a packet goes out only when the value actually changes. JumpNeed is sent on
    /// rising and JumpUnNeed on falling, both reliable, and only for the networked local player.
    /// Other mechs just track the flag.
    /// </summary>
    bool net_jumping {
        get {
            return _net_jumping;
        }
        set {
            if (value != _net_jumping) {
                if (value) {
                    if (networkedLocalPlayer) {
                        var packet = unit.Network_TriggerPacket(NetWrapper.DataType.JumpNeed, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                } else {
                    if (networkedLocalPlayer) {
                        var packet = unit.Network_TriggerPacket(NetWrapper.DataType.JumpUnNeed, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                }
                _net_jumping = value;
            }
        }
    }
    bool _net_fwdNeed;
    /// <summary>
    /// Same change-only scheme as net_jumping, using the ForwardNeed and ForwardUnNeed packet
    /// types.
    /// </summary>
    public bool net_fwdNeed {
        get {
            return _net_fwdNeed;
        }
        set {
            if (value != _net_fwdNeed) {
                if (value) {
                    if (networkedLocalPlayer) {
                        var packet = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardNeed, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                } else {
                    if (networkedLocalPlayer) {
                        var packet = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                }
                _net_fwdNeed = value;
            }
        }
    }
    bool _net_bwdNeed;
    /// <summary>
    /// Same change-only scheme as net_jumping, using the BackwardNeed and BackwardUnNeed packet
    /// types.
    /// </summary>
    public bool net_bwdNeed {
        get {
            return _net_bwdNeed;
        }
        set {
            if (value != _net_bwdNeed) {
                if (value) {
                    if (networkedLocalPlayer) {
                        var packet = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardNeed, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                } else {
                    if (networkedLocalPlayer) {
                        var packet = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed, -2);
                        netBench.SendReliableFile(packet, 1);
                    }
                }
                _net_bwdNeed = value;
            }
        }
    }

    LastPacketType _lastPacketType;

    /// <summary>
    /// Creates a bare GameObject at the position and builds a NetAILocal mech on it. The spawner,
    /// variant, control mode and IFF are all set before SetUp, which can depend on them. Remote
    /// announcement comes last, once the mech is set up.
    /// </summary>
    internal static Mech SpawnNetAILocal(VariantMini vari, IFF iFF, Vector3 position, CustomAreaMechSpawner camek = null) {
        GameObject go = new GameObject("Online bot");
        go.transform.position = position;
        Mech newMech = go.AddComponent<Mech>();
        newMech.localCamek = camek;
        newMech.variant = (Variant)vari;

        newMech.controlMode = UnitEntity.ControlMode.NetAILocal;
        newMech.iff = iFF;
        newMech.SetUp();
        // Sends variant and state without an IFF packet.
        newMech.RespawnOnRemote(-2, false); // For our friends, and those who are not us
        return newMech;
    }
    /// <summary>
    /// Order matters: variant data goes out before the forced state bundle, so a receiver knows the
    /// mech's layout before its state. The IFF packet is sent only when asked for.
    /// </summary>
    internal void RespawnOnRemote(int from = -2, bool appendIFF = false) {
        // send our variant information
        SendVariantAndRespawnData(from);
        // send our mech's state
        SendMainStateBundleForced(from); // primary information
                                         // send our IFF
        if (appendIFF) {
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.IFF, iff.id, -2), 1);
        }
    }

    int spacedPacketTimer = 0;

    /// <summary>
    /// Applies a knockback to the torso at the end of the current frame.
    /// </summary>
    internal void ImpactForceApply(Vector3 localizedPoint, Vector3 knockVector) {
        // A zero knock vector starts no coroutine. The recoil is deferred to end of frame, and
        // destruction is checked again at that point because the mech can be destroyed in between.
        if (knockVector.magnitude > 0) {
            StartCoroutine(ImpactForceApply_AfterFrame(localizedPoint, knockVector));
        }
    }
    IEnumerator ImpactForceApply_AfterFrame(Vector3 localizedPoint, Vector3 knockVector) {
        yield return new WaitForEndOfFrame();
        if (state != State.Destroyed) {
            TorsoTwistRecoil(localizedPoint, knockVector, true);
        }
    }

    /// <summary>
    /// Builds the packet carrying this mech's chassis and skin.
    /// </summary>
    public NetBenchPacket Network_VariantHeader(int destiny = -2) {
        // Payload is an int tag of 10, then the chassis as an int, then the skin. The tag
        // separates this record from the 11-tagged critical records sent under the same
        // VariantData type. The packet is only built here; the caller sends it.
        var customData = new NBPCustomData {
            dType = NetWrapper.DataType.VariantData,
            subID = myNetSubID
        };
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream)) {
            writer.Write(10);
            writer.Write((int)variant.chassis);
            writer.Write(variant.skin);
        }
        customData.data = stream.ToArray();
        return new NetBenchPacket {
            data1 = customData.sequenced,
            @from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
    }
    /// <summary>
    /// Sends the internal damage of every mech part.
    /// </summary>
    public void Network_VariantInternalDamage(int destiny = -2) {
        var customData = new NBPCustomData {
            dType = NetWrapper.DataType.VariantInternalDamage,
            subID = myNetSubID
        };
        // Fixed part order. The receiver must read the values in exactly this sequence, with left
        // arm and leg before right arm and leg.
        Critical.MechPart[] parts = {
            Critical.MechPart.Head, Critical.MechPart.TorsoC, Critical.MechPart.TorsoL, Critical.MechPart.TorsoR,
            Critical.MechPart.ArmL, Critical.MechPart.LegL, Critical.MechPart.ArmR, Critical.MechPart.LegR
        };
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream)) {
            foreach (Critical.MechPart part in parts) {
                writer.Write(variant.GetInternals_Damage(part));
            }
        }
        customData.data = stream.ToArray();
        var packet = new NetBenchPacket {
            data1 = customData.sequenced,
            @from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet, 1);
    }
    /// <summary>
    /// Sends the armor tonnage and the total armor of every armor location.
    /// </summary>
    public void Network_VariantArmor(int destiny = -2) {
        var customData = new NBPCustomData {
            dType = NetWrapper.DataType.VariantArmor,
            subID = myNetSubID
        };
        // Payload is armor tonnage followed by 11 per-location totals in this order, with back
        // torso locations right after their fronts. Network_VariantDamage uses the same layout.
        Critical.ArmorPointLocation[] locations = {
            Critical.ArmorPointLocation.Head,
            Critical.ArmorPointLocation.TorsoC, Critical.ArmorPointLocation.TorsoC_B,
            Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoL_B,
            Critical.ArmorPointLocation.TorsoR, Critical.ArmorPointLocation.TorsoR_B,
            Critical.ArmorPointLocation.ArmL, Critical.ArmorPointLocation.LegL,
            Critical.ArmorPointLocation.ArmR, Critical.ArmorPointLocation.LegR
        };
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream)) {
            writer.Write(variant.armorTons);
            foreach (Critical.ArmorPointLocation location in locations) {
                writer.Write(variant.GetArmor_Total(location));
            }
        }
        customData.data = stream.ToArray();
        var packet = new NetBenchPacket {
            data1 = customData.sequenced,
            @from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet, 1);
    }
    /// <summary>
    /// Sends the armor tonnage and the total damage of every armor location.
    /// </summary>
    public void Network_VariantDamage(int destiny = -2) {
        var customData = new NBPCustomData {
            dType = NetWrapper.DataType.VariantDamage,
            subID = myNetSubID
        };
        // Same layout as Network_VariantArmor, but carrying damage totals instead of armor totals.
        Critical.ArmorPointLocation[] locations = {
            Critical.ArmorPointLocation.Head,
            Critical.ArmorPointLocation.TorsoC, Critical.ArmorPointLocation.TorsoC_B,
            Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoL_B,
            Critical.ArmorPointLocation.TorsoR, Critical.ArmorPointLocation.TorsoR_B,
            Critical.ArmorPointLocation.ArmL, Critical.ArmorPointLocation.LegL,
            Critical.ArmorPointLocation.ArmR, Critical.ArmorPointLocation.LegR
        };
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream)) {
            writer.Write(variant.armorTons);
            foreach (Critical.ArmorPointLocation location in locations) {
                writer.Write(variant.GetDamage_Total(location));
            }
        }
        customData.data = stream.ToArray();
        var packet = new NetBenchPacket {
            data1 = customData.sequenced,
            @from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet, 1);
    }
    /// <summary>
    /// Sends every critical of the variant, one packet each, if this is the player's mech.
    /// </summary>
    public void Network_SendVariantCriticals(int destiny = -2) {
        if (networkedLocalPlayer) {
            // One reliable packet per critical, each tagged 11. Fields: blueprint id, part,
            // customInt1, group, three flags and two floats, in that order. A failed send is
            // logged and the loop moves on to the next critical.
            foreach (Critical crit in variant.criticals) {
                var customData = new NBPCustomData {
                    dType = NetWrapper.DataType.VariantData,
                    subID = myNetSubID
                };
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream)) {
                    writer.Write(11);
                    writer.Write(crit.blueprint.id);
                    writer.Write((int)crit.mechPart);
                    writer.Write(crit.customInt1);
                    writer.Write((int)crit.group);
                    writer.Write(crit.customFlag1);
                    writer.Write(crit.customFlag2);
                    writer.Write(crit.customFlag3);
                    writer.Write(crit.customFloat1);
                    writer.Write(crit.customFloat2);
                }
                customData.data = stream.ToArray();
                var packet = new NetBenchPacket {
                    data1 = customData.sequenced,
                    @from = reader.netBenchWrapper.netBench.myClientID,
                    to = destiny
                };
                UnityEngine.Networking.NetworkError error = netBench.SendReliableFile(packet, 1);
                if (error != UnityEngine.Networking.NetworkError.Ok) {
                    Debug.LogError("Error: " + error);
                }
            }
        }
    }
    /// <summary>
    /// Builds a packet with the changed parts of the mech's state, one kind after another. Returns null when nothing changed.
    /// </summary>
    public NetBenchPacket Network_StateBundle(int destiny = -2, bool forceUpdate = false) {
        var customData = new NBPCustomData {
            dType = NetWrapper.DataType.Vectors,
            subID = myNetSubID
        };
        // Soft cap per bundle. Each kind is attempted only while bytesUsed is under 32, unless
        // forced. Example with all values changed: rotation writes 4+4 = 8, torso 12 (total 20),
        // vertical speed 8 (28), turn stick 8 (36). At 36 the coordinates step is skipped and
        // `_lastPacketType` stays at Coordinates, so a later call resumes there.
        long byteBudget = 32;
        long bytesUsed = 0;
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // With no kind recorded yet, the rotation in the cycle starts first.
        if (_lastPacketType == default(LastPacketType)) {
            _lastPacketType = LastPacketType.Rotation;
        }
        // Each kind below is written as an int tag followed by its float values, and only when the
        // value differs from the last one sent. After writing, the sent value is stored in netVars
        // and the cursor moves on to the next kind.
        if (_lastPacketType == LastPacketType.Rotation && (bytesUsed < byteBudget || forceUpdate)) {
            float nodeDirection = mNode.nodeDirection;
            if (nodeDirection != netVars.oldNodeDirection || forceUpdate) {
                long start = stream.Length;
                writer.Write(2);
                writer.Write(nodeDirection);
                bytesUsed += stream.Length - start;
                netVars.oldNodeDirection = nodeDirection;
            }
            _lastPacketType = LastPacketType.Torso;
        }
        if (_lastPacketType == LastPacketType.Torso && (bytesUsed < byteBudget || forceUpdate)) {
            if (torsoTwist.x != netVars.oldTorsoX || torsoTwist.y != netVars.oldTorsoY || forceUpdate) {
                long start = stream.Length;
                writer.Write(9);
                writer.Write(torsoTwist.x);
                writer.Write(torsoTwist.y);
                bytesUsed += stream.Length - start;
                netVars.oldTorsoX = torsoTwist.x;
                netVars.oldTorsoY = torsoTwist.y;
            }
            _lastPacketType = LastPacketType.VerticalSpeed;
        }
        if (_lastPacketType == LastPacketType.VerticalSpeed && (bytesUsed < byteBudget || forceUpdate)) {
            // Vertical speed is sent only while airborne, unless forced.
            if ((mNode.airborne && netVars.oldYSpeed != mNode.speedVertical) || forceUpdate) {
                long start = stream.Length;
                writer.Write(4);
                writer.Write(mNode.speedVertical);
                bytesUsed += stream.Length - start;
                netVars.oldYSpeed = mNode.speedVertical;
            }
            _lastPacketType = LastPacketType.TurnSpeedStick;
        }
        if (_lastPacketType == LastPacketType.TurnSpeedStick && (bytesUsed < byteBudget || forceUpdate)) {
            if (netVars.oldTSspeed != mNode.turningSpeedStick || forceUpdate) {
                long start = stream.Length;
                writer.Write(12);
                writer.Write(mNode.turningSpeedStick);
                bytesUsed += stream.Length - start;
                netVars.oldTSspeed = mNode.turningSpeedStick;
            }
            _lastPacketType = LastPacketType.Coordinates;
        }
        if (_lastPacketType == LastPacketType.Heat && (bytesUsed < byteBudget || forceUpdate)) {
            if (netVars.oldHeat != heat || forceUpdate) {
                long start = stream.Length;
                writer.Write(8);
                writer.Write(heat);
                bytesUsed += stream.Length - start;
                netVars.oldHeat = heat;
            }
            _lastPacketType = LastPacketType.Coordinates;
        }
        // Each axis has its own tag and change check, so moving along one axis costs 8 bytes
        // rather than 24.
        if (_lastPacketType == LastPacketType.Coordinates && (bytesUsed < byteBudget || forceUpdate)) {
            if (mNode.transform.position.x != netVars.oldPosX || forceUpdate) {
                long start = stream.Length;
                writer.Write(5);
                writer.Write(mNode.transform.position.x);
                bytesUsed += stream.Length - start;
                netVars.oldPosX = mNode.transform.position.x;
            }
            if (mNode.transform.position.y != netVars.oldPosY || forceUpdate) {
                long start = stream.Length;
                writer.Write(6);
                writer.Write(mNode.transform.position.y);
                bytesUsed += stream.Length - start;
                netVars.oldPosY = mNode.transform.position.y;
            }
            if (mNode.transform.position.z != netVars.oldPosZ || forceUpdate) {
                long start = stream.Length;
                writer.Write(7);
                writer.Write(mNode.transform.position.z);
                bytesUsed += stream.Length - start;
                netVars.oldPosZ = mNode.transform.position.z;
            }
            _lastPacketType = LastPacketType.Aim;
        }
        // Aim point is written as tag 3 and three floats (16 bytes) whenever the aim position
        // differs from the last one sent.
        if (_lastPacketType == LastPacketType.Aim && (bytesUsed < byteBudget || forceUpdate)) {
            if (netVars.oldAimPoint != aimPoint.position || forceUpdate) {
                long start = stream.Length;
                writer.Write(3);
                writer.Write(aimPoint.position.x);
                writer.Write(aimPoint.position.y);
                writer.Write(aimPoint.position.z);
                bytesUsed += stream.Length - start;
                netVars.oldAimPoint = aimPoint.position;
            }
            _lastPacketType = LastPacketType.Movement;
        }
        // When nothing was written, the result is null, and callers must not send it.
        if (stream.Length != 0) {
            customData.data = stream.ToArray();
            return new NetBenchPacket {
                data1 = customData.sequenced,
                @from = reader.netBenchWrapper.netBench.myClientID,
                to = destiny
            };
        }
        return null;
    }
    /// <summary>
    /// Sends the heat inflicted on this mech.
    /// </summary>
    public void Network_InflictedHeatSend(float inflictedHeat, int destiny = -2) {
        var customData = new NBPCustomData {
            dType = NetWrapper.DataType.InfHeatData,
            subID = myNetSubID
        };
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream)) {
            // Carries the controller's client id and sub id in the payload alongside the heat
            // value, in that order.
            writer.Write(myNetworkController.myClientData.id);
            writer.Write(myNetSubID);
            writer.Write(inflictedHeat);
        }
        customData.data = stream.ToArray();
        var packet = new NetBenchPacket {
            data1 = customData.sequenced,
            @from = reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
        netBench.SendReliableFile(packet, 1);
    }

    #region Sounds
    bool startMoving;
    float animTimeBeforeStop;

    #endregion

    bool _torsoTwistLock;
    Vector2 _torsoLock_mousePosition;
    float torsoTwistLockToggleTimer;

    CameraMode _cameraMode;

    /// <summary>
    /// Converts a chassis into the full game it comes from.
    /// </summary>
    /// <param name="chas">The chassis to convert.</param>
    /// <returns>The game the chassis comes from.</returns>
    internal static ChassisGame ChassisFromGame(Chassis chas) {
        // Explicitly listed chassis map to PM or UnMech3. Any chassis not listed, including new
        // enum values, falls to Mech3.
        switch (chas) {
            case Chassis.Atlas:
            case Chassis.Awesome:
            case Chassis.Centurion:
            case Chassis.Clint:
            case Chassis.Masakari:
            case Chassis.Ryoken:
                return ChassisGame.PM;
            case Chassis.Catapult:
            case Chassis.Raven:
            case Chassis.Loki:
            case Chassis.Hollander:
            case Chassis.BlackHawkKU:
            case Chassis.ClintIS:
            case Chassis.BlackHawkSd:
            case Chassis.CenturionOM:
                return ChassisGame.UnMech3;
            default:
                return ChassisGame.Mech3;
        }
    }
    /// <summary>
    /// Returns whether this chassis is available in the current year.
    /// </summary>
    /// <param name="chas">The chassis in question</param>
    /// <returns>Whether this chassis is available in the current year</returns>
    internal static bool ChassisAvailable(Chassis chas) {
        // Chassis newer than Main.year are never available. PM chassis depend on PM data settings.
        // Among UnMech3 chassis only Catapult is allowed, and Mech3 chassis always are.
        if (ChasYear(chas) <= Main.year) {
            // check chassis source game to see if year reserve should be the default or not
            switch (ChassisFromGame(chas)) {
                case ChassisGame.PM:
                    // When networked, this parses as !fullAuthLocal || (wrapper.usePMData &&
                    // reader.usePMData). Example: fullAuthLocal true, wrapper true, local false
                    // gives false. With fullAuthLocal false the result is true whatever the flags
                    // say.
                    if (Main.reader.networked) {
                        // If authoritative off, reserved for everyone
                        // If authoritative on, reserved depending on the local player's settings
                        return !Main.reader.network.fullAuthLocal || Main.reader.netBenchWrapper.usePMData && Main.reader.usePMData;
                    } else {
                        return Main.reader.usePMData;
                    }
                case ChassisGame.UnMech3:
                    return chas == Chassis.Catapult;
                case ChassisGame.Mech3:
                    return true;
            }
        }
        return false;
    }

    #region animation stuff

    private float aimInaccuracyTimer;
    private Vector3 aimInaccuracyMax;
    private Vector3 aimInaccuracy;

    internal OpPointNode selOpPoint;

    /// <summary>
    /// Cached mech animation files for Walk, Trot and Stand animations 
    /// </summary>
    static LinkedList<CachedMechAnimation> _cachedMechAnimations;

    private float camEjectAccel;

    /// <summary>
    /// The rotation currently applied to the camera for poise/stability checking.
    /// </summary>
    public Quaternion torsoTwistRotation;
    /// <summary>
    /// The rotation applied to the camera to prevent cockpit-sway 
    /// </summary>
    public Quaternion torsoTwistCameraRotation;
    public Vector3 torsoTwist;
    Quaternion cameraBanking;
    public Vector3 torsoNudge;
    public Quaternion turningRotationPush;
    Vector3 shit;
    internal bool onHTAL;
    internal float landNudgeTimer;

    // Settings
    /// <summary>
    /// Camera node that the camera should be looking at.
    /// </summary>
    Transform cameraNodes_center;
    Transform cameraNode_2;
    Transform cameraNode_3;
    #endregion

    /// <summary>
    /// The high terrain speed limiter.
    /// </summary>
    float topSpeedLimit;

    /// <summary>
    /// The damage-carrying left hip actuator of the mech.
    /// </summary>
    internal Critical hipActuatorL;
    /// <summary>
    /// The damage-carrying right hip actuator of the mech.
    /// </summary>
    internal Critical hipActuatorR;
    /// <summary>
    /// Extra unit space rotation to shove onto the camera.
    /// </summary>
    internal Quaternion extraCameraRotation;

    public RegionCollidee regCol;

    internal bool targetClaimed;
}
