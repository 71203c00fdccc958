/*
 * Client-side network glue for a multiplayer session. Each Update, while networked and not loading
 * a world, it drains netBench.dataPackets and dispatches each packet by message type. Packets of
 * any unlisted type are decoded as typed custom data that drive remote units. Server-held
 * persistent records are mirrored into four lookups (custom areas, mech spawners, area assets and
 * per-shard z node states); packets that touch them during a world load are parked in
 * holdOutPackets and replayed on the next frame. Outgoing helpers send this client's name, stats,
 * shard and scores, compose and submit custom areas from console commands, upload or fetch cached
 * chime files, and send record removals one at a time from a coroutine.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System;
using System.Net;
using UnityEngine;
using UnityEngine.UI;

public class NetWrapper : MonoBehaviour
{
    public static WeldatraURI uriData;

    /// <summary>
    /// Custom areas keyed by the area's own ID, not by its record id. NonSerialized keeps Unity
    /// from saving this dictionary with the component, and the customAreas property creates it on
    /// first access, so callers of the property never get null. Within this class only
    /// UI_CustomAreaAdd, UI_CustomAreaRemove and the Clear in RemoveAllOnlineObjects change it.
    /// </summary>
    [NonSerialized]
    public Dictionary<int, CustomAreaData> _customAreas;
	public Dictionary<int, CustomAreaData> customAreas {
		get {
			if (_customAreas == null) {
				_customAreas = new Dictionary<int, CustomAreaData> ();
			}
			return _customAreas;
		}
	}

    /// <summary>
    /// Area being composed by the console commands: newareadata creates it, most area* commands
    /// fill its fields, and areasubmit sends it for allocation and sets it back to null. It is
    /// static, so every NetWrapper shares it. While it is non-null, the two-value form of
    /// areavisible refuses to run.
    /// </summary>
    public static CustomAreaData newAreaData;

    /// <summary>
    /// Mech spawners keyed by their persistent record id (data.id at insertion), so a spawner's
    /// pdu.id and its key are the same number. PDU_LocalNetObjectRemove and the PersistentDataPatch
    /// handler both rely on that when they use pdu.id as the key.
    /// </summary>
    [NonSerialized]
    public Dictionary<int, CustomAreaMechSpawner> _customAMekSpawn;
	public Dictionary<int, CustomAreaMechSpawner> customAMekSpawn {
		get {
			if (_customAMekSpawn == null) {
				_customAMekSpawn = new Dictionary<int, CustomAreaMechSpawner> ();
			}
			return _customAMekSpawn;
		}
	}

    /// <summary>
    /// Area assets keyed by persistent record id. AllocationConfirm and CompletePersistentData
    /// packets fill it, and PersistentDataPatch replaces entries in place. ClearOpPoints and
    /// PDU_LocalNetObjectRemove call Destroy on entries rather than removing their keys here.
    /// </summary>
    [NonSerialized]
    public Dictionary<int, AreaAsset> _customAreaAssets;
	public Dictionary<int, AreaAsset> customAreaAssets {
		get {
			if (_customAreaAssets == null) {
				_customAreaAssets = new Dictionary<int, AreaAsset> ();
			}
			return _customAreaAssets;
		}
	}

    /// <summary>
    /// Networked z node states, two levels deep: the outer key is a shard channel and the inner key
    /// is the node name. A name is stored at most once per shard. When a second record arrives with
    /// an existing name, AllocationConfirm asks for that newer record's removal instead of storing
    /// it.
    /// </summary>
    [NonSerialized]
    private Dictionary<int, Dictionary<string, NetworkedZNodeState>> _netZNodes;
	public Dictionary<int, Dictionary<string, NetworkedZNodeState>> netZNodes {
		get {
			if (_netZNodes == null) {
				_netZNodes = new Dictionary<int, Dictionary<string, NetworkedZNodeState>> ();
			}
			return _netZNodes;
		}
	}

    /// <summary>
    /// Get-or-create for one shard's node table. A missing shard gets an empty dictionary, which is
    /// stored before it is returned, so the result is never null and later additions made through
    /// it show up in netZNodes.
    /// </summary>
    public Dictionary<string, NetworkedZNodeState> NetZNodeList(int shard) {
        Dictionary<string, NetworkedZNodeState> output = null;

        if (!netZNodes.TryGetValue(shard, out output)) {
            output = new Dictionary<string, NetworkedZNodeState>();
            netZNodes.Add(shard, output);
        }

        return output;
    }

    /// <summary>
    /// Local z node states waiting to be sent, keyed by node name. NetZnodeStateQue_Process sends
    /// and removes one entry per networked Update, so a burst of N queued changes takes N frames to
    /// go out.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, NetworkedZNodeState> _netZnodeQue;
	public Dictionary<string, NetworkedZNodeState> netZnodeQue {
		get {
			if (_netZnodeQue == null) {
				_netZnodeQue = new Dictionary<string, NetworkedZNodeState> ();
			}
			return _netZnodeQue;
		}
	}

    /// <summary>
    /// Record removal queue in two halves. cleanupListA is what PDUList_CleanupRutine walks and
    /// sends. Marks made while that coroutine runs go to cleanupListB instead, because adding to a
    /// List under an active foreach throws. B is moved into A once the pass ends.
    /// </summary>
    private List<NetBenchPersistentData> cleanupListA = new List<NetBenchPersistentData>();
    private List<NetBenchPersistentData> cleanupListB = new List<NetBenchPersistentData>();

    /// <summary>
    /// Packets that arrived while Main.loadingWorld was set, for message types that need the world.
    /// They are re-queued at the start of the next networked Update. SendTeamDefeat also puts its
    /// own outgoing packet here, so this client handles it as if it had been received.
    /// </summary>
    private List<NetBenchPacket> holdOutPackets = new List<NetBenchPacket>();

    /// <summary>
    /// Resolves a host name synchronously, so the calling thread blocks for the DNS lookup. The
    /// first entry of the address list is returned, whatever its address family. An empty list
    /// returns the input unchanged, while a failed lookup throws from Dns.GetHostEntry instead of
    /// falling back.
    /// </summary>
    public static string GetIP(string url){
        IPHostEntry _IPHostEntry = Dns.GetHostEntry(url);

        //Returns the first resolved IP address; If none, then returns the url
        if (_IPHostEntry.AddressList.Length > 0){
            return _IPHostEntry.AddressList[0].ToString();
        }
        return url;
    }

    /// <summary>
    /// Variants being assembled from other clients' VariantData packets, keyed first by sender
    /// client id and then by sub id. A VariantHeader creates the entry, and Critical, armor and
    /// damage packets fill it. CompileVariant or CompileVariantBot then turns it into a mech and
    /// removes it. ClientQuit and a shard move drop the sender's whole entry.
    /// </summary>
    [NonSerialized]
    private Dictionary<int, Dictionary<int, Variant>> _incomingVariants;
	public Dictionary<int, Dictionary<int, Variant>> incomingVariants {
		get {
			if (_incomingVariants == null) {
				_incomingVariants = new Dictionary<int, Dictionary<int, Variant>> ();
			}
			return _incomingVariants;
		}
	}

    /// <summary>
    /// Seconds of continuous networked, non-loading Updates. It is reset to zero whenever that
    /// condition fails, so the shard re-check in Update waits a little over one second after
    /// joining and after every world load.
    /// </summary>
    private float startTimer;

    void Start(){

    }

    /// <summary>
    /// Default year. ProperDisconnect puts it back, and it is replaced when the server sends the
    /// int variable named year.
    /// </summary>
    internal int year = 3068;
    /// <summary>
    /// Set by a GRarrayConvert packet after NetAdminLogin and cleared by ProperDisconnect. The
    /// sflag, svar, schimebegin and schimeend console commands check it.
    /// </summary>
    public bool admin;

    internal AreaAsset selectedStartOpPoint;

    /// <summary>
    /// Per-frame packet pump, and the order matters. Held packets are appended first, then every
    /// packet in netBench.dataPackets is handled in list order. The list is then cleared, and
    /// finally one queued z node state is sent. Nothing here runs while not networked or while a
    /// world is loading.
    /// </summary>
    void Update()
    {
        if(networked && !Main.loadingWorld){
            // After the one-second settle time, a fully authenticated client whose shard no longer
            // matches Main.worldID announces its new shard. UpdateSceneShard copies Main.worldID
            // into myShardChannel, so this fires once per world change rather than every frame.
            if (startTimer > 1)
            {
                if (netBench.fullAuthLocal)
                    if (netBench.myShardChannel != Main.worldID)
                        UpdateSceneShard();
            }
            else
                startTimer += Time.deltaTime;

            // Held packets go to the end of dataPackets, after anything that arrived since the
            // last frame, so they are handled after newer packets. A packet that still cannot be
            // handled is parked again below.
            for (int d = 0; d < holdOutPackets.Count; d++) {
                netBench.dataPackets.Add(holdOutPackets[d]);
            }

            // Cleared before the foreach so that a packet parked again during this pass is kept
            // only once, for the next frame. Parking goes to this list rather than to dataPackets,
            // because dataPackets is being enumerated and adding to it would throw.
            holdOutPackets.Clear();

            foreach (NetBenchPacket p in netBench.dataPackets)
            {
                // A client id of -1 means this client has not been given an id yet. Until then
                // only ConnTerminated is acted on, in the else branch at the bottom of the loop.
                if (netBench.myClientID != -1)
                {
                    // Stays true for every message type named in the switch; only the default
                    // branch clears it. When it is false and the packet has data1, the packet is
                    // decoded as NBPCustomData after the switch. Anything that is not a listed
                    // control message is therefore treated as unit or game data.
                    bool useConsoleEntry = true;
                    switch (p.msgType)
                    {
                        case NetBenchPacket.MessageType.IDget:
                            // Answers an id request with Application.version as ASCII bytes. Under
                            // Encoding.ASCII, any character outside ASCII becomes '?'.
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.GiveGameVersion, data1 = System.Text.Encoding.ASCII.GetBytes(Application.version), from = netBench.myClientID });
                            break;
                        // Full authentication completes the join. A joining UI moves on to the
                        // lobby, then this client's name and stats are sent to the default
                        // destination. The chime files are checked a few seconds later by
                        // RequestBasicFiles.
                        case NetBenchPacket.MessageType.FullAuth:
                            if (ui != null)
                                if (ui.stage == MainUI.Stage.MultiplayerJoining)
                                {
                                    ui.stage = MainUI.Stage.MultiplayerLobby_Goto;
                                    MPScreen.CreateLobbyUI();
                                }
                            SendPlayerName();
                            UpdateStats();
                            StartCoroutine(RequestBasicFiles());
                            break;
                        // A new client gets this client's name and stats addressed to it directly.
                        // The shard is announced with the unidirectional message type to the
                        // default destination; receivers do not answer that type, so this cannot
                        // start an exchange of shard replies.
                        case NetBenchPacket.MessageType.NewClient:
                            SendPlayerName(p.from);
                            UpdateStats(p.from);
                            UpdateSceneShard(-2, true);
                            if(!Main.minimal){
                                MainUI.UISoundPlayback(MainUI.UIaudio, MainUI.ui_sfx_button6.clip, 1f);
                                if (ui.stage == MainUI.Stage.InGame)
                                    HDock.AddEntry("A dropship just arrived to orbital drop corridor.", 0);
                            }
                            break;
                        // Both replies carry the file name as serialized data. CacheCRCCorrect
                        // means the local copy may be used, unless it has vanished, in which case
                        // it is fetched. CacheCRCWrong always fetches. The files live under
                        // persistentDataPath/ntcache/files/.
                        case NetBenchPacket.MessageType.CacheCRCWrong:
                        case NetBenchPacket.MessageType.CacheCRCCorrect:
                            {
                                string fname = (string)netBench.DeserializeData(p.data1);
                                string loc = Application.persistentDataPath + "/ntcache/files/";
                                switch (p.msgType){
                                    case NetBenchPacket.MessageType.CacheCRCCorrect:
                                        if (!System.IO.File.Exists(loc + fname)) {
                                            FetchCache(fname);
                                            // continue moves to the next packet. For this message
                                            // type the custom-data block after the switch would do
                                            // nothing anyway, because useConsoleEntry is still
                                            // true.
                                            continue;
                                        }
                                        SpecificServerFileInterpret(fname, System.IO.File.ReadAllBytes(loc + fname));
                                        break;
                                    case NetBenchPacket.MessageType.CacheCRCWrong:
                                        FetchCache(fname);
                                        break;
                                }
                            }
                            break;
                        // Score updates from other clients only refresh whichever score view is
                        // showing: the HUD in game, or the lobby screen if it exists and is
                        // active.
                        case NetBenchPacket.MessageType.Client_SetCustomInt1:
                        case NetBenchPacket.MessageType.Client_SetCustomInt2:
                            switch (MainUI.mainUI.stage)
                            {
                                case MainUI.Stage.InGame:
                                    MainUI.mainUI.HUDdock.UpdateScores();
                                    break;
                                case MainUI.Stage.MultiplayerLobby:
                                    if (MPScreen.main != null)
                                        if (MPScreen.main.transform.gameObject.activeInHierarchy)
                                            MPScreen.main.UpdateScores();
                                    break;
                            }
                            break;
                        // Another client's match score. If that client is in this client's shard
                        // and its score has reached the current custom area's positive scoreLimit,
                        // this client has lost. A loss comment is then chosen by team types and
                        // shown with the sender as winner. Example: scoreLimit 10 and sender
                        // customInt5 10 → highlight. A scoreLimit of 0 disables the check.
                        case NetBenchPacket.MessageType.Client_SetCustomInt5:
                            if(MainUI.mainUI.stage == MainUI.Stage.InGame){
                                NetBenchClient otherClient = null;
                                netBench.clients.TryGetValue(p.from, out otherClient);

                                if(otherClient != null)
                                    if(otherClient.shardChannel == netBench.myShardChannel) {
                                        MainUI.mainUI.HUDdock.UpdateScores();
                                        if(reader.cCustomArea != null)
                                            if (reader.cCustomArea.scoreLimit > 0)
                                                if (otherClient.customInt5 >= reader.cCustomArea.scoreLimit)
                                                {
                                                    IFF playerIFF = IFF.teams[reader.quickSettings.team];
                                                    IFF enemyIFF = IFF.teams[otherClient.customInt4];

                                                    // The sender's own remote unit, found by client id
                                                    // and sub id -1. It stays null if no such unit
                                                    // exists, and ShowHighlight then receives null.
                                                    UnitEntity loser = null;

                                                    foreach (UnitEntity u in reader.units)
                                                        if (u.myNetworkController != null)
                                                            if (u.remoteAIorOnlinePlayer)
                                                                if(u.myNetworkController.myClientData != null)
                                                                    if(u.myNetworkController.myClientData.id == p.from)
                                                                        if(u.myNetSubID == -1) {
                                                                            loser = u;
                                                                            break;
                                                                        }

                                                    // Default text. The switch picks a comment from the
                                                    // local team type, the sender's team type and, for
                                                    // some pairs, whether the two teams are enemies.
                                                    // Pairs it does not list, such as a Mercenary player
                                                    // against a non-enemy, keep this default. A player
                                                    // team type outside the four cases gets the
                                                    // sender-won text.
                                                    string battleComment = "You lost!";

                                                    switch(playerIFF.teamType){
                                                        case IFF.TeamType.Clan:
                                                            switch (enemyIFF.teamType){
                                                                case IFF.TeamType.Clan:
                                                                    if(playerIFF.IsEnemy(enemyIFF))
                                                                        battleComment = "You fell in honorable combat against " + enemyIFF.demonym + " " + otherClient.clientName;
                                                                    else
                                                                        battleComment = string.Format(Main.reader.miscStrings[9], enemyIFF.demonym, otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.InnerSphere:
                                                                    if (playerIFF.IsEnemy(enemyIFF))
                                                                    {
                                                                        // Within this pair, one team short name gets its own
                                                                        // text and every other enemy team gets the generic
                                                                        // line.
                                                                        if (enemyIFF.shortName == "comstar")
                                                                            battleComment = "The Keshik is hesitant to give a word about your defeat against " + otherClient.clientName + "\nSomething feels out of place...";
                                                                        else
                                                                           battleComment = "Your defeat against freebirth " + otherClient.clientName +"\nwill have drastic consequences on your bloodname.";
                                                                    }
                                                                    else
                                                                        battleComment = string.Format(Main.reader.miscStrings[11], enemyIFF.demonym, otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.Pirate:
                                                                    battleComment = "Your were defeated by far worse than a freebirth.\nYour entire bloodline shall be culled from our eugenics program.";
                                                                    break;
                                                                case IFF.TeamType.Mercenary:
                                                                    if (playerIFF.IsEnemy(enemyIFF))
                                                                        battleComment = string.Format(Main.reader.miscStrings[3], otherClient.clientName);
                                                                    else
                                                                        battleComment = string.Format(Main.reader.miscStrings[11], enemyIFF.demonym, otherClient.clientName);
                                                                    break;
                                                            }
                                                            break;
                                                        case IFF.TeamType.InnerSphere:
                                                            switch (enemyIFF.teamType)
                                                            {
                                                                case IFF.TeamType.InnerSphere:
                                                                    if (playerIFF.IsEnemy(enemyIFF)) {
                                                                        if (enemyIFF.shortName == "comstar")
                                                                            battleComment = string.Format(Main.reader.miscStrings[0], otherClient.clientName);
                                                                        else
                                                                            battleComment = "You were defeated by " + enemyIFF.demonym + " " + otherClient.clientName + ".\nVengeance shall be served.";
                                                                    }
                                                                    else
                                                                        battleComment = string.Format(Main.reader.miscStrings[10], enemyIFF.demonym, otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.Clan:
                                                                    if (playerIFF.IsEnemy(enemyIFF))
                                                                        battleComment = string.Format(Main.reader.miscStrings[1], otherClient.clientName, enemyIFF.demonym, playerIFF.shortName[0].ToString().ToUpper() + playerIFF.shortName.Substring(1));
                                                                    else
                                                                        battleComment = string.Format(Main.reader.miscStrings[10], enemyIFF.demonym, otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.Pirate:
                                                                    battleComment = string.Format(Main.reader.miscStrings[2], otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.Mercenary:
                                                                    if (playerIFF.IsEnemy(enemyIFF))
                                                                        battleComment = string.Format(Main.reader.miscStrings[4], otherClient.clientName);
                                                                    else
                                                                        battleComment = string.Format(Main.reader.miscStrings[10], enemyIFF.demonym, otherClient.clientName);
                                                                    break;
                                                            }
                                                            break;
                                                        case IFF.TeamType.Pirate:
                                                            switch (enemyIFF.teamType)
                                                            {
                                                                case IFF.TeamType.InnerSphere:
                                                                    battleComment = string.Format(Main.reader.miscStrings[5], otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.Clan:
                                                                    battleComment = string.Format(Main.reader.miscStrings[6], otherClient.clientName);
                                                                    break;
                                                                case IFF.TeamType.Pirate:
                                                                case IFF.TeamType.Mercenary:
                                                                    battleComment = string.Format(Main.reader.miscStrings[7], otherClient.clientName);
                                                                    break;
                                                            }
                                                            break;
                                                        case IFF.TeamType.Mercenary:
                                                            if (playerIFF.IsEnemy(enemyIFF))
                                                                battleComment = string.Format(Main.reader.miscStrings[8], otherClient.clientName);
                                                            break;
                                                        default:
                                                            battleComment = otherClient.clientName + " won the match!";
                                                            break;
                                                    }
                                                    // Shows the sender as winner with its team id from
                                                    // customInt4, the unit found above as loser, and the
                                                    // chosen comment.
                                                    HighlightScreenUI.ShowHighlight(otherClient.clientName, otherClient.customInt4, loser, battleComment);
                                                }
                                    }
                            }
                            break;
                        // Listed only so that useConsoleEntry stays true. The packet is then
                        // neither acted on nor decoded as custom data.
                        case NetBenchPacket.MessageType.Client_SetCustomInt6:
                            break;
                        // Changes to room id (customInt3) and team (customInt4) only affect the
                        // lobby player list.
                        case NetBenchPacket.MessageType.Client_SetCustomInt3:
                        case NetBenchPacket.MessageType.Client_SetCustomInt4:
                            MPScreen.RefreshPlayerList();
                            break;
                        // Shard announcements. The shard is taken from the sender's client entry,
                        // not from data1. anyMechhhh records whether the sender already has a mech
                        // here, which separates a respawn request from a move to another shard.
                        case NetBenchPacket.MessageType.SetShard:
                        case NetBenchPacket.MessageType.SetShardUnidirectional:
                            NetBenchClient something = null;
                            netBench.clients.TryGetValue(p.from, out something);

                            bool anyMechhhh = false;
                            foreach(Mech m in reader.mechs)
                                if (m.myNetworkController != null && m.myNetworkController.myClientData == something) {
                                    anyMechhhh = true;
                                    break;
                                }

                            if (something != null)
                            {
                                int newShardID = something.shardChannel;

                                // Nothing is done for this client's own announcement, or while
                                // this client sits in shard -1 or 0. The player list is still
                                // refreshed whenever the sender is known.
                                if (p.from != netBench.myClientID && netBench.myShardChannel != -1 && netBench.myShardChannel != 0)
                                {
                                    // Same shard and no mech from the sender yet. A plain SetShard
                                    // is answered with this client's shard as the unidirectional
                                    // type, which the sender will not answer. Every locally
                                    // controlled networked player mech is then respawned for that
                                    // sender.
                                    if(netBench.myShardChannel == something.shardChannel){
                                        if (!anyMechhhh) {
                                            // this is a respawn call
                                            if (newShardID == netBench.myShardChannel)
                                            {
                                                if(p.msgType == NetBenchPacket.MessageType.SetShard)
                                                    UpdateSceneShard(p.from, true);

                                                foreach (Mech m in reader.mechs)
                                                    if (m.networkedLocalPlayer)
                                                        m.RespawnOnRemote(p.from);
                                            }
                                        }
                                    }
                                    else{
                                        // Different shard: every mech tied to the sender's id is
                                        // destroyed and its pending variants are dropped. Unity
                                        // performs Destroy after the current Update, so each
                                        // object is still present while this loop goes on.
                                        foreach (Mech m in reader.mechs)
                                        {
                                            if (m.validNetworkID == p.from)
                                            {
                                                if(incomingVariants.ContainsKey(p.from))
                                                    incomingVariants.Remove(p.from);
                                                Destroy(m.mNode.gameObject);
                                            }
                                        }
                                    }
                                }

                                MPScreen.RefreshPlayerList();
                            }
                            break;
                        // A record was allocated or delivered. If a world is loading, the packet
                        // is held. Otherwise the record's id is matched against
                        // netBench.persistentData, the stored copy's data0 is deserialized, and
                        // its runtime type decides which local lookup receives it. A record with
                        // null data0 is ignored.
                        case NetBenchPacket.MessageType.AllocationConfirm:
                        case NetBenchPacket.MessageType.CompletePersistentData:
                            if(!Main.loadingWorld){
                                NetBenchPersistentData incomePDU = netBench.DeserializeData(p.data1) as NetBenchPersistentData;
                                foreach (NetBenchPersistentData data in netBench.persistentData.Values)
                                    if (incomePDU.id == data.id)
                                        if (data.data0 != null)
                                        {
                                            object o = netBench.DeserializeData(data.data0);
                                            if (o != null)
                                            {
                                                // we got a custom area!
                                                if (o is CustomAreaData)
                                                {
                                                    CustomAreaData area = o as CustomAreaData;
                                                    area.pdu = data;
                                                    // A second delivery of the same area replaces the
                                                    // earlier object. The old one is removed first,
                                                    // because Dictionary.Add throws on a key that
                                                    // already exists.
                                                    if (!customAreas.ContainsKey(area.ID))
                                                    {
                                                        Debug.Log("Area " + area.ID + " added to list: " + area.name);
                                                        UI_CustomAreaAdd(area.ID, area);
                                                    }
                                                    else
                                                    {
                                                        UI_CustomAreaRemove(area.ID);
                                                        Debug.Log("Area " + area.ID + " RE-added to list: " + area.name);
                                                        UI_CustomAreaAdd(area.ID, area);
                                                    }
                                                }
                                                else if (o is AreaAsset)
                                                {
                                                    // Assets and spawners are stored and redeployed only
                                                    // on the first delivery of a record id. Later
                                                    // deliveries of the same id keep the existing
                                                    // object, and changes reach it through
                                                    // PersistentDataPatch instead.
                                                    AreaAsset asset = o as AreaAsset;
                                                    asset.pdu = data;
                                                    if (!customAreaAssets.ContainsKey(data.id))
                                                    {
                                                        customAreaAssets.Add(data.id, asset);
                                                        asset.ReDeploy(true);
                                                    }
                                                    MainUI.mainUI.AreaListMP_Refresh();
                                                }
                                                else if (o is CustomAreaMechSpawner)
                                                {
                                                    CustomAreaMechSpawner spawner = o as CustomAreaMechSpawner;
                                                    spawner.pdu = data;
                                                    if (!customAMekSpawn.ContainsKey(data.id))
                                                    {
                                                        customAMekSpawn.Add(data.id, spawner);
                                                        spawner.ReDeploy();
                                                    }
                                                }
                                                else if (o is NetworkedZNodeState)
                                                {
                                                    // Z node states are filed under the record's shard
                                                    // channel and the node's name. A new name is stored,
                                                    // and its life is applied to the first world
                                                    // animation node of that name. If the name already
                                                    // belongs to a different record, the incoming record
                                                    // is asked to be removed, so the first record seen
                                                    // for a name is the one kept.
                                                    NetworkedZNodeState spawner = o as NetworkedZNodeState;
                                                    Dictionary<string, NetworkedZNodeState> shardNodes = NetZNodeList(data.shardChannel);
                                                    NetworkedZNodeState outState = null;
                                                    if (!shardNodes.TryGetValue(spawner.nodeName, out outState)) {
                                                        spawner.pdu = data;
                                                        shardNodes.Add(spawner.nodeName, spawner);
                                                        if(Main.reader.world != null)
                                                            if(Main.reader.world.worldAnimation != null){
                                                                AnimDef node = Main.reader.world.WorldAnimation_FirstOf(spawner.nodeName);
                                                                if(node != null){
                                                                    node.SetHealthProcess(spawner.life, false);
                                                                }
                                                            }
                                                    }else{
                                                        if(outState.pdu.id != data.id)
                                                            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(data.id), from = netBench.myClientID });
                                                    }
                                                }
                                            }
                                        }
                            }else{
                                // Deferred until the world finishes loading. The packet is
                                // replayed from holdOutPackets on a later Update.
                                holdOutPackets.Add(p);
                            }
                            break;
                        // A record changed. data1 starts with the record id as a 4-byte Int32 in
                        // BitConverter's machine byte order. The contents used below come from the
                        // record stored under that id in netBench.persistentData, not from the
                        // rest of the packet. The packet is ignored in minimal mode and held while
                        // loading.
                        case NetBenchPacket.MessageType.PersistentDataPatch:
                            if(Main.minimal)
                                break;

                            if(!Main.loadingWorld){
                                byte[] incomeBuffer = p.data1 as byte[];
                                if (incomeBuffer == null)
                                    break;

                                int id = -1;
                                id = BitConverter.ToInt32(incomeBuffer, 0);

                                NetworkedZNodeState inZnode = null;
                                CustomAreaData inCustomArea = null;
                                CustomAreaMechSpawner inCustomSpawner = null;
                                AreaAsset inOPpoint = null;

                                NetBenchPersistentData pdu = null;
                                netBench.persistentData.TryGetValue(id, out pdu);

                                if (pdu != null)
                                    if (pdu.data0 != null)
                                    {
                                        object net = netBench.DeserializeData(pdu.data0);
                                        // Areas: the stored object is swapped for a fresh
                                        // deserialization of the record, keeping the old launched
                                        // and hidden values to compare. A hidden change refreshes
                                        // the lobby area list. A launched change from false to
                                        // true starts the match for a client whose room
                                        // (customInt3) is this area and who is in shard 0; if the
                                        // mech lab is open, it only shows a message.
                                        if(net is CustomAreaData)
                                        {
                                            inCustomArea = customAreas[((CustomAreaData)net).ID];

                                            bool launched = inCustomArea.launched;
                                            bool hidden = inCustomArea.hidden;

                                            // The fresh object comes from the stored area's own
                                            // record, so every field the patch changed replaces
                                            // the old object's value at once. The record link is
                                            // carried over to the new object.
                                            object o = netBench.DeserializeData(inCustomArea.pdu.data0);
                                            if (o != null)
                                                if (o is CustomAreaData)
                                                {

                                                    UI_CustomAreaRemove(inCustomArea.ID);
                                                    CustomAreaData area = o as CustomAreaData;
                                                    area.pdu = inCustomArea.pdu;
                                                    UI_CustomAreaAdd(area.ID, area);
                                                    inCustomArea = area;
                                                }

                                            if(hidden != inCustomArea.hidden){
                                                MPScreen.RefreshAreaList();
                                            }

                                            // Only the transition counts. A patch for an area that
                                            // was already launched does nothing here, so resent
                                            // launch state does not relaunch.
                                            if (!launched)
                                                if (inCustomArea.launched)
                                                {
                                                    NetBenchClient cli = localClient;
                                                    if (cli != null) {
                                                        if (cli.customInt3 == inCustomArea.ID && netBench.myShardChannel == 0)
                                                        {
                                                            if(MainUI.mainUI.mechLab == null)
                                                                MainUI.mainUI.LaunchMP(inCustomArea);
                                                            else{
                                                                IFF pIFF = null;
                                                                IFF.teams.TryGetValue(reader.quickSettings.team, out pIFF);
                                                                string cmmnret = "Host has launched the game!";
                                                                if(pIFF != null){
                                                                    // The launch message varies with the player's team
                                                                    // type. An unknown team id or an unlisted type keeps
                                                                    // the generic host text.
                                                                    switch(pIFF.teamType){
                                                                        case IFF.TeamType.Clan:
                                                                            cmmnret = "Drop procedure initiated.";
                                                                            break;
                                                                        case IFF.TeamType.Pirate:
                                                                            cmmnret = "We're hitting the road! Get yer bum in that tin can already...";
                                                                            break;
                                                                        case IFF.TeamType.Mercenary:
                                                                            cmmnret = "Outta the bay and onto the fight, MechWarrior!";
                                                                            break;
                                                                        case IFF.TeamType.InnerSphere:
                                                                            cmmnret = "All lance units deployed. Mechbay awaiting for insertion.";
                                                                            break;
                                                                    }
                                                                }

                                                                MessageBox.QuickMessageBox(cmmnret);
                                                            }
                                                        }
                                                    }
                                                }
                                        }

                                        // Assets: net is the new record state, so lastDeployedBy
                                        // holds the incoming deployer, and outOp is the object
                                        // stored before this patch. A second deserialization
                                        // becomes the stored object, and it is redeployed only if
                                        // the deployer differs. Example: stored deployedBy 3,
                                        // incoming 5 → ReDeploy(true). Stored 3, incoming 3 → no
                                        // redeploy, only the list refresh.
                                        if (net is AreaAsset)
                                        {
                                            inOPpoint = (AreaAsset)net;
                                            AreaAsset outOp = null;

                                            int lastDeployedBy = inOPpoint.deployedBy;
                                            object o = netBench.DeserializeData(pdu.data0);
                                            if (o != null)
                                                if (o is AreaAsset)
                                                {
                                                    outOp = customAreaAssets[pdu.id];
                                                    customAreaAssets.Remove(pdu.id);
                                                    AreaAsset op = o as AreaAsset;
                                                    op.pdu = pdu;
                                                    customAreaAssets.Add(op.pdu.id, op);
                                                    inOPpoint = op;
                                                }
                                            if (lastDeployedBy != outOp.deployedBy)
                                            {
                                                inOPpoint.ReDeploy(true);
                                            }
                                            MainUI.mainUI.AreaListMP_Refresh();
                                        }
                                        // Spawners go through the same swap and compare as assets,
                                        // but without a list refresh. A changed deployedBy
                                        // triggers ReDeploy on the new object.
                                        if (net is CustomAreaMechSpawner)
                                        {
                                            inCustomSpawner = (CustomAreaMechSpawner)net;
                                            CustomAreaMechSpawner outSpawn = null;

                                            int lastDeployedBy = inCustomSpawner.deployedBy;
                                            object o = netBench.DeserializeData(pdu.data0);
                                            if (o != null)
                                                if (o is CustomAreaMechSpawner)
                                                {
                                                    outSpawn = customAMekSpawn[pdu.id];
                                                    customAMekSpawn.Remove(pdu.id);
                                                    CustomAreaMechSpawner spawner = o as CustomAreaMechSpawner;
                                                    spawner.pdu = pdu;
                                                    customAMekSpawn.Add(spawner.pdu.id, spawner);
                                                    inCustomSpawner = spawner;
                                                }
                                            if (lastDeployedBy != outSpawn.deployedBy)
                                            {
                                                inCustomSpawner.ReDeploy();
                                            }
                                        }
                                        // Z node patches only push the record's life to the first
                                        // world animation node carrying that name.
                                        if (net is NetworkedZNodeState){
                                            inZnode = (NetworkedZNodeState)net;

                                            if (NetZNodeList(inZnode.shard) != null)
                                                if (Main.reader.world != null)
                                                    if (Main.reader.world.worldAnimation != null){
                                                        AnimDef node = Main.reader.world.WorldAnimation_FirstOf(inZnode.nodeName);
                                                        if(node != null){
                                                            node.SetHealthProcess(inZnode.life, false);
                                                        }
                                                    }
                                        }
                                    }
                            }else{
                                holdOutPackets.Add(p);
                            }
                            break;
                        // A data1 of exactly 4 bytes is one record id. Any other length is read as
                        // consecutive Int32 ids until the stream ends. Example: 12 bytes → three
                        // ids, removed in order. Inside the using block, reader names the local
                        // BinaryReader and hides the Main property.
                        case NetBenchPacket.MessageType.PersistentDataRemove:
                            if (Main.minimal)
                                break;

                            if(!Main.loadingWorld){
                                if(p.data1.Length == 4) { // single pdu record
                                    PDU_LocalNetObjectRemove(BitConverter.ToInt32(p.data1));
                                } else { // multiple pdu records
                                    List<int> ids = new List<int>();
                                    using (MemoryStream m = new MemoryStream(p.data1))
                                    {
                                        using (BinaryReader reader = new BinaryReader(m))
                                        {
                                            do
                                            {
                                                ids.Add(reader.ReadInt32());
                                            }
                                            while (reader.BaseStream.Position != reader.BaseStream.Length);
                                        }
                                        m.Flush();
                                    }

                                    foreach (int i in ids)
                                        PDU_LocalNetObjectRemove(i);
                                }
                            }else{
                                holdOutPackets.Add(p);
                            }
                            break;
                        // Ownership changes of a record. data1 is a serialized int record id, and
                        // whichever spawner or asset has that id redeploys. The same id may match
                        // both lookups.
                        case NetBenchPacket.MessageType.ClaimPDU:
                        case NetBenchPacket.MessageType.ReleasePDU:
                        case NetBenchPacket.MessageType.FreePDU:
                        case NetBenchPacket.MessageType.DonatePDU:
                            if (Main.minimal)
                                break;

                            if(!Main.loadingWorld){
                                int donatePDUsourceLoc = (int)netBench.DeserializeData(p.data1);

                                CustomAreaMechSpawner mek = null;
                                customAMekSpawn.TryGetValue(donatePDUsourceLoc, out mek);
                                if(mek != null)
                                    mek.ReDeploy();

                                AreaAsset op = null;
                                customAreaAssets.TryGetValue(donatePDUsourceLoc, out op);
                                if(op != null)
                                    op.ReDeploy(true);
                            }else{
                                holdOutPackets.Add(p);
                            }
                            break;
                        // The server wiped all records. Every local mirror is cleared, and a
                        // client in game is sent back to main and into room 0.
                        case NetBenchPacket.MessageType.PersistentDataNuke:
                            if (Main.minimal)
                                break;

                            if(!Main.loadingWorld){
                                RemoveAllOnlineObjects();

                                if (MainUI.mainUI.stage == MainUI.Stage.InGame)
                                {
                                    MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                                    JoinRoom(0);
                                }
                            }else{
                                holdOutPackets.Add(p);
                            }
                            break;
                        // The disconnect runs at the end of this frame. The message box appears
                        // only if the connection ended before full authentication, and the stage
                        // is changed only when no mech lab is open.
                        case NetBenchPacket.MessageType.ConnTerminated:
                            ProperDisconnectAfterFrame();
                            if(!Main.minimal){
                                if(!netBench.fullAuthLocal)
                                    MessageBox.QuickMessageBox(reader.strings[1]);
                                if (MainUI.mainUI.mechLab == null)
                                    MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                            }
                            break;
                        // A client left. Its remote mechs are destroyed, its pending variants are
                        // dropped, and the player list refreshes. Unity performs Destroy after the
                        // current Update, so reader.mechs is walked in full here.
                        case NetBenchPacket.MessageType.ClientQuit:
                            if(!Main.minimal){
                                foreach (Mech u in reader.mechs)
                                    if (u.remoteAIorOnlinePlayer && u.myNetworkController != null)
                                        if (u.myNetworkController.myClientData != null)
                                            if (u.myNetworkController.myClientData.id == p.from)
                                            {
                                                // delete this mech
                                                if(incomingVariants.ContainsKey(p.from))
                                                    incomingVariants.Remove(p.from);
                                                Destroy(u.mNode.gameObject);
                                            }
                                MPScreen.RefreshPlayerList();
                            }
                            break;
                        // Reply to NetAdminLogin. From here on, the admin console commands are
                        // accepted until disconnect.
                        case NetBenchPacket.MessageType.GRarrayConvert:
                            admin = true;
                            MessageBox.QuickMessageBox("Logged in as admin.");
                            break;
                        // A cached file finished arriving. data1 starts with the file id as a
                        // length-prefixed BinaryWriter string. The bytes themselves are taken from
                        // netBench.cachedData, written to ntcache/files and passed to
                        // SpecificServerFileInterpret. Inside this block, reader is the local
                        // BinaryReader.
                        case NetBenchPacket.MessageType.CacheStoreChunk:
                            {
                                string id = null;
                                using (MemoryStream m = new MemoryStream(p.data1))
                                {
                                    using (BinaryReader reader = new BinaryReader(m))
                                    {
                                        id = reader.ReadString();
                                    }
                                    m.Flush();
                                }

                                // The id becomes part of a file path, so only a bare file name is
                                // accepted. An id that Path.GetFileName would shorten (because it
                                // has a directory part), an empty id, "." or ".." is dropped.
                                // Example: "sub/x.wav" differs from its file name "x.wav" and is
                                // rejected.
                                if (string.IsNullOrEmpty(id) || id != Path.GetFileName(id) || id == "." || id == "..")
                                    break;

                                // shouldn't be possible... but safe programming first
                                NetBenchPersistentData data = null;
                                netBench.cachedData.TryGetValue(id, out data);
                                if (data == null)
                                    break;

                                byte[] valueBuffer = data.data0;

                                string dir = Application.persistentDataPath + "/ntcache/files";
                                if (!Directory.Exists(dir))
                                    Directory.CreateDirectory(dir);

                                File.WriteAllBytes(dir + "/" + id, valueBuffer);

                                SpecificServerFileInterpret(id, valueBuffer);
                            }
                            break;
                        // Server-wide settings changed. A client in game is first sent back to
                        // main with a message. Flag names arrive as ASCII and int names as a
                        // length-prefixed string. The values themselves are read from
                        // netBench.serverFlags and serverInts, not from the packet. Only the
                        // pmdata flag and the year int have effects here.
                        case NetBenchPacket.MessageType.AllPDUs:
                        case NetBenchPacket.MessageType.FlagSet:
                        case NetBenchPacket.MessageType.FlagUnSet:
                        case NetBenchPacket.MessageType.FlagRemove:
                        case NetBenchPacket.MessageType.IntSet:
                            if (Main.minimal)
                                break;

                            if (ui.stage == MainUI.Stage.InGame)
                            {
                                ui.stage = MainUI.Stage.BackToMain;
                                MessageBox.QuickMessageBox("Mission control has just stablished\nnew global parameters.");
                            }
                            switch(p.msgType) {
                                case NetBenchPacket.MessageType.FlagSet:
                                case NetBenchPacket.MessageType.FlagUnSet:
                                    string flagName = System.Text.Encoding.ASCII.GetString(p.data1);
                                    switch (flagName){
                                        case "pmdata":
                                            // usePMData follows the flag. When the flag turns on
                                            // while Main.usePMData is off, the player may choose
                                            // to go back to the lobby or stay.
                                            bool pmFlag;
                                            if (reader.network.serverFlags.TryGetValue(flagName, out pmFlag))
                                            {
                                                usePMData = pmFlag;
                                                if (pmFlag && !reader.usePMData)
                                                {
                                                    UnityEngine.Events.UnityAction yes = delegate
                                                    {
                                                        MPScreen.BackToLobby();
                                                    };

                                                    UnityEngine.Events.UnityAction no = delegate
                                                    {
                                                        MessageBox.QuickMessageBox("Good luck!");
                                                    };

                                                    MessageBox.QuickDialog(reader.strings[0], yes, no, "OK", "Stay");
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case NetBenchPacket.MessageType.IntSet:
                                    string varName = "null";

                                    using (MemoryStream m = new MemoryStream(p.data1))
                                    {
                                        using (BinaryReader reader = new BinaryReader(m))
                                        {
                                            varName = reader.ReadString();
                                        }
                                        m.Flush();
                                    }

                                    int valueVarValue = -1;
                                    switch (varName)
                                    {
                                        // A new year is stored and shown. The selected variants
                                        // are then checked by chassis year against Main.year. If
                                        // any is later, the whole selection is reset, not just the
                                        // late variants.
                                        case "year":
                                            if (reader.network.serverInts.TryGetValue(varName, out valueVarValue)){
                                                year = valueVarValue;
                                                MPScreen.UpdateYear();
                                                bool anyInvalidVariants = false;
                                                foreach (Variant v in Main.variantSelection){
                                                    if (Mech.ChasYear(v.chassis) > Main.year)
                                                        anyInvalidVariants = true;
                                                }
                                                if (anyInvalidVariants){
                                                    MessageBox.QuickMessageBox("Some of your 'Mechs were not time-valid and have been reset.");
                                                    Main.VariantSelectionEmptySet();
                                                    if (MPScreen.main != null)
                                                        MPScreen.main.FillMechList(true);
                                                }
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // Any message type not listed above falls through to the custom-data
                        // decode below.
                        default:
                            useConsoleEntry = false;
                            break;
                    }
                    
                    // Custom data layout in data1: an Int32 data type, an Int32 sub id, then the
                    // payload. Example: a 14-byte data1 gives the type from bytes 0–3, the sub id
                    // from 4–7 and a 6-byte payload. custom is created before the reads, so if a
                    // short array makes a read throw, the empty catch leaves a partly filled
                    // object that is still processed.
                    if(!Main.minimal){
                        if (p.data1 != null)
                            if (!useConsoleEntry)
                            {
                                NBPCustomData custom = null;
                                
                                try
                                {
                                    custom = new NBPCustomData();

                                    int pos = 0;

                                    custom.dType = (DataType)BitConverter.ToInt32(p.data1, pos);
                                    pos += sizeof(int);

                                    custom.subID = BitConverter.ToInt32(p.data1, pos);
                                    pos += sizeof(int);

                                    custom.data = new byte[p.data1.Length - pos];

                                    Array.Copy(p.data1, pos, custom.data, 0, p.data1.Length - pos);

                                }
                                catch{ }


                                if (custom != null)
                                {
                                    // get the player in question
                                    UnitEntity affectedPlayer = null;

                                    // Finds the unit the packet is about. Sub id -1 means the
                                    // sender's own unit: a remote player or AI unit with sub id
                                    // -1. Any other sub id means one of the sender's NetAIRemote
                                    // units with that sub id. affectedPlayer stays null if nothing
                                    // matches, and the second switch below runs only when it was
                                    // found.
                                    if (custom.subID == -1)
                                    {
                                        foreach (UnitEntity u in reader.units)
                                            if (u.myNetworkController != null)
                                                if (u.remoteAIorOnlinePlayer)
                                                    if (u.myNetworkController.myClientData != null)
                                                        if (u.myNetworkController.myClientData.id == p.from)
                                                            if (u.myNetSubID == custom.subID)
                                                            {
                                                                affectedPlayer = u;
                                                                break;
                                                            }
                                    }
                                    else
                                    {

                                        foreach (UnitEntity u in reader.units)
                                            if (u.myNetworkController != null && u.controlMode == UnitEntity.ControlMode.NetAIRemote)
                                            {
                                                if (u.myNetworkController.myClientData != null)
                                                    if (u.myNetworkController.myClientData.id == p.from)
                                                        if (u.myNetSubID == custom.subID)
                                                        {
                                                            affectedPlayer = u;
                                                            break;
                                                        }
                                            }
                                    }

                                    switch (custom.dType)
                                    {
                                        // The payload is an Int32 team id. The message depends on
                                        // whether the defeated team is the local team. An unknown
                                        // id shows nothing, but the stage still goes back to main
                                        // in every case.
                                        case DataType.TeamDefeat:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                int iffID = m.ReadInt32();
                                                IFF exist;
                                                if (IFF.teams.TryGetValue(iffID, out exist))
                                                {
                                                    if (iffID == reader.quickSettings.team)
                                                    {
                                                        MessageBox.QuickMessageBox(string.Format(reader.miscStrings[12], exist.title));
                                                    }
                                                    else
                                                    {
                                                        MessageBox.QuickMessageBox(string.Format(reader.miscStrings[13], exist.title));
                                                    }
                                                }
                                            }
                                            ui.stage = MainUI.Stage.BackToMain;
                                            break;
                                        // The payload is ASCII text, and chat from a client not in
                                        // netBench.clients is dropped. The line goes to the HUD
                                        // when one exists and is always appended to the lobby chat
                                        // log. The log scrolls only in the lobby stage.
                                        case DataType.ChatAll:
                                            {
                                                NetBenchClient finder;
                                                if(netBench.clients.TryGetValue(p.from, out finder)){
                                                    string message = System.Text.ASCIIEncoding.ASCII.GetString(custom.data);
                                                    string final = finder.clientName + " to all > " + message;
                                                    if (ui.HUDdock != null)
                                                        HDock.AddEntry(final, 0f, float.PositiveInfinity);
                                                    MPScreen.main.chatLog.text += "\n< " + finder.clientName + " to all > \n" + message;
                                                    if(ui.stage == MainUI.Stage.MultiplayerLobby)
                                                        MPScreen.main.ScrollChatAfter();
                                                }
                                                break;
                                            }
                                        // The payload is a run of records, each an Int32
                                        // CompactDataType followed by its values. Rotation,
                                        // VerticalSpeed, TurnSpeedStick, PositionX/Y/Z and Heat
                                        // carry one float, TorsoTwist carries two and AimPoint
                                        // three. Example: 16 bytes = Rotation and its yaw, then
                                        // Heat and its value. Reading stops when the stream ends.
                                        // A type with no case here reads no values.
                                        case DataType.Vectors:
                                            if (affectedPlayer != null)
                                            {
                                                BinaryReader m = new BinaryReader(new MemoryStream(custom.data));
                                                do
                                                {
                                                    CompactDataType action = (CompactDataType)m.ReadInt32();
                                                    switch (action)
                                                    {
                                                        // The yaw is written to both the slope direction and
                                                        // the node itself. A missing piece on the unit is
                                                        // caught and logged instead of ending the packet
                                                        // loop.
                                                        case CompactDataType.Rotation:
                                                            float yRot = m.ReadSingle();

                                                            try
                                                            {
                                                                affectedPlayer.mNode.slopeDir.localEulerAngles = new Vector3(0, yRot, 0);
                                                                affectedPlayer.mNode.transform.localEulerAngles = new Vector3(0, yRot, 0);
                                                            }
                                                            catch
                                                            {
                                                                Debug.LogError("Can't set node rotation for client " + p.from);
                                                            }
                                                            break;
                                                        case CompactDataType.TorsoTwist:
                                                            if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                            {
                                                                affectedPlayer.mechOwner.torsoTwist.x = m.ReadSingle();
                                                                affectedPlayer.mechOwner.torsoTwist.y = m.ReadSingle();
                                                            }
                                                            break;
                                                        case CompactDataType.AimPoint:
                                                            Vector3 aimPoint = affectedPlayer.aimPoint.position;

                                                            aimPoint.x = m.ReadSingle();
                                                            aimPoint.y = m.ReadSingle();
                                                            aimPoint.z = m.ReadSingle();

                                                            affectedPlayer.aimPoint.position = aimPoint;

                                                            break;
                                                        case CompactDataType.VerticalSpeed:
                                                            float veticalTurn = m.ReadSingle();

                                                            affectedPlayer.mNode.speedVertical = veticalTurn;
                                                            break;
                                                        case CompactDataType.TurnSpeedStick:
                                                            float turnSpeed = m.ReadSingle();

                                                            affectedPlayer.mNode.turningSpeedStick = turnSpeed;
                                                            break;
                                                        // Each position axis arrives separately and
                                                        // teleports the node with only that axis replaced,
                                                        // so a full position update means three teleports.
                                                        case CompactDataType.PositionX:
                                                            float posX = m.ReadSingle();

                                                            Vector3 playerPosX = affectedPlayer.mNode.transform.position;
                                                            playerPosX.x = posX;

                                                            affectedPlayer.mNode.TeleportToPosition(playerPosX);
                                                            break;
                                                        case CompactDataType.PositionY:
                                                            float posY = m.ReadSingle();

                                                            Vector3 playerPosY = affectedPlayer.mNode.transform.position;
                                                            playerPosY.y = posY;

                                                            affectedPlayer.mNode.TeleportToPosition(playerPosY);
                                                            break;
                                                        case CompactDataType.PositionZ:
                                                            float posZ = m.ReadSingle();

                                                            Vector3 playerPosZ = affectedPlayer.mNode.transform.position;
                                                            playerPosZ.z = posZ;

                                                            affectedPlayer.mNode.TeleportToPosition(playerPosZ);
                                                            break;
                                                        case CompactDataType.Heat:
                                                            affectedPlayer.heat = m.ReadSingle();
                                                            break;
                                                    }
                                                } while (m.BaseStream.Position != m.BaseStream.Length);

                                            }
                                            break;
                                        // Variant construction, picked by a leading Int32
                                        // sub-type. A VariantHeader (chassis Int32, skin Int32)
                                        // starts a fresh Variant for the sender and sub id,
                                        // replacing any earlier one. Critical records are applied
                                        // only when that Variant exists, so the header has to
                                        // arrive first.
                                        case DataType.VariantData:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                            {
                                CompactDataType packet = (CompactDataType)m.ReadInt32();
                                switch (packet){
                                    case CompactDataType.VariantHeader:
                                        NetBenchClient mechOwner = null;
                                        netBench.clients.TryGetValue(p.from, out mechOwner);
                                        Mech.Chassis chassi = (Mech.Chassis)m.ReadInt32();
                                        int skin = m.ReadInt32();
                                        if(mechOwner != null){
                                            Dictionary<int, Variant> dic = null;
                                            incomingVariants.TryGetValue(mechOwner.id, out dic);
                                            if (dic == null){
                                                dic = new Dictionary<int, Variant>();
                                                incomingVariants.Add(mechOwner.id, dic);
                                            }

                                            if(dic != null){
                                                Variant ggg = null;
                                                dic.TryGetValue(custom.subID, out ggg);
                                                if (ggg != null)
                                                    dic.Remove(custom.subID);

                                                // The Variant starts with only the chassis and skin.
                                                // Criticals, armor and damage are added by later
                                                // packets before a compile packet turns it into a
                                                // mech.
                                                ggg = new Variant(chassi, false);
                                                ggg.skin = skin;
                                                dic.Add(custom.subID, ggg);
                                            }
                                        }
                                        break;
                                    // Critical record layout: blueprint index, mech part, custom
                                    // int and group (four Int32), then three bools and two floats,
                                    // 27 bytes in all. The blueprint is looked up by index in
                                    // Main.vault.stockpile, and SpecificItemSetup_OnAddToVariant
                                    // attaches the new Critical to the pending Variant.
                                    case CompactDataType.Critical:
                                        NetBenchClient mechOwner2 = null;
                                        netBench.clients.TryGetValue(p.from, out mechOwner2);
                                        if(mechOwner2 != null){
                                            Dictionary<int, Variant> dic = null;
                                            incomingVariants.TryGetValue(mechOwner2.id, out dic);
                                            if(dic != null){
                                                Variant ggg = null;
                                                dic.TryGetValue(custom.subID, out ggg);
                                                if(ggg != null){
                                                    int blSource = m.ReadInt32();
                                                    Critical.MechPart mPart = (Critical.MechPart)m.ReadInt32();
                                                    int cInt1 = m.ReadInt32();
                                                    Critical.Group grp = (Critical.Group)m.ReadInt32();
                                                    bool critFlag1 = m.ReadBoolean();
                                                    bool critFlag2 = m.ReadBoolean();
                                                    bool critFlag3 = m.ReadBoolean();
                                                    float critFloat1 = m.ReadSingle();
                                                    float critFloat2 = m.ReadSingle();

                                                    CriticalBlueprint foundBlueprint = Main.vault.stockpile[blSource];
                                                    new Critical(){
                                                        blueprint = foundBlueprint,
                                                        mechPart = mPart,
                                                        customInt1 = cInt1,
                                                        group = grp,
                                                        customFlag1 = critFlag1,
                                                        customFlag2 = critFlag2,
                                                        customFlag3 = critFlag3,
                                                        customFloat1 = critFloat1,
                                                        customFloat2 = critFloat2,
                                                        ownerForced = ggg
                                                    }.SpecificItemSetup_OnAddToVariant(ggg);
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                                            break;
                                        // Payload: victim owner id (Int32), victim sub id (Int32),
                                        // damage (float) and armor location (Int32). Only the
                                        // first mech matching both ids takes the damage. When the
                                        // sending unit was found, it is recorded as a threat
                                        // against the victim, which feeds the killer choice in the
                                        // Destroyed case.
                                        case DataType.DamageData:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                int victimOwner = m.ReadInt32();
                                                int victimSubID = m.ReadInt32();
                                                float damage = m.ReadSingle();
                                                Critical.ArmorPointLocation location = (Critical.ArmorPointLocation)m.ReadInt32();
                                                foreach (Mech mek in reader.mechs)
                                                {
                                                    if (mek.validNetworkID == victimOwner && mek.myNetSubID == victimSubID)
                                                    {
                                                        mek.variant.AddArmor_Damage(location, damage, true, null, false);
                                                        if (affectedPlayer != null)
                                                            mek.Threat(affectedPlayer, damage);
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        // Heat is scaled by Main.heatMultiplier before being
                                        // added. Example: a multiplier of 2 and 3 units sent gives
                                        // +6 on the first matching mech.
                                        case DataType.InfHeatData:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                int victimOwner = m.ReadInt32();
                                                int victimSubID = m.ReadInt32();
                                                float heatAmount = m.ReadSingle();
                                                foreach (Mech mek in reader.mechs)
                                                {
                                                    if (mek.validNetworkID == victimOwner && mek.myNetSubID == victimSubID)
                                                    {
                                                        mek.heat += Main.heatMultiplier * heatAmount;
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        // Payload: victim ids, impact point (3 floats), armor
                                        // location (Int32) and impact force (3 floats). The
                                        // location is read only to move the stream past that
                                        // field, so that the force is read from the right offset;
                                        // the result of its conversion is not kept.
                                        case DataType.KnockData:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                int victimOwner = m.ReadInt32();
                                                int victimSubID = m.ReadInt32();
                                                Vector3 impactPoint = new Vector3(m.ReadSingle(), m.ReadSingle(), m.ReadSingle());
                                                Variant.ArmorPointToMechpart((Critical.ArmorPointLocation)m.ReadInt32());
                                                Vector3 impactForce = new Vector3(m.ReadSingle(), m.ReadSingle(), m.ReadSingle());
                                                foreach (Mech mek in reader.mechs)
                                                {
                                                    if (mek.validNetworkID == victimOwner && mek.myNetSubID == victimSubID)
                                                    {
                                                        mek.ImpactForceApply(impactForce, impactPoint);
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        // Payload: a critical index (Int32) and a hit count
                                        // (float), applied to the matching entry of the sender
                                        // unit's ordered criticals. A missing index is ignored.
                                        case DataType.CriticalHitInfo:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                int critIndex = m.ReadInt32();
                                                float critHits = m.ReadSingle();
                                                if (affectedPlayer != null && affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                {
                                                    Critical crit = null;
                                                    affectedPlayer.mechOwner.variant.orderedCriticals.TryGetValue(critIndex, out crit);
                                                    if (crit != null)
                                                        crit.hits = critHits;
                                                }
                                            }
                                            break;
                                        // Payload: armor tonnage, then eleven totals in the fixed
                                        // order Head, TorsoC, TorsoC_B, TorsoL, TorsoL_B, TorsoR,
                                        // TorsoR_B, ArmL, LegL, ArmR, LegR, 48 bytes in all. The
                                        // sender must write them in this same order.
                                        case DataType.VariantArmor:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                Dictionary<int, Variant> dic = null;
                                                incomingVariants.TryGetValue(p.from, out dic);
                                                if (dic != null)
                                                {
                                                    Variant v = null;
                                                    dic.TryGetValue(custom.subID, out v);
                                                    if(v != null){
                                                        v.armorTons = m.ReadSingle();
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.Head, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.TorsoC, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.TorsoL, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.TorsoR, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.ArmL, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.LegL, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.ArmR, m.ReadSingle());
                                                        v.SetArmor_Total(Critical.ArmorPointLocation.LegR, m.ReadSingle());
                                                    }
                                                }
                                            }
                                            break;
                                        // Same layout and order as VariantArmor, but the eleven
                                        // values are applied as damage rather than as totals.
                                        case DataType.VariantDamage:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                Dictionary<int, Variant> dic = null;
                                                incomingVariants.TryGetValue(p.from, out dic);
                                                if (dic != null)
                                                {
                                                    Variant v = null;
                                                    dic.TryGetValue(custom.subID, out v);
                                                    if (v != null)
                                                    {
                                                        v.armorTons = m.ReadSingle();
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.Head, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC_B, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL_B, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR_B, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.ArmL, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.LegL, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.ArmR, m.ReadSingle());
                                                        v.SetArmor_Damage(Critical.ArmorPointLocation.LegR, m.ReadSingle());
                                                    }
                                                }
                                            }
                                            break;
                                        // Payload: eight Int32 internal damage values in the part
                                        // order Head, TorsoC, TorsoL, TorsoR, ArmL, LegL, ArmR,
                                        // LegR, 32 bytes in all. Unlike the armor packets, there
                                        // is no leading tonnage and there are no _B entries.
                                        case DataType.VariantInternalDamage:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                Dictionary<int, Variant> dic = null;
                                                incomingVariants.TryGetValue(p.from, out dic);
                                                if (dic != null)
                                                {
                                                    Variant v = null;
                                                    dic.TryGetValue(custom.subID, out v);
                                                    if (v != null)
                                                    {


                                                        v.SetInternals_Damage(Critical.MechPart.Head, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.TorsoC, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.TorsoL, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.TorsoR, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.ArmL, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.LegL, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.ArmR, m.ReadInt32());
                                                        v.SetInternals_Damage(Critical.MechPart.LegR, m.ReadInt32());
                                                    }
                                                }
                                            }
                                            break;
                                        // Turns a finished pending Variant into a mech, and is
                                        // held while a world loads. CompileVariant makes a
                                        // Networked player mech and deletes the sender's previous
                                        // Networked mech. CompileVariantBot makes a NetAIRemote
                                        // mech linked to a spawner and deletes the sender's
                                        // previous remote bot on that same spawner.
                                        case DataType.CompileVariant:
                                        case DataType.CompileVariantBot:
                                            if(!Main.loadingWorld){
                                                NetBenchClient mechOwner2 = null;
                                                netBench.clients.TryGetValue(p.from, out mechOwner2);
                                                if(mechOwner2 != null){
                                                    Dictionary<int, Variant> dic = null;
                                                    incomingVariants.TryGetValue(mechOwner2.id, out dic);
                                                    if(dic != null){
                                                        Variant ggg = null;
                                                        dic.TryGetValue(custom.subID, out ggg);
                                                        if(ggg != null){
                                                            GameObject newMech = new GameObject("Online Mech " + mechOwner2.id);
                                                            Mech onlineMech = newMech.AddComponent<Mech>();
                                                            onlineMech.variant = ggg;
                                                            switch(custom.dType){
                                                                case DataType.CompileVariant:
                                                                    onlineMech.controlMode = UnitEntity.ControlMode.Networked;
                                                                    {
                                                                        Mech replacable = null;
                                                                        foreach(Mech z in Main.reader.mechs){
                                                                            if (z.controlMode == UnitEntity.ControlMode.Networked)
                                                                                if (z.myNetworkController.myClientData == mechOwner2) {
                                                                                    replacable = z;
                                                                                    break;
                                                                                }
                                                                        }
                                                                        if (replacable != null)
                                                                            replacable.Del(true);
                                                                    }
                                                                    break;
                                                                case DataType.CompileVariantBot:
                                                                    onlineMech.controlMode = UnitEntity.ControlMode.NetAIRemote;
                                                                    {
                                                                        CustomAreaMechSpawner camek = null;
                                                                        // For bot packets, the sub id is the spawner's
                                                                        // record id, which is the key of customAMekSpawn.
                                                                        if(customAMekSpawn.TryGetValue(custom.subID, out camek))
                                                                            onlineMech.localCamek = camek;
                                                                        else
                                                                            Debug.LogError("No camek exists for this AI node!!");

                                                                        Mech replacable = null;
                                                                        foreach(Mech z in Main.reader.mechs){
                                                                            if (z.controlMode == UnitEntity.ControlMode.NetAIRemote)
                                                                                if (z.myNetworkController.myClientData == mechOwner2)
                                                                                    if (z.localCamek == camek){
                                                                                        replacable = z;
                                                                                        break;
                                                                                    }
                                                                        }

                                                                        if (replacable != null)
                                                                            replacable.Del(true);
                                                                    }
                                                                    break;
                                                            }

                                                            if(custom.dType == DataType.CompileVariant){
                                                                // Player mechs from clients whose team type is
                                                                // Pirate get skin -1. Bots keep the skin that was
                                                                // sent.
                                                                if (IFF.teams[mechOwner2.customInt4].teamType == IFF.TeamType.Pirate)
                                                                    ggg.skin = -1;
                                                            }

                                                            onlineMech.myNetworkController.myClientData = mechOwner2;
                                                            onlineMech.myNetSubID = custom.subID;
                                                            // Every compiled mech is given team entry 1 here. A
                                                            // later IFF packet for the unit can change it.
                                                            onlineMech.iff = IFF.teams[1];
                                                            onlineMech.SetUp();
                                                            // Removing the pending Variant means a second
                                                            // compile for the same sub id finds nothing and logs
                                                            // an error instead of creating a duplicate mech.
                                                            dic.Remove(custom.subID);
                                                        }else{
                                                            Debug.LogError("Local AI mech already exists!");
                                                        }
                                                    }
                                                }
                                            }else{
                                                holdOutPackets.Add(p);
                                            }
                                            break;
                                        // Sent by FixedUpdate on a client that sees no mech from
                                        // this one. The first Player-controlled mech found here is
                                        // respawned for that client only.
                                        case DataType.NagPlayer:
                                            foreach(Mech m in Main.reader.mechs){
                                                if (m.controlMode == UnitEntity.ControlMode.Player){
                                                    m.RespawnOnRemote(p.from);
                                                    break;
                                                }
                                            }
                                            break;
                                        // Payload: the spawner's record id, then the requester's
                                        // id. The first mech whose spawner has that record id is
                                        // respawned for the sender.
                                        case DataType.NagForBot:
                                            using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                            {
                                                int camekID = m.ReadInt32();
                                                int owner = m.ReadInt32();
                                                foreach (Mech mek in Main.reader.mechs) {
                                                    if (mek.localCamek != null) {
                                                        if (mek.localCamek.pdu.id == camekID) {
                                                            mek.RespawnOnRemote(p.from);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }

                                    // Single-value unit commands, which run only when the unit was
                                    // found. Float values (ConstantThrottleSpeed, Speed) and Int32
                                    // values (FireWeapG, FireMode, WeapSelect, WeapLock,
                                    // WeapUnlock, LimbLoss, IFF) sit at payload offset 0. Most
                                    // mech-only fields are guarded by a unitType check.
                                    if (affectedPlayer != null)
                                        switch (custom.dType)
                                        {
                                            case DataType.JumpNeed:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.net_jumpNeed = true;
                                                break;
                                            case DataType.JumpUnNeed:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.net_jumpNeed = false;
                                                break;
                                            case DataType.ConstantThrottleSpeed:
                                                float xa = BitConverter.ToSingle(custom.data, 0);
                                                affectedPlayer.mNode.speedTarget = xa;
                                                break;
                                            // One signed speed is split. Positive values go to
                                            // speedForward with zero in speedBackward, and
                                            // negative values the other way round. Example: -3 →
                                            // forward 0, backward -3. 5 → forward 5, backward 0.
                                            case DataType.Speed:
                                                float speedFloat = BitConverter.ToSingle(custom.data, 0);
                                                affectedPlayer.mNode.speedForward = Mathf.Clamp(speedFloat, 0, Mathf.Infinity);
                                                affectedPlayer.mNode.speedBackward = Mathf.Clamp(speedFloat, Mathf.NegativeInfinity, 0);
                                                break;
                                            case DataType.LeftNeed:
                                                affectedPlayer.mNode.leftNeed = true;
                                                break;
                                            case DataType.LeftUnNeed:
                                                affectedPlayer.mNode.leftNeed = false;
                                                break;

                                            case DataType.RightNeed:
                                                affectedPlayer.mNode.rightNeed = true;
                                                break;
                                            case DataType.RightUnNeed:
                                                affectedPlayer.mNode.rightNeed = false;
                                                break;

                                            case DataType.ForwardNeed:
                                                affectedPlayer.mNode.net_fwdTarget = true;
                                                break;
                                            case DataType.ForwardUnNeed:
                                                affectedPlayer.mNode.net_fwdTarget = false;
                                                break;

                                            case DataType.BackwardNeed:
                                                affectedPlayer.mNode.net_bwdTarget = true;
                                                break;
                                            case DataType.BackwardUnNeed:
                                                affectedPlayer.mNode.net_bwdTarget = false;
                                                break;
                                            

                                            case DataType.ConstantThrottleOn:
                                                affectedPlayer.mNode.constantThrottle = true;
                                                break;
                                            case DataType.ConstantThrottleOff:
                                                affectedPlayer.mNode.constantThrottle = false;
                                                break;

                                            // The Int32 is cast to a Critical.Group and stored as
                                            // the mech's fire request.
                                            case DataType.FireWeapG:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.fireNeed = (Critical.Group)BitConverter.ToInt32(custom.data, 0);
                                                break;
                                            case DataType.FireMode:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.fireMode = (UnitEntity.FireMode)BitConverter.ToInt32(custom.data, 0);
                                                break;

                                            case DataType.ChangedAmmo:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.NextAmmo();
                                                break;

                                            case DataType.ShutDown:
                                                affectedPlayer.power = false;
                                                break;
                                            case DataType.PowerUp:
                                                affectedPlayer.power = true;
                                                break;
                                            case DataType.HeadLightsOn:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.headlightState = true;
                                                break;
                                            case DataType.HeadLightsOff:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.headlightState = false;
                                                break;
                                            case DataType.FallenB:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.myAnimator.state = CustomAnimator.State.FallenBackward;
                                                break;
                                            case DataType.FallenF:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    affectedPlayer.mechOwner.myAnimator.state = CustomAnimator.State.FallenForward;
                                                break;
                                            // Only a fallen mech moves to GetUp. The packet is
                                            // ignored in any other state.
                                            case DataType.GetUp:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                    if (affectedPlayer.mechOwner.state == Mech.State.Fallen)
                                                        affectedPlayer.mechOwner.state = Mech.State.GetUp;
                                                break;
                                            // Sets the destroyed state through stateQuick,
                                            // collapses the mech at once and disables its torso
                                            // collider.
                                            case DataType.DestroyImmediate:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                {
                                                    affectedPlayer.mechOwner.stateQuick = Mech.State.Destroyed;
                                                    affectedPlayer.mechOwner.QuickCollapse();
                                                    affectedPlayer.mechOwner.torsoCollider.enabled = false;
                                                }
                                                break;
                                            // The killer is the threat with the largest
                                            // accumulated value. On a tie the first one enumerated
                                            // stays, because the comparison is strict. No HUD line
                                            // is added when the mech has no threats.
                                            case DataType.Destroyed:
                                                if (affectedPlayer.unitType == UnitEntity.UnitType.Mech)
                                                {
                                                    affectedPlayer.mechOwner.state = Mech.State.Destroyed;
                                                    
                                                    float f = 0;
                                                    UnitEntity g = null;

                                                    foreach (KeyValuePair<UnitEntity, float> k in affectedPlayer.mechOwner.threats)
                                                    {
                                                        if (g == null)
                                                        {
                                                            g = k.Key;
                                                            f = k.Value;
                                                        }
                                                        else
                                                        {
                                                            if (k.Value > f)
                                                            {
                                                                g = k.Key;
                                                                f = k.Value;
                                                            }
                                                        }
                                                    }


                                                    if (g != null)
                                                    {
                                                        // A killer that is not the local player is named
                                                        // through its client data. Any exception from that
                                                        // lookup is caught and logged, so a killer without
                                                        // client data only costs the HUD line.
                                                        if (g.controlMode != UnitEntity.ControlMode.Player)
                                                        {
                                                            try
                                                            {
                                                                HDock.AddEntry(affectedPlayer.myNetworkController.myClientData.clientName + " has been defeated by " + g.myNetworkController.myClientData.clientName, 2, float.PositiveInfinity);
                                                            }
                                                            catch
                                                            {
                                                                Debug.LogError("Issue 1");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            HDock.AddEntry(affectedPlayer.myNetworkController.myClientData.clientName + " has been defeated by you.", 2, float.PositiveInfinity);
                                                        }
                                                    }
                                                }
                                                break;
                                            // The Int32 is a key into the unit's weapons. An
                                            // unknown key or a payload shorter than 4 bytes
                                            // throws, and the error is logged.
                                            case DataType.WeapSelect:
                                                try
                                                {
                                                    affectedPlayer.currentWeapon = affectedPlayer.weapons[BitConverter.ToInt32(custom.data, 0)];
                                                }
                                                catch
                                                {
                                                    Debug.LogError("Wrong weapon select packet?");
                                                }
                                                break;

                                            // Only missile launchers react. A lock sets lockOn to
                                            // four times the blueprint's customFloat9 (e.g. 2.5 →
                                            // 10), and an unlock sets it to 0; each is then shared
                                            // through ShareLockOn. Other weapons ignore both
                                            // packets.
                                            case DataType.WeapLock:
                                                Weapon createdWeapon;
                                                if (affectedPlayer.weapons.TryGetValue(BitConverter.ToInt32(custom.data, 0), out createdWeapon))
                                                {
                                                    if (createdWeapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                                    {
                                                        createdWeapon.lockOn = createdWeapon.crit.blueprint.customFloat9 * 4;
                                                        createdWeapon.ShareLockOn();
                                                    }
                                                }
                                                break;

                                            case DataType.WeapUnlock:
                                                if (affectedPlayer.weapons.TryGetValue(BitConverter.ToInt32(custom.data, 0), out createdWeapon))
                                                {
                                                    if (createdWeapon.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                                    {
                                                        createdWeapon.lockOn = 0;
                                                        createdWeapon.ShareLockOn();
                                                    }
                                                }
                                                break;

                                            case DataType.LimbLoss:
                                                {
                                                    Critical.MechPart lostPart = (Critical.MechPart)BitConverter.ToInt32(custom.data, 0);

                                                    affectedPlayer.mechOwner.variant.PartBlowOff(lostPart);
                                                }
                                                break;

                                            // Payload: target owner id and target sub id. Owner -1
                                            // clears the target. This client's own id picks the
                                            // local player mech for sub id -1, or a NetAILocal
                                            // unit with that sub id. Any other owner is searched
                                            // by network id and sub id across all units. The scan
                                            // runs to the end, so if several units match, the last
                                            // one is kept.
                                            case DataType.TargetChange:
                                                if(affectedPlayer != null)
                                                    using (BinaryReader m = new BinaryReader(new MemoryStream(custom.data)))
                                                {
                                                    int targetOwner = m.ReadInt32();
                                                    int targetSubID = m.ReadInt32();

                                                    if(targetOwner == -1){
                                                        affectedPlayer.target = null;
                                                    }
                                                    else
                                                        if(targetOwner == netBench.myClientID){
                                                            if(targetSubID == -1){
                                                                if (reader.playerMech != null)
                                                                    affectedPlayer.target = reader.playerMech.unit;
                                                            }else{
                                                                foreach(UnitEntity u in Main.reader.units)
                                                                    if(u.controlMode == UnitEntity.ControlMode.NetAILocal){
                                                                        if(u.myNetSubID == targetSubID){
                                                                            affectedPlayer.target = u;
                                                                            break;
                                                                        }
                                                                    }
                                                            }
                                                        }else{
                                                            bool assigned = false;
                                                            foreach(UnitEntity u in Main.reader.units){
                                                                if (u.validNetworkID == targetOwner)
                                                                    if (u.myNetSubID == targetSubID){
                                                                        affectedPlayer.target = u;
                                                                    }
                                                                if (assigned)
                                                                    break;
                                                            }
                                                        }
                                                }
                                                break;

                                            case DataType.IFF:
                                                affectedPlayer.iff = IFF.teams[BitConverter.ToInt32(custom.data, 0)];
                                                break;

                                            // Counts a coolant flush on the pod's customInt1 and
                                            // plays the flush sound. A mech without a coolant pod
                                            // ignores the packet.
                                            case DataType.FlushCoolant:
                                                if (affectedPlayer.mechOwner != null)
                                                    if (affectedPlayer.mechOwner.coolantPod != null)
                                                    {
                                                        affectedPlayer.mechOwner.Sound_Flush();
                                                        affectedPlayer.mechOwner.coolantPod.customInt1 += 1;
                                                    }
                                                break;

                                            case DataType.MASCon:
                                                if (affectedPlayer.mechOwner != null)
                                                {
                                                    affectedPlayer.mechOwner.mascEngaged = true;
                                                }
                                                break;
                                            case DataType.MASCoff:
                                                if (affectedPlayer.mechOwner != null)
                                                {
                                                    affectedPlayer.mechOwner.mascEngaged = false;
                                                }
                                                break;

                                            case DataType.ClearMech:
                                                if (affectedPlayer.mechOwner != null)
                                                    affectedPlayer.mechOwner.Del();
                                                break;
                                        }
                                }
                            }
                        
                    }

                }else{
                    // Before an id is assigned, only ConnTerminated is handled. A client still
                    // joining goes back to main, with a message unless it had full auth, and the
                    // disconnect runs at frame end.
                    if(p.msgType == NetBenchPacket.MessageType.ConnTerminated)
                    {
                        if(!Main.minimal)
                            if (ui.stage == MainUI.Stage.MultiplayerJoining)
                            {
                                ui.stage = MainUI.Stage.BackToMain;
                                if(!netBench.fullAuthLocal)
                                    MessageBox.QuickMessageBox(reader.strings[2]);
                            }
                        ProperDisconnectAfterFrame();
                    }
                }
            }

            // Every packet of this frame has been handled or parked, so the list is emptied.
            // Parked packets sit in holdOutPackets.
            netBench.dataPackets.Clear();
            
            // At most one queued z node state is sent per frame.
            NetZnodeStateQue_Process();
        }
        else
            startTimer = 0;
    }

    /// <summary>
    /// Runs once per FullAuth, four seconds later. For each of the two chime files, it fetches the
    /// file when there is no local copy, or otherwise asks netBench to compare the local copy's
    /// CRC. The CacheCRCCorrect and CacheCRCWrong packets handled in Update then load or re-fetch
    /// the file.
    /// </summary>
    private System.Collections.IEnumerator RequestBasicFiles()
    {
        yield return new WaitForSeconds(4);
        string loc = Application.persistentDataPath + "/ntcache/files/";
        if (!File.Exists(loc + "begin.wav"))
        {
            FetchCache("begin.wav");
        }
        else
        {
            netBench.CheckCRC("begin.wav", File.ReadAllBytes(loc + "begin.wav"));
        }

        if (!File.Exists(loc + "end.wav"))
        {
            FetchCache("end.wav");
        }
        else
        {
            netBench.CheckCRC("end.wav", File.ReadAllBytes(loc + "end.wav"));
        }

        yield return null;
    }

    /// <summary>
    /// Only the two chime names are understood, and each is turned into an AudioClip stored on this
    /// component. Any other name is ignored, though the file stays cached on disk.
    /// </summary>
    private void SpecificServerFileInterpret(string filename, byte[] d)
    {
        switch (filename)
        {
            case "begin.wav":
                beginChime = WavUtility.ToAudioClip(d, 0,  filename);
                break;
            case "end.wav":
                endChime = WavUtility.ToAudioClip(d, 0, filename);
                break;
        }
    }

    /// <summary>
    /// Removes every local object tied to one record id. Removing an area also queues its spawner
    /// and z node records for deletion in the cleanup lists. If it is the area being played, the
    /// player is sent back to main and into room 0. Keys are collected first and removed after each
    /// loop, so no dictionary is changed while it is enumerated.
    /// </summary>
    private void PDU_LocalNetObjectRemove(int PDU_ID)
    {
        List<int> customIDlist = null;
        foreach (KeyValuePair<int, CustomAreaData> kvp in customAreas)
        {
            if (kvp.Value.pdu.id == PDU_ID)
            {
                RemoveAllCustomMekSpawnersFromArea(kvp.Value);
                RemoveAllNetZNodesFromArea(kvp.Value);
                if (customIDlist == null)
                    customIDlist = new List<int>();
                customIDlist.Add(kvp.Key);

                if(reader.cCustomArea == kvp.Value)
                    if (MainUI.mainUI.stage == MainUI.Stage.InGame) {
                        MainUI.mainUI.stage = MainUI.Stage.BackToMain;
                        JoinRoom(0);
                    }
            }
        }

        if (customIDlist != null)
            foreach (int i in customIDlist)
                UI_CustomAreaRemove(i);

        // Z nodes are matched by their record id across every shard's table.
        foreach (Dictionary<string, NetworkedZNodeState> netZDictionary in netZNodes.Values){
            List<string> nodeIDlist = null;
            foreach (KeyValuePair<string, NetworkedZNodeState> kvp in netZDictionary){
                if (kvp.Value.pdu.id == PDU_ID){
                    if (nodeIDlist == null)
                        nodeIDlist = new List<string>();
                    nodeIDlist.Add(kvp.Key);
                }
            }

            if (nodeIDlist != null)
                foreach (string i in nodeIDlist)
                    netZDictionary.Remove(i);
        }

        List<int> mekID = null;
        foreach (CustomAreaMechSpawner spawn in customAMekSpawn.Values)
            if (spawn.pdu.id == PDU_ID)
            {
                if (mekID == null)
                    mekID = new List<int>();
                mekID.Add(spawn.pdu.id);
            }
        if (mekID != null)
            foreach (int i in mekID)
                customAMekSpawn.Remove(i);

        // Assets are removed by calling Destroy on each match. This method does not remove their
        // keys from customAreaAssets itself.
        List<int> assetID = null;
        foreach (AreaAsset spawn in customAreaAssets.Values)
            if (spawn.pdu.id == PDU_ID)
            {
                if (assetID == null)
                    assetID = new List<int>();
                assetID.Add(spawn.pdu.id);
            }
        if (assetID != null)
            foreach (int i in assetID)
                customAreaAssets[i].Destroy();
    }

    /// <summary>
    /// Removals and additions go through these helpers so that the multiplayer area list refreshes
    /// afterwards, except in minimal mode.
    /// </summary>
    private void UI_CustomAreaRemove(int ID)
    {
        customAreas.Remove(ID);
        if (!Main.minimal)
            MainUI.mainUI.AreaListMP_Refresh();
    }

    /// <summary>
    /// The entry is keyed by area.ID; the ID parameter is not used as the key. Add throws if that
    /// ID is already present, so a replacement must call UI_CustomAreaRemove first, as the
    /// AllocationConfirm and patch handlers do.
    /// </summary>
    private void UI_CustomAreaAdd(int ID, CustomAreaData area)
    {
        customAreas.Add(area.ID, area);
        if (!Main.minimal)
            MainUI.mainUI.AreaListMP_Refresh();
    }

    /// <summary>
    /// Forgets every mirrored record locally; nothing is sent to the server.
    /// </summary>
    private void RemoveAllOnlineObjects()
    {
        customAreas.Clear();
        customAMekSpawn.Clear();
        ClearOpPoints();
        netZNodes.Clear();
        netZnodeQue.Clear();
    }

    private void ClearOpPoints()
    {
        // The values are copied into an array first, so the loop does not enumerate
        // customAreaAssets while each Destroy runs.
        AreaAsset[] opPoints = new AreaAsset[customAreaAssets.Count];
        customAreaAssets.Values.CopyTo(opPoints, 0);
        
        foreach (AreaAsset op in opPoints)
            op.Destroy();
    }

    internal void AllPDUs()
    {
        if (networked)
            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllPDUs, from = netBench.myClientID, to = -2 });
    }

    /// <summary>
    /// Requests to set or unset a flag carry only the flag name, as ASCII bytes. The new value is
    /// expressed by the message type alone.
    /// </summary>
    internal void SetServerFlag(string flagName, bool status)
    {
        if (networked)
            netBench.SendReliableFile(new NetBenchPacket() { msgType = status ? NetBenchPacket.MessageType.FlagSet : NetBenchPacket.MessageType.FlagUnSet, from = netBench.myClientID, data1 = System.Text.ASCIIEncoding.ASCII.GetBytes(flagName), to = -2 });
    }

    /// <summary>
    /// IntSet payload: the name as a length-prefixed BinaryWriter string, followed by the Int32
    /// value. Sent only while networked, to destination -2.
    /// </summary>
    internal void SetServerVariable(string name, int value)
    {
        if (networked)
        {
            byte[] buffer = null;

            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    writer.Write(name);
                    writer.Write(value);
                }
                m.Flush();
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the bytes written. The IntSet handler in Update reads only the leading name.
                buffer = m.GetBuffer();
            }

            netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.IntSet, from = netBench.myClientID, data1 = buffer, to = -2 });
        }
    }

    [NonSerialized]
    private Coroutine properDC_rutine;

    /// <summary>
    /// Only one deferred disconnect is pending at a time: a running one is stopped before a new one
    /// starts.
    /// </summary>
    internal void ProperDisconnectAfterFrame()
    {
        if (properDC_rutine != null)
            StopCoroutine(properDC_rutine);
        properDC_rutine = StartCoroutine(ProperDisconnectAF());
    }

    /// <summary>
    /// Waits for the end of the frame, so the shutdown and clearing happen after the Update packet
    /// loop that asked for them has finished.
    /// </summary>
    private System.Collections.IEnumerator ProperDisconnectAF()
    {
        yield return new WaitForEndOfFrame();
        ProperDisconnect();
    }

    /// <summary>
    /// Deployed bots and assets are handed off first, while netBench is still running. The
    /// connection is then shut down and the local mirrors cleared. Finally the cached local client,
    /// admin flag, commander mode, usePMData and year are reset to their defaults.
    /// </summary>
    internal void ProperDisconnect()
    {
        ReleaseNetworkedDependencies();

        netBench.ShutDown();

        RemoveAllOnlineObjects();

        _localClient = null;

        admin = false;

        reader.commanderMode = false;
        usePMData = false;

        year = 3068;
    }

    /// <summary>
    /// Hands this client's deployed local AI mechs to remote players in turn, then releases
    /// whatever is left. Example: three AI mechs and two Networked players → AI 1 and 2 go to
    /// players 1 and 2 in the first pass, and AI 3 goes to player 1 in the second. With no remote
    /// players, every AI mech is released with TakeOverByID(-1).
    /// </summary>
    internal void ReleaseBotDeployment()
    {
        List<Mech> localV = new List<Mech>();
        List<Mech> remoteV = new List<Mech>();

        foreach (Mech u in reader.mechs){
            switch (u.controlMode){
                case UnitEntity.ControlMode.NetAILocal:
                    if (u.localCamek != null)
                        if (u.localCamek.deployedBy == netBench.myClientID){
                            localV.Add(u);
                        }
                    break;
                case UnitEntity.ControlMode.Networked:
                    remoteV.Add(u);
                    break;
            }
        }

        // Each pass over the remote players hands out at most one AI mech per player, so the loop
        // ends once localV is empty.
        if (remoteV.Count > 0)
        {
            do
            {
                foreach (Mech u in remoteV)
                {
                    if (localV.Count > 0)
                    {
                        // First comes from Linq and takes the head of the list. Removing that mech
                        // after the hand-off gives the next remote player the next one.
                        Mech aiUnit = localV.First();
                        if (aiUnit != null) {
                            aiUnit.localCamek.TakeOverByID(u.myNetworkController.myClientData.id);
                            localV.Remove(aiUnit);
                        }
                    }
                }
            } while (localV.Count > 0);
        }

        if (localV.Count > 0){
            foreach (Mech m in localV){
                CustomAreaMechSpawner mSpawner = m.localCamek;
                if (mSpawner != null)
                    if (mSpawner.deployedBy == netBench.myClientID)
                        mSpawner.TakeOverByID(-1);
            }
        }
    }

    /// <summary>
    /// Same hand-off for area assets deployed by this client. Assets left with no remote player get
    /// their original team back, and a deploy progress of 0.5 when contested or 1 otherwise. They
    /// then get a forced network update and are released to -1.
    /// </summary>
    internal void ReleaseOpPointDeployment()
    {
        List<OpPointNode> localV = new List<OpPointNode>();
        List<Mech> remoteV = new List<Mech>();

        foreach (OpPointNode u in reader.opPointNodes)
            if (u.controlMode == UnitEntity.ControlMode.NetAILocal)
                if (u.localAsset != null)
                    if (u.localAsset.deployedBy == netBench.myClientID)
                        localV.Add(u);

        foreach (Mech u in reader.mechs)
            if (u.controlMode == UnitEntity.ControlMode.Networked)
                remoteV.Add(u);

        if (remoteV.Count > 0)
        {
            do
            {
                foreach (Mech u in remoteV)
                {
                    if (localV.Count > 0)
                    {
                        OpPointNode aiUnit = localV.First();
                        if (aiUnit != null)
                        {
                            CustomAreaMechSpawner.TakeOverByID(aiUnit.localAsset.pdu, u.myNetworkController.myClientData.id);
                            localV.Remove(aiUnit);
                        }
                    }
                }
            } while (localV.Count > 0);
        }

        if (localV.Count > 0)
        {
            foreach (OpPointNode u in localV)
                if (u.localAsset.deployedBy == netBench.myClientID)
                {
                    u.localAsset.iff = u.localAsset.iffOriginal;
                    if (u.localAsset.contested)
                        u.localAsset.deployProgress = 0.5f;
                    else
                        u.localAsset.deployProgress = 1f;
                    u.localAsset.ForceNetUpdate();
                    u.localAsset.TakeOverByID(-1);
                }

        }
    }

    /// <summary>
    /// Announces this client's shard, taken from Main.worldID, to the given destination. Only a
    /// fully authenticated client with an id does this. When the shard changed to a non-zero value,
    /// spawners and assets are re-managed one second after the frame ends. Example: 0 → 4 triggers
    /// it; 4 → 0 does not.
    /// </summary>
    private void UpdateSceneShard(int destiny = -2, bool unidirectional = false)
    {
        if (netBench != null)
            if (netBench.mode == NetBench.Mode.Client)
                if (netBench.myClientID != -1)
                    if (netBench.fullAuthLocal){
                        int newShard = Main.worldID;
                        // Computed before myShardChannel is overwritten on the next line, because
                        // afterwards the comparison would always be equal.
                        bool shardChanged = netBench.myShardChannel != newShard && newShard != 0;
                        netBench.myShardChannel = newShard;
                        NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.SetShard;
                        if (unidirectional)
                            messageType = NetBenchPacket.MessageType.SetShardUnidirectional;
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(netBench.myShardChannel).ToArray(), from = netBench.myClientID, to = destiny });
                        if (shardChanged)
                            StartCoroutine(AfterShardChange());
                    }
    }

    private System.Collections.IEnumerator AfterShardChange(){
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(1f);
        CustomAreaMechSpawner.ManageAvailableMechs();
        AreaAsset.ManageAvailableAssets();
    }


    /// <summary>
    /// Sends the local client's eight custom ints and three custom floats as eleven separate
    /// reliable packets. customInt4 is refreshed from the current team first, so a team change made
    /// locally goes out with the stats.
    /// </summary>
    private void UpdateStats(int destiny = -2, bool unidirectional = false)
    {
        if (netBench != null)
            if (netBench.mode == NetBench.Mode.Client)
                if (netBench.myClientID != -1)
                    if (netBench.fullAuthLocal){
                        NetBenchClient client = localClient;
                        if (client != null){
                            client.customInt4 = reader.quickSettings.team;
                            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt1;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt1).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt2;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt2).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt3;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt3).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt4;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt4).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt5;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt5).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt6;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt6).ToArray(), from = netBench.myClientID, to = destiny });
                            
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt7;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt7).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomInt8;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customInt8).ToArray(), from = netBench.myClientID, to = destiny });

                            messageType = NetBenchPacket.MessageType.Client_SetCustomFloat1;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customFloat1).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomFloat2;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customFloat2).ToArray(), from = netBench.myClientID, to = destiny });
                            messageType = NetBenchPacket.MessageType.Client_SetCustomFloat3;
                            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(client.customFloat3).ToArray(), from = netBench.myClientID, to = destiny });
                        }
                    }
    }
    /// <summary>
    /// Sends Main.playerName as ASCII bytes, under the same conditions as UpdateStats.
    /// </summary>
    private void SendPlayerName(int destiny = -2)
    {
        if (netBench != null)
            if (netBench.mode == NetBench.Mode.Client)
                if (netBench.myClientID != -1)
                    if (netBench.fullAuthLocal)
                        netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.SetClientName, data1 = System.Text.ASCIIEncoding.ASCII.GetBytes(Main.playerName), from = netBench.myClientID, to = destiny });
    }

    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }

    public Main reader
    {
        get
        {
            return Main.reader;
        }
    }

    /// <summary>
    /// Looked up through Main.reader on each access, so it follows whatever network object Main
    /// currently holds.
    /// </summary>
    public NetBench netBench
    {
        get
        {
            return reader.network;
        }
    }
    
    /// <summary>
    /// False whenever Main.reader is missing, which keeps Update and the other guards from reaching
    /// netBench through a null reader.
    /// </summary>
    public bool networked
    {
        get
        {
            return (reader != null) && reader.networked;
        }
    }

    [NonSerialized]
    private NetBenchClient _localClient;
    /// <summary>
    /// This client's entry in netBench.clients. While networked and fully authenticated, it is
    /// looked up by myClientID; if absent, it is created with the player name and team and added to
    /// the clients table. In every other state the cached reference is dropped, so after a
    /// reconnect it is looked up again.
    /// </summary>
    public NetBenchClient localClient
    {
        get
        {
            if(networked)
            {
                if(netBench.fullAuthLocal)
                {
                    if (_localClient == null)
                    {
                        netBench.clients.TryGetValue(netBench.myClientID, out _localClient);
                        if(_localClient == null){
                            _localClient = new NetBenchClient();
                            _localClient.id = netBench.myClientID;
                            _localClient.clientName = Main.playerName;
                            _localClient.customInt4 = reader.quickSettings.team;
                            netBench.clients.Add(netBench.myClientID, _localClient);
                        }
                    }
                }else{
                    if (_localClient != null)
                        _localClient = null;
                }
            }
            else
            {
                if (_localClient != null)
                    _localClient = null;
            }

            return _localClient;
        }
    }
    

    /// <summary>
    /// customInt3 holds the room id. The launch check in the PersistentDataPatch handler compares
    /// it with the launched area's ID, and room 0 is the one this class joins when leaving a match.
    /// </summary>
    public void JoinRoom(int iD)
    {
        NetBenchClient c = localClient;
        if(c != null){
            c.customInt3 = iD;
            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt3;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(iD).ToArray(), from = netBench.myClientID, to = -2 });
            MPScreen.RefreshPlayerList();
        }
    }

    /// <summary>
    /// Sets and sends customInt1. Receivers refresh the HUD or lobby score view.
    /// </summary>
    public void SetMyScore(int score, int destination = -2)
    {
        NetBenchClient c = localClient;
        if (c != null)
        {
            c.customInt1 = score;
            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt1;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination });
        }
    }

    /// <summary>
    /// Besides sending customInt5, this checks the local player's own win: in game, with a positive
    /// scoreLimit reached, a victory comment chosen by team type is shown. This mirrors the
    /// Client_SetCustomInt5 handler in Update, which shows the loss on other clients in the same
    /// shard.
    /// </summary>
    public void SetMyScoreLocal(int score, int destination = -2)
    {
        NetBenchClient c = localClient;
        if (c != null)
        {
            c.customInt5 = score;
            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt5;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination });

            if(ui.stage == MainUI.Stage.InGame)
                if (reader.cCustomArea != null)
                    if (reader.cCustomArea.scoreLimit > 0)
                        if (score >= reader.cCustomArea.scoreLimit) {
                            string battleComment = "You won!";
                            IFF playerIFF = IFF.teams[reader.quickSettings.team];

                            switch (playerIFF.teamType){
                                case IFF.TeamType.Clan:
                                    battleComment = "Trial phase successful.\nThe Keshik is pleased with your performance.";
                                    break;
                                case IFF.TeamType.Mercenary:
                                    battleComment = "Great work! You'll need a bigger wallet after that victory...";
                                    break;
                                case IFF.TeamType.InnerSphere:
                                    if(IFF.teams[reader.quickSettings.team].shortName == "comstar")
                                        battleComment = "You have successfully settled a business\ndispute with potential customers.";
                                    else
                                        battleComment = "You have achieved an excellent victory\nas a proud " + playerIFF.demonym + " MechWarrior.";
                                    break;
                                case IFF.TeamType.Pirate:
                                    battleComment = "You took their butts and delivered them\nin the tackiest velvet box you could find (or steal).\nCheers, matey!";
                                    break;
                            }

                            HighlightScreenUI.ShowHighlight(reader.quickSettings.playerName, reader.quickSettings.team, reader.playerMech.unit, battleComment);
                        }
        }
    }

    /// <summary>
    /// Sets and sends customInt2. Receivers refresh their score view, as for customInt1.
    /// </summary>
    public void SetMyDefeats(int score, int destination = -2)
    {
        NetBenchClient c = localClient;
        if (c != null)
        {
            c.customInt2 = score;
            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt2;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination });
        }
    }

    /// <summary>
    /// Sets and sends customInt6. Receivers take no action on that message type.
    /// </summary>
    public void SetMyDefeatsLocal(int score, int destination = -2)
    {
        NetBenchClient c = localClient;
        if (c != null)
        {
            c.customInt6 = score;
            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt6;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(score).ToArray(), from = netBench.myClientID, to = destination });
        }
    }

    /// <summary>
    /// Copies the current team into customInt4 and sends it. Receivers refresh their player list.
    /// </summary>
    public void NotifyTeamChange(int destination = -2)
    {
        NetBenchClient c = localClient;
        if (c != null) {
            c.customInt4 = reader.quickSettings.team;
            NetBenchPacket.MessageType messageType = NetBenchPacket.MessageType.Client_SetCustomInt4;
            netBench.SendReliableFile(new NetBenchPacket() { msgType = messageType, data1 = netBench.SerializeData(c.customInt4).ToArray(), from = netBench.myClientID, to = destination });
        }
    }

    /// <summary>
    /// Counts FixedUpdate steps. Every 120 steps the ghost check runs and the count restarts, and
    /// the count is held at 0 while loading or in minimal mode.
    /// </summary>
    int ghostedMechsTimer;
    /// <summary>
    /// Every 120 fixed steps, looks for peers that should be visible here but are not. Clients in
    /// this client's non-zero shard with no Networked mech get a NagPlayer. Spawners in this shard
    /// deployed by another client, with no AI mech linked to them, get a NagForBot sent to the
    /// deployer. The receivers answer by respawning those mechs for this client.
    /// </summary>
    public void FixedUpdate()
    {
        if (!Main.loadingWorld && !Main.minimal) {
            ghostedMechsTimer += 1;
            if (ghostedMechsTimer == 120) {
                List<NetBenchClient> findGhost = null;
                foreach (NetBenchClient p in netBench.clients.Values) {
                    // Only other clients in the same non-zero shard are expected to have a mech
                    // here.
                    if (p.shardChannel == netBench.myShardChannel && p.id != netBench.myClientID)
                        if (p.shardChannel != 0) {
                            bool found = false;
                            foreach (Mech m in reader.mechs)
                                if (m.controlMode == UnitEntity.ControlMode.Networked)
                                    if (m.myNetworkController.myClientData == p)
                                        found = true;

                            if (!found) {
                                if (findGhost == null)
                                    findGhost = new List<NetBenchClient>();
                                findGhost.Add(p);
                            }
                        }
                }

                if (findGhost != null) {
                    foreach (NetBenchClient client in findGhost) {
                        // send nagfor data
                        NBPCustomData nag = new NBPCustomData();
                        nag.dType = DataType.NagPlayer;

                        NetBenchPacket nagMsg = new NetBenchPacket();
                        nagMsg.data1 = nag.sequenced;
                        nagMsg.from = netBench.myClientID;
                        nagMsg.to = client.id;

                        netBench.SendReliableFile(nagMsg);
                    }
                }

                // NagForBot payload: the spawner's record id, then this client's id, both as
                // Int32.
                List<CustomAreaMechSpawner> camekGhosts = null;
                foreach (CustomAreaMechSpawner p in customAMekSpawn.Values) {
                    // Spawners deployed by nobody (-1) or by this client are skipped, so only
                    // other clients' deployments are checked.
                    if (p.pdu.shardChannel == netBench.myShardChannel && p.deployedBy != -1 && p.deployedBy != netBench.myClientID) {
                        bool found = false;
                        foreach (Mech m in reader.mechs)
                            switch (m.controlMode) {
                                case UnitEntity.ControlMode.NetAILocal:
                                case UnitEntity.ControlMode.NetAIRemote:
                                    if (m.localCamek == p)
                                        found = true;
                                    break;
                            }

                        if (!found) {
                            if (camekGhosts == null)
                                camekGhosts = new List<CustomAreaMechSpawner>();
                            camekGhosts.Add(p);
                        }
                    }
                }

                if (camekGhosts != null) {
                    foreach (CustomAreaMechSpawner p in camekGhosts) {
                        // send nagfor data
                        NBPCustomData nag = new NBPCustomData();
                        nag.dType = DataType.NagForBot;

                        using (MemoryStream m = new MemoryStream()) {
                            using (BinaryWriter writer = new BinaryWriter(m)) {
                                writer.Write(p.pdu.id);
                                writer.Write(netBench.myClientID);
                            }
                            nag.data = m.ToArray();
                        }

                        NetBenchPacket nagMsg = new NetBenchPacket();
                        nagMsg.data1 = nag.sequenced;
                        nagMsg.from = netBench.myClientID;
                        nagMsg.to = p.deployedBy;

                        netBench.SendReliableFile(nagMsg);
                    }
                }

                ghostedMechsTimer = 0;
            }
        }else{
            ghostedMechsTimer = 0;
        }
    }

    /// <summary>
    /// Takes the first queued node name in dictionary enumeration order. A name this shard does not
    /// know yet is sent as an AllocationRequest for a new record local to this shard, and it is
    /// stored only when the confirm comes back. A known name gets a PersistentDataPatch and its
    /// life is applied locally at once. The entry leaves the queue either way.
    /// </summary>
    private void NetZnodeStateQue_Process(){
        if (!Main.minimal) {
            NetworkedZNodeState targetToSend = null;
            string index = null;
            foreach (KeyValuePair<string, NetworkedZNodeState> item in netZnodeQue) {
                index = item.Key;
                break;
            }

            if (index != null) {
                targetToSend = netZnodeQue[index];
                NetworkedZNodeState znodeInQuestion = null;
                NetZNodeList(netBench.myShardChannel).TryGetValue(index, out znodeInQuestion);

                if (znodeInQuestion == null) {
                    // if not found, then this is our DDU and we need to send it to the motherships
                    // to alocate it
                    NetBenchPersistentData data = new NetBenchPersistentData();
                    data.shardChannel = netBench.myShardChannel;
                    data.localToShard = true;
                    data.data0 = netBench.SerializeData(netZnodeQue[index]).ToArray();
                    Main.reader.netBenchWrapper.netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllocationRequest, data1 = Main.reader.network.SerializeData(data).ToArray(), from = Main.reader.network.myClientID });
                } else {
                    // if found, it only needs a life update
                    byte[] childIDbuffer = BitConverter.GetBytes(znodeInQuestion.pdu.id);

                    // Patch layout: the record id, an Int32 that is always 0 here, then the
                    // serialized node carrying the new life.
                    byte[] field1buffer = BitConverter.GetBytes(0);

                    byte[] field2buffer = null;

                    znodeInQuestion.life = targetToSend.life;
                    field2buffer = netBench.SerializeData(znodeInQuestion).ToArray();

                    byte[] passBuffer = MainUI.JoinArray(new List<byte[]>() { childIDbuffer, field1buffer, field2buffer });

                    Main.reader.netBenchWrapper.netBench.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataPatch, data1 = passBuffer, from = Main.reader.network.myClientID });

                    // just in case...
                    if (Main.reader.world != null)
                        if (Main.reader.world.worldAnimation != null) {
                            AnimDef node = Main.reader.world.WorldAnimation_FirstOf(index);
                            if (node != null)
                                node.SetHealthProcess(targetToSend.life, false);
                        }
                }

                netZnodeQue.Remove(index);
            }
        }
    }

    /// <summary>
    /// Marks the area's spawners, assets and z nodes (matched by a shard channel equal to the area
    /// ID), then the area record itself, and starts the flush that sends the removals.
    /// </summary>
    internal void RemoveCustomArea(CustomAreaData area)
    {
        RemoveAllCustomMekSpawnersFromArea(area);
        RemoveAllOpPointsFromArea(area);
        RemoveAllNetZNodesFromArea(area);
        MarkForDeletion(area.pdu);
        PDUList_Cleanup();
    }

    internal void RemoveAllCustomMekSpawnersFromArea(CustomAreaData area)
    {
        foreach (CustomAreaMechSpawner spawn in customAMekSpawn.Values)
            if (spawn.pdu.shardChannel == area.ID)
                MarkForDeletion(spawn.pdu);
    }

    internal void RemoveAllOpPointsFromArea(CustomAreaData area)
    {
        foreach (AreaAsset spawn in customAreaAssets.Values)
            if (spawn.pdu.shardChannel == area.ID)
                MarkForDeletion(spawn.pdu);
    }

    internal void RemoveAllNetZNodesFromArea(CustomAreaData area)
    {
        // Every stored record is deserialized to test its type, so this costs one deserialization
        // per record in netBench.persistentData.
        foreach (NetBenchPersistentData node in netBench.persistentData.Values){
            if(netBench.DeserializeData(node.data0) is NetworkedZNodeState)
                if(node.shardChannel == area.ID)
                    MarkForDeletion(node);
        }
    }

    /// <summary>
    /// Called by ProperDisconnect before the connection shuts down.
    /// </summary>
    internal void ReleaseNetworkedDependencies()
    {
        ReleaseBotDeployment();
        ReleaseOpPointDeployment();
    }

    internal bool usePMData;

    /// <summary>
    /// Sends the login text as serialized data, unless this client is already admin. A
    /// GRarrayConvert reply handled in Update sets admin.
    /// </summary>
    internal void NetAdminLogin(string rest)
    {
        if (!admin)
            if (networked)
            {
                NetBenchPacket m = new NetBenchPacket();
                m.msgType = NetBenchPacket.MessageType.RQusConvArray;
                m.data1 = reader.network.SerializeData(rest).ToArray();
                reader.network.SendReliableFile(m);
            }
    }

    /// <summary>
    /// Console command dispatcher. rest is the text after the command word, split on commas where a
    /// command takes several values. Server commands send requests directly, and the sflag, svar
    /// and chime commands require admin. Most area* commands edit newAreaData, which newareadata
    /// starts and areasubmit sends. Unknown commands do nothing.
    /// </summary>
    internal void ConsoleCommands(string mainCommand, string rest)
    {
        string invalidFloat = "Invalid format!";
        string invalidArea = "Area was not created!";

        NetBench n = reader.network;

        switch (mainCommand)
        {
            case "ressrv":
                {
                    NetBenchPacket resetserver = new NetBenchPacket();
                    resetserver.msgType = NetBenchPacket.MessageType.RestartSession;
                    resetserver.from = n.myClientID;
                    n.SendReliableFile(resetserver);
                }
                break;
            case "killsrv":
                {
                    NetBenchPacket killserver = new NetBenchPacket();
                    killserver.msgType = NetBenchPacket.MessageType.ExpireSession;
                    killserver.from = n.myClientID;
                    n.SendReliableFile(killserver);
                }
                break;
            // Reads a file under persistentDataPath and runs each line as a console command, in
            // file order.
            case "readbatch":
                {
                    MainUI.ConsoleAddLine("Attempting to read batch file: " + rest);
                    if (rest != null && rest != "")
                    {
                        string nme = Application.persistentDataPath + "/" + rest;
                        if (File.Exists(nme))
                        {
                            string[] lns = File.ReadAllLines(nme);
                            foreach (string s in lns)
                                MainUI.ConsoleExecute(s);
                        }
                        else
                            MainUI.ConsoleAddLine("File does not exist!");
                    }
                }
                break;
            // "name,true|false" sets a flag. "name" alone toggles a flag the client already knows,
            // or sets an unknown one to false. Example: pmdata currently true → sends false. A
            // value that bool.TryParse rejects sends nothing.
            case "sflag":
                {
                    if (reader.netBenchWrapper.admin)
                    {
                        char[] splitChar = new char[] { ',' };
                        string[] args = rest.Split(splitChar);

                        if (args.Length == 2)
                        {
                            string flagName = args[0];
                            bool flagValue = false;

                            if (!bool.TryParse(args[1], out flagValue))
                                break;

                            SetServerFlag(flagName, flagValue);

                            MainUI.ConsoleAddLine(flagName + " set to " + flagValue);

                        }
                        else if (args.Length == 1) {
                            bool flagCurrentStatus;
                            if (n.serverFlags.TryGetValue(args[0], out flagCurrentStatus))
                            {
                                SetServerFlag(args[0], !flagCurrentStatus);
                                MainUI.ConsoleAddLine(args[0] + " set to " + !flagCurrentStatus);
                            }
                            else
                            {
                                SetServerFlag(args[0], false);
                                MainUI.ConsoleAddLine(args[0] + " set anew to False");
                            }
                        }
                    }
                    else
                        MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            // "name,int" sets a server int. A non-integer value sends nothing.
            case "svar":
                {
                    if (reader.netBenchWrapper.admin)
                    {
                        char[] splitChar = new char[] { ',' };
                        string[] args = rest.Split(splitChar);

                        if (args.Length == 2)
                        {
                            string varName = args[0];
                            int varValue = -1;

                            if (!int.TryParse(args[1], out varValue))
                                break;

                            SetServerVariable(varName, varValue);

                            MainUI.ConsoleAddLine(varName + " set to " + varValue);
                        }
                    }
                    else
                        MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            // Uploads begin.wav from persistentDataPath as a cached file that may overwrite the
            // server copy. It does so only when no argument is given.
            case "schimebegin":
                {
                    if (reader.netBenchWrapper.admin)
                    {
                        if (rest == "" || rest == null)
                        {
                            string tunit = "begin.wav";
                            if (File.Exists(Application.persistentDataPath + "/" + tunit))
                            {
                                byte[] idat = File.ReadAllBytes(Application.persistentDataPath + "/" + tunit);
                                SendCache(tunit, idat, allowOverwrite: true);
                                MainUI.ConsoleAddLine("Began sending launch chime begin.wav");
                            }
                        }
                    }
                    else
                        MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            // Uploads end.wav the same way, but unlike schimebegin it ignores any argument.
            case "schimeend":
                {
                    if (reader.netBenchWrapper.admin)
                    {
                        string pc = "end.wav";
                        if (File.Exists(Application.persistentDataPath + "/" + pc))
                        {
                            byte[] idat = File.ReadAllBytes(Application.persistentDataPath + "/" + pc);
                            SendCache(pc, idat, allowOverwrite: true);
                            MainUI.ConsoleAddLine("Began sending end chime end.wav");
                        }
                    }
                    else
                        MainUI.ConsoleAddLine("You are not an admin!");
                }
                break;
            case "newareadata":
                {
                    newAreaData = new CustomAreaData();
                    newAreaData.name = rest;
                    MainUI.ConsoleAddLine("Area data write began.");
                }
                break;
            // Numeric area settings: each command parses rest into the matching field and echoes
            // it. On a bad number, TryParse still writes 0 into the field before the error line
            // prints.
            case "areaton":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if(float.TryParse(rest, out ad.tonnageLimit))
                            MainUI.ConsoleAddLine("Max area tonnage set to " + ad.tonnageLimit);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "arealowton":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if(float.TryParse(rest, out ad.lowTonnageLimit))
                            MainUI.ConsoleAddLine("Min area tonnage set to " + ad.lowTonnageLimit);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areafogstart":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if(float.TryParse(rest, out ad.fogStart))
                            MainUI.ConsoleAddLine("Area fog start set to " + ad.fogStart);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areafogend":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if (float.TryParse(rest, out ad.fogEnd))
                            MainUI.ConsoleAddLine("Area fog end set to " + ad.fogEnd);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areafoghstart":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if(float.TryParse(rest, out ad.fogHeightStart))
                            MainUI.ConsoleAddLine("Area fog height start set to " + ad.fogHeightStart);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areafoghend":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if (float.TryParse(rest, out ad.fogHeightEnd))
                            MainUI.ConsoleAddLine("Area fog height end set to " + ad.fogHeightEnd);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areascorelimit":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        if (int.TryParse(rest, out ad.scoreLimit))
                            MainUI.ConsoleAddLine("Area score limit set to " + ad.scoreLimit);
                        else
                            MainUI.ConsoleAddLine(invalidFloat);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // "x,y,z,rotation,team,colors[,deploymentZone[,launched]]" creates a team spawn asset
            // directly, without newAreaData. The team is matched case-insensitively on short name,
            // and unparsable numbers become 0 through TryParse. launched defaults to true, but an
            // eighth value that bool.TryParse rejects sets it to false.
            case "areaspawnpointteam":
                {
                    {
                        char[] splitChar = new char[] { ',' };
                        string[] args = rest.Split(splitChar);

                        if (args.Length < 6)
                            break;

                        Vector3 tryParse = new Vector3();

                        float.TryParse(args[0], out tryParse.x);
                        float.TryParse(args[1], out tryParse.y);
                        float.TryParse(args[2], out tryParse.z);

                        float facingRotation = 0;
                        float.TryParse(args[3], out facingRotation);

                        int iff = -1;
                        string iffName = args[4].ToLowerInvariant();
                        foreach (var iffPair in IFF.teams)
                        {
                            if (iffPair.Value.shortName.ToLowerInvariant() == iffName)
                            {
                                iff = iffPair.Key;
                                break;
                            }
                        }

                        int amountOfColors = -1;
                        int.TryParse(args[5], out amountOfColors);

                        bool deploymentZone = false;

                        if (args.Length >= 7)
                            bool.TryParse(args[6], out deploymentZone);

                        bool launched = true;
                        if(args.Length >= 8)
                            bool.TryParse(args[7], out launched);

                        if( iff != -1 )
                            AreaAsset.NetOpPointCreate(tryParse, facingRotation, iff, deploymentZone, launched, amountOfColors);
                        else
                            MainUI.ConsoleAddLine("Team not defined " + iffName);
                    }
                }
                break;
            // "x,y,z" appends one spawn point by copying into an array one longer; a fourth value
            // is accepted and ignored. Example: two points → a new array of three, with the old
            // points at 0 and 1 and the new one at 2.
            case "areaspawnpoint":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        char[] splitChar = new char[] { ',' };
                        string[] args = rest.Split(splitChar);

                        if (args.Length == 3 || args.Length == 4)
                        {
                            SerVector3 configuredVector = new SerVector3();

                            float.TryParse(args[0], out configuredVector.x);
                            float.TryParse(args[1], out configuredVector.y);
                            float.TryParse(args[2], out configuredVector.z);

                            SerVector3[] renewedVectors;
                            if (ad.spawnPoints != null)
                                renewedVectors = new SerVector3[ad.spawnPoints.Length + 1];
                            else
                                renewedVectors = new SerVector3[1];
                            if(ad.spawnPoints != null)
                                ad.spawnPoints.CopyTo(renewedVectors, 0);

                            renewedVectors[renewedVectors.Length - 1] = configuredVector;

                            ad.spawnPoints = renewedVectors;
                        }
                    }else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // One value sets visibility on the area being composed; an unparsable value counts as
            // false and hides the area. Two values "id,bool" change a live area and resend it, but
            // only when no area is being composed. An unparsable id becomes 0 through TryParse and
            // is looked up as area 0.
            case "areavisible":
                {
                    {
                        char[] splitChar = new char[] { ',' };
                        string[] args = rest.Split(splitChar);

                        if(args.Length == 1)
                        {
                            CustomAreaData ad = newAreaData;
                            bool isVisible;

                            bool.TryParse(args[0], out isVisible);

                            if (ad != null)
                                ad.hidden = !isVisible;
                            break;
                        }else if(args.Length == 2)
                        {
                            int adID = -1;

                            CustomAreaData mad = newAreaData;

                            int.TryParse(args[0], out adID);

                            if(mad == null)
                                if(adID != -1)
                                {
                                    mad = null;
                                    foreach (CustomAreaData ad in Main.reader.netBenchWrapper.customAreas.Values)
                                        if (ad.ID == adID)
                                        {
                                            mad = ad;
                                            break;
                                        }
                                    if (mad == null)
                                    {
                                        MainUI.ConsoleAddLine("Incorrect area ID: " + adID);
                                        break;
                                    }else{
                                        bool isVisible;

                                        if (bool.TryParse(args[1], out isVisible))
                                        {
                                            mad.hidden = !isVisible;
                                            mad.RepackageAndSend();
                                        }
                                        else
                                            MainUI.ConsoleAddLine("Incorrect boolean specified. Use True or False.");
                                    }
                                }
                                else
                                    MainUI.ConsoleAddLine("Incorrect ID format specified. Use an integer number.");
                            else
                                MainUI.ConsoleAddLine("You can't use this command while composing an area.");

                        }
                    }
                }
                break;
            // Map numbers 1 to 6 are accepted. Anything else, including unparsable text (read as
            // 0), leaves basedOnWorldID unchanged.
            case "areageo":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        int map = 1;
                        int.TryParse(rest, out map);
                        if (map >= 1 && map <= 6)
                            ad.basedOnWorldID = map;
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // Deletes a live area by ID. Unparsable text becomes 0 and looks up area 0, and an
            // unknown ID does nothing.
            case "areadel":
                {
                    int tryGetAreaID = -1;

                    int.TryParse(rest, out tryGetAreaID);

                    CustomAreaData cTerritory = null;

                    Main.reader.netBenchWrapper.customAreas.TryGetValue(tryGetAreaID, out cTerritory);
                    
                    if(cTerritory != null)
                    {
                        Main.reader.netBenchWrapper.RemoveCustomArea(cTerritory);
                        MessageBox.QuickMessageBox("Deleting " + cTerritory.name);
                    }
                }
                break;
            case "areatemp":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        float.TryParse(rest, out ad.temperature);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // The integer is cast to RadarFeed as it is.
            case "arearadar":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        int radarEnum;
                        if (!int.TryParse(rest, out radarEnum))
                            break;

                        ad.radarFeed = (CustomAreaData.RadarFeed)radarEnum;
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // Overrides the composed area's ID. Spawner, asset and z node records of an area use
            // that ID as their shard channel.
            case "areaforceid":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        int.TryParse(rest, out ad.ID);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areasky":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        int.TryParse(rest, out ad.customSky);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // "r,g,b" in 0–255 is stored divided by 255. Example: 255,128,0 → 1, about 0.502, 0.
            // Fewer or more than three values leave the area unchanged. areasun and areaamb work
            // the same way.
            case "areafog":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        {
                            char[] splitChar = new char[] { ',' };
                            string[] args = rest.Split(splitChar);

                            if (args.Length != 3)
                                break;

                            SerVector3 configuredVector = new SerVector3();

                            float.TryParse(args[0], out configuredVector.x);
                            float.TryParse(args[1], out configuredVector.y);
                            float.TryParse(args[2], out configuredVector.z);

                            configuredVector.x /= 255;
                            configuredVector.y /= 255;
                            configuredVector.z /= 255;

                            ad.customFog = true;
                            ad.cFog = configuredVector;
                        }
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // The sun angle takes three raw values with no scaling.
            case "areasunangle":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        {
                            char[] splitChar = new char[] { ',' };
                            string[] args = rest.Split(splitChar);

                            if (args.Length != 3)
                                break;

                            SerVector3 configuredVector = new SerVector3();

                            float.TryParse(args[0], out configuredVector.x);
                            float.TryParse(args[1], out configuredVector.y);
                            float.TryParse(args[2], out configuredVector.z);

                            ad.customSunAng = true;
                            ad.cSunAng = configuredVector;
                        }
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areasun":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        {
                            char[] splitChar = new char[] { ',' };
                            string[] args = rest.Split(splitChar);

                            if (args.Length != 3)
                                break;

                            SerVector3 configuredVector = new SerVector3();

                            float.TryParse(args[0], out configuredVector.x);
                            float.TryParse(args[1], out configuredVector.y);
                            float.TryParse(args[2], out configuredVector.z);

                            configuredVector.x /= 255;
                            configuredVector.y /= 255;
                            configuredVector.z /= 255;

                            ad.customSun = true;
                            ad.cSun = configuredVector;
                        }
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areaamb":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        {
                            char[] splitChar = new char[] { ',' };
                            string[] args = rest.Split(splitChar);

                            if (args.Length != 3)
                                break;

                            SerVector3 configuredVector = new SerVector3();

                            float.TryParse(args[0], out configuredVector.x);
                            float.TryParse(args[1], out configuredVector.y);
                            float.TryParse(args[2], out configuredVector.z);

                            configuredVector.x /= 255;
                            configuredVector.y /= 255;
                            configuredVector.z /= 255;

                            ad.customAmbient = true;
                            ad.cAmb = configuredVector;
                        }
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "areatimelimit":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        float.TryParse(rest, out ad.timeLimit);
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // Turning hot drop off also clears launched; turning it on leaves launched as it was.
            case "areahotdrop":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        bool.TryParse(rest, out ad.hotDrop);
                        if (!ad.hotDrop)
                            ad.launched = false;
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            // Wraps the composed area in a record for shard 0, with life set to the area's
            // timeLimit and this client as owner, requests its allocation and ends composition.
            // The area appears locally only when an AllocationConfirm or CompletePersistentData
            // packet for it is handled in Update.
            case "areasubmit":
                {
                    CustomAreaData ad = newAreaData;
                    if (ad != null)
                    {
                        NetBenchPersistentData store = new NetBenchPersistentData();
                        store.shardChannel = 0;
                        store.data0 = n.SerializeData(ad).ToArray();
                        store.life = ad.timeLimit;
                        store.owner = n.myClientID;

                        n.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.AllocationRequest, data1 = n.SerializeData(store).ToArray() });

                        newAreaData = null;

                        MainUI.ConsoleAddLine("Area data write ended and submit to server.");
                    }
                    else
                        MainUI.ConsoleAddLine(invalidArea);
                }
                break;
            case "strdatadel":
                {
                    RestoreAllStructures();
                }
                break;
        }
    }

    #region Compressors
    /// <summary>
    /// Raw Deflate without a header. output is read after the DeflateStream is disposed, because
    /// disposing writes the final compressed block; MemoryStream.ToArray still works on a closed
    /// stream.
    /// </summary>
    public static byte[] Compress(byte[] data)
    {
        MemoryStream output = new MemoryStream();
        using (DeflateStream dstream = new DeflateStream(output, System.IO.Compression.CompressionLevel.Optimal))
        {
            dstream.Write(data, 0, data.Length);
        }
        return output.ToArray();
    }

    /// <summary>
    /// Inverse of Compress: inflates raw Deflate data in full into a new array.
    /// </summary>
    public static byte[] Decompress(byte[] data)
    {
        MemoryStream input = new MemoryStream(data);
        MemoryStream output = new MemoryStream();
        using (DeflateStream dstream = new DeflateStream(input, System.IO.Compression.CompressionMode.Decompress))
        {
            dstream.CopyTo(output);
        }
        return output.ToArray();
    }
    #endregion

    /// <summary>
    /// Asks destination 0 for a cached file. The name is written as a length-prefixed BinaryWriter
    /// string, the same form CacheStoreChunk reads.
    /// </summary>
    internal void FetchCache(string index)
    {
        byte[] tag = null;
        using (MemoryStream m = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(m))
            {
                writer.Write(index);
            }
            tag = m.ToArray();
            m.Flush();
        }
        NetBenchPacket fetch = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheFetch, from = netBench.myClientID, to = 0, data1 = tag };

        netBench.SendReliableFile(fetch);
    }

    /// <summary>
    /// Starts an upload. At most one pending upload per file name is kept in
    /// pendingCachedDataUpload, holding the bytes locked to this client. A CacheStoreRequest
    /// announces the name, the overwrite flag and the byte length as a uint. autoStoreLocally also
    /// puts the bytes in cachedData when that name is not there yet.
    /// </summary>
    public void SendCache(string filename, byte[] idata, bool autoStoreLocally = false, bool allowOverwrite = false){
        NetBenchPersistentData pendingCache = null;
        netBench.pendingCachedDataUpload.TryGetValue(filename, out pendingCache);
        if (pendingCache == null) {
            pendingCache = new NetBenchPersistentData();
            pendingCache.beingBuilt = true;
            pendingCache.data0 = idata;
            pendingCache.lockedToID = netBench.myClientID;
            netBench.pendingCachedDataUpload.Add(filename, pendingCache);

            byte[] tag = null;
            using (MemoryStream m = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(m)) {
                    writer.Write(filename);
                    writer.Write(allowOverwrite);
                    writer.Write((uint)pendingCache.data0.Length);
                }
                tag = m.ToArray();
                m.Flush();
            }
            NetBenchPacket fetch = new NetBenchPacket() { msgType = NetBenchPacket.MessageType.CacheStoreRequest, data1 = tag, from = netBench.myClientID };
            netBench.SendReliableFile(fetch);
        }else
            Debug.LogError("Already exists on pendingCachedDataUpload");

        if (autoStoreLocally){
            NetBenchPersistentData localCache = null;
            netBench.cachedData.TryGetValue(filename, out localCache);
            if (localCache == null){
                localCache = new NetBenchPersistentData();
                localCache.data0 = idata;

                netBench.cachedData.Add(filename, localCache);
            }
        }
    }

    /// <summary>
    /// True while PDUList_CleanupRutine is sending. It sends MarkForDeletion to cleanupListB and
    /// stops new flushes from starting.
    /// </summary>
    internal bool flushingPDUS;

    /// <summary>
    /// Marks every z node record in every shard for deletion and flushes. It does nothing while a
    /// flush is already running.
    /// </summary>
    internal void RestoreAllStructures()
    {
        if (!flushingPDUS) {
            foreach (Dictionary<string, NetworkedZNodeState> znDictionary in reader.netBenchWrapper.netZNodes.Values){
                foreach(NetworkedZNodeState node in znDictionary.Values)
                    MarkForDeletion(node.pdu);
            }
            PDUList_Cleanup();
        }
    }

    /// <summary>
    /// Same as RestoreAllStructures, but only for records whose shard channel equals shard.
    /// </summary>
    internal void RestoreAreaStructures(int shard)
    {
        if (!flushingPDUS) {
            foreach (Dictionary<string, NetworkedZNodeState> znDictionary in reader.netBenchWrapper.netZNodes.Values) {
                foreach (NetworkedZNodeState node in znDictionary.Values)
                    if (node.pdu.shardChannel == shard)
                        MarkForDeletion(node.pdu);
            }
            PDUList_Cleanup();
        }
    }

    /// <summary>
    /// Queues a record for removal once. Outside a flush it goes to cleanupListA, skipping null and
    /// duplicates. During a flush it goes to cleanupListB unless either list already holds it.
    /// Marking alone sends nothing; PDUList_Cleanup starts the sending.
    /// </summary>
    internal void MarkForDeletion(NetBenchPersistentData pdu)
    {
        if (!flushingPDUS)
        {
            if (pdu != null && !cleanupListA.Contains(pdu))
                cleanupListA.Add(pdu);
        }
        else
        {
            if (!cleanupListA.Contains(pdu) && !cleanupListB.Contains(pdu))
                cleanupListB.Add(pdu);
        }
    }

    /// <summary>
    /// Starts a flush only when none is running. Records marked during a running flush are picked
    /// up by that flush's follow-up pass.
    /// </summary>
    internal void PDUList_Cleanup()
    {
        if (!flushingPDUS)
        {
            StartCoroutine(PDUList_CleanupRutine());
        }
    }

    /// <summary>
    /// Sends one PersistentDataRemove per queued record, 0.0625 s apart, so 16 records take about
    /// one second. It stops early if the session stops being networked. Records gathered in B
    /// meanwhile move to A, and a new pass starts if there are any.
    /// </summary>
    private System.Collections.IEnumerator PDUList_CleanupRutine()
    {
        flushingPDUS = true;

        foreach (NetBenchPersistentData pdu in cleanupListA)
        {
            if (networked == false)
                break;

            reader.network.SendReliableFile(new NetBenchPacket() { msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = BitConverter.GetBytes(pdu.id), from = reader.network.myClientID });

            // The wait spreads the removal requests over frames. While it yields, new marks land
            // in cleanupListB, because cleanupListA is under enumeration.
            yield return new WaitForSeconds(0.0625f);
        }

        // A is cleared even if the loop broke off because the session ended, so unsent removals
        // are dropped.
        cleanupListA.Clear();

        if (cleanupListB.Count > 0)
        {
            foreach (NetBenchPersistentData node in cleanupListB)
            {
                cleanupListA.Add(node);
            }
            cleanupListB.Clear();
        }

        // Cleared before the follow-up pass starts, so that pass can set flushingPDUS again from
        // its first line.
        flushingPDUS = false;

        if (cleanupListA.Count > 0)
        {
            StartCoroutine(PDUList_CleanupRutine());
        }

        yield return null;
    }

    /// <summary>
    /// Chat goes out as a Data packet to destination -2, whose data1 is NBPCustomData with type
    /// ChatAll and the ASCII text as payload.
    /// </summary>
    internal void SendChatAll(string text)
    {
        NetBenchPacket outPkt = new NetBenchPacket();
        outPkt.to = -2;
        outPkt.from = reader.network.myClientID;
        outPkt.msgType = NetBenchPacket.MessageType.Data;

        NBPCustomData data = new NBPCustomData();
        data.data = System.Text.ASCIIEncoding.ASCII.GetBytes(text);
        data.dType = DataType.ChatAll;

        outPkt.data1 = data.sequenced;

        reader.network.SendReliableFile(outPkt);
    }

    /// <summary>
    /// Finds the team's id by reference in IFF.teams and announces it; a team not in the table
    /// sends nothing. The payload is that id as one Int32.
    /// </summary>
    internal void SendTeamDefeat(IFF loser){
        int iffID = -1;

        foreach(KeyValuePair<int, IFF> kvp in IFF.teams)
            if(kvp.Value == loser)
            {
                iffID = kvp.Key;
                break;
            }

        if (iffID != -1) {
            NetBenchPacket announceTeamDefeat = new NetBenchPacket();
            announceTeamDefeat.to = -2;
            announceTeamDefeat.from = reader.network.myClientID;
            NBPCustomData dCrypt = new NBPCustomData();
            dCrypt.dType = DataType.TeamDefeat;
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    writer.Write(iffID);
                }
                dCrypt.data = m.ToArray();
            }
            announceTeamDefeat.data1 = dCrypt.sequenced;
            reader.network.SendReliableFile(announceTeamDefeat);

            // Parking the outgoing packet makes this client run its own TeamDefeat handling on the
            // next networked Update, as every receiver does.
            holdOutPackets.Add(announceTeamDefeat);
        }
    }

    public AudioClip beginChime;
    public AudioClip endChime;

    /// <summary>
    /// Custom data types travel as their Int32 values, so members must keep their positions. Adding
    /// one in the middle would renumber every later member and break decoding against clients built
    /// with the old order.
    /// </summary>
    public enum DataType
    {
        Vectors,
        CharProfileFinish,
        ShutDown,
        PowerUp,
        MASCon,
        MASCoff,
        VariantData,
        CompileVariant,
        CompileVariantBot,
        DamageData,
        KnockData,
        FallenF,
        FallenB,
        GetUp,
        Destroyed,
        VariantArmor,
        VariantDamage,
        VariantInternalDamage,
        FireWeapG,
        FireMode,
        WeapSelect,
        IFF,
        CriticalHitInfo,
        ConstantThrottleOn,
        ConstantThrottleOff,
        ConstantThrottleSpeed,
        TargetChange,
        FlushCoolant,
        LeftNeed,
        RightNeed,
        LeftUnNeed,
        RightUnNeed,
        ForwardNeed,
        BackwardNeed,
        ForwardUnNeed,
        BackwardUnNeed,
        ClearMech,
        JumpNeed,
        JumpUnNeed,
        LimbLoss,
        ChatAll,
        ChatTeam,
        Speed,
        InfHeatData,
        ChangedAmmo,
        WeapLock,
        WeapUnlock,
        NagForBot,
        NagPlayer,
        HeadLightsOn,
        HeadLightsOff,
        DestroyImmediate,
        TeamDefeat,
        Last
    }

    /// <summary>
    /// Record tags inside Vectors and VariantData payloads. They are also sent as Int32, so the
    /// same rule about keeping positions applies.
    /// </summary>
    public enum CompactDataType
    {
        None,
        Speeds,
        Rotation,
        AimPoint,
        VerticalSpeed,
        PositionX,
        PositionY,
        PositionZ,
        Heat,
        TorsoTwist,
        VariantHeader,
        Critical,
        TurnSpeedStick
    }

    public class WeldatraURI
    {
        public string server, port, areaID, discordID, name;
        public IFF team;
    }
}
