/*
 * Gives the Mech component its networking, firepoint, power, heat, missile-lock alarm and chassis
 * lookup behaviour, mostly by forwarding to the shared unit entity and the current variant.
 * Outgoing data is packed with BinaryWriter into NBPCustomData payloads and handed to netBench,
 * either reliably or as unreliable last-only updates. SendVariantAndRespawnData replays the whole
 * local state in a fixed order, with the variant first and a forced state bundle last. Firepoints
 * are built lazily per body part from the mech definition and handed out in turn by
 * NextAvailFirepoint. The heat setter drives the power setter: crossing thresholds scaled by
 * Main.heatMultiplier plays cockpit and betty sounds, forces shutdowns, restarts the mech after
 * cooling and can damage ammo criticals, while heat, target and IFF data live on unit rather than
 * here.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.PlayerLoop;
using System.Collections.Generic;
using System.Linq;
using static Mech3DotNet.Data.WorldData.HeightMap;
using System;

public partial class Mech : MonoBehaviour
{
    #region Network Operations 
    /// <summary>
    /// Sends two reliable packets to destiny. The damage packet holds the sender client id,
    /// myNetSubID, damage and part as an int. The knock packet holds the sender client id,
    /// myNetSubID, knock x, y and z, part as an int, then locPoint x, y and z. A receiver must read
    /// the fields in exactly this order and with these types, so any change here has to be mirrored
    /// on the reading side.
    /// </summary>
    public void Network_DamageSend(float damage, Vector3 knock, Critical.ArmorPointLocation part, Vector3 locPoint, int destiny = -2)
    {
        // myNetSubID is carried twice, once as the wrapper's subID and again inside the payload.
        var nbPC = new NBPCustomData() { dType = NetWrapper.DataType.DamageData, subID = myNetSubID };
        var damageData = new MemoryStream();
        var damageBW = new BinaryWriter(damageData);
        damageBW.Write(myNetworkController.myClientData.id);
        damageBW.Write(myNetSubID);
        damageBW.Write(damage);
        damageBW.Write((int)part);

        nbPC.data = damageData.ToArray();
        // data1 takes the sequenced form of the custom data rather than the raw payload bytes, and
        // from is this client's id as the net bench knows it.
        var nbp = new NetBenchPacket() { data1 = nbPC.sequenced, from = reader.netBenchWrapper.netBench.myClientID, to = destiny };
        netBench.SendReliableFile(nbp);

        // for knock session.
        var nbPC2 = new NBPCustomData() { dType = NetWrapper.DataType.KnockData, subID = myNetSubID };
        var knockData = new MemoryStream();
        var knockBW = new BinaryWriter(knockData);
        knockBW.Write(myNetworkController.myClientData.id);
        knockBW.Write(myNetSubID);
        knockBW.Write(knock.x);
        knockBW.Write(knock.y);
        knockBW.Write(knock.z);
        knockBW.Write((int)part);
        knockBW.Write(locPoint.x);
        knockBW.Write(locPoint.y);
        knockBW.Write(locPoint.z);
        nbPC2.data = knockData.ToArray();
        var nbp2 = new NetBenchPacket() { data1 = nbPC2.sequenced, from = reader.netBenchWrapper.netBench.myClientID, to = destiny };
        // The knock packet goes out as a separate send with an extra argument of 1, so damage and
        // knock arrive as two independent messages.
        netBench.SendReliableFile(nbp2, 1);

    }

    /// <summary>
    /// Backing list for spacedReliablePackets, created on first read so callers never get null.
    /// </summary>
    private List<NetBenchPacket> _spacedReliablePackets;
    public List<NetBenchPacket> spacedReliablePackets
    {
        get
        {
            if (_spacedReliablePackets == null)
            {
                _spacedReliablePackets = new List<NetBenchPacket>();
            }
            return _spacedReliablePackets;
        }
    }
    /// <summary>
    /// Packs the critical index and the added damage, as an int then a float and with no sender id.
    /// The packet is only added to spacedReliablePackets; this method never sends it, so it leaves
    /// only when that list's packets are sent.
    /// </summary>
    public void Network_CriticalHitInfo(int critIndex, float critDamageAdded, int destiny = -2)
    {
        var nbPC = new NBPCustomData() { dType = NetWrapper.DataType.CriticalHitInfo, subID = myNetSubID };
        var damageData = new MemoryStream();
        var damageBW = new BinaryWriter(damageData);
        damageBW.Write(critIndex);
        damageBW.Write(critDamageAdded);

        nbPC.data = damageData.ToArray();
        var nbp = new NetBenchPacket() { data1 = nbPC.sequenced, from = reader.netBenchWrapper.netBench.myClientID, to = destiny };
        spacedReliablePackets.Add(nbp);
    }
    /// <summary>
    /// Concatenates the chunks in list order into one array; for example chunks {1,2} and {3} give
    /// {1,2,3}. A null list returns null, while an empty list, or one holding only empty chunks,
    /// returns a zero-length array. Each byte is boxed into the ArrayList and copied back out by
    /// CopyTo.
    /// </summary>
    public static byte[] JoinArray(LinkedList<byte[]> arrays)
    {
        if (arrays != null)
        {
            var al = new ArrayList();
            foreach (var chunk in arrays)
            {
                foreach (var element in chunk)
                {
                    al.Add(element);
                }
            }
            var d = new byte[al.Count];
            al.CopyTo(d);
            return d;
        }
        return null;
    }

    /// <summary>
    /// Sends the main state bundle to the default destiny, reliably only when forceUpdate is set.
    /// </summary>
    private void NetworkUpdate(bool forceUpdate = false)
    {
        SendMainStateBundle(forceUpdate: forceUpdate);
    }

    /// <summary>
    /// Does nothing unless this mech is the networked local player. Network_StateBundle may return
    /// null, and then nothing is sent. A forced bundle goes over the reliable channel; a regular
    /// one goes through SendUnreliableOnlyLast.
    /// </summary>
    public void SendMainStateBundle(int destiny = -2, bool forceUpdate = false)
    {
        if (networkedLocalPlayer)
        {
            NetBenchPacket n;
            n = Network_StateBundle(destiny, forceUpdate); // <-- main state bundle

            if (n != null) // and sending it
            {
                if (forceUpdate)
                {
                    netBench.SendReliableFile(n);
                }
                else
                {
                    netBench.SendUnreliableOnlyLast(n);
                }
            }

        }
    }
    public void SendMainStateBundleForced(int destiny = -2)
    {
        SendMainStateBundle(destiny, true);
    }
    /// <summary>
    /// Replays this mech's full state in this order: variant, IFF, power, headlights, MASC,
    /// backward and forward movement needs, speed, constant throttle, selected weapon, fire mode,
    /// fire group, target state, destruction, and finally a forced state bundle. Only SendVariant
    /// and the final bundle use destiny; every other packet here is addressed to -2. Power,
    /// headlights, MASC and both movement needs each send either their on or their off trigger, so
    /// the receiver ends up with those flags whatever it held before.
    /// </summary>
    public void SendVariantAndRespawnData(int destiny = -2)
    {
        if (networkedLocalPlayer)
        {
            SendVariant(destiny); // <-- send variant first!
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.IFF, iff.id, -2));
            if (!power)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ShutDown, -2));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.PowerUp, -2));
            }
            if (!headlightState)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOff, -2));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOn, -2));
            }
            if (mascEngaged)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.MASCon, -2));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.MASCoff, -2));
            }

            NetBenchPacket nbp, nbp1, nbp2;

            if (net_bwdNeed)
            {
                nbp1 = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardNeed, -2);
                netBench.SendReliableFile(nbp1);
            }
            else
            {
                nbp2 = unit.Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed, -2);
                netBench.SendReliableFile(nbp2);
            }

            if (net_fwdNeed)
            {
                nbp = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardNeed, -2);
                netBench.SendReliableFile(nbp);
            }
            else
            {
                nbp = unit.Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed, -2);
                netBench.SendReliableFile(nbp);
            }
            netBench.SendReliableFile(unit.Network_FloatPacket(NetWrapper.DataType.Speed, mNode.speed, -2));
            // Constant throttle is sent only when it is on, with the target speed going before the
            // ConstantThrottleOn trigger. When it is off no packet goes out, so the receiver keeps
            // whatever throttle state it had.
            if (mNode.constantThrottle)
            {
                netBench.SendReliableFile(unit.Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget, -2));
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ConstantThrottleOn, -2));
            }
            // Looks up the key of currentWeapon by scanning every entry of weapons; if several
            // keys hold the same weapon, the last one visited wins. -1 means no entry matched, and
            // then no WeapSelect packet is sent.
            int selW = -1;
            foreach (var w in weapons)
            {
                if (w.Value == currentWeapon)
                {
                    selW = w.Key;
                }
            }
            if (selW != -1)
            {
                netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.WeapSelect, selW, -2));
            }
            // Fire mode and fire group are sent as their enum values cast to int.
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.FireMode, (int)fireMode, -2));
            netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)fireNeed, -2));
            Network_TargetState(-2);
            // A destroyed mech also gets DestroyImmediate, sent before the final state bundle.
            if (state == State.Destroyed)
            {
                netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.DestroyImmediate, -2));
            }
            // The last packet is a bundle built with forceUpdate true and sent reliably, so the
            // replay ends with a full state snapshot.
            var n = Network_StateBundle(destiny, true);
            if (n != null) // and sending it
            {
                netBench.SendReliableFile(n);
            }

        }
    }
    public void Network_TargetState(int destiny = -2)
    {
        unit.Network_TargetState(destiny);
    }

    public bool remoteAIorOnlinePlayer
    {
        get
        {
            return unit.remoteAIorOnlinePlayer;
        }
    }

    /// <summary>
    /// True only for ControlMode.Networked; every other mode, NetAILocal included, reads as false.
    /// </summary>
    public bool onlinePlayer
    {
        get
        {
            if (controlMode == UnitEntity.ControlMode.Networked)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Sends the variant header when one is built, then criticals, armor, internal damage and
    /// damage, and after all of them a compile packet. NetAILocal mechs send CompileVariantBot
    /// carrying localCamek.pdu.id; any other mode sends CompileVariant with -1.
    /// </summary>
    private void SendVariant(int destiny = -2) // function for sending important variant stuff.
    {
        if (networkedLocalPlayer)
        {
            var n = Network_VariantHeader(destiny);
            if (n != null)
            {
                netBench.SendReliableFile(n);
            }
            Network_SendVariantCriticals(destiny);
            Network_VariantArmor(destiny);
            Network_VariantInternalDamage(destiny);
            Network_VariantDamage(destiny);
            if (controlMode == UnitEntity.ControlMode.NetAILocal)
            {
                netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.CompileVariantBot, localCamek.pdu.id, destiny));
            }
            else
            {
                netBench.SendReliableFile(unit.Network_IntPacket(NetWrapper.DataType.CompileVariant, -1, destiny));
            }
        }
    }
    #endregion
    #region Firepoints
    /// <summary>
    /// Drops the cached firepoint lists and round-robin cursors of both arms and the three torso
    /// parts, so the next read of each list property rebuilds it from the current model. The head
    /// list and lastUsed_Head are left untouched.
    /// </summary>
    public void FirepointsReset() // NOTE: cauz I know that firepoints may change if head or sum is destroyed.
    {
        _firePoints_armL = null;
        _firePoints_armR = null;
        _firePoints_TorC = null;
        _firePoints_TorL = null;
        _firePoints_TorR = null;
        lastUsed_ArmL = null;
        lastUsed_ArmR = null;
        lastUsed_TorC = null;
        lastUsed_TorL = null;
        lastUsed_TorR = null;
    }
    /// <summary>
    /// Builds the head list on first read and keeps it afterwards, since FirepointsReset does not
    /// clear it.
    /// </summary>
    public LinkedList<Firepoint> firePoints_Head
    {
        get
        {
            if (_firePoints_Head == null)
            {
                _firePoints_Head = new LinkedList<Firepoint>();
                FirepointListFill(_firePoints_Head, Critical.MechPart.Head);
            }
            return _firePoints_Head;
        }
    }
    public LinkedList<Firepoint> firePoints_armL
    {
        get
        {
            if (_firePoints_armL == null)
            {
                _firePoints_armL = new LinkedList<Firepoint>(); // just in case
                FirepointListFill(_firePoints_armL, Critical.MechPart.ArmL);
            }
            return _firePoints_armL;
        }
    }
    public LinkedList<Firepoint> firePoints_armR
    {
        get
        {
            if (_firePoints_armR == null)
            {
                _firePoints_armR = new LinkedList<Firepoint>(); // just in case
                FirepointListFill(_firePoints_armR, Critical.MechPart.ArmR);
            }
            return _firePoints_armR;
        }
    }
    /// <summary>
    /// When the centre torso yields no firepoints, the left torso's are loaded into this list
    /// instead, so the cached centre list can hold TorsoL points; the right torso is never
    /// consulted here.
    /// </summary>
    public LinkedList<Firepoint> firePoints_TorC // if there is NO bone for side torso - they're gone and finding firepoints on CT only.
    {
        get
        {
            if (_firePoints_TorC == null)
            {
                _firePoints_TorC = new LinkedList<Firepoint>(); // just in case
                FirepointListFill(_firePoints_TorC, Critical.MechPart.TorsoC);
                if (_firePoints_TorC.Count == 0)
                {
                    FirepointListFill(_firePoints_TorC, Critical.MechPart.TorsoL);
                }
            }
            return _firePoints_TorC;
        }
    }
    public LinkedList<Firepoint> firePoints_TorL
    {
        get
        {
            if (_firePoints_TorL == null)
            {
                _firePoints_TorL = new LinkedList<Firepoint>(); // just in case
                FirepointListFill(_firePoints_TorL, Critical.MechPart.TorsoL);
            }
            return _firePoints_TorL;
        }
    }
    public LinkedList<Firepoint> firePoints_TorR
    {
        get
        {
            if (_firePoints_TorR == null)
            {
                _firePoints_TorR = new LinkedList<Firepoint>(); // just in case
                FirepointListFill(_firePoints_TorR, Critical.MechPart.TorsoR);
            }
            return _firePoints_TorR;
        }
    }
    /// <summary>
    /// Fills firePointsList with Firepoint components for sPart and does nothing while the mech is
    /// being deleted. With a mech definition, each firepoint listed for the part is looked up by
    /// name under torso. Names that are not found are skipped, and each found transform gets a new
    /// Firepoint whose owner is unit and whose part comes from the definition. A definition without
    /// an entry for the part logs an error and leaves the list empty.
    /// </summary>
    private void FirepointListFill(LinkedList<Firepoint> firePointsList, Critical.MechPart sPart)
    {
        if (!inDeletionProcess)
        {
            if (mechDfn != null)
            {
                if (mechDfn.firePoints.ContainsKey(sPart)) // okay, there, we know the amount of ZMechDFNFirepoints for the part. The more is better, cuz we don't have to rely on a recursive searcher for every weapon we have. It's not that good anyway.
                {
                    foreach (var fp_ in mechDfn.firePoints[sPart])
                    {
                        var findFirep = Main.FindByName(torso, fp_.actualName);
                        if (findFirep != null)
                        {
                            // Any exception while adding the component is logged and that
                            // firepoint is left out; the loop carries on with the next one.
                            try
                            {
                                var _fp = findFirep.gameObject.AddComponent<Firepoint>(); // now assigning a firepoint type..
                                _fp.owner = unit; // holding an owner for a reason
                                _fp.part = fp_.part;
                                firePointsList.AddLast(_fp);
                            }
                            catch
                            {
                                Debug.Log("Cannot add firepoints to a mech that's being destroyed.");
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogError(chassis.ToString() + " has some issues establishing firepoints for " + sPart.ToString());
                    return;
                }
            }
            else // Using recursive searcher, apporoach if no information is available.
            {
                // This branch passes the whole mech transform to Firepoint.RecursiveSearch and
                // adds nothing to firePointsList itself.
                Firepoint.RecursiveSearch(transform, unit);
            }
        }
    }
    /// <summary>
    /// Hands out a part's firepoints in turn. The first call returns the first node, and later
    /// calls step to the next node, wrapping from the last back to the first. A single-entry list
    /// keeps returning that entry, so firepoints A, B and C give A, B, C, A on successive calls. An
    /// empty list gives null, and the next call starts over from First. FirepointsReset clears each
    /// arm and torso cursor together with its list.
    /// </summary>
    public Firepoint NextAvailFirepoint(Critical.MechPart onPart)
    {
        

        switch (onPart)
        {
            case Critical.MechPart.Head:
                {
                    // Reading firePoints_Head here also triggers the lazy build on first use.
                    if (lastUsed_Head == null)
                    {
                        lastUsed_Head = firePoints_Head.First;
                    }
                    else
                    {
                        if (firePoints_Head.Count > 1)
                        {
                            if (lastUsed_Head == firePoints_Head.Last)
                            {
                                lastUsed_Head = firePoints_Head.First;
                            }
                            else
                            {
                                lastUsed_Head = lastUsed_Head.Next;
                            }
                        }
                    }
                    if (lastUsed_Head != null)
                    {
                        return lastUsed_Head.Value;
                    }
                    return null;
                }
            // Same rotation as the head case, applied to the right arm list and its own cursor.
            case Critical.MechPart.ArmR:
                {
                    if (lastUsed_ArmR == null)
                    {
                        lastUsed_ArmR = firePoints_armR.First;
                    }
                    else
                    {
                        if (firePoints_armR.Count > 1)
                        {
                            if (lastUsed_ArmR == firePoints_armR.Last)
                            {
                                lastUsed_ArmR = firePoints_armR.First;
                            }
                            else
                            {
                                lastUsed_ArmR = lastUsed_ArmR.Next;
                            }
                        }
                    }
                    if (lastUsed_ArmR != null)
                    {
                        return lastUsed_ArmR.Value;
                    }
                    return null;
                }
            // Same rotation for the left arm; each part keeps an independent cursor, so firing
            // from one arm does not advance the other.
            case Critical.MechPart.ArmL:
                {
                    if (lastUsed_ArmL == null)
                    {
                        lastUsed_ArmL = firePoints_armL.First;
                    }
                    else
                    {
                        if (firePoints_armL.Count > 1)
                        {
                            if (lastUsed_ArmL == firePoints_armL.Last)
                            {
                                lastUsed_ArmL = firePoints_armL.First;
                            }
                            else
                            {
                                lastUsed_ArmL = lastUsed_ArmL.Next;
                            }
                        }
                    }
                    if (lastUsed_ArmL != null)
                    {
                        return lastUsed_ArmL.Value;
                    }
                    return null;
                }
            // Rotates over the centre torso list, which may hold left torso points because of the
            // fallback in firePoints_TorC.
            case Critical.MechPart.TorsoC:
                {
                    if (lastUsed_TorC == null)
                    {
                        lastUsed_TorC = firePoints_TorC.First;
                    }
                    else
                    {
                        if (firePoints_TorC.Count > 1)
                        {
                            if (lastUsed_TorC == firePoints_TorC.Last)
                            {
                                lastUsed_TorC = firePoints_TorC.First;
                            }
                            else
                            {
                                lastUsed_TorC = lastUsed_TorC.Next;
                            }
                        }
                    }
                    if (lastUsed_TorC != null)
                    {
                        return lastUsed_TorC.Value;
                    }
                    return null;
                }
            // Left torso rotation, with the same wrap from last to first as the other parts.
            case Critical.MechPart.TorsoL:
                {
                    if (lastUsed_TorL == null)
                    {
                        lastUsed_TorL = firePoints_TorL.First;
                    }
                    else
                    {
                        if (firePoints_TorL.Count > 1)
                        {
                            if (lastUsed_TorL == firePoints_TorL.Last)
                            {
                                lastUsed_TorL = firePoints_TorL.First;
                            }
                            else
                            {
                                lastUsed_TorL = lastUsed_TorL.Next;
                            }
                        }
                    }
                    if (lastUsed_TorL != null)
                    {
                        return lastUsed_TorL.Value;
                    }
                    return null;
                }
            // Right torso rotation, with the same wrap from last to first as the other parts.
            case Critical.MechPart.TorsoR:
                {
                    if (lastUsed_TorR == null)
                    {
                        lastUsed_TorR = firePoints_TorR.First;
                    }
                    else
                    {
                        if (firePoints_TorR.Count > 1)
                        {
                            if (lastUsed_TorR == firePoints_TorR.Last)
                            {
                                lastUsed_TorR = firePoints_TorR.First;
                            }
                            else
                            {
                                lastUsed_TorR = lastUsed_TorR.Next;
                            }
                        }
                    }
                    if (lastUsed_TorR != null)
                    {
                        return lastUsed_TorR.Value;
                    }
                    return null;
                }
            // Legs, and any part without a case above, have no firepoint list and yield null.
            default:
                return null;
        }
    }
    #endregion

    /// <summary>
    /// IFF is stored on unit; reads and writes here only forward to it.
    /// </summary>
    public IFF iff
    {
        get
        {
            return unit.iff;
        }
        set
        {
            unit.iff = value;
        }
    }

    #region Instability
    /// <summary>
    /// Writes are ignored once the mech is destroyed, so instability keeps the last value it had
    /// before destruction.
    /// </summary>
    public float instability
    {
        get
        {
            return _instability;
        }
        set
        {
            if (state != State.Destroyed)
            {
                _instability = value;
            }
        }
    }
    #endregion

    #region Chassis/Variant
    /// <summary>
    /// Builds a default Variant for the current chassis on first read and claims it for this mech,
    /// so the getter never returns null.
    /// </summary>
    public Variant variant
    {
        get
        {
            if (_variant == null)
            {
                _variant = new Variant(chassis, true);
                _variant.mechUser = this;
            }
            return _variant;
        }
        set
        {
            // A variant belongs to at most one mech. The old one is released first, and a variant
            // already owned by another mech is refused with an error. Assigning also switches
            // chassis to the variant's, resets its actuators and takes its hip actuators.
            if (value != _variant)
            {
                if (_variant != null && _variant.mechUser == this) // removing control from previously used
                {
                    _variant.mechUser = null;
                }
                if (value.mechUser == null) // assign
                {
                    _variant = value;
                    _variant.mechUser = this;
                    chassis = _variant.chassis; // update to related chassis
                    value.ActuatorsReset();
                    // Requires the variant's legActuators to have LegL and LegR entries with at
                    // least one actuator each; index 0 of each is taken as the hip actuator.
                    hipActuatorL = value.legActuators[Critical.MechPart.LegL][0];
                    hipActuatorR = value.legActuators[Critical.MechPart.LegR][0];
                }
                else
                {
                    Debug.LogError("Another mech is using a variant you're trying to assign to this 'Mech!");
                }
            }
        }
    }
    /// <summary>
    /// True only when the variant has a sensors critical that is still functional.
    /// </summary>
    public bool sensors
    {
        get
        {
            if (variant.sensors != null && variant.sensors.functional) // great
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// True only when the variant has an active probe critical that is still functional.
    /// </summary>
    public bool activeProbe
    {
        get
        {
            if (variant.activeProbe != null && variant.activeProbe.functional)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// The C3 slave counts only when its critical is functional and the mech is not destroyed, is
    /// powered and has working sensors. Losing power or sensors turns this false without any change
    /// to the critical itself.
    /// </summary>
    public bool c3Slave
    {
        get
        {
            if (variant.c3Slave != null && variant.c3Slave.functional && state != State.Destroyed && power && sensors) // great
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
    /// <summary>
    /// Same conditions as c3Slave, applied to the C3 master critical.
    /// </summary>
    public bool c3Master
    {
        get
        {
            if (variant.c3Master != null && variant.c3Master.functional && state != State.Destroyed && power && sensors) // great
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
    public List<Critical> criticals
    {
        get
        {
            return variant.criticals;
        }
    }
    #endregion

    #region Power and heat

    /// <summary>
    /// A destroyed mech always reports power off, and reading this also clears the stored flag,
    /// whatever was last set.
    /// </summary>
    public bool power
    {
        get
        {
            if (state == State.Destroyed)
            {
                _power = false;
                return _power;
            }
            return _power;
        }
        // For locally controlled mechs, a power-up is refused while heat is at or above 30 times
        // Main.heatMultiplier: with a multiplier of 1 and heat 32, true is turned into false and
        // the mech stays down. Remote units take the value as given. _power is written last, so
        // each check below compares against the previous state, and sounds and packets fire only
        // on a real change.
        set
        {
            if (!remoteAIorOnlinePlayer)
            {
                if (value != _power)
                {
                    if (value && heat >= 30 * Main.heatMultiplier)
                    {
                        value = false;
                    }
                }
            }
            if (value != _power)
            {
                if (value)
                {
                    // Powering up ends any forced shutdown. The first power-up also plays betty's
                    // line for a player-controlled mech, but only when a power-up sound exists,
                    // because _firstPowerup is set inside that check.
                    forcedShutdown = false;
                    if (sound_powerup != null)
                    {
                        AudioSource.PlayClipAtPoint(sound_powerup.clip, torso.position, reader.soundVolume); // not a big deal.
                        if (!_firstPowerup)
                        {
                            if ((betty != null) && controlMode == UnitEntity.ControlMode.Player)
                            {
                                betty.Play(betty.snd_firstPowerup, 0ul, true);
                            }
                            _firstPowerup = true;
                        }
                    }
                }
                else
                {
                    // Shutting down clears constant throttle, zeroes the target speed and drops
                    // the movement need on mNode.
                    if (mNode.constantThrottle)
                    {
                        mNode.constantThrottle = false;
                    }
                    mNode.speedTarget = 0;
                    mNode.allMovementNeed = false;
                    if (sound_shutDown != null)
                    {
                        AudioSource.PlayClipAtPoint(sound_shutDown.clip, torso.position, reader.soundVolume); // not a big deal.
                    }
                }
            }
            // Only a networked local player tells peers about the change, as a ShutDown or PowerUp
            // trigger.
            if (value != _power && networkedLocalPlayer)
            {
                if (!value)
                {
                    netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.ShutDown, -2));
                }
                else
                {
                    netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.PowerUp, -2));
                }
            }
            _power = value;
        }
    }
    public float timeOverheated
    {
        get
        {
            return _timeOverheated;
        }
        set
        {
            _timeOverheated = value;
        }
    }
    /// <summary>
    /// Heat is stored on unit, so this mech and its unit entity always read the same value.
    /// </summary>
    private float _heat
    {
        get
        {
            return unit.heat;
        }
        set
        {
            unit.heat = value;
        }
    }
    /// <summary>
    /// In ice mode writes are dropped entirely, and remote units store the value without any of the
    /// effects below. For local mechs, the old and new values are compared against the warning
    /// (25), core warning (35) and highest (55) levels, each times Main.heatMultiplier. Properties
    /// such as heatLevelHighest still read the old heat inside this setter, because _heat is
    /// updated only at the end.
    /// </summary>
    public float heat
    {
        get
        {
            return _heat;
        }
        set
        {
            if (!iceMode)
            {
                if (!remoteAIorOnlinePlayer)
                {
                    if (value != _heat)
                    {
                        var betty_ = betty != null;
                        var cockpitSounds_ = cockpitSounds != null;
                        // newLevel and newLevelMax are true only when this write crosses 25 or 35
                        // from below, while uprising and cooling mark crossing 55 upward or
                        // downward. With a multiplier of 1, going from 24 to 26 sets newLevel, and
                        // going from 34 to 36 sets newLevelMax.
                        var newLevelHighest = IsheatLevelHighest(value);
                        var newLevel = !heatLevelWarning && IsheatLevelWarning(value);
                        var newLevelMax = !heatLevelCoreWarning && IsheatCoreWarning(value);
                        var uprising = !heatLevelHighest && newLevelHighest;
                        var cooling = heatLevelHighest && !newLevelHighest;
                        if (value > _heat) // heating up! Uh-oh!
                        {
                            if (cockpitSounds_)
                            {
                                if (newLevelMax)
                                {
                                    cockpitSounds.Play(cockpitSounds.snd_heatWarning);
                                }
                                if (uprising)
                                {
                                    cockpitSounds.Play(cockpitSounds.snd_heatWarning1);
                                }
                            }
                            // This test uses the old heat. With a multiplier of 1, a rise from 54
                            // to 56 plays the top alarm but only sets forcedShutdown through the
                            // core warning branch; the next rise, say 56 to 58, powers the mech
                            // off. Shutdown override blocks both.
                            if (heatLevelHighest && !shutdownOverride)
                            {
                                power = false;
                                forcedShutdown = true;
                                if (betty_)
                                {
                                    betty.Play(betty.snd_shuttingDown, 0ul, false);
                                }
                            }
                            else
                            {
                                if (heatLevelCoreWarning && !shutdownOverride)
                                {
                                    forcedShutdown = true;
                                }
                                else
                                {
                                    // newLevel needs the old heat below 25, so this voice line
                                    // plays on each upward crossing of 25.
                                    if (newLevel){ // confirmed level
                                        if (betty_)
                                        {
                                            betty.Play(betty.snd_heatLevelCritical, 0ul, true);
                                        }
                                    }
                                }
                            }
                            if (newLevelMax)
                            {
                                if (betty_)
                                {
                                    betty.Play(betty.snd_coreMeltdown, 0ul, false);
                                }
                            }
                            // Applies at 50 times the multiplier or more, and only when the old
                            // heat was already at core warning. Under override with power on,
                            // explosive ammo criticals take damage. Without override, or when
                            // unpowered, the mech is powered off instead.
                            if (isLocalOrPlayer && heatLevelCoreWarning)
                            {
                                var threshHoldToBlowUpAmmo = 50 * Main.heatMultiplier;
                                if (value >= threshHoldToBlowUpAmmo)
                                {
                                    if (shutdownOverride && power)
                                    {
                                        var breaked = false;
                                        foreach (var a in variant.criticals)
                                        {
                                            if (a.functional)
                                            {
                                                var stype = a.blueprint.specificType;
                                                if (stype == CriticalBlueprint.SpecificType.ammoStandard || stype == CriticalBlueprint.SpecificType.ammoSpecial)
                                                {
                                                    if (a.blueprint.ammoExplodes)
                                                    {
                                                        // Adds Critical.criticalHitMultiplier times the new
                                                        // heat to the critical's hits; at heat 52 that is
                                                        // the multiplier times 52.
                                                        a.hits += Critical.criticalHitMultiplier * value;
                                                        breaked = true;
                                                    }
                                                }
                                            }
                                            // Stops after the first critical that was hit, so at
                                            // most one explosive ammo critical takes damage per
                                            // heat write.
                                            if (breaked) break;
                                        }
                                    }
                                    else
                                    {
                                        power = false;
                                    }

                                }
                            }
                        }
                        else // cooling down
                        {

                            // Falling below the highest level stops cockpit sounds when the top
                            // heat alarm is the one playing.
                            if (cooling)
                            {
                                if (cockpitSounds_ && cockpitSounds.topHeatAlarm)
                                {
                                    cockpitSounds.Stop();
                                }
                            }
                            // This uses the old heat, so the restart logic runs only when the heat
                            // before this write was below 35. A forced shutdown is cleared if the
                            // mech is already powered; otherwise power is requested again, and the
                            // power setter still checks the old heat against 30. With a multiplier
                            // of 1, cooling from 31 to 29 is refused because 31 is at least 30,
                            // and the following 29 to 27 powers the mech back up.
                            if (!heatLevelCoreWarning)
                            {
                                if (forcedShutdown && power)
                                {
                                    forcedShutdown = false;
                                }
                                if (cockpitSounds_)
                                {
                                    if (cockpitSounds.topHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }
                                    if (cockpitSounds.anyHeatAlarm)
                                    {
                                        cockpitSounds.Stop();
                                    }
                                }
                                if (forcedShutdown)
                                {
                                    power = true;
                                }
                            }
                        }
                    }
                }
                _heat = value;
            }
        }
    }

    /// <summary>
    /// Maps a skin index to its string, with 0 giving an empty string. Indices 0 to 6 map one to
    /// one, and any other value, negatives included, gets the last entry. SkinName uses the same
    /// indices, so the two switches must stay in step.
    /// </summary>
    internal static string SkinPrefix(int s)
    {
        switch (s)
        {
            case 0: return ""; // gunmetal
            case 1: return "_b"; // sunfire
            case 2: return "_c"; // desert
            case 3: return "_d"; // wasp
            case 4: return "_e"; // slate
            case 5: return "_f"; // jungle
            case 6: return "_g"; // arctic
            default: return "_h"; // spectre
        }
    }
    /// <summary>
    /// Display name for the same skin indices as SkinPrefix, with the same default for any
    /// out-of-range value.
    /// </summary>
    internal static string SkinName(int s)
    {
        switch (s)
        {
            case 0: return "GUNMETAL"; // gunmetal
            case 1: return "SUNFIRE"; // sunfire
            case 2: return "DESERT"; // desert
            case 3: return "WASP"; // wasp
            case 4: return "SLATE"; // slate
            case 5: return "JUNGLE"; // jungle
            case 6: return "ARCTIC"; // arctic
            default: return "SPECTRE"; // spectre
        }
    }

    // heatZones xD
    public bool heatLevelCoreWarning
    {
        get
        {
            return heat >= 35f * Main.heatMultiplier;
        }
    }
    /// <summary>
    /// The properties test the current heat and the Is methods test a candidate value, so the heat
    /// setter can compare before and after against the same thresholds. With a multiplier of 2 the
    /// levels become 50, 70 and 110.
    /// </summary>
    public bool IsheatCoreWarning(float val)
    {
        return val >= 35f * Main.heatMultiplier;
    }
    public bool heatLevelWarning
    {
        get
        {
            return heat >= 25f * Main.heatMultiplier;
        }
    }
    /// <summary>
    /// Same test as IsheatLevelWarning.
    /// </summary>
    public bool HeatWarningCheck(float inHeat)
    {
        return inHeat >= 25f * Main.heatMultiplier;
    }
    public bool IsheatLevelWarning(float val)
    {
        return val >= 25f * Main.heatMultiplier;
    }
    public bool heatLevelHighest
    {
        get
        {
            return heat >= 55f * Main.heatMultiplier;
        }
    }
    public bool IsheatLevelHighest(float val)
    {
        return val >= 55f * Main.heatMultiplier;
    }
    /// <summary>
    /// Reads false whenever shutdown override is on and clears the stored flag at that moment, so
    /// it stays false even after override is turned off again.
    /// </summary>
    private bool forcedShutdown
    {
        get
        {
            if (shutdownOverride) // crossing out.
            {
                _forcedShutdown = false;
            }
            return _forcedShutdown;
        }
        // Clearing a forced shutdown without override also zeroes forcedShutdownTimer. Setting it,
        // or any write made under override, leaves the timer alone.
        set
        {
            if (!shutdownOverride && value != _forcedShutdown && !value) // turns off -> reset timer.
            {
                forcedShutdownTimer = 0;
            }
            _forcedShutdown = value;
        }
    }
    /// <summary>
    /// Turning override on ends any forced shutdown. The betty line plays on every assignment,
    /// including turning override off or setting the same value again.
    /// </summary>
    public bool shutdownOverride
    {
        get
        {
            return _shutdownOverride;
        }
        set
        {
            if (value)
            {
                forcedShutdown = false;
            }

            if (betty != null)
            {
                betty.Play(betty.snd_shutdownOverride, 0ul, true);
            }
            _shutdownOverride = value;
        }
    }
    #endregion

    #region Missile Locks
    /// <summary>
    /// Starts the locked alarm unless it is already running, stopping the locking alarm first so
    /// that at most one of the two coroutines runs. A call while the locked alarm is active does
    /// not restart it.
    /// </summary>
    public void LockMissileAlarm()
    {
        if (missileLockCoroutine == null)
        {
            if (missileLockingCoroutine != null)
            {
                StopCoroutine(missileLockingCoroutine);
                missileLockingCoroutine = null;
            }
            missileLockCoroutine = StartCoroutine(MissileLocked());
        }
    }
    /// <summary>
    /// Mirror of LockMissileAlarm for the locking alarm: a running locked alarm is stopped and
    /// replaced, and a running locking alarm is left as is.
    /// </summary>
    public void LockingMissileAlarm()
    {
        if (missileLockingCoroutine == null)
        {
            if (missileLockCoroutine != null)
            {
                StopCoroutine(missileLockCoroutine);
                missileLockCoroutine = null;
            }
            missileLockingCoroutine = StartCoroutine(MissileLocking());
        }
    }

    /// <summary>
    /// Plays the locked sound, waits 4 seconds, stops cockpit sounds whatever is playing by then,
    /// and clears its handle so a new alarm can start.
    /// </summary>
    IEnumerator MissileLocked() // locked.
    {
        cockpitSounds.Play(cockpitSounds.snd_weaponLocked);
        yield return new WaitForSeconds(4f);
        cockpitSounds.Stop(); // wait till it's over and destruct.
        missileLockCoroutine = null;
        yield return null;
    }
    /// <summary>
    /// Waits 2 seconds and stops cockpit sounds only if the locking clip is still the one playing,
    /// so it does not cut off a sound started in the meantime, then clears its handle.
    /// </summary>
    IEnumerator MissileLocking() // locking
    {
        cockpitSounds.Play(cockpitSounds.snd_weaponLocking);
        yield return new WaitForSeconds(2f);
        if (cockpitSounds.source.isPlaying && cockpitSounds.source.clip == cockpitSounds.snd_weaponLocking.clip)
        {
            cockpitSounds.Stop(); // wait till it's over and destruct.
        }
        missileLockingCoroutine = null;
        yield return null;
    }
    #endregion Missile Locks

    #region Targeting
    /// <summary>
    /// The targeting properties forward to unit, which holds the target and the list of units
    /// targeting this mech.
    /// </summary>
    public MainUI.RadarIcon radarIcon
    {
        get
        {
            return unit.radarIcon;
        }
    }
    public List<UnitEntity> targetedBy
    {
        get
        {
            return unit.targetedBy;
        }
    }
    public object target
    {
        get
        {
            return unit.target;
        }
        set
        {
            unit.target = value;
        }
    }
    public UnitEntity targetUnit
    {
        get
        {
            return unit.targetUnit;
        }
    }
    public ZAnimDefRefNode targetStructure
    {
        get
        {
            return unit.targetStructure;
        }
    }
    public Transform targetMainBody
    {
        get
        {
            return unit.targetMainBody;
        }
    }
    public Vector3 targetMainBodyCenter
    {
        get
        {
            return unit.targetMainBodyCenter;
        }
    }
    #endregion Targeting

    #region Stuff

    /// <summary>
    /// Goes through variant, so a first read can build a default variant as a side effect.
    /// </summary>
    private ZMechDFN mechDfn
    {
        get
        {
            return variant.mechDefinition;
        }
    }

    /// <summary>
    /// Eight chassis have fixed tonnages; Atlas, for example, gives 100 without consulting the
    /// definition. For all other chassis the definition's max_mass is used, or 0 when there is no
    /// definition.
    /// </summary>
    public float tonnage
    {
        get
        {
            switch (chassis)
            {
                case Chassis.Puma: return 35;
                case Chassis.Atlas: return 100;
                case Chassis.Clint: return 40;
                case Chassis.Awesome: return 80;
                case Chassis.Masakari: return 85;
                case Chassis.Ryoken: return 55;
                case Chassis.Centurion: return 50;
                case Chassis.Catapult: return 65;
                default:
                    if (mechDfn != null)
                    {
                        return mechDfn.max_mass;
                    }
                    break;
            }
            return 0;
        }
    }

    /// <summary>
    /// Static form of tonnage that takes the chassis and definition as arguments. Its table must be
    /// changed together with the one in tonnage so both return the same values.
    /// </summary>
    public static float TonnageFromDFN(Chassis chassis, ZMechDFN dfn)
    {
        switch (chassis)
        {
            case Chassis.Puma: return 35;
            case Chassis.Atlas: return 100;
            case Chassis.Clint: return 40;
            case Chassis.Awesome: return 80;
            case Chassis.Masakari: return 85;
            case Chassis.Ryoken: return 55;
            case Chassis.Centurion: return 50;
            case Chassis.Catapult: return 65;
            default:
                if (dfn != null)
                {
                    return dfn.max_mass;
                }
                break;
        }
        return 0;
    }

    /// <summary>
    /// For Clan teams most chassis return their Clan name, and for any other team the enum name.
    /// Clint returns the same string for every team, and chassis not listed return the enum name.
    /// </summary>
    public static string ChassisLoreName(Chassis chassis, IFF.TeamType tType = IFF.TeamType.InnerSphere)
    {
        switch (chassis)
        {
            case Chassis.Avatar: if (tType == IFF.TeamType.Clan) return "Ripoff"; else return Chassis.Avatar.ToString();
            case Chassis.Blackhawk: if (tType == IFF.TeamType.Clan) return "Nova"; else return Chassis.Blackhawk.ToString();
            case Chassis.Cauldron: if (tType == IFF.TeamType.Clan) return "Ebon Jaguar"; else return Chassis.Cauldron.ToString();
            case Chassis.Daishi: if (tType == IFF.TeamType.Clan) return "Dire Wolf"; else return Chassis.Daishi.ToString();
            case Chassis.Madcat: if (tType == IFF.TeamType.Clan) return "Timber Wolf"; else return Chassis.Madcat.ToString();
            case Chassis.Puma: if (tType == IFF.TeamType.Clan) return "Adder"; else return Chassis.Puma.ToString();
            case Chassis.Sunder: if (tType == IFF.TeamType.Clan) return "Blasphemy"; else return Chassis.Sunder.ToString();
            case Chassis.Thor: if (tType == IFF.TeamType.Clan) return "Summoner"; else return Chassis.Thor.ToString();
            case Chassis.Vulture: if (tType == IFF.TeamType.Clan) return "Mad Dog"; else return Chassis.Vulture.ToString();
            case Chassis.Clint: return "Clint IIc";
            case Chassis.Masakari: if (tType == IFF.TeamType.Clan) return "Warhawk"; else return Chassis.Masakari.ToString();
            case Chassis.Ryoken: if (tType == IFF.TeamType.Clan) return "Stormcrow"; else return Chassis.Ryoken.ToString();
            case Chassis.Loki: if (tType == IFF.TeamType.Clan) return "Hellbringer"; else return Chassis.Loki.ToString();
            default: return chassis.ToString();
        }
    }

    /// <summary>
    /// Maps each listed chassis to Sphere or Clan tech; any chassis not listed counts as Sphere.
    /// </summary>
    public static CriticalBlueprint.Tech ChasTech(Chassis id)
    {
        switch (id)
        {
            case Chassis.Annihilator: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Avatar: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Bushwacker: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Champion: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Atlas: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Firefly: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Orion: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Owens: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Strider: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Sunder: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Awesome: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Centurion: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Catapult: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Raven: return CriticalBlueprint.Tech.Sphere;
            case Chassis.Hollander: return CriticalBlueprint.Tech.Sphere;

            case Chassis.Blackhawk: return CriticalBlueprint.Tech.Clan;
            case Chassis.Cauldron: return CriticalBlueprint.Tech.Clan;
            case Chassis.Daishi: return CriticalBlueprint.Tech.Clan;
            case Chassis.Madcat: return CriticalBlueprint.Tech.Clan;
            case Chassis.Puma: return CriticalBlueprint.Tech.Clan;
            case Chassis.Shadowcat: return CriticalBlueprint.Tech.Clan;
            case Chassis.Supernova: return CriticalBlueprint.Tech.Clan;
            case Chassis.Thor: return CriticalBlueprint.Tech.Clan;
            case Chassis.Vulture: return CriticalBlueprint.Tech.Clan;

            case Chassis.Clint: return CriticalBlueprint.Tech.Clan;
            case Chassis.Masakari: return CriticalBlueprint.Tech.Clan;
            case Chassis.Ryoken: return CriticalBlueprint.Tech.Clan;
            case Chassis.Loki: return CriticalBlueprint.Tech.Clan;
            default: return CriticalBlueprint.Tech.Sphere;
        }
    }
    #endregion

}
