/*
 * Builds looping AnimationClips for this mech from named motion data and stores each result in a
 * static cache shared by every Mech, so a later request with the same chassis, type and name
 * returns the stored clip and restores the speed and offset values found the first time. A new
 * clip is built by editing the motion's parts in place, in this order: optional left/right
 * mirroring, measuring and then removing forward hip travel, trimming or extending frames,
 * rotating cycle phase, and pinning some bones to the model's current local transforms. After that
 * the motion is converted to a clip. The file also draws an IMGUI column of critical slots for one
 * mech part and has small accessors for state, banking and chassis data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mech3DotNet.Types.Motion;

public partial class Mech : MonoBehaviour
{
    /// <summary>
    /// Draws one fixed 160-pixel column listing the criticals that occupy the given part, followed
    /// by a "--" box for each slot left free.
    /// </summary>
    private void GUICriticalBox(Critical.MechPart part)
    {
        GUILayout.BeginVertical(GUI.skin.box, GUILayout.MaxWidth(160), GUILayout.MinWidth(160));
        // Starts from the part's default slot count, and each matching critical subtracts its
        // need. For example, 12 slots with criticals needing 3 and 2 leave 7 empty boxes; if the
        // needs add up to more than the slot count, space goes negative and no empty boxes are
        // drawn.
        int space = Critical.DefaultCriticalSpace(part);
        foreach (var crit in criticals)
        {
            // mechPart is tested as bit flags, so a critical that spans several parts is listed
            // under each part whose bit it shares.
            if ((crit.mechPart & part) != 0)
            {
                var need = crit.blueprint.CriticalsNeeded(part, variant);
                // A heatsink stored in the engine takes no slots, so its need is forced to 0; it
                // is neither drawn nor subtracted, and it only shows up in the engine's count
                // below.
                if (crit.engineStoredHeatsink) {
                    need = 0;
                }
                if (need >= 1)
                {
                    GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.Label(crit.blueprint.name);
                    // Engine details appear only in the center-torso column, even when the engine
                    // also takes slots in other parts.
                    if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.Engine && part == Critical.MechPart.TorsoC) {
                        GUILayout.Label("Rate: " + variant.engine.engineRate);
                        int stored = 0;
                        // Counts every other critical marked as engine-stored, skipping the engine
                        // entry itself, and shows the count against the maximum for the engine
                        // rate.
                        foreach (var crit2 in criticals) {
                            if (crit2 != crit && crit2.engineStoredHeatsink) {
                                stored++;
                            }
                        }
                        if (stored != 0) {
                            GUILayout.Label(stored + "/" + Critical.EngineHeatsinksMax(variant.engine.engineRate, variant.engine.blueprint.engineHeatsinkCount) + " heatsinks");
                        }
                    }
                    if (need > 1)
                    {
                        // Each slot past the first adds 24 pixels, so a box's height matches the
                        // number of slots it fills.
                        GUILayout.Space(24 * (need - 1));
                    }
                    GUILayout.EndVertical();
                }
                // need is subtracted even when it is below 1 and nothing was drawn; a need of 0
                // has no effect here.
                space -= need;
            }
        }
        for (int i = 0; i < space; i++)
        {
            GUILayout.Label("--", GUI.skin.box);
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Lazily creates the static cache list on first access. Entries are only ever appended in this
    /// file, never removed.
    /// </summary>
    public static LinkedList<CachedMechAnimation> cachedMechAnimations
    {
        get 
        { 
            if (_cachedMechAnimations == null)
            {
                _cachedMechAnimations = new LinkedList<CachedMechAnimation>();
            }
            return _cachedMechAnimations; 
        }
    }

    /// <summary>
    /// Returns a looping clip for the named motion, or null when the name is not a key in motions.
    /// As side effects it sets this mech's step, walk, trot, run and limp speed and translation
    /// fields, hipStandPosition and getupForwardOffset. These values come from the new motion or
    /// from a cache hit. The motion object in the dictionary is modified in place.
    /// </summary>
    public AnimationClip GenerateMechAnimation(MechAnimType animType, string motionName, Dictionary<string, Mech3DotNet.Types.Motion.Motion<Quaternion, Vector3>> motions, string customName = null, bool mirror = false)
    {
        Mech3DotNet.Types.Motion.Motion<Quaternion, Vector3> motion = null;
        try
        {
            // A missing key is caught here, logged and reported as a null return instead of an
            // exception.
            motion = motions[motionName];
        }
        catch (KeyNotFoundException)
        {
            Debug.LogErrorFormat("Motion '{0}' not found", motionName);
            return null;
        }

        string animName = animType.ToString();
        if (customName != null)
        {
            animName = customName;
        }

        // The cache key is chassis, animation name and animation type, and the first match in
        // insertion order wins.
        foreach (var cachedAnim in cachedMechAnimations)
        {
            bool validCache = cachedAnim.mechChassis == chassis;
            // With no custom name, a Vulture may take Madcat entries for the types from Step
            // through LimpB in enum order, so those cached locomotion clips are shared between the
            // two chassis.
            if (customName == null && animType >= MechAnimType.Step && animType <= MechAnimType.LimpB && chassis == Chassis.Vulture &&
                cachedAnim.mechChassis == Chassis.Madcat)
            {
                validCache = true;
            }
            if (validCache && cachedAnim.animationName == animName && cachedAnim.mechAnimType == animType)
            {
                // A cache hit copies back only the values that were recorded on that entry. Fields
                // that entry never set keep whatever value this mech already had.
                if (cachedAnim.hipStandPosition != null)
                {
                    hipStandPosition = cachedAnim.hipStandPosition.position;
                }
                if (cachedAnim.getupForwardOffset != null)
                {
                    getupForwardOffset = cachedAnim.getupForwardOffset.position;
                }

                if (cachedAnim.stepOffset != null)
                {
                    animation_Translation_Step = cachedAnim.stepOffset.distance;
                }
                if (cachedAnim.walkOffset != null)
                {
                    animation_Translation_Walk = cachedAnim.walkOffset.distance;
                }
                if (cachedAnim.trotOffset != null)
                {
                    animation_Translation_Trot = cachedAnim.trotOffset.distance;
                }
                if (cachedAnim.runOffset != null)
                {
                    animation_Translation_Run = cachedAnim.runOffset.distance;
                }
                if (cachedAnim.limpOffset != null)
                {
                    animation_Translation_Limp = cachedAnim.limpOffset.distance;
                }
                if (cachedAnim.limpbOffset != null)
                {
                    animation_Translation_Limpb = cachedAnim.limpbOffset.distance;
                }

                if (cachedAnim.stepSpeed != null)
                {
                    animation_Speed_Step = cachedAnim.stepSpeed.distance;
                }
                if (cachedAnim.walkSpeed != null)
                {
                    animation_Speed_Walk = cachedAnim.walkSpeed.distance;
                }
                if (cachedAnim.trotSpeed != null)
                {
                    animation_Speed_Trot = cachedAnim.trotSpeed.distance;
                }
                if (cachedAnim.runSpeed != null)
                {
                    animation_Speed_Run = cachedAnim.runSpeed.distance;
                }
                if (cachedAnim.limpSpeed != null)
                {
                    animation_Speed_Limp = cachedAnim.limpSpeed.distance;
                }
                if (cachedAnim.limpbSpeed != null)
                {
                    animation_Speed_Limpb = cachedAnim.limpbSpeed.distance;
                }

                return cachedAnim.finalClip;
            }
        }

        // These stay null unless the branch for their animation type runs, which makes the cache
        // entry record only the values this animation produced.
        CachedMechAnimation.CustomVectorOffset standOffset = null;
        CachedMechAnimation.CustomVectorOffset getupOffset = null;
        CachedMechAnimation.CustomFloat stepOffset = null;
        CachedMechAnimation.CustomFloat walkOffset = null;
        CachedMechAnimation.CustomFloat trotOffset = null;
        CachedMechAnimation.CustomFloat runOffset = null;
        CachedMechAnimation.CustomFloat limpOffset = null;
        CachedMechAnimation.CustomFloat limpbOffset = null;
        CachedMechAnimation.CustomFloat stepSpeed = null;
        CachedMechAnimation.CustomFloat walkSpeed = null;
        CachedMechAnimation.CustomFloat trotSpeed = null;
        CachedMechAnimation.CustomFloat runSpeed = null;
        CachedMechAnimation.CustomFloat limpSpeed = null;
        CachedMechAnimation.CustomFloat limpbSpeed = null;

        // Mirroring swaps sides by renaming the parts. A part whose name starts with "l" goes into
        // the list that is renamed to "r", and the reverse. Parts not named in the case list keep
        // their names.
        if (mirror)
        {
            List<MotionPart<Quaternion, Vector3>> lMotionParts = new List<MotionPart<Quaternion, Vector3>>();
            List<MotionPart<Quaternion, Vector3>> rMotionParts = new List<MotionPart<Quaternion, Vector3>>();
            List<MotionPart<Quaternion, Vector3>> nMotionParts = new List<MotionPart<Quaternion, Vector3>>();

            foreach (var motionPart in motion.parts)
            {
                switch (motionPart.name)
                {
                    case "rfoot":
                    case "rthigh":
                    case "rcalf":
                    case "rarm":
                    case "larm":
                    case "lhand":
                    case "rhand":
                    case "rtoe01":
                    case "rtoe02":
                    case "rtoe03":
                    case "rtoe04":
                    case "lfoot":
                    case "ltoe01":
                    case "ltoe02":
                    case "ltoe03":
                    case "ltoe04":
                    case "lthigh":
                    case "lcalf":
                        {
                            // Lists are used here so each part is renamed only once after all
                            // parts have been sorted; renaming in place during the switch would
                            // not change the result, but the sorting keeps the two swaps separate.
                            if (motionPart.name.Substring(0, 1) == "l")
                            {
                                rMotionParts.Add(motionPart);
                            }
                            else
                            {
                                lMotionParts.Add(motionPart);
                            }

                            break;
                        }
                    default:
                        {
                            nMotionParts.Add(motionPart);
                            break;
                        }
                }
                // Every part, sided or not, has each frame reflected across the plane whose normal
                // is Vector3.right. Vector3.Reflect flips the sign of x in the translation, and
                // the rotation is reflected the same way and then renormalized.
                foreach (var motionFrame in motionPart.frames)
                {
                    motionFrame.rotation = Main.ReflectRotation(motionFrame.rotation, Vector3.right).normalized;
                    motionFrame.translation = Vector3.Reflect(motionFrame.translation, Vector3.right);
                }
            }

            foreach (var rMotionPart in rMotionParts)
            {
                rMotionPart.name = "r" + rMotionPart.name.Substring(1);
            }
            foreach (var lMotionPart in lMotionParts)
            {
                lMotionPart.name = "l" + lMotionPart.name.Substring(1);
            }
        }

        // Each part is processed on its own. The hip gets gait measurement, and every part of a
        // locomotion type goes through the same frame trimming, looping and phase rotation, so all
        // parts stay aligned frame for frame.
        foreach (var motionPart in motion.parts)
        {
            switch (animType)
            {
                case MechAnimType.Limp:
                case MechAnimType.Trot:
                case MechAnimType.Run:
                case MechAnimType.Stand:
                case MechAnimType.Step:
                case MechAnimType.Walk:
                case MechAnimType.LimpB:
                case MechAnimType.Collapser:
                    {
                        // Only the hip drives gait speed. Its forward z travel over the cycle
                        // becomes the distance that the movement code adds instead.
                        if (motionPart.name == "hip")
                        {
                            float speedMult;
                            try
                            {
                                // Distance is measured from the first frame to the second-to-last
                                // frame. A motion with one frame or none gives 0.
                                speedMult = motionPart.frames.Count > 1 ? Mathf.Abs(motionPart.frames[motionPart.frames.Count - 2].translation.z - motionPart.frames[0].translation.z) : 0F;
                            }
                            catch
                            {
                                Debug.LogError("Error finding difference between frames for anim " + animType.ToString() + " on " + chassis.ToString());
                                speedMult = 0F;
                            }
                            // Speed values are loopTime divided by 1.5, and translation is the
                            // measured distance divided by that speed. For example, loopTime 3
                            // gives speed 2, and 10 units of hip travel then give a translation of
                            // 5.
                            float v = 1.5f;

                            switch (animType)
                            {
                                case MechAnimType.Step:
                                    {
                                        animation_Speed_Step = motion.loopTime / v;
                                        animation_Translation_Step = speedMult / animation_Speed_Step;

                                        stepOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Step);
                                        stepSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Step);
                                        break;
                                    }
                                case MechAnimType.Walk:
                                    {
                                        animation_Speed_Walk = motion.loopTime / v;
                                        animation_Translation_Walk = speedMult / animation_Speed_Walk;

                                        walkOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Walk);
                                        walkSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Walk);
                                        break;
                                    }
                                case MechAnimType.Limp:
                                    {
                                        // Limp halves the result, so loopTime 3 gives 3 / 1.5 / 2
                                        // = 1.
                                        animation_Speed_Limp = motion.loopTime / v / 2;
                                        animation_Translation_Limp = speedMult / animation_Speed_Limp;

                                        limpOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Limp);
                                        limpSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Limp);
                                        break;
                                    }
                                case MechAnimType.LimpB:
                                    {
                                        animation_Speed_Limpb = motion.loopTime / v;
                                        animation_Translation_Limpb = speedMult / animation_Speed_Limpb;

                                        limpbOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Limpb);
                                        limpbSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Limpb);
                                        break;
                                    }
                                case MechAnimType.Trot:
                                    {
                                        animation_Speed_Trot = motion.loopTime / v;
                                        animation_Translation_Trot = speedMult / animation_Speed_Trot;

                                        trotOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Trot);
                                        trotSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Trot);
                                        break;
                                    }
                                case MechAnimType.Run:
                                    {
                                        // These three chassis reuse the trot values for running.
                                        // This depends on animation_Speed_Trot and
                                        // animation_Translation_Trot having been set earlier,
                                        // either by generating Trot or by a Trot cache hit.
                                        switch (chassis)
                                        {
                                            default:
                                                {
                                                    animation_Speed_Run = motion.loopTime / v;
                                                    animation_Translation_Run = speedMult / animation_Speed_Run;
                                                    break;
                                                }
                                            case Chassis.Daishi:
                                            case Chassis.Supernova:
                                            case Chassis.Masakari:
                                                {
                                                    animation_Speed_Run = animation_Speed_Trot;
                                                    animation_Translation_Run = animation_Translation_Trot;
                                                    break;
                                                }
                                        }

                                        runOffset = new CachedMechAnimation.CustomFloat(animation_Translation_Run);
                                        runSpeed = new CachedMechAnimation.CustomFloat(animation_Speed_Run);
                                        break;
                                    }
                            }

                            // Zeroing happens only after speedMult has been measured, so the clip
                            // plays in place while the measured distance moves the mech.
                            foreach (MotionFrame<Quaternion, Vector3> motionFrame in motionPart.frames)
                            {
                                motionFrame.translation.z = 0; // Remove motion from walk
                            }
                            // Stand records the hip's first-frame position. GetUpF and FallenF
                            // later subtract it, so Stand must be generated or found in the cache
                            // before those types to give a meaningful offset.
                            if (animType == MechAnimType.Stand)
                            {
                                hipStandPosition = motionPart.frames[0].translation;
                                standOffset = new CachedMechAnimation.CustomVectorOffset(hipStandPosition);
                            }
                        }
                        // The types from Run through LimpB in enum order get their first frame
                        // repeated at the end. This happens before the phase rotation below.
                        if (animType >= MechAnimType.Run && animType <= MechAnimType.LimpB)
                        {
                            LoopCheap(motionPart);
                        }
                        // Walk is rotated to start half way through. For example, 30 frames give
                        // an amount of 15, so frames 0 through 13 move to the end and playback
                        // starts at frame 14.
                        if (animType == MechAnimType.Walk)
                        {
                            OffsetStep(motionPart, motionPart.frames.Count / 2);
                        }
                        // Trot is rotated only for Atlas and Awesome, each by a fixed 41, which
                        // moves the first 40 frames to the end. Trot on any other chassis keeps
                        // its order.
                        if (animType == MechAnimType.Trot)
                        {
                            switch (chassis)
                            {
                                case Chassis.Atlas:
                                case Chassis.Awesome:
                                    {
                                        OffsetStep(motionPart, 41);
                                        break;
                                    }
                            }
                        }
                        if (animType == MechAnimType.Run)
                        {
                            switch (chassis)
                            {
                                default:
                                    {
                                        // Integer math is used. For example, 40 frames give 40 / 4
                                        // * 3 + 7 = 37, so the first 36 frames move to the end.
                                        OffsetStep(motionPart, motionPart.frames.Count / 4 * 3 + 7);
                                        break;
                                    }
                                case Chassis.Atlas:
                                case Chassis.Awesome:
                                    {
                                        OffsetStep(motionPart, 41);
                                        break;
                                    }
                            }
                        }
                        break;
                    }

                case MechAnimType.GetUpF:
                case MechAnimType.FallenF:
                    {
                        MotionPart<Quaternion, Vector3> hip = null;
                        // Every part of these types loses its last frame before anything else
                        // happens, which keeps all parts at equal length.
                        motionPart.frames.RemoveAt(motionPart.frames.Count - 1);
                        if (motionPart.name == "hip")
                        {
                            hip = motionPart;
                        }
                        // hip is declared inside the loop, so it is set only while the hip part
                        // itself is being processed. The offset is its final translation after
                        // trimming, minus the standing hip position.
                        if (hip != null)
                        {
                            getupForwardOffset = hip.frames[hip.frames.Count - 1].translation - hipStandPosition;
                            getupOffset = new CachedMechAnimation.CustomVectorOffset(getupForwardOffset);
                        }
                        break;
                    }
                case MechAnimType.GetUpB:
                case MechAnimType.FallenB:
                    {
                        motionPart.frames.RemoveAt(motionPart.frames.Count - 1);
                        break;
                    }
            }

            // For falls, the torso's frames are replaced with the model torso's current local
            // pose, which holds the torso still for the whole clip.
            if (animType == MechAnimType.FallenF || animType == MechAnimType.FallenB)
            {
                Transform torso = Main.FindByName(transform, "torso");
                if (torso != null && motionPart.name == "torso")
                    foreach (var motionFrame in motionPart.frames)
                    {
                        motionFrame.translation = torso.localPosition;
                        motionFrame.rotation = torso.localRotation;
                    }
            }
            else if (animType >= MechAnimType.Collapser)
            {
                // For Collapser and the types after it in enum order, arms and hands are held at
                // their current local pose, both translation and rotation.
                switch (motionPart.name)
                {
                    case "rarm":
                    case "rhand":
                    case "larm":
                    case "lhand":
                        {
                            Transform armTransform = Main.FindByName(transform, motionPart.name);
                            if (armTransform != null)
                            {
                                foreach (var motionFrame in motionPart.frames)
                                {
                                    motionFrame.translation = armTransform.localPosition;
                                    motionFrame.rotation = armTransform.localRotation;
                                }
                            }
                            break;
                        }
                }
            }

            // These bones keep their animated rotation, but their translation is pinned to the
            // model's current local position. The hip, feet and any part not listed keep the
            // translations from the motion.
            switch (motionPart.name)
            {
                case "rthigh":
                case "lthigh":
                case "rcalf":
                case "lcalf":
                case "torso":
                case "rarm":
                case "rhand":
                case "larm":
                case "lhand":
                case "rtoe01":
                case "rtoe02":
                case "rtoe03":
                case "rtoe04":
                case "ltoe01":
                case "ltoe02":
                case "ltoe03":
                case "ltoe04":
                    {
                        Transform objTransform = Main.FindByName(transform, motionPart.name);
                        if (objTransform != null)
                        {
                            foreach (var motionFrame in motionPart.frames)
                            {
                                motionFrame.translation = objTransform.localPosition;
                            }
                        }
                        break;
                    }
            }
        }

        // The clip is generated relative to the child whose name matches chassisCodename, so curve
        // paths are built from that object.
        GameObject chassisGameObject = Main.FindByName(transform, chassisCodename).gameObject;
        AnimationClip animationClip = Main.GenerateClip(motion, chassisGameObject.transform);
        animationClip.wrapMode = WrapMode.Loop;
        animationClip.name = animName;

        // This entry is appended even when a custom name is used, so a later call with the same
        // name and type on this chassis returns this clip.
        CachedMechAnimation cachedAnimation = new CachedMechAnimation()
        {
            finalClip = animationClip,
            mechChassis = chassis,
            mechAnimType = animType,
            animationName = animName,
            hipStandPosition = standOffset,
            getupForwardOffset = getupOffset,

            stepOffset = stepOffset,
            walkOffset = walkOffset,
            trotOffset = trotOffset,
            runOffset = runOffset,

            stepSpeed = stepSpeed,
            walkSpeed = walkSpeed,
            trotSpeed = trotSpeed,
            runSpeed = runSpeed,
            limpSpeed = limpSpeed,
            limpbSpeed = limpbSpeed,

            limpOffset = limpOffset,
            limpbOffset = limpbOffset
        };
        cachedMechAnimations.AddLast(cachedAnimation);

        return animationClip;
    }

    /// <summary>
    /// Rotates the frame order so the first amount - 1 frames move to the end. For example, amount
    /// 3 on frames 0 to 4 gives 2, 3, 4, 0, 1; an amount of 1 or less leaves the order unchanged.
    /// </summary>
    private void OffsetStep(MotionPart<Quaternion, Vector3> clip, int amount)
    {
        List<MotionFrame<Quaternion, Vector3>> frames = new List<MotionFrame<Quaternion, Vector3>>();
        List<MotionFrame<Quaternion, Vector3>> overframes = new List<MotionFrame<Quaternion, Vector3>>();

        // amount counts down once per frame, so only the leading frames seen while it is above 1
        // are moved.
        foreach (MotionFrame<Quaternion, Vector3> motionFrame in clip.frames)
        {
            if (amount > 1)
            {
                overframes.Add(motionFrame);
            }
            else
            {
                frames.Add(motionFrame);
            }
            amount--;
        }
        frames.AddRange(overframes);
        clip.frames = frames;
    }

    /// <summary>
    /// Closes a loop by appending the first frame again at the end, which adds one frame to the
    /// part.
    /// </summary>
    private void LoopCheap(MotionPart<Quaternion, Vector3> clip)
    {
        List<MotionFrame<Quaternion, Vector3>> frames = new List<MotionFrame<Quaternion, Vector3>>();

        foreach (MotionFrame<Quaternion, Vector3> motionFrame in clip.frames)
        {
            frames.Add(motionFrame);
        }
        // The same frame object is added a second time, not copied, so a later change to one of
        // these entries also changes the other.
        frames.Add(clip.frames[0]);
        clip.frames = frames;
    }

    /// <summary>
    /// Chassis from UnMech3 read this flag from the reader's DFN data on every access. All other
    /// chassis use the loaded mechDfn.
    /// </summary>
    private bool chicken
    {
        get
        {
            if (ChassisFromGame(chassis) == ChassisGame.UnMech3)
            {
                return reader.GetNewMechDFN(chassis).chickenWalker;
            }
            return mechDfn.chicken;
        }
    }

    /// <summary>
    /// Reads or writes _state directly; the setter does nothing but assign the field.
    /// </summary>
    internal State stateQuick
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
        }
    }

    internal ChassisGame chasGame
    {
        get
        {
            return ChassisFromGame(chassis);
        }
    }

    /// <summary>
    /// Banking scaled by normalized speed. For example, a banking of 0.5 at half speed gives 0.25.
    /// </summary>
    internal float bankingBySpeed
    {
        get { return banking * mNode.speedNormalized; }
    }

    /// <summary>
    /// A quarter of the difference between left and right turning speed. For example, left 2 and
    /// right 0 give 0.5, and turning the other way gives a negative value.
    /// </summary>
    internal float banking
    {
        get
        {
            return (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25F;
        }
    }

    /// <summary>
    /// Forwards to the unit's field, so reads and writes go to the unit rather than to this mech.
    /// </summary>
    internal CustomAreaMechSpawner localCamek
    {
        get { return unit.localCamek; }
        set { unit.localCamek = value; }
    }

    /// <summary>
    /// Puts the animator in the Collapsed state and sets customTimer to 1 before handing the
    /// collapse clip's state and that timer to Simple.
    /// </summary>
    public void QuickCollapse()
    {
        myAnimator.state = CustomAnimator.State.Collapsed;
        // Looks up the collapse clip's AnimationState by the name of anim_collapse in the
        // animator's Animation component.
        AnimationState animationState = myAnimator.animComp[anim_collapse.name];
        myAnimator.customTimer = 1f;
        myAnimator.Simple(animationState, myAnimator.customTimer);
    }
}
