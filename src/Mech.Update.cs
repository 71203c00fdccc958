/*
 * Runs one mech's per-frame simulation and controls. Each frame, Update decides whether the mech
 * is destroyed (engine, life support, overheating), recounts working leg actuators, heat sinks and
 * jump jets from its criticals, and turns input into throttle, turning, jump, targeting, camera
 * and torso commands on the movement node mNode. Changes that other clients must see (coolant
 * flush, MASC, ammo change, constant throttle) are sent as reliable packets when the mech is the
 * networked local player. Torso twist is pulled back inside the chassis limits from
 * DFN_TorsoLimits, except while the leg auto-return coroutine turns the legs to face the torso.
 * Aiming casts a ray from the camera through the reticle, skipping the mech's own colliders, to
 * place the aim point and pick a target.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Mech3DotNet;
    public partial class Mech : MonoBehaviour
    {

        private void Update()
        {
            // The turning speed is reset to full every frame and only lowered later in the same
            // frame when a turn axis is held, so a released stick never leaves a partial turn rate
            // behind.
            if (isLocalOrPlayer)
            {
                mNode.turningSpeedStick = 1;
            }

            // Destruction checks run only while the mech is alive. A missing or non-functional
            // engine or life support sets Destroyed, and the next frame then takes the destroyed
            // branch.
            if (state != State.Destroyed)
            {
                if (variant.engine != null)
                {
                    if (!variant.engine.functional) state = State.Destroyed;
                }
                else
                {
                    state = State.Destroyed;
                }
                if (variant.lifeSupport != null)
                {
                    if (!variant.lifeSupport.functional) state = State.Destroyed;
                }
                else
                {
                    state = State.Destroyed;
                }
                // Losing both legs brings down a grounded mech that is still in motion. A leg
                // counts as lost when it has fewer than three working actuators, a count set
                // further down this method and so taken from the previous frame here.
                if (!mNode.airborne)
                {
                    if (state == State.Motion)
                    {
                        if (!leftLegOK && !rightLegOK) myAnimator.state = CustomAnimator.State.FallenForward;
                    }
                }
                // Overheat timing runs only on the simulating side, not for remote AI or online
                // players. Time at the highest heat level adds up in seconds and drains at one
                // second per second otherwise.
                if (!remoteAIorOnlinePlayer)
                {
                    if (heatLevelHighest)
                    {
                        timeOverheated += Time.deltaTime;
                    }
                    else
                    {
                        timeOverheated = Mathf.MoveTowards(timeOverheated, 0, Time.deltaTime);
                    }
                    // The allowance depends on power: above 3 seconds of overheating destroys a
                    // powered mech, and a shut-down mech lasts until 6 seconds. For example, 4
                    // seconds at top heat kills a powered mech but not an unpowered one.
                    if (power)
                    {
                        if (timeOverheated > 3) state = State.Destroyed;
                    }
                    else
                    {
                        if (timeOverheated > 6) state = State.Destroyed;
                    }
                    // Without working sensors the mech cannot keep a lock, so any target is
                    // dropped.
                    if (!sensors && target != null) target = null;
                }
                if (power)
                {
                    // The heat override can only be toggled while powered. Turning it on also
                    // cancels a pending forced shutdown by clearing its flag and countdown.
                    if (InputNeedButtonDown("Heat override"))
                    {
                        shutdownOverride = !shutdownOverride;
                        if (shutdownOverride)
                        {
                            forcedShutdownTimer = 0;
                            forcedShutdown = false;
                        }
                    }
                }
                // A flush needs a coolant pod and some heat to remove. With no pod, only the human
                // player gets the HUD message, so AI units fail silently.
                if (InputNeedButtonDown("Flush coolant"))
                {
                    if (coolantPod != null)
                    {
                        if (heat > 0)
                        {
                            // The flush is announced to other clients before the local heat drop
                            // so the remote copy applies the same effect.
                            if (networkedLocalPlayer)
                            {
                                NetBenchPacket packet = null;
                                packet = unit.Network_TriggerPacket(NetWrapper.DataType.FlushCoolant);
                                netBench.SendReliableFile(packet);
                            }
                            // Heat removed scales with the heat sink count times the global heat
                            // multiplier, and the pod's customInt1 counts how many flushes it has
                            // done.
                            heat -= heatsinkNumber * Main.heatMultiplier;
                            Sound_Flush();
                            coolantPod.customInt1 += 1;
                        }
                    }
                    else if (controlMode == UnitEntity.ControlMode.Player)
                    {
                        HDock.AddEntry("Coolant pod missing or depleted.", 2f, Mathf.Infinity);
                    }
                }
                // Zoom handling is for the human player only. Holding Zoom opens the reticle and
                // cancels any zoom lock, and releasing it closes the reticle unless locked.
                if (controlMode == UnitEntity.ControlMode.Player)
                {
                    if (InputNeedButton("Zoom"))
                    {
                        if (retZoom.lockedMode)
                        {
                            retZoom.lockedMode = false;
                        }
                        retZoom.mode = ReticleZoom.Mode.Open;
                    }
                    else
                    {
                        if (!retZoom.lockedMode)
                        {
                            retZoom.mode = ReticleZoom.Mode.Closed;
                        }
                    }
                    if (InputNeedButtonDown("Zoom lock"))
                    {
                        retZoom.lockedMode = !retZoom.lockedMode;
                    }
                    // This runs after the lock toggle, so a lock set in the current frame opens
                    // the zoom at once.
                    if (retZoom.lockedMode)
                    {
                        retZoom.mode = ReticleZoom.Mode.Open;
                    }
                }
                if (sensors)
                {
                    if (c3Master) if (variant.c3MasterComs != null) { }
                    if (c3Slave) if (variant.c3SlaveComs != null) { }
                }
                // The Clan claim check runs every frame the mech is alive, so targetClaimed always
                // matches the current target.
                Zellbrigen();
            }
            else
            {
                // A destroyed mech leaves zoom and zoom lock off, so the view is not stuck zoomed
                // after death or respawn.
                if (reticleZoomed)
                {
                    if (retZoom.lockedMode)
                    {
                        retZoom.lockedMode = false;
                    }
                    retZoom.mode = ReticleZoom.Mode.Closed;
                }
                // Only a networked human player in the main game stage respawns, and only once the
                // respawn timer has run out. Return skips the rest of this frame's update for the
                // dead mech.
                if (networkedLocalPlayer &&
                    controlMode == UnitEntity.ControlMode.Player &&
                    ui.stage == MainUI.Stage.InGame &&
                    respawnTimer <= 0
                    )
                {
                    Respawn();
                    return;
                }
                else
                {
                    target = null;
                }
            }
            // A blown-off leg counts zero actuators without asking the variant. Otherwise the
            // working actuators of that leg are counted.
            if (!variant.legLblownOff)
            {
                leftLegActuators = variant.WorkingLegActuators(Critical.MechPart.LegL);
            }
            else
            {
                leftLegActuators = 0;
            }
            if (!variant.legRblownOff)
            {
                rightLegActuators = variant.WorkingLegActuators(Critical.MechPart.LegR);
            }
            else
            {
                rightLegActuators = 0;
            }
            // A leg needs at least three working actuators to count as OK. For example, two
            // working actuators leave that leg not OK.
            leftLegOK = leftLegActuators > 2;
            rightLegOK = rightLegActuators > 2;
            UpdateEngineSpeed();
            // Engine volume follows normalized absolute speed times the user's sound volume, so a
            // standing mech's engine is silent.
            engineSound.volume = (mNode.absoluteSpeedNormalized) * reader.soundVolume;
            // Heat sink totals and the jump jet count are rebuilt from scratch each frame from
            // functional criticals only, so a destroyed heat sink or jet stops counting in the
            // same frame.
            _heatsinkPower = 0;
            _heatsinkNumber = 0;
            maxjumpjets = 0;
            foreach (Critical _c in criticals)
            {
                if (_c.functional)
                {
                    if (_c.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet)
                        maxjumpjets++;
                    else if (_c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
                    {
                        _heatsinkPower += _c.blueprint.coolingValue;
                        _heatsinkNumber++;
                    }
                }
            }
            // Jump fuel is topped up only on the ground, with one unit per working jump jet. Fuel
            // above the cap, as after losing a jet, drains at 4 units per second, and refilling
            // below the cap runs at 0.5 per second. For example, 3 jets refill from empty in 6
            // seconds.
            if (!mNode.airborne)
            {
                if (maxjumpjets < jumpjetFuel)
                    jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, maxjumpjets, Time.deltaTime * 4);
                else
                    jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, maxjumpjets, Time.deltaTime * 0.5f);
            }
            // A forced shutdown counts up to 3 seconds before cutting power unless the heat
            // override is active. The timer stays at 3 once reached, so power stays cut while the
            // condition holds.
            if (forcedShutdown && (!shutdownOverride))
            {
                forcedShutdownTimer = Mathf.MoveTowards(forcedShutdownTimer, 3, Time.deltaTime);
                if (forcedShutdownTimer >= 3)
                {
                    power = false;
                }
            }

            AnimUpdate();
            AI();

            // Manual driving applies only to the human player in motion. When a path is set,
            // FollowPath drives the movement node and stick and throttle input are ignored.
            if (controlMode == UnitEntity.ControlMode.Player)
            {
                if (state == State.Motion)
                {
                    if (path == null)
                    {
                        bool noNeed = false;
                        // A throttle axis held forward or back drives straight at top speed in
                        // that direction. It clears constant throttle, so the target falls back to
                        // zero when the axis is released.
                        float throtAxisValue = InputNeedThrottle();
                        float throtAuto_F = 0;
                        float throtAuto_B = 0;
                        if (throtAxisValue > 0 && state == State.Motion && power)
                        {
                            mNode.speedTarget = 0;
                            noNeed = true;
                            throtAuto_F = mNode.topForwardSpeed;
                            mNode.constantThrottle = false;
                            net_fwdNeed = true;
                        }
                        if (throtAxisValue < 0 && state == State.Motion && power)
                        {
                            mNode.speedTarget = 0;
                            noNeed = true;
                            throtAuto_B = mNode.topBackwardSpeed;
                            mNode.constantThrottle = false;
                            net_bwdNeed = true;
                        }
                        // With the axis centred, the speed target is zeroed only if no constant
                        // throttle was set. A target set by the slider or the throttle buttons
                        // therefore persists.
                        if (throtAxisValue == 0)
                        {
                            net_fwdNeed = false;
                            net_bwdNeed = false;
                            if (mNode.constantThrottle == false)
                            {
                                mNode.speedTarget = 0;
                            }
                        }
                        // When the axis is not driving, the throttle slider and the preset buttons
                        // set a persistent target through ThrottleSetAuto.
                        if (!noNeed)
                        {
                            if (state == State.Motion && power)
                            {
                                // Presets step in tenths of top forward speed: Throttle 2 gives
                                // one tenth up to Throttle 9 at eight tenths, and Throttle max
                                // gives full speed. For example, with a top forward speed of 60,
                                // Throttle 5 sets 24.
                                float divideTenth = mNode.topForwardSpeed / 10;
                                bool check = false;
                                // The slider's raw value is negated. A positive result takes that
                                // fraction of top forward speed, and a negative one takes its
                                // magnitude as a fraction of top backward speed.
                                float throtSlider = -Main.inputAxes.throttleSliderP;
                                if (throtSlider != 0)
                                {
                                    throtAuto_F = Mathf.Clamp01(throtSlider) * mNode.topForwardSpeed;
                                    throtAuto_B = -Mathf.Clamp(throtSlider, float.NegativeInfinity, 0) * mNode.topBackwardSpeed;
                                    check = true;
                                }
                                else
                                {
                                    // Only reached when the slider reads zero, so this catches the
                                    // one frame the slider returns to centre and stops the mech
                                    // once instead of every frame.
                                    if (oldThrottleStick != throtSlider)
                                    {
                                        throtAuto_F = 0;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    if (InputNeedButtonDown("Throttle stop"))
                                    {
                                        throtAuto_F = 0;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 2"))
                                    {
                                        throtAuto_F = divideTenth * 1;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 3"))
                                    {
                                        throtAuto_F = divideTenth * 2;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 4"))
                                    {
                                        throtAuto_F = divideTenth * 3;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 5"))
                                    {
                                        throtAuto_F = divideTenth * 4;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 6"))
                                    {
                                        throtAuto_F = divideTenth * 5;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 7"))
                                    {
                                        throtAuto_F = divideTenth * 6;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 8"))
                                    {
                                        throtAuto_F = divideTenth * 7;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle 9"))
                                    {
                                        throtAuto_F = divideTenth * 8;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle max"))
                                    {
                                        throtAuto_F = mNode.topForwardSpeed;
                                        throtAuto_B = 0;
                                        check = true;
                                    }
                                    else if (InputNeedButtonDown("Throttle reverse"))
                                    {
                                        // Reverse mirrors the current target: a forward target
                                        // becomes the same fraction of backward speed, and a
                                        // backward target becomes the same fraction of forward
                                        // speed. For example, a target of 30 with a top forward
                                        // speed of 60 gives half of top backward speed and no
                                        // forward part.
                                        float speedForwardNormalized = Mathf.Clamp(mNode.speedTarget, 0, float.PositiveInfinity) / mNode.topForwardSpeed;

                                        throtAuto_F = Mathf.Abs(Mathf.Clamp(mNode.speedTarget, float.NegativeInfinity, 0))
                                        / Mathf.Abs(mNode.topBackwardSpeed) * mNode.topForwardSpeed;
                                        throtAuto_B = speedForwardNormalized * mNode.topBackwardSpeed;
                                        check = true;
                                    }
                                }
                                // Remembering the slider value is what lets the centre-return
                                // check above fire only once.
                                oldThrottleStick = throtSlider;

                                if (check)
                                {
                                    ThrottleSetAuto(throtAuto_F + throtAuto_B, false);
                                }
                            }
                            else
                            {
                                throtAuto_F = 0;
                                throtAuto_B = 0;
                            }
                        }
                        else
                        {
                            // Only the branch the axis picked set its part, so the sum is top
                            // forward or top backward speed.
                            mNode.speedTarget = throtAuto_F + throtAuto_B;
                        }
                        float turnNeed = InputNeedTurn();
                        // Turning needs power and motion. While the leg auto-return coroutine
                        // runs, turn input is not applied because the coroutine steers the legs
                        // itself.
                        if (state != State.Motion || !power) turnNeed = 0;
                        if (!_legAutoReturning)
                        {
                            if (turnNeed != 0)
                            {
                                mNode.turningSpeedStick = Mathf.Abs(turnNeed);
                                mNode.leftNeed = turnNeed < 0;
                                mNode.rightNeed = turnNeed > 0;
                            }
                            else
                            {
                                mNode.leftNeed = false;
                                mNode.rightNeed = false;
                                mNode.turningSpeedStick = 1;
                            }
                        }
                    }
                    else
                    {
                        path = FollowPath(mNode, path);
                    }
                }
                else
                {
                    ResetAllMovementNeed();
                }
            }

            // Outside motion (fallen, getting up, destroyed) the target is zero, forward and
            // backward speeds decay at 4 units per second, and both turning speeds decay at 1 per
            // second, so the mech coasts to a stop instead of halting at once.
            if (state != State.Motion)
            {
                mNode.speedTarget = 0;
                mNode.speedBackward = Mathf.MoveTowards(mNode.speedBackward, 0, Time.deltaTime * 4);
                mNode.speedForward = Mathf.MoveTowards(mNode.speedForward, 0, Time.deltaTime * 4);
                mNode.turningSpeed_L = Mathf.MoveTowards(mNode.turningSpeed_L, 0, Time.deltaTime * 1);
                mNode.turningSpeed_R = Mathf.MoveTowards(mNode.turningSpeed_R, 0, Time.deltaTime * 1);
            }

            // Power can be toggled in any state, and every control below needs power.
            if (InputNeedButtonDown("Powerup"))
            {
                power = !power;
            }
            if (power)
            {
                // The engaged flag is captured before the toggle so a MASC packet goes out only on
                // a real change, not every frame.
                bool oldState = _mascEngaged;
                if (InputNeedButtonDown("MASC toggle") && variant.masc!=null)
                {
                    mascEngaged = !mascEngaged;
                }
                if (networkedLocalPlayer)
                {
                    if (mascEngaged != oldState)
                    {
                        NetBenchPacket packet = null;
                        if (mascEngaged == true)
                        {
                            packet = unit.Network_TriggerPacket(NetWrapper.DataType.MASCon);
                        }
                        else
                        {
                            packet = unit.Network_TriggerPacket(NetWrapper.DataType.MASCoff);
                        }
                        netBench.SendReliableFile(packet);
                    }

                }
                bool jumpState = false;
                bool jumpButton = false;
                // The human or networked local player reads the jump button, while other control
                // modes use the jump request received over the network.
                if (controlMode == UnitEntity.ControlMode.Player || networkedLocalPlayer) jumpButton = InputNeedButton("Jump");
                else
                    jumpButton = net_jumpNeed;
                if (jumpButton)
                {
                    if (state == State.Motion)
                    {
                        // Holding jump burns 1.25 fuel per second, and lift adds 20 units per
                        // second to vertical speed each second while fuel lasts. The first lift
                        // frame marks the mech airborne and raises it 0.25 so ground contact does
                        // not stop it at once.
                        jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, 0, Time.deltaTime*1.25f);
                        if (jumpjetFuel > 0)
                        {
                            mNode.speedVertical += Time.deltaTime * 20;
                            if (!mNode.airborne)
                            {
                                mNode.airborne = true;
                                mNode.transform.Translate(0, 0.25f, 0);
                            }
                            if (!jumpJetSound.isPlaying)
                            {
                                jumpJetSound.volume = Main.reader.soundVolume;
                                jumpJetSound.Play();
                            }
                        }
                        else
                        {
                            if (jumpJetSound.isPlaying) jumpJetSound.Stop();
                        }
                    }
                    jumpState = true;
                }
                else
                {
                    if (jumpJetSound.isPlaying)
                        jumpJetSound.Stop();
                }
                // The jump jet volume is refreshed every frame so a change to the sound setting
                // applies mid-burn.
                jumpJetSound.volume = reader.soundVolume;
                if (networkedLocalPlayer) net_jumping = jumpState;
                // Next and previous selection start from the first op point when none is selected,
                // and do nothing when the list is empty.
                if (InputNeedButtonDown("Next OpPoint"))
                {
                    if (reader.opPointNodes.Count > 0)
                    {
                        if (selOpPoint == null)
                        {
                            selOpPoint = reader.opPointNodes[0];
                        }
                        else
                        {
                            selOpPoint = OpPointNode.NextOpPoint(reader.opPointNodes, selOpPoint);
                        }
                    }
                }
                if (InputNeedButtonDown("Previous OpPoint"))
                {
                    if (reader.opPointNodes.Count > 0)
                    {
                        if (selOpPoint == null)
                        {
                            selOpPoint = reader.opPointNodes[0];
                        }
                        else
                        {
                            selOpPoint = OpPointNode.PrevOpPoint(reader.opPointNodes, selOpPoint);
                        }
                    }
                }
                // A linear scan keeps the closest op point, and on equal distances the earlier one
                // in the list wins.
                if (InputNeedButtonDown("Nearest OpPoint"))
                {
                    if (reader.opPointNodes.Count > 0)
                    {
                        OpPointNode nearest = null;
                        float neardist = Mathf.Infinity;
                        foreach (OpPointNode opt in reader.opPointNodes)
                        {
                            float dist = Vector3.Distance(transform.position, opt.transform.position);
                            if (nearest == null)
                            {
                                nearest = opt;
                                neardist = dist;
                            }
                            else
                            {
                                if (dist < neardist)
                                {
                                    nearest = opt;
                                    neardist = dist;
                                }
                            }
                        }
                        selOpPoint = nearest;
                    }
                }
                // Getting up is allowed only from Fallen and only once the animator's custom timer
                // reaches 1.
                if (InputNeedButtonDown("Get up"))
                {
                    if (state == State.Fallen)
                    {
                        if (myAnimator.customTimer >= 1)
                        {
                            state = State.GetUp;
                        }
                    }
                }
                // Fire mode alternates between Linked and Group, and any mode other than Linked
                // goes to Linked.
                if (InputNeedButtonDown("Fire mode"))
                {
                    if (fireMode == UnitEntity.FireMode.Linked)
                    {
                        fireMode = UnitEntity.FireMode.Group;
                    }
                    else
                    {
                        fireMode = UnitEntity.FireMode.Linked;
                    }
                }
                if (InputNeedButtonDown("Next ammo"))
                {
                    // The ammo change is announced only when NextAmmo reports that it changed
                    // something.
                    if (NextAmmo())
                    {
                        if (networkedLocalPlayer)
                        {
                            NetBenchPacket packet = null;
                            packet = unit.Network_TriggerPacket(NetWrapper.DataType.ChangedAmmo);
                            netBench.SendReliableFile(packet);
                        }
                    }
                }
                if (InputNeedButtonDown("Next weapon"))
                {
                    NextWeaponOrGroup();
                }
                // The lock key works as tap or hold. The first pressed frame, with the timer at
                // zero, toggles the lock. Held longer than half a second, the lock is forced on
                // and is released with the key. The timer is capped at 1.
                if (InputNeedButton("Lock torso"))
                {

                    if (torsoTwistLockToggleTimer > 0.5f)
                    {
                        torsoTwistLock = true;
                    }
                    else if (torsoTwistLockToggleTimer == 0)
                    {
                        if (!torsoTwistLock)
                        {
                            torsoTwistLock = true;
                        }
                        else
                        {
                            torsoTwistLock = false;
                        }
                    }
                    torsoTwistLockToggleTimer = Mathf.MoveTowards(torsoTwistLockToggleTimer, 1, Time.deltaTime);
                }
                else
                {
                    // Releasing after a hold of over half a second ends the hold lock. A short tap
                    // that left the lock on recentres the reticle instead. For example, a 0.2
                    // second tap turns the lock on and centres the reticle.
                    if (torsoTwistLockToggleTimer > 0.5f)
                    {
                        torsoTwistLock = false;
                    }
                    else
                    {
                        if (torsoTwistLock)
                        {
                            ui.reticle.ToCenter();
                        }
                    }
                    torsoTwistLockToggleTimer = 0;
                }

                if (InputNeedButtonDown("Torso autoreturn toggle"))
                {
                    reader.quickSettings.torsoAutoReturn = !reader.quickSettings.torsoAutoReturn;
                }
                if (InputNeedButtonDown("Center legs to torso"))
                {
                    StartLegAutoReturn();
                }
            }
            // The camera cycles First, ThirdSide, ThirdHigh, then back to First, and any other
            // camera mode is left unchanged.
            if (InputNeedButtonDown("External camera"))
            {
                if (cameraMode == CameraMode.First)
                {
                    cameraMode = CameraMode.ThirdSide;
                }
                else
                {
                    if (cameraMode == CameraMode.ThirdSide)
                    {
                        cameraMode = CameraMode.ThirdHigh;
                    }
                    else
                    {
                        if (cameraMode == CameraMode.ThirdHigh)
                        {
                            cameraMode = CameraMode.First;
                        }
                    }
                }
            }
            // Instability above its maximum knocks a grounded mech over, forward or backward with
            // equal chance, since Random.Range with integer bounds returns 0 or 1. The value
            // resets to zero even when the animator is not in Motion and no fall starts, and it
            // decays at 0.5 per second.
            if (!remoteAIorOnlinePlayer)
            {
                if (instability > maxInstability && !mNode.airborne)
                {
                    instability = 0;
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        if (myAnimator.state == CustomAnimator.State.Motion)
                        {
                            myAnimator.state = CustomAnimator.State.FallenBackward;
                        }
                    }
                    else
                    {
                        if (myAnimator.state == CustomAnimator.State.Motion)
                        {
                            myAnimator.state = CustomAnimator.State.FallenForward;
                        }
                    }
                }
                instability = Mathf.MoveTowards(instability, 0, Time.deltaTime * 0.5f);
            }
            if (InputNeedButtonDown("Eject"))
            {
                state = State.Destroyed;
            }

            // Torso twist outside the chassis limits is eased back, not clamped: yaw uses a
            // symmetric bound and pitch uses separate low and high bounds. For example, a limit of
            // 60, a twist of 70 and a frame of 0.02 seconds give 70 + (60 − 70) × 0.04 = 69.6.
            if (!_legAutoReturning)
            {
                float rotationalLimit = 2;
                Vector3 DFNlimits = DFN_TorsoLimits(chassis);
                if (torsoTwist.x < -DFNlimits.x)
                {
                    torsoTwist.x = Mathf.Lerp(torsoTwist.x, -DFNlimits.x, Time.deltaTime * rotationalLimit);
                }
                else if (torsoTwist.x > DFNlimits.x)
                {
                    torsoTwist.x = Mathf.Lerp(torsoTwist.x, DFNlimits.x, Time.deltaTime * rotationalLimit);
                }

                if (torsoTwist.y < DFNlimits.y)
                {
                    torsoTwist.y = Mathf.Lerp(torsoTwist.y, DFNlimits.y, Time.deltaTime * rotationalLimit);
                }
                else if (torsoTwist.y > DFNlimits.z)
                {
                    torsoTwist.y = Mathf.Lerp(torsoTwist.y, DFNlimits.z, Time.deltaTime * rotationalLimit);
                }
            }
            RaycastHit dHit;
            // The ray starts one hip height above the mech and reaches 90% of that height down, so
            // it only finds ground above the mech's feet and lifts a sunken mech onto it without
            // pulling it down.
            if (Physics.Raycast(mNode.transform.position + Vector3.up * hipStandPosition.magnitude, Vector3.down, out dHit, hipStandPosition.magnitude * 0.9f, Main.layer_solidGround))
            {
                mNode.transform.position = dHit.point;
            }
            if (power)
            {
                // Aiming needs power. AI control modes aim through AI_Aim, and the human player
                // aims through the camera and reticle.
                switch (controlMode)
                {
                    case UnitEntity.ControlMode.NetAILocal:
                    case UnitEntity.ControlMode.AI:
                        {
                            AI_Aim();
                            break;
                        }
                    case UnitEntity.ControlMode.Player:
                        {
                            Camera camera = Camera.main;
                            if (camera != null)
                            {
                                // The aim point is placed at the saved reticle screen position,
                                // 1200 units deep, except in the highlight stage where it keeps
                                // its previous position.
                                if (ui.stage != MainUI.Stage.InGameHighLight)
                                {
                                    Vector3 mousePosition = new Vector3((ui.reticle.savedMousePosition).x, (ui.reticle.savedMousePosition).y, 1200);
                                    aimPoint.position = camera.ScreenToWorldPoint(mousePosition);
                                }

                                // The torso collider moves to layer 2, Unity's Ignore Raycast
                                // layer, for the aim rays and is restored afterwards.
                                int oldTCrenderLayer = torsoCollider.gameObject.layer;
                                torsoCollider.gameObject.layer = 2;
                                bool shot = false;
                                Vector3 aimFrom = camera.transform.position;
                                RaycastHit aimHit;
                                // If the first thing hit is one of this mech's own colliders on
                                // layer 10, the ray restarts 0.125 units past that hit. The loop
                                // ends on the first other hit or on a miss, and shot is true only
                                // for a hit on something else.
                                do
                                {
                                    Vector3 shootDirection = aimPoint.position - aimFrom;//목표 지점 방향 벡터
                                    shot = Physics.Raycast(aimFrom, shootDirection, out aimHit, shootDirection.magnitude, Main.layer_noWeaponCollidees);
                                    if (!shot) break;
                                    bool IHateMyself = true;
                                    if (aimHit.collider.gameObject != null)
                                    {
                                        if (aimHit.collider.gameObject.layer == 10)
                                        {
                                            UnitColliderPart hittedUnitCollider = aimHit.collider.gameObject.GetComponent<UnitColliderPart>();
                                            if (hittedUnitCollider != null)
                                            {
                                                if (hittedUnitCollider.mechOwner == this)
                                                {
                                                    aimFrom = aimHit.point + (aimPoint.position - aimFrom).normalized * 0.125f;
                                                    shot = false;
                                                    IHateMyself = false;
                                                }
                                            }
                                        }
                                    }
                                    if (IHateMyself) break;
                                }
                                while (true);
                                // On a hit the aim point snaps to the surface. Target under
                                // reticle prefers the unit owning a hit unit collider, then a
                                // structure with health left that weapon hits or collisions can
                                // trigger. If neither applies, the target is cleared.
                                if (shot)
                                {
                                    aimPoint.position = aimHit.point;
                                    aimedObject = aimHit.collider.gameObject;
                                    {
                                        if (InputNeedButtonDown("Target under reticle"))
                                        {
                                            object t = null;
                                            if (aimedObject.layer == 10)
                                            {
                                                UnitColliderPart ucp = aimedObject.GetComponent<UnitColliderPart>();
                                                if (ucp != null)
                                                {
                                                    t = ucp.unit;
                                                }
                                            }
                                            if (t == null)
                                            {
                                                if (aimedZAnimRef != null)
                                                {
                                                    if (aimedZAnimRef.parentAnimDef != null)
                                                    {
                                                        if (aimedZAnimRef.parentAnimDef.health > 0)
                                                        {
                                                            AnimDef.AnimActivation tarActTypeOne = aimedZAnimRef.parentAnimDef.activation;
                                                            if (
                                                            tarActTypeOne == AnimDef.AnimActivation.WeaponHit
                                                            || tarActTypeOne == AnimDef.AnimActivation.CollideHit
                                                            || tarActTypeOne == AnimDef.AnimActivation.WeaponOrCollideHit
                                                            ) t = aimedZAnimRef;
                                                        }
                                                    }
                                                }
                                            }
                                            target = t;
                                        }
                                    }
                                }
                                else
                                {
                                    // Pressing Target under reticle over empty space clears the
                                    // current target.
                                    if (InputNeedButtonDown("Target under reticle"))
                                    {
                                        target = null;
                                    }
                                }
                                if (InputNeedButtonDown("Next Enemy"))
                                {
                                    EnemyMechTargetCycle();

                                }

                                torsoCollider.gameObject.layer = oldTCrenderLayer;
                            }
                            break;
                        }
                }
            }

            // A unit target drops out of the lock as soon as it no longer shows on radar.
            if (target != null)
            {
                if (targetUnit != null)
                {
                    if (!CanSeeOnRadar(targetUnit))
                    {
                        target = null;
                    }
                }
            }

            // A structure target is dropped once its health reaches zero. Return ends this frame's
            // update there.
            if (targetStructure != null)
            {
                if (targetStructure.parentAnimDef != null)
                {
                    if (targetStructure.parentAnimDef.health <= 0)
                    {
                        target = null;
                        return;
                    }
                    else
                    {
                        AnimDef.AnimActivation tarActType = targetStructure.parentAnimDef.activation;
                        if (!(
                            tarActType == AnimDef.AnimActivation.WeaponHit
                            || tarActType == AnimDef.AnimActivation.CollideHit
                            || tarActType == AnimDef.AnimActivation.WeaponOrCollideHit
                            ))
                        {
                            target = aimedZAnimRef;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the torso limits for the given chassis, taken from the reader's definition for
        /// UnMech3 chassis and from mechDfn otherwise. As Update uses it, the first component is
        /// the symmetric yaw bound and the second and third are the low and high pitch bounds.
        /// </summary>
        private Vector3 DFN_TorsoLimits(Chassis chassis)
        {
            if (ChassisFromGame(chassis) == ChassisGame.UnMech3)
            {
                return reader.GetNewMechDFN(chassis).torsoLimits;
            }
            return mechDfn.torso_limits;
        }

        /// <summary>
        /// Sets targetClaimed for a Clan mech whose target is an enemy mech that has no threat
        /// entry against this mech. The target is claimed when another Clan mech, neither the
        /// target nor this unit, has a positive threat value in the target's threat table. Any
        /// other case clears the claim.
        /// </summary>
        private void Zellbrigen()
        {
            bool claimed = false;
            if (iff.teamType == IFF.TeamType.Clan && targetUnit != null && targetUnit.unitType == UnitEntity.UnitType.Mech
                && iff.IsEnemy(targetUnit.iff) && !threats.ContainsKey(targetUnit))
            {
                foreach (KeyValuePair<UnitEntity, float> threat in targetUnit.mechOwner.threats)
                {
                    if (threat.Key != targetUnit
                        && threat.Key.unitType == UnitEntity.UnitType.Mech
                        && threat.Key != unit
                        && threat.Key.mechOwner.iff.teamType == IFF.TeamType.Clan
                        && threat.Value > 0)
                    {
                        claimed = true;
                    }
                }
            }
            targetClaimed = claimed;
        }

        /// <summary>
        /// Applies torso twist from input. Zoom halves the sensitivity. Without torso auto-return,
        /// the twist and pitch axes add 4.5 times sensitivity per call. With auto-return, twist
        /// eases toward the raw axis times the limit, capped at 100, at a rate of sensitivity times
        /// the axis setting divided by 16. For example, a full twist axis with a yaw limit of 120
        /// aims at 100.
        /// </summary>
        private void LockedTorsoTwistProcess()
        {
            float zoomFactor = 1;
            if (reticleZoomed)
            {
                zoomFactor = 0.5f;
            }
            float sensitivity = Main.torsoTwistMouseSens * zoomFactor;
            if (controlMode == UnitEntity.ControlMode.Player && !_legAutoReturning)
            {
                if (!reader.quickSettings.torsoAutoReturn)
                {
                    torsoTwist.x += Main.inputAxes.twistP * 0.1f * 45 * sensitivity;
                    torsoTwist.y += Main.inputAxes.pitchP * 0.1f * 45 * sensitivity;
                }
                else
                {
                    Vector3 limits = DFN_TorsoLimits(chassis);
                    torsoTwist.x = Mathf.Lerp(torsoTwist.x,
                        Main.inputAxes.twistRaw * Mathf.Min(limits.x, 100),
                        sensitivity * (Mathf.Abs(reader.quickSettings.axisZsens) * 0.0625f));
                    torsoTwist.y = Mathf.Lerp(torsoTwist.y,
                        Main.inputAxes.pitchRaw * Mathf.Min(Mathf.Max(Mathf.Abs(limits.y), Mathf.Abs(limits.z)), 100),
                        sensitivity * (Mathf.Abs(reader.quickSettings.axisYsens) * 0.0625f));
                }
            }
            if (torsoTwistLock)
            {
                // The mouse lock is dropped when a UI interface is busy or the application loses
                // focus, so the cursor is not held while the user is elsewhere.
                if (MainUI.interfaceBusy || !UnityEngine.Application.isFocused)
                {
                    torsoTwistLock = false;
                    return;
                }
                if (controlMode == UnitEntity.ControlMode.Player && !_legAutoReturning)
                {
                    // The pointer delta is divided by 6 and scaled by sensitivity, and invertY
                    // flips the pitch direction. The mouse is then put back at the saved reticle
                    // position so the cursor stays in place while the torso turns.
                    Vector2 mouseDelta = UnityEngine.InputSystem.Pointer.current.delta.ReadValue() / 6;
                    torsoTwist.x += mouseDelta.x * sensitivity;
                    if (!Main.invertY)
                    {
                        torsoTwist.y += mouseDelta.y * sensitivity;
                    }
                    else
                    {
                        torsoTwist.y -= mouseDelta.y * sensitivity;
                    }
                    MouseWrapper.SetMouse(ui.reticle.savedMousePosition);
                    torsoTwist.z = 20;
                }
            }
        }

        /// <summary>
        /// Sets a persistent speed target by turning on constant throttle, which stops Update from
        /// zeroing the target when the throttle axis is centred. zeroAllInputs also clears the
        /// node's movement request. A networked local player sends the new target to the other
        /// clients.
        /// </summary>
        internal void ThrottleSetAuto(float val, bool zeroAllInputs = false)
        {
            mNode.constantThrottle = true;
            mNode.speedTarget = val;
            if (zeroAllInputs)
            {
                mNode.allMovementNeed = false;
            }
            if (networkedLocalPlayer)
            {
                NetBenchPacket packet = unit.Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget, -2);
                netBench.SendReliableFile(packet, 1);
            }
        }

        /// <summary>
        /// True while the auto-return coroutine handle is stored. The coroutine clears the handle
        /// itself when it finishes.
        /// </summary>
        private bool _legAutoReturning
        {
            get
            {
                return legAutoRet_rutine != null;
            }
        }

        /// <summary>
        /// Works as a toggle: a second call while the legs are returning stops them. The target
        /// direction is the torso's backward vector flattened onto the mech's horizontal plane in
        /// local space and renormalized after TransformVector, which includes scale. The coroutine
        /// then turns the legs toward the opposite of this vector.
        /// </summary>
        internal void StartLegAutoReturn()
        {
            if (!_legAutoReturning)
            {
                legAutoReturnDirection = torsoTwistRotation * transform.rotation * -Vector3.forward;
                legAutoReturnDirection = transform.InverseTransformVector(legAutoReturnDirection);
                legAutoReturnDirection.y = 0;
                legAutoReturnDirection = legAutoReturnDirection.normalized;
                legAutoReturnDirection = transform.TransformVector(legAutoReturnDirection).normalized;
                legAutoRet_rutine = StartCoroutine(LegAutoReturn());
                return;
            }
            StopLegAutoReturn();
        }

        /// <summary>
        /// Stops the coroutine and clears the handle, so manual turning and torso clamping resume
        /// on the next Update.
        /// </summary>
        internal void StopLegAutoReturn()
        {
            if (legAutoRet_rutine != null)
            {
                StopCoroutine(legAutoRet_rutine);
                legAutoRet_rutine = null;
            }
        }

        /// <summary>
        /// Yields before each check, so work starts on the next frame. The stop threshold through
        /// Main.Remap depends on both the remaining angle, mapped from 0–90 degrees onto 1–5, and
        /// the current turning speed, giving a looser finish for large angles and fast turns. Each
        /// step sets the torso yaw from the remaining rotation and steers the legs toward the
        /// target.
        /// </summary>
        private IEnumerator LegAutoReturn()
        {
            while (true)
            {
                yield return null;
                float angle = Vector3.Angle(transform.forward, -legAutoReturnDirection);
                float tolerance = Main.Remap(angle, 0, 90, 1, 5);
                if (angle <= Main.Remap(mNode.absoluteTurningSpeed, 0, mNode.maxTurningSpeed, 1, tolerance))
                {
                    break;
                }
                Quaternion lookRotation = Quaternion.LookRotation(-legAutoReturnDirection, transform.up);
                lookRotation *= Quaternion.Inverse(transform.rotation);
                Vector3 euler = lookRotation.eulerAngles;
                // Euler yaw is wrapped into a signed range so the twist turns the short way. For
                // example, 350 becomes −10.
                if (euler.y > 180)
                {
                    euler.y = -(360 - euler.y);
                }
                torsoTwist.x = euler.y;
                SteerTowardsPoint(mNode, transform.position + legAutoReturnDirection, 0, true);
            }
            legAutoRet_rutine = null;
            yield return null;
        }
    }
