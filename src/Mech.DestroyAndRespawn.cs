/*
 * Tears down a mech and, for the local networked player, schedules a replacement. OnDestroy and
 * Del both unregister the mech from Main.reader (player slot and mech list) and remove HUD widgets
 * it owns, while Del also destroys the movement node and unit and runs only once per mech. Respawn
 * clears the HUD, tells peers to clear the mech, and picks a spawn spot. It hands the construction
 * of the new mech to a RespawnGhost callback and then deletes this one. If hubs exist but none
 * qualifies, a team defeat is sent instead of a respawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mech3DotNet;
using Mech3DotNet.Meshes;
using Mech3DotNet.Motions;
using Mech3DotNet.Sound;
using Mech3DotNet.Textures;
using UnityEngine;
using UnityEngine.Events;
using static UnityEngine.UI.Image;
using static UnitEntity;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Unity calls this when the component is destroyed, even after Del has run; List.Remove on a
    /// mech already removed just returns false.
    /// </summary>
    void OnDestroy()
    {
        RemoveAllThreat();

        switch (controlMode)
        {
            case ControlMode.Networked:
            case ControlMode.NetAIRemote:
                Dictionary<int, Variant> variant = null;
                // Variants are stored per client id and then per sub id; the client's inner
                // dictionary is dropped once its last entry is removed, so no empty maps remain.
                if(Main.reader.netBenchWrapper.incomingVariants.TryGetValue(myNetworkController.myClientData.id, out variant))
                { 
                    if (variant.ContainsKey(myNetSubID))
                        variant.Remove(myNetSubID);

                    if (variant.Count <= 0)
                        Main.reader.netBenchWrapper.incomingVariants.Remove(myNetworkController.myClientData.id);
                }

                break;

        }

        if (Main.reader.playerMech == this)
        {
            Main.reader.playerMech = null;
        }

        Main.reader.mechs.Remove(this);

        if(aimPoint != null)
        {
            Destroy(aimPoint.gameObject);
        }

        DestroyHUD();
    }

    private void RemoveAllThreat()
    {
        // Other mechs key their threat tables by this mech's unit, so each entry is removed to
        // leave none pointing at a destroyed unit.
        foreach(Mech m in Main.reader.mechs)
        {
            if (m == this)
                continue;
            if (m.threats.ContainsKey(unit))
            {
                m.threats.Remove(unit);
            }
        }
    }

    public MainUI ui { get => MainUI.mainUI; }

    public bool inDeletionProcess { get => _inDeletionProcess; }
    /// <summary>
    /// With immediate set, the movement node goes through DestroyImmediate and vanishes in the same
    /// frame instead of at the end of the frame.
    /// </summary>
    public void Del(bool immediate = false)
    {
        // The flag makes repeated calls no-ops, so the unit and node are destroyed once.
        if (!inDeletionProcess)
        {
            _inDeletionProcess = true;

            if (Main.reader.playerMech == this)
            {
                Main.reader.playerMech = null;
            }

            Main.reader.mechs.Remove(this);

            DestroyHUD();

            //Destroy combat movement node
            if (mNode != null)
            {
                if (!immediate)
                    Destroy(mNode.gameObject);
                else
                    DestroyImmediate(mNode.gameObject);
            }

            Destroy(unit);

        }
    }

    /// <summary>
    /// HUD widgets are shared through MainUI and each is destroyed only if this mech owns it, so
    /// deleting another mech leaves the player's HUD intact; the radar icon is removed whenever the
    /// UI exists.
    /// </summary>
    private void DestroyHUD()
    {
        if (ui != null)
        {
            if (ui.weaponsRack != null)
            {
                if (ui.weaponsRack.owner == this) ui.weaponsRack.Destroy();
            }

            if (ui.equipmentRack != null)
            {
                if (ui.equipmentRack.owner == this) ui.equipmentRack.Destroy();
            }

            unit.DestroyRadarIcon();

            if (ui.radarUI != null)
            {
                if (ui.radarUI.owner == this) ui.radarUI.Destroy();
            }

            if (ui.compassUI != null)
            {
                if (ui.compassUI.owner == this) ui.compassUI.Destroy();
            }

            if (ui.targeting != null)
            {
                if (ui.targeting.hudOwner == this) ui.targeting.Destroy();
            }
        }
    }

    public void Respawn()
    {
        // Read before Del so the choice survives this mech's teardown.
        var fromLocal = networkedLocalPlayer;

        DestroyHUD();

        if (fromLocal)
        {
            //clear mech
            NetBenchPacket p2 = unit.Network_TriggerPacket(NetWrapper.DataType.ClearMech, -2);
            netBench.SendReliableFile(p2, 1);

            // Defaults keep the current pose and random placement, which is what happens when the
            // map has no hubs.
            Vector3 savedPosition = mNode.transform.position;
            Quaternion savedRotation = transform.rotation;
            bool useRandom = true;

            bool spawn = false;

            //check against team hubs
            if (reader.opPointNodes.Count > 0)
            {
                // Once hubs exist, random placement is off and spawning needs a qualifying hub.
                useRandom = false;

                float lowestHubDistance = float.PositiveInfinity;

                foreach (OpPointNode hub in reader.opPointNodes)
                {
                    if (IFF.teams.TryGetValue(hub.localAsset.iff, out IFF iff) && hub.localAsset.selectable && iff.IsAllied(this.iff))
                    {
                        // A contested hub counts only when its deploy progress is exactly 1.
                        if (hub.localAsset.contested == false || (hub.localAsset.contested == true && hub.localAsset.deployProgress == 1f))
                        {                       
                            bool enemyAround = false;

                            foreach (Mech m in reader.mechs)
                            {
                                if (m == this)
                                    continue;

                                // Any enemy mech within 120 units of the hub rules that hub out.
                                if (m.iff.IsEnemy(this.iff) && Vector3.Distance(m.mNode.transform.position, hub.transform.position) < 120f)
                                {
                                    enemyAround = true;
                                    break;
                                }
                            }

                            if (enemyAround == false)
                            {
                                // Distance is measured from this mech's own transform; with valid
                                // hubs at 50 and 200 units, the one at 50 wins.
                                float newDistance = Vector3.Distance(hub.transform.position, transform.position);

                                if (newDistance < lowestHubDistance)
                                {
                                    savedPosition = hub.transform.position;
                                    savedRotation = Quaternion.Euler(0, hub.localAsset.angle, 0);
                                    lowestHubDistance = newDistance;

                                    spawn = true;
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                spawn = true;
            }

            if (spawn)
            {
                //spawns entire mech...
                var p = new GameObject("Respawn ghost");
                RespawnGhost rg = p.AddComponent<RespawnGhost>();

                // Copies are taken because the callback runs after Del has destroyed this mech.
                var tempRAIOP = remoteAIorOnlinePlayer;
                var newIFF = iff;
                var cMode = controlMode;

                rg.StartCommands = (() =>
                {

                    // If the game has left the in-game stage by the time the ghost fires, no mech
                    // is built.
                    if (ui.stage != MainUI.Stage.InGame)
                        return;

                    GameObject g = new GameObject("Mech");
                    g.transform.position = savedPosition;
                    g.transform.rotation = savedRotation;
                    if (useRandom)
                    {
                        reader.MoveToRandomNode(g, newIFF, true);
                    }

                    NetBenchClient un = null;

                    if (tempRAIOP)
                        un = myNetworkController.myClientData;

                    Mech mech = g.AddComponent<Mech>();

                    // The callback is only created inside the fromLocal branch, so the variant
                    // always comes from Main.nextVariant, fully repaired.
                    if (fromLocal)
                    {
                        VariantMini v = (VariantMini)Main.nextVariant;
                        v.FullRepair();
                        mech.variant = v;
                    }

                    // Chassis is read from the variant, so the variant must be assigned first.
                    mech.chassis = mech.variant.chassis;
                    mech.iff = newIFF;
                    mech.controlMode = cMode;

                    if (un != null)
                        mech.myNetworkController.myClientData = un; //for AI/Remote actions

                    // SetUp runs after iff, control mode and client data are set.
                    mech.SetUp();

                    // Random.Range with ints excludes the upper bound, so this is a 50/50 pick
                    // between turning 90 and -90 degrees.
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        mech.extraCameraRotation = Quaternion.Euler(0, 90, 0);
                    }
                    else
                    {
                        mech.extraCameraRotation = Quaternion.Euler(0, -90, 0);
                    }

                    mech.RespawnOnRemote(-2, true);
                });
            }
            else
            {
                //No hub for respawn
                reader.netBenchWrapper.SendTeamDefeat(iff);
            }
        }

        // Every mech is deleted here, whether it is local or not and whether or not a respawn was
        // scheduled.
        Del();
    }

    internal UnityEngine.Networking.NetworkError SendReliableFile(NetBenchPacket p, int destiny = 1)
    {
        return netBench.SendReliableFile(p, destiny);
    }

    private void NeutralizeNetState()
    {
        controlMode = ControlMode.Empty;
        myNetworkControllerRaw = null;
    }
}
