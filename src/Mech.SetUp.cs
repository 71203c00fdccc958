/*
 * Builds a mech at runtime and keeps its top speed and turning in step with its engine, legs and
 * MASC. SetUp runs once, guarded by _began, which it sets only at its very end. It puts the mech
 * under a new MovementNode and swaps in the chassis model. It then loads animation clips from one
 * of two sources, finds bones, sets up the cockpit, step curves, sounds, collider, Rigidbody,
 * weapons and lights, and restores the saved facing. UpdateEngineSpeed derives a speed from engine
 * rate, tonnage and leg damage, but writes to the node only once _began is true.
 */
using Mech3DotNet;
using Mech3DotNet.Types.Motion;
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnitComponent;

/// <summary>
/// The most complex ZMech entity class, which represents physically simulated mechs.
/// </summary>
public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Sets up most of properties of this mech, run once, by the UnitComponent's Init
    /// </summary>
    public void SetUp()
    {
        // Once _began is set, further calls do nothing; if anything throws before the last step,
        // _began stays false and a later call would rebuild everything.
        if (_began) return;
        //Store initial euler angle y, then set up mech angle
        float myAngles = transform.eulerAngles.y;
        // The yaw is saved and the rotation zeroed so the node and model are built axis-aligned;
        // the saved yaw is given back through mNode.ForceDirection just before _began is set.
        transform.rotation = Quaternion.identity;

        //reset all functioning firepoints
        FirepointsReset();

        //Setup node
        GameObject nodeObject = new GameObject("Mech node");
        //Create node
        mNode = nodeObject.AddComponent<MovementNode>();
        //Bind Speed Locomotor
        mNode.acceleration = DFN_AccelRate(chassis) * 3.6f;
        // Both rates use the same 3.6 factor that UpdateEngineSpeed applies as umConversionFactor,
        // e.g. an accel_rate of 2 becomes 7.2; a Catapult gets fixed 0.6 and 1.2 from the DFN
        // helpers.
        mNode.deceleration = DFN_DecclRate(chassis) * 3.6f;
        mNode.topForwardSpeed = TemporaryMaxSpeedValues(chassis);
        // Backward limit is 70% of forward and negative, e.g. a forward limit of 20 gives -14;
        // UpdateEngineSpeed keeps this same ratio.
        mNode.topBackwardSpeed = -mNode.topForwardSpeed * 0.7f;
        mNode.unit = unit;
        mNode.turningDampenByForwardSpeedRatio = 0.365f;
        //bind transform
        nodeObject.transform.position = transform.position;
        nodeObject.transform.rotation = transform.rotation;
        mNode.SetUp();
        // The node is placed at the mech's pose before the mech is parented under it, so the mech
        // keeps its world pose and then moves with the node; the Rigidbody added later also sits
        // on this node.
        transform.SetParent(nodeObject.transform);

        //Instantiate mech model
        int skinNumber = variant.skin;
        //if the mech is Pirate team and has no forced variant, instantiate it in a pirate-like skin
        //otherwise use the specified skin
        if (iff != null && iff.teamType == IFF.TeamType.Pirate && skinNumber == 0)
            skinNumber = -1;
        // Skin -1 is chosen only for a Pirate team mech whose variant skin is 0; any other variant
        // skin is used as given.
        GameObject model = MechModel(chassis, skinNumber);
        Main.SetLayerRecursively(model, 2);
        // Only the loaded model's first child is kept; it is moved under the mech and the empty
        // wrapper is destroyed.
        model.transform.GetChild(0).SetParent(transform);
        Destroy(model);

        GameObject newTrasform = gameObject;
        // These reset the local placement of the mech's first child to the identity so the model
        // sits exactly at the mech's origin.
        newTrasform.transform.GetChild(0).localPosition = Vector3.zero;
        newTrasform.transform.GetChild(0).localRotation = Quaternion.identity;
        newTrasform.transform.GetChild(0).localScale = Vector3.one;
        //Default model was once aligned differently
        newTrasform.transform.Rotate(0, 180, 0, Space.Self);

        //Animations
        myAnimator = new CustomAnimator() { owner = this };

        // UnMech 4.1 support
        ChassisGame chassisGame = ChassisFromGame(chassis);

        // Mech3 and PM build clips from parsed motion data and put the Animation on the model
        // child; UnMech3 takes finished clips from its NewMechDFN and puts the Animation on the
        // mech itself. Any other value sets neither the component nor the clips.
        if (chassisGame == ChassisGame.Mech3 || chassisGame == ChassisGame.PM)
        {
            myAnimator.animComp = transform.GetChild(0).gameObject.AddComponent<Animation>();
            // Choose the animation dictionary
            Dictionary<string, Motion<Quaternion, Vector3>> animDictionary = Main.reader.motions;

            // PM chassis read from the PM motion table; Mech3 keeps the default motions table.
            if (ChassisFromGame(chassis) == ChassisGame.PM)
                animDictionary = Main.reader.motionsPM;

            // Mech3: choose the dictionary from motions
            anim_Stand = GenerateMechAnimation(MechAnimType.Stand, mechDfn.anim_stand, animDictionary);
            anim_Step = GenerateMechAnimation(MechAnimType.Step, mechDfn.anim_step, animDictionary);
            anim_Walk = GenerateMechAnimation(MechAnimType.Walk, mechDfn.anim_walk, animDictionary);
            anim_Trot = GenerateMechAnimation(MechAnimType.Trot, mechDfn.anim_trot, animDictionary);
            anim_Run = GenerateMechAnimation(MechAnimType.Run, mechDfn.anim_run, animDictionary);
            anim_Limp = GenerateMechAnimation(MechAnimType.Limp, mechDfn.anim_limp, animDictionary);

            anim_fallf = GenerateMechAnimation(MechAnimType.FallenF, mechDfn.anim_fallf, animDictionary);
            anim_fallb = GenerateMechAnimation(MechAnimType.FallenB, mechDfn.anim_fallb, animDictionary);
            anim_getupf = GenerateMechAnimation(MechAnimType.GetUpF, mechDfn.anim_getupf, animDictionary);
            anim_getupb = GenerateMechAnimation(MechAnimType.GetUpB, mechDfn.anim_getupb, animDictionary);

            // The collapse clip alone gets the extra "collapser" argument.
            anim_collapse = GenerateMechAnimation(MechAnimType.Collapser, mechDfn.anim_collapser, animDictionary, "collapser");

            // AnimationClips have been loaded. Now add wrap mode.
            anim_Stand.wrapMode = WrapMode.Loop;
            // The six locomotion clips loop; falls, get-ups and the collapse are set below to play
            // once.
            anim_Step.wrapMode = WrapMode.Loop;
            anim_Walk.wrapMode = WrapMode.Loop;
            anim_Trot.wrapMode = WrapMode.Loop;
            anim_Run.wrapMode = WrapMode.Loop;
            anim_Limp.wrapMode = WrapMode.Loop;

            anim_fallf.wrapMode = WrapMode.Once;
            anim_fallb.wrapMode = WrapMode.Once;
            anim_getupf.wrapMode = WrapMode.Once;
            anim_getupb.wrapMode = WrapMode.Once;

            anim_collapse.wrapMode = WrapMode.Once;
        }
        else if (chassisGame == ChassisGame.UnMech3)
        {
            myAnimator.animComp = transform.gameObject.AddComponent<Animation>();
            // UnMech4.1: grab the animation curves
            NewMechDFN spell = reader.GetNewMechDFN(chassis);
            anim_Stand = spell.stand;
            anim_Step = spell.step;
            anim_Walk = spell.walk;
            anim_Trot = spell.trot;
            anim_Run = spell.run;
            anim_Limp = spell.limp;

            anim_fallf = spell.fallenF;
            anim_fallb = spell.fallenB;
            anim_getupf = spell.getUpF;
            anim_getupb = spell.getUpB;

            anim_collapse = spell.collapser;

            // Set all AnimationClips to Legacy
            anim_Stand.legacy = true;
            // Clips played through the legacy Animation component must be marked legacy, so all
            // eleven UnMech3 clips are flagged before being added.
            anim_Step.legacy = true;
            anim_Walk.legacy = true;
            anim_Trot.legacy = true;
            anim_Run.legacy = true;
            anim_Limp.legacy = true;

            anim_fallf.legacy = true;
            anim_fallb.legacy = true;
            anim_getupf.legacy = true;
            anim_getupb.legacy = true;

            anim_collapse.legacy = true;

            // UnMech4.1: Add speed adjustments
            spell.AnimSpeeds(this);
        }

        // Each clip is registered under its own name, which is how PlaySimple later finds the
        // stand state through animComp[anim_Stand.name].
        myAnimator.animComp.AddClip(anim_Stand, anim_Stand.name);
        myAnimator.animComp.AddClip(anim_Step, anim_Step.name);
        myAnimator.animComp.AddClip(anim_Walk, anim_Walk.name);
        myAnimator.animComp.AddClip(anim_Trot, anim_Trot.name);
        myAnimator.animComp.AddClip(anim_Run, anim_Run.name);
        myAnimator.animComp.AddClip(anim_Limp, anim_Limp.name);

        myAnimator.animComp.AddClip(anim_fallf, anim_fallf.name);
        myAnimator.animComp.AddClip(anim_fallb, anim_fallb.name);
        myAnimator.animComp.AddClip(anim_getupf, anim_getupf.name);
        myAnimator.animComp.AddClip(anim_getupb, anim_getupb.name);

        myAnimator.animComp.AddClip(anim_collapse, anim_collapse.name);

        // Finally, disable all animations currently in the queue.

        foreach (AnimationState item in myAnimator.animComp)
        {
            // Every state starts disabled so nothing plays until CustomAnimator starts one; the
            // stand clip is started a few steps below.
            item.enabled = false;
        }

        //set up important transforms
        head = Main.FindByName(transform, "head");
        torso = Main.FindByName(transform, "torso");

        _torsoPolygons = Main.FindByName(transform, "torso_polys");
        _torsoMesh = _torsoPolygons.gameObject.GetComponent<MeshRenderer>();
        // The visible torso mesh casts no shadow; a duplicate under the same parent is set to
        // ShadowsOnly, so seeing the torso and its shadow are handled by two separate renderers.
        _torsoMesh.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        _torsoShadowCaster = Instantiate(_torsoPolygons.gameObject, _torsoPolygons.parent).transform;
        _torsoShadowCaster.gameObject.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;

        rThigh = Main.FindByName(transform, "rthigh");
        rCalf = Main.FindByName(transform, "rcalf");
        rFoot = Main.FindByName(transform, "rfoot");
        // The foot leaf helpers hang under the calves and are placed on the feet only after the
        // stand clip is started below.
        rFootLeaf = new GameObject("rfootleaf").transform;
        rFootLeaf.SetParent(rCalf);

        lThigh = Main.FindByName(transform, "lthigh");
        lCalf = Main.FindByName(transform, "lcalf");
        lFoot = Main.FindByName(transform, "lfoot");
        lFootLeaf = new GameObject("lfootleaf").transform;
        lFootLeaf.SetParent(lCalf);

        rarm = Main.FindByName(transform, "rarm");
        rhand = Main.FindByName(rarm, "rhand");

        // DANGER
        // Held weapons code!
        if (rhand == null)
        {
            // When the model has no hand bone, an empty hand is created at the arm's origin with
            // no local rotation, so the hand fields used below are never left null.
            rhand = new GameObject("rhand").transform;
            rhand.SetParent(rarm);
            rhand.localPosition = Vector3.zero;
            rhand.localRotation = Quaternion.identity;
        }

        // Starting local rotation of the right hand, kept alongside lhandRotation.
        rhandRotation = rhand.localRotation;

        larm = Main.FindByName(transform, "larm");
        lhand = Main.FindByName(larm, "lhand");

        // DANGER
        // Held weapons code!
        if (lhand == null)
        {
            lhand = new GameObject("lhand").transform;
            lhand.SetParent(larm);
            lhand.localPosition = Vector3.zero;
            lhand.localRotation = Quaternion.identity;
        }

        // This stores the left hand's starting local rotation.
        lhandRotation = lhand.localRotation;

        //store original hand positions
        rarmLocPosition = rarm.localPosition;
        // Starting local positions of both arms and hands, captured before any animation is
        // started.
        larmLocPosition = larm.localPosition;
        rHandLocPosition = rhand.localPosition;
        lHandLocPosition = lhand.localPosition;

        // The stand state is started at time 0 before the foot leaves are moved onto the feet.
        myAnimator.PlaySimple(myAnimator.animComp[anim_Stand.name], 0);

        rFootLeaf.position = rFoot.position;
        lFootLeaf.position = lFoot.position;

        //set up camera nodes
        cameraNodes_center = new GameObject().transform;
        // cameraNodes_center sits at the mech's origin; node 2 is offset by (-4, 2, 10) and node 3
        // by (0, 14, 15) in that local space.
        cameraNode_2 = new GameObject().transform;
        cameraNode_2.SetParent(cameraNodes_center);
        cameraNodes_center.SetParent(transform);
        cameraNodes_center.localPosition = Vector3.zero;
        cameraNodes_center.localRotation = Quaternion.identity;
        cameraNode_2.localPosition = new Vector3(-4, 2, 10);
        cameraNode_2.localRotation = Quaternion.identity;

        cameraNode_3 = new GameObject().transform;
        cameraNode_3.SetParent(cameraNodes_center);
        cameraNode_3.localRotation = Quaternion.identity;
        cameraNode_3.localPosition = new Vector3(0, 14f, 15);

        // Look ahead
        aimPoint.position = torso.position + -torso.forward * 30;

        // Find the mechs cockpit and setup its components (aka disable each piecepart)
        {
            // Cockpits load only while skipCockpits is false; an exception anywhere in this try
            // sets it to true for good, so this mech and every later one gets a dummy cockpit.
            if (!Main.reader.skipCockpits)
            {
                try
                {
                    // Unmech 4.1+ doesn't use a seperate cockpit file, as these are usually just 1 or 2 new materials added to the file.
                    GameObject tempCockpitObj = null;

                    // The HUD file name comes from chassisCodename; the switch below tests the
                    // chasGame member, not the local chassisGame.
                    string file = $"mech_{chassisCodename}_hud.flt";
                    switch (chasGame)
                    {
                        case ChassisGame.Mech3:
                            tempCockpitObj = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefix(file), Main.reader.mechMaterialsMW);
                            break;
                        case ChassisGame.PM:
                            tempCockpitObj = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefixPM(file), Main.reader.mechMaterialsPM);

                            break;
                        case ChassisGame.UnMech3:
                            // When in unmech 4.1, save a lot of computing and just have the cockpit attach to the cockpit field.
                            cockpit = torso.Find("cockpit");
                            break;
                    }

                    // Relies on Mech3 and PM ordering before UnMech3 in ChassisGame: only they
                    // take the loaded object's first child, move it under the torso and zero its
                    // offset.
                    if (chasGame < ChassisGame.UnMech3)
                    {
                        cockpit = tempCockpitObj.transform.GetChild(0);
                        tempCockpitObj.transform.GetChild(0).SetParent(torso);
                        cockpit.localPosition = Vector3.zero;
                    }

                    //set cockpit properties
                    cockpit.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    // tempCockpitObj stays null for UnMech3, whose cockpit is already part of the
                    // torso, so only loaded wrappers are destroyed.
                    if (tempCockpitObj != null)
                        Destroy(tempCockpitObj);
                    cockpit.localRotation = Quaternion.identity;

                    //fix cockpit's ceiling removable polygon respawn issue

                    if (cockpit.childCount > 1)
                    {
                        // Only direct children of the cockpit's second child whose names contain
                        // "crack" or "ding" are hidden.
                        foreach (Transform A in cockpit.GetChild(1))
                        {
                            if (A.gameObject.name.Contains("crack") || A.gameObject.name.Contains("ding"))
                                A.gameObject.SetActive(false);
                        }
                    }
                }
                catch
                {
                    Debug.LogError("No-Cockpit patch found! Cockpits will not be loaded from this point.");
                    Main.reader.skipCockpits = true;
                }

            }
            // A separate check rather than an else, so a failure inside the try above also gives
            // this mech its dummy cockpit in the same call.
            if (Main.reader.skipCockpits) // No else here, for safe measure
            {
                cockpit = new GameObject("Dummy cockpit").transform;
                cockpit.SetParent(torso, false);
            }

            //Foot Strike sound animation curves created based on ZMech animations
            // A. steps

            Keyframe[] keyframes = { new Keyframe(0, 0), new Keyframe(animation_Translation_Step, animation_Speed_Step), new Keyframe(animation_Translation_Walk, animation_Speed_Walk), new Keyframe(animation_Translation_Trot, animation_Speed_Trot), new Keyframe(animation_Translation_Run, animation_Speed_Run) };

            // Keyframes pair each gait's translation with its speed starting from (0, 0);
            // SetCurveLinear is applied right after building the curve.
            speedBlendCurve = new AnimationCurve(keyframes);
            Main.SetCurveLinear(speedBlendCurve);

            // B. limping steps

            Keyframe[] keyframes2 = { new Keyframe(0, 0), new Keyframe(animation_Translation_Step, animation_Speed_Step), new Keyframe(animation_Translation_Limp, animation_Speed_Limp) };

            // The limp curve has only three points: zero, the step gait and the limp gait.
            speedBlendCurveLimp = new AnimationCurve(keyframes2);
            Main.SetCurveLinear(speedBlendCurveLimp);

            // C. walk steps

            Keyframe[] keyframes3 = { new Keyframe(0, 1), new Keyframe(0.033333335f, 0), new Keyframe(0.25f, -1), new Keyframe(0.5f, 0), new Keyframe(0.75f, 1), new Keyframe(1, 1) };
            // Over a cycle running from 0 to 1, the left walk curve goes 1, 0 at 1/30, -1 at 0.25,
            // 0 at 0.5, then 1; the right one rises to 1 by 0.25, holds, drops to 0 at about 0.533
            // and to -1 at 0.75.
            Keyframe[] keyframes4 = { new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(0.5f, 1), new Keyframe(0.533333361f, 0), new Keyframe(0.75f, -1), new Keyframe(1, 0) };

            footStepCurve_walk_L = new AnimationCurve(keyframes3);
            footStepCurve_walk_R = new AnimationCurve(keyframes4);

            Main.SetCurveLinear(footStepCurve_walk_L);
            Main.SetCurveLinear(footStepCurve_walk_R);

            // D. trot steps

            Keyframe[] keyframes5 = { new Keyframe(0, 1), new Keyframe(0.033333335f, 0), new Keyframe(0.116666667f, -1), new Keyframe(0.25f, 0), new Keyframe(0.75f, 1), new Keyframe(1, 1) };
            // The right trot curve lists a key at 1.25 before the key at 1.
            Keyframe[] keyframes6 = { new Keyframe(0, 1), new Keyframe(0.5f, 0), new Keyframe(0.533333361f, -1), new Keyframe(0.75f, 0), new Keyframe(1.25f, 1), new Keyframe(1, 1) };

            footStepCurve_trot_L = new AnimationCurve(keyframes5);
            footStepCurve_trot_R = new AnimationCurve(keyframes6);

            Main.SetCurveLinear(footStepCurve_trot_L);
            Main.SetCurveLinear(footStepCurve_trot_R);

            //full mech frame sound sets
            footTestSound = QuickSoundLoad("soilDefault");

            //misc sounds
            sound_destroyed = QuickSoundLoad("mech_crushed");
            sound_powerup = QuickSoundLoad("mech_engine_up");
            sound_shutDown = QuickSoundLoad("mech_engine_down");
            sound_landing = QuickSoundLoad("mech_landing");
            sound_fallen = QuickSoundLoad("mech_falling");
            sound_flush = QuickSoundLoad("mech_flush_coolant");

            //create collider around torso
            torsoCollider = torso.gameObject.AddComponent<BoxCollider>();
            // Mech3 and PM size the torso box from the ZNodeInstance bounds when that component
            // exists, otherwise the BoxCollider keeps its default size; UnMech3 uses torsoBox with
            // its size halved.
            switch (ChassisFromGame(chassis))
            {
                case ChassisGame.Mech3:
                case ChassisGame.PM:
                    if (torsoPolygons.gameObject.GetComponent<ZNodeInstance>() != null)
                    {
                        // Sizing Mech3D's collider correctly.
                        Bounds theTorsoBounds = torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes.unk140;

                        torsoCollider.size = theTorsoBounds.size;
                        torsoCollider.center = theTorsoBounds.center;
                    }
                    break;
                case ChassisGame.UnMech3:
                    NewMechDFN newMechDFN = reader.GetNewMechDFN(chassis);
                    torsoCollider.size = newMechDFN.torsoBox.size / 2f;
                    torsoCollider.center = newMechDFN.torsoBox.center;
                    break;
            }

            //handle rigidbody for collision
            rBody = mNode.gameObject.AddComponent<Rigidbody>();
            // The Rigidbody sits on the node, stays non-kinematic so it takes part in collisions,
            // cannot rotate, ignores gravity, and has infinite drag and angular drag on both
            // linear and angular motion.
            rBody.isKinematic = false;
            rBody.constraints = RigidbodyConstraints.FreezeRotation;
            rBody.useGravity = false;
            rBody.angularDrag = Mathf.Infinity;
            rBody.drag = Mathf.Infinity;

            //handle unit collider manager
            unitColliderManager = torso.gameObject.AddComponent<UnitColliderManager>();
            // The manager on the torso is given the owning unit.
            unitColliderManager.owner = unit;

            //mount equipment that needs dynamic instances (weapons)
            foreach (Critical crit in criticals)
            {
                // Only criticals with dateValid true are mounted; each such AMS also gets its own
                // GameObject with an AMS script pointing at it.
                if (crit.dateValid)
                {
                    crit.MountIfWeapon();
                    if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.AMS)
                    {
                        //add AMS script
                        new GameObject("AMS").AddComponent<AMS>().critical = crit;
                    }
                }
            }

            //update engine speed
            UpdateEngineSpeed();

            //add BTLook
            betty = gameObject.AddComponent<Betty>();
            // Betty is created and given its owner before CockpitSounds, which receives this mech
            // too.
            betty.SetOwner(this);

            cockpitSounds = new CockpitSounds(this);

            //Add able-to-be-muted loco/sfx source components

            engineSound = torso.gameObject.AddComponent<AudioSource>();

            try
            {
                // A null result from QuickSoundLoad makes .clip throw; the error is only logged
                // and the source still plays with no clip.
                engineSound.clip = QuickSoundLoad("mech_engine").clip;
            }
            catch
            {
                Debug.LogError("Error loading sound file");
            }
            engineSound.spatialBlend = 1f;
            engineSound.loop = true;
            // The engine loop starts playing at volume 0; the jump jet source is set up the same
            // way but not started.
            engineSound.volume = 0;
            engineSound.dopplerLevel = 0f;
            engineSound.Play();

            jumpJetSound = torso.gameObject.AddComponent<AudioSource>();
            try
            {
                jumpJetSound.clip = QuickSoundLoad("mech_jumpjet").clip;
            }
            catch
            {
                Debug.LogError("Error loading sound file");
            }
            jumpJetSound.spatialBlend = 1f;
            jumpJetSound.loop = true;
            jumpJetSound.dopplerLevel = 0f;

            // A mech is added to the shared mechs list at most once.
            if (!Main.reader.mechs.Contains(this))
                Main.reader.mechs.Add(this);

            //set collider's layer
            torsoCollider.gameObject.layer = LayerMask.NameToLayer("Mech");

            //reset camera looking behavior
            cameraMode = CameraMode.ThirdHigh;

            //set camera to first person
            cameraMode = CameraMode.First;

            //active and start warmup procedure if player mech
            if (this.controlMode == UnitEntity.ControlMode.Player)
            {
                // A player mech turns on after 2 seconds; Invoke finds AutoPowerup by its name
                // string, so renaming that method stops this.
                Invoke("AutoPowerup", 2f);
                //looks like it's not set up yet
                if (variant.sensors == null)
                    HDock.AddEntry("Sensors not installed.", 0f, Mathf.Infinity);
                if (variant.lifeSupport == null)
                    HDock.AddEntry("Life support not installed.", 0f, Mathf.Infinity);
                if (variant.cockpit == null)
                    HDock.AddEntry("Cockpit not installed.", 0f, Mathf.Infinity);
            }

            #region Lights
            //setup head light
            headLight = new GameObject("HeadLightParent");
            // headLight is an empty parent that is placed and aimed; the actual spot Light is a
            // child created inside this local function.
            void SetupHeadlight()
            {
                GameObject headlight = new GameObject("Headlight");
                headLightComponent = headlight.AddComponent<Light>();
                headLightComponent.type = LightType.Spot;
                headLightComponent.range = 300;
                headLightComponent.spotAngle = 90;
                headLightComponent.shadows = LightShadows.Hard;
                headLightComponent.shadowNearPlane = 5;
                headLightComponent.intensity = 0;
                headLightComponent.shadowResolution = UnityEngine.Rendering.LightShadowResolution.FromQualitySettings;
                // The spot light starts disabled at zero intensity.
                headLightComponent.enabled = false;
                if (controlMode != UnitEntity.ControlMode.Player)
                    headLightComponent.flare = reader.prefabs[2] as Flare;
                Firepoint deliverLightHere = null;
                //franken-P head is uber small, seem to light up the left hip equipment at night
                //having the bug of cockpit disappearing, moving to another firepoint fixes that.
                if (chassis == Chassis.Vulture)
                {
                    // The Vulture tries the center torso then the left torso; every other chassis
                    // tries the head then the center torso.
                    deliverLightHere = NextAvailFirepoint(Critical.MechPart.TorsoC);
                    if (deliverLightHere == null)
                        deliverLightHere = NextAvailFirepoint(Critical.MechPart.TorsoL);
                }
                else
                {
                    deliverLightHere = NextAvailFirepoint(Critical.MechPart.Head);
                    if (deliverLightHere == null)
                        deliverLightHere = NextAvailFirepoint(Critical.MechPart.TorsoC);
                }
                // The light takes the firepoint's placement first and is then reparented to the
                // torso while keeping its world pose. If no firepoint is found in either part, it
                // stays at the torso's origin.
                if (deliverLightHere != null)
                    headLight.transform.SetParent(deliverLightHere.transform, false);
                headLight.transform.SetParent(torso);
                // With worldPositionStays false the spot light sits exactly at the parent's origin
                // and facing.
                headlight.transform.SetParent(headLight.transform, false);
            }
            SetupHeadlight();
            //setup self light
            GameObject selfLight = new GameObject("SelfLight");
            selfLight.transform.SetParent(headLight.transform, false);
            // The self light is placed 2 units behind the head light parent on its local z axis,
            // then moved under the torso keeping that world pose.
            selfLight.transform.localPosition = new Vector3(0, 0, -2);
            selfLightComponent = selfLight.AddComponent<Light>();
            selfLightComponent.type = LightType.Point;
            selfLightComponent.range = 10;
            selfLightComponent.intensity = 0;
            selfLightComponent.enabled = false;
            selfLightComponent.shadows = LightShadows.None;
            selfLight.transform.SetParent(torso.transform);
            //set up cockpit light
            GameObject cockpitLight = new GameObject("CockpitLight");
            cockpitLightComponent = cockpitLight.AddComponent<Light>();
            cockpitLightComponent.range = 2;
            cockpitLightComponent.intensity = 2;
            cockpitLight.transform.SetParent(cockpit.transform, false);
            cockpitLight.transform.localPosition = DFN_CockpitCameraPos(chassis);
            // The cockpit light is placed at DFN_CockpitCameraPos inside the cockpit and is
            // enabled only for the player's mech.
            cockpitLightComponent.enabled = controlMode == UnitEntity.ControlMode.Player;
            #endregion

            regCol = new GameObject("Region collidee").AddComponent<RegionCollidee>();
            // The region collidee follows the mech's transform, not the node.
            regCol.trackedTransform = transform;

            //lock in direction
            mNode.ForceDirection(myAngles);

            //mark the mech as began
            _began = true;

        }
    }
    #region should be move to MechDFN
    private Vector3 DFN_CockpitCameraPos(Chassis chassis)
    {
        // For UnMech3 this returns the cockpit's position relative to its parent, so the cockpit
        // must be assigned before it is called; other chassis read the DFN camera position.
        if (ChassisFromGame(chassis) == ChassisGame.UnMech3)
            return cockpit.localPosition;

        return mechDfn.attachCamera.desired_pos;
    }
    private float DFN_DecclRate(Chassis chassis)
    {
        // The Catapult gets a fixed deceleration of 1.2 and acceleration of 0.6; all others read
        // the DFN.
        if (chassis == Chassis.Catapult) return 1.2f;
        return mechDfn.decel_rate;
    }
    private float DFN_AccelRate(Chassis chassis)
    {
        if (chassis == Chassis.Catapult) return 0.6f;
        return mechDfn.accel_rate;
    }
    #endregion
    void AutoPowerup()
    {
        power = true;
    }
    public bool tc
    {
        get
        {
            // True only when the variant has a TC critical that is functional.
            return variant.tc != null && variant.tc.functional == true;
        }
    }

    internal bool _mascEngaged;
    public bool mascEngaged
    {
        get
        {
            // The getter copies the MASC critical's flag into _mascEngaged, or stores false when
            // there is no MASC.
            bool booooo = _mascEngaged;
            if (variant.masc != null)
            {
                booooo = variant.masc.mascEngaged;
            }
            else
            {
                booooo = false;
            }

            _mascEngaged = booooo;
            return booooo;
        }
        set
        {
            // Only a functional MASC accepts a new value, and Betty speaks only when a player mech
            // switches it from off to on; a broken MASC keeps its flag, and _mascEngaged is synced
            // to it either way.
            if (variant.masc != null)
            {
                if (variant.masc.functional)
                {
                    if (variant.masc.mascEngaged != value)
                    {
                        if (value)
                        {
                            if (betty != null && controlMode == UnitEntity.ControlMode.Player)
                            {
                                betty.Play(betty.snd_mascEngaged);
                            }
                        }
                    }
                    variant.masc.mascEngaged = value;
                }
                _mascEngaged = variant.masc.mascEngaged;
                return;
            }
            _mascEngaged = false;
        }
    }
    public static float WalkSpeed(int engineRate, float tonnage)
    {
        // Example: engine 300 on 50 tons gives 6 × 10.8 = 64.8.
        return ((float)engineRate / (float)tonnage) * 10.8f;
    }
    public static float RunSpeed(int engineRate, float tonnage)
    {
        // The ratio is scaled by 1.5 and rounded up before × 10.8: 300/50 gives 9 → 97.2, and
        // 255/55 ≈ 4.64 gives 6.95 → 7 → 75.6.
        return (Mathf.Ceil(((float)engineRate / (float)tonnage) * 1.5f) * 10.8f);
    }
    /// <summary>
    /// Updates engine-based locomotion and speed handling in accordance to engine rate and engine critical
    /// </summary>
    public void UpdateEngineSpeed()
    {
        // With no engine critical nothing changes at all.
        Critical crtl = variant.engine;

        if (crtl != null)
        {
            float calculatedSpeed = 0f;
            bool boolMasc = mascEngaged;
            float mascPenalty = 0;
            float mascPenaltyCorrection = 1;
            if (variant.armorType != null)
            {
                // override default penalty if reinforced endoSteel motors are equipped.
                if (variant.armorType.blueprint.customInt2 == 3)
                {
                    // Only armor whose blueprint customInt2 is 3 adds a 16.2 speed penalty;
                    // otherwise the penalty is 0.
                    mascPenalty = 16.2f;
                }
            }

            // legRed and legRed2 count missing actuators out of 4 per leg, and kmof is tonnage
            // times the total, e.g. 50 tons missing one left actuator gives kmof 50.
            int legRed = 4;
            legRed -= leftLegActuators;
            int legRed2 = 4;
            legRed2 -= rightLegActuators;
            float kmof = 0;

            kmof = ((float)this.tonnage) * ((float)(legRed + legRed2));

            bool legsOk = leftLegOK;
            bool legs2Ok = rightLegOK;
            // When any actuator is missing, each leg's state comes from its hip actuator and
            // blown-off flag, and MASC is switched off; boolMasc still holds the value from
            // before.
            if (legRed > 0 || legRed2 > 0)
            {
                // if Z-Mech was modded, use direct checks instead.
                legsOk = hipActuatorL.functional && !variant.legLblownOff;
                legs2Ok = hipActuatorR.functional && !variant.legRblownOff;

                if (this.mascEngaged == true)
                {
                    this.mascEngaged = false;
                }
            }

            int originalEngRate = crtl.engineRate;

            // Based on testing: the two walk <-> run speed tiers are consistent across mechs. So, the simplified version returns the ratio the 
            // standard game uses.
            int firstAlgo = originalEngRate / 2;

            if (!legsOk)
            {
                originalEngRate -= firstAlgo;

            }

            if (!legs2Ok)
            {
                originalEngRate -= firstAlgo;
            }

            // MW4: Floored at tonnage, not 0.
            calculatedSpeed = (RunSpeed(Mathf.Clamp((originalEngRate - (int)kmof), (int)tonnage, 500), tonnage));

            // With MASC the speed is twice walk speed less a share of the penalty: 300/50 with a
            // 16.2 penalty and run speed 97.2 gives 64.8 − 10.8 = 54, so 108 and a correction of
            // 54/64.8 ≈ 0.833.
            if (this.mascEngaged == true)
            {
                float calcWalkSpeed = WalkSpeed(originalEngRate, tonnage);
                float exportedWalkSpeed = calcWalkSpeed;
                calcWalkSpeed = calcWalkSpeed - ((calcWalkSpeed * mascPenalty) / calculatedSpeed);
                calculatedSpeed = (calcWalkSpeed) * 2;
                mascPenaltyCorrection = calcWalkSpeed / exportedWalkSpeed;
            }
            else
            {
                // pre-MASC calculation, to be used in loco correction.
                float initCalc = calculatedSpeed;
                calculatedSpeed -= mascPenalty;
                // loco correction
                mascPenaltyCorrection = calculatedSpeed / initCalc;
            }

            if (_began)
            {
                //convert kph to meters per second
                calculatedSpeed *= 0.277778f;

                // topSpeedLimit takes the new value at once, but the node's limits move toward it
                // by at most 8 × deltaTime per call, about 0.133 at 60 frames per second.
                float deltaSpeed = Time.deltaTime * 8;

                //set speed from engine
                topSpeedLimit = calculatedSpeed;
                mNode.topForwardSpeed = Mathf.MoveTowards(mNode.topForwardSpeed, calculatedSpeed, deltaSpeed);
                mNode.topBackwardSpeed = Mathf.MoveTowards(mNode.topBackwardSpeed, -calculatedSpeed * 0.7f, deltaSpeed);

                float maffs = 1;
                if(boolMasc == true)
                {
                    maffs = 2;
                }

                float umConversionFactor = 3.6f;
                mNode.acceleration = DFN_AccelRate(chassis) * umConversionFactor;
                mNode.deceleration = DFN_DecclRate(chassis) * umConversionFactor;
                mNode.unit = unit;

                // Assume the DFN's max_turn_rate based on a Hunchback (4000K) = 3.39

                float OGDFNMaxTurnRate = 3.39f;

                float denseMechMaxTurnVal = 1.8f;
                // The DFN turn rate is remapped using source values 3.39 and 1.8 and target values
                // 45 and 33.75; turning acceleration is then set to twice the result and
                // deceleration to the result.
                float mechTurn = Main.Remap(DFN_MaxTurnRate(chassis), OGDFNMaxTurnRate, denseMechMaxTurnVal, 45, 33.75f);

                mNode.maxTurningSpeed = mechTurn;
                mNode.turningAcceleration = mechTurn * 2;
                mNode.turningDeceleration = mechTurn;

                // MASC Also improves locomotion speed.

                mNode.acceleration *= maffs;
                // maffs is 2 only when MASC was engaged at the start of this call, doubling all
                // five values; the correction then scales the same five, e.g. 2 × 0.833 ≈ 1.67
                // overall.
                mNode.deceleration *= maffs;
                mNode.maxTurningSpeed *= maffs;
                mNode.turningAcceleration *= maffs;
                mNode.turningDeceleration *= maffs;
                // Also reduce locomotion depending on how the loco was calculated.
                mNode.acceleration *= mascPenaltyCorrection;
                mNode.deceleration *= mascPenaltyCorrection;
                mNode.maxTurningSpeed *= mascPenaltyCorrection;
                mNode.turningAcceleration *= mascPenaltyCorrection;
                mNode.turningDeceleration *= mascPenaltyCorrection;
            }
        }
    }

    float DFN_MaxTurnRate(Chassis chassis)
    {
        // UnMech3 reads maxTurnRate from its NewMechDFN; other chassis read the DFN's
        // max_turn_rate.
        if (ChassisFromGame(chassis) == ChassisGame.UnMech3)
        {
            return reader.GetNewMechDFN(chassis).maxTurnRate;
        }
        return mechDfn.max_turn_rate;

    }
}
