using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The common unit of a mech, vehicle or turret: team, control, targeting, radar and the network
/// identity. The owner (Mech, Vehicle or Turret) creates it on first use and reads most of its
/// state from here.
/// </summary>
public class UnitEntity : UnitComponent
{
    public enum UnitType { Mech, Vehicle, Turret }
    /// <summary>
    /// The modes up to NetAIRemote are simulated or replayed on this client and fire their weapons
    /// here; Empty is a unit nobody controls any more.
    /// </summary>
    public enum ControlMode { AI, Player, NetAILocal, Networked, NetAIRemote, Empty }
    /// <summary>
    /// Single and Linked fire the selected weapon (Linked moves on to the next weapon of its group
    /// after each trigger pull); Group fires every weapon of the selected groups.
    /// </summary>
    public enum FireMode { Single, Linked, Group }

    public UnitType unitType;
    public object owner;
    public IFF iff;
    public ControlMode controlMode;
    public FireMode fireMode = FireMode.Linked;
    public Critical.Group weaponGroup = Critical.Group.Group1;
    public float heat;
    public CustomAreaMechSpawner localCamek;
    public SelfCam selfCam;

    public Mech mechOwner { get { return owner as Mech; } }
    public Turret turretOwner { get { return owner as Turret; } }
    public Vehicle vehicleOwner { get { return owner as Vehicle; } }

    Transform _aimPoint;
    /// <summary>
    /// The point the unit aims at; its own scene object, removed by the owner when it goes.
    /// </summary>
    public Transform aimPoint
    {
        get
        {
            if (_aimPoint == null)
            {
                _aimPoint = new GameObject("Aim point").transform;
                _aimPoint.position = transform.position;
            }
            return _aimPoint;
        }
    }

    /// <summary>
    /// Registers the unit in Main's unit list and gives it its selfie camera.
    /// </summary>
    public void SetUp()
    {
        if (!Main.reader.units.Contains(this))
            Main.reader.units.Add(this);
        if (selfCam == null)
            selfCam = new SelfCam(this);
    }

    /// <summary>The unit of a turret or vehicle: added to its object and set up on first use.</summary>
    public static UnitEntity Of(MonoBehaviour owner, UnitType type, ref UnitEntity unit)
    {
        if (unit == null)
        {
            unit = owner.gameObject.AddComponent<UnitEntity>();
            unit.unitType = type;
            unit.owner = owner;
            unit.SetUp();
        }
        return unit;
    }

    void OnDestroy()
    {
        if (Main.reader != null)
            Main.reader.units.Remove(this);
        target = null;
        DestroyRadarIcon();
    }

    void Update()
    {
        // AI damage tallies are kept while hits keep coming and dropped a second after the last.
        if (accumulatedDamageDumpTimer > 0)
        {
            accumulatedDamageDumpTimer = Mathf.MoveTowards(accumulatedDamageDumpTimer, 0, Time.deltaTime);
            if (accumulatedDamageDumpTimer == 0)
                accumulatedDamage.Clear();
        }
    }

    public MovementNode mNode { get { return mechOwner != null ? mechOwner.mNode : null; } }

    /// <summary>
    /// The body that others aim at: a mech's torso, otherwise the unit's own transform.
    /// </summary>
    public Transform mainBody
    {
        get
        {
            if (mechOwner != null && mechOwner.torso != null)
                return mechOwner.torso;
            return transform;
        }
    }

    public bool alive
    {
        get
        {
            if (mechOwner != null)
                return mechOwner.state != Mech.State.Destroyed;
            if (turretOwner != null)
                return turretOwner.health > 0;
            return this != null && gameObject.activeInHierarchy;
        }
    }

    public bool power
    {
        get
        {
            if (mechOwner != null)
                return mechOwner.power;
            return alive;
        }
        set
        {
            if (mechOwner != null)
                mechOwner.power = value;
        }
    }

    public Dictionary<int, Weapon> weapons
    {
        get
        {
            if (mechOwner != null)
                return mechOwner.weapons;
            Dictionary<int, Weapon> list = new Dictionary<int, Weapon>();
            if (turretOwner != null)
                for (int i = 0; i < turretOwner.weapons.Count; i++)
                    list.Add(i, turretOwner.weapons[i]);
            return list;
        }
    }

    public Weapon currentWeapon
    {
        get
        {
            return mechOwner != null ? mechOwner.currentWeapon : null;
        }
        set
        {
            if (mechOwner != null)
                mechOwner.currentWeapon = value;
        }
    }

    public string pilotName
    {
        get
        {
            if (controlMode == ControlMode.Player)
                return Main.reader.quickSettings.playerName;
            if (myNetworkControllerRaw != null && myNetworkControllerRaw.myClientData != null)
                return myNetworkControllerRaw.myClientData.clientName;
            if (mechOwner != null)
                return Mech.ChassisLoreName(mechOwner.chassis, iff != null ? iff.teamType : IFF.TeamType.InnerSphere) + " pilot";
            return gameObject.name;
        }
    }

    #region Damage tallies
    Dictionary<Weapon, float> _accumulatedDamage;
    /// <summary>
    /// Damage dealt by each of this unit's weapons in the current run of hits (AI units).
    /// </summary>
    public Dictionary<Weapon, float> accumulatedDamage
    {
        get
        {
            if (_accumulatedDamage == null)
                _accumulatedDamage = new Dictionary<Weapon, float>();
            return _accumulatedDamage;
        }
    }
    public float accumulatedDamageDumpTimer;
    #endregion

    #region Targeting
    object _target;
    /// <summary>
    /// A UnitEntity or a ZAnimDefRefNode (a breakable structure). Targeted units know who targets
    /// them, and the player's networked units tell the others.
    /// </summary>
    public object target
    {
        get
        {
            return _target;
        }
        set
        {
            if (value != _target)
            {
                if (targetUnit != null)
                    targetUnit.targetedBy.Remove(this);
                _target = value;
                if (targetUnit != null && !targetUnit.targetedBy.Contains(this))
                    targetUnit.targetedBy.Add(this);
                if (networkedLocalPlayer)
                    Network_TargetState(-2);
            }
        }
    }
    public UnitEntity targetUnit { get { return _target as UnitEntity; } }
    public ZAnimDefRefNode targetStructure { get { return _target as ZAnimDefRefNode; } }
    public Transform targetMainBody
    {
        get
        {
            if (targetUnit != null)
                return targetUnit.mainBody;
            if (targetStructure != null)
                return targetStructure.transform;
            return null;
        }
    }
    /// <summary>
    /// The centre of the target's body: the middle of its collider when it has one.
    /// </summary>
    public Vector3 targetMainBodyCenter
    {
        get
        {
            Transform body = targetMainBody;
            if (body == null)
                return Vector3.zero;
            Collider c = body.GetComponent<Collider>();
            if (c != null)
                return c.bounds.center;
            return body.position;
        }
    }
    List<UnitEntity> _targetedBy;
    public List<UnitEntity> targetedBy
    {
        get
        {
            if (_targetedBy == null)
                _targetedBy = new List<UnitEntity>();
            return _targetedBy;
        }
    }
    #endregion

    #region Radar
    MainUI.RadarIcon _radarIcon;
    /// <summary>
    /// Built on first read while the HUD radar exists.
    /// </summary>
    public MainUI.RadarIcon radarIcon
    {
        get
        {
            if (_radarIcon == null && MainUI.mainUI != null && MainUI.mainUI.radarUI != null)
                _radarIcon = new MainUI.RadarIcon(owner);
            return _radarIcon;
        }
    }
    public void DestroyRadarIcon()
    {
        if (_radarIcon != null)
        {
            if (_radarIcon.main != null)
                Destroy(_radarIcon.main.gameObject);
            _radarIcon = null;
        }
    }

    /// <summary>
    /// Whether this unit's radar picks up b under the area's radar feed: ComStar shows every unit,
    /// LOS the ones in line of sight, Seismic the ones that move. A blackout shows none.
    /// </summary>
    public bool CanDetectOnRadar(UnitEntity b, CustomAreaData.RadarFeed feed)
    {
        if ((feed & CustomAreaData.RadarFeed.ComStar) != 0)
            return true;
        if ((feed & CustomAreaData.RadarFeed.LOS) != 0 && Mech.CanSeePoint(b.mainBody.position, mainBody.position))
            return true;
        if ((feed & CustomAreaData.RadarFeed.Seismic) != 0 && b.mNode != null && b.mNode.absoluteSpeed > 0)
            return true;
        return false;
    }
    #endregion

    #region Network
    public NetBenchCharacter myNetworkControllerRaw;
    /// <summary>
    /// The unit's network controller, created on first read.
    /// </summary>
    public NetBenchCharacter myNetworkController
    {
        get
        {
            if (myNetworkControllerRaw == null)
                myNetworkControllerRaw = new NetBenchCharacter { owner = this };
            return myNetworkControllerRaw;
        }
    }
    /// <summary>
    /// The client that runs this unit: this client for its own units, else the controller's client.
    /// </summary>
    public int validNetworkID
    {
        get
        {
            if (networkedLocalPlayer)
                return Main.reader.netBenchWrapper.netBench.myClientID;
            if (myNetworkControllerRaw != null && myNetworkControllerRaw.myClientData != null)
                return myNetworkControllerRaw.myClientData.id;
            return -1;
        }
    }
    /// <summary>
    /// The player's mech or an area bot this client runs, in a networked game.
    /// </summary>
    public bool networkedLocalPlayer
    {
        get { return Main.reader.networked && (controlMode == ControlMode.Player || controlMode == ControlMode.NetAILocal); }
    }
    public bool isLocalOrPlayer
    {
        get { return controlMode == ControlMode.Player || controlMode == ControlMode.AI || controlMode == ControlMode.NetAILocal; }
    }
    public bool remoteAIorOnlinePlayer
    {
        get { return controlMode == ControlMode.Networked || controlMode == ControlMode.NetAIRemote; }
    }

    static int subIDCounter;
    int _myNetSubID = -1;
    /// <summary>
    /// -1 is a client's own mech; each bot a client runs gets its own number on first read.
    /// </summary>
    public int myNetSubID
    {
        get
        {
            if (_myNetSubID == -1 && controlMode == ControlMode.NetAILocal)
                _myNetSubID = subIDCounter++;
            return _myNetSubID;
        }
        set
        {
            _myNetSubID = value;
        }
    }
    /// <summary>
    /// Drops the sub ID; with newID a fresh one is given at once.
    /// </summary>
    public void ResetSubID(bool newID)
    {
        _myNetSubID = newID ? subIDCounter++ : -1;
    }

    NetBenchPacket Network_Packet(NetWrapper.DataType dType, byte[] data, int destiny)
    {
        var customData = new NBPCustomData { dType = dType, subID = myNetSubID, data = data };
        return new NetBenchPacket
        {
            data1 = customData.sequenced,
            @from = Main.reader.netBenchWrapper.netBench.myClientID,
            to = destiny
        };
    }
    /// <summary>
    /// A packet that carries only its type.
    /// </summary>
    public NetBenchPacket Network_TriggerPacket(NetWrapper.DataType dType, int destiny = -2)
    {
        return Network_Packet(dType, null, destiny);
    }
    public NetBenchPacket Network_IntPacket(NetWrapper.DataType dType, int value, int destiny = -2)
    {
        return Network_Packet(dType, System.BitConverter.GetBytes(value), destiny);
    }
    public NetBenchPacket Network_FloatPacket(NetWrapper.DataType dType, float value, int destiny = -2)
    {
        return Network_Packet(dType, System.BitConverter.GetBytes(value), destiny);
    }
    /// <summary>
    /// Sends the current target as its client and sub ID; -1 for none.
    /// </summary>
    public void Network_TargetState(int destiny = -2)
    {
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(targetUnit != null ? targetUnit.validNetworkID : -1);
            writer.Write(targetUnit != null ? targetUnit.myNetSubID : -1);
        }
        Main.reader.netBenchWrapper.netBench.SendReliableFile(Network_Packet(NetWrapper.DataType.TargetChange, stream.ToArray(), destiny), 1);
    }
    #endregion

    /// <summary>
    /// The unit's picture on the damage panel, shown while the panel has the unit selected.
    /// </summary>
    public class SelfCam
    {
        public bool selected;
        public RenderTexture selfie;

        public SelfCam(UnitEntity unit)
        {
            selfie = new RenderTexture(128, 128, 16);
            selfie.name = unit.gameObject.name + " selfie";
        }
    }
}
