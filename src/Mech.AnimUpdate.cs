/*
 * Animates a mech each frame, solves its leg IK, plays cockpit and world sounds, and holds two
 * static lookup tables. AnimUpdate branches on myAnimator.state and picks clips, blend weights and
 * playback speed from the clamped ground speed measured against the animation_Translation_*
 * thresholds. It then calls myAnimator.Update and puts the arm and hand local positions back.
 * WholeLegIK copies a thigh–calf–foot chain into temporary transforms from TransformOperator.Get,
 * solves the knee with IK_Matrix, and writes only the thigh and calf rotations back before
 * returning every temporary. CockpitSounds shares one non-spatial AudioSource on the torso, so
 * each new cockpit sound cuts off the one before it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Net.Sockets;
using Text = System.Text;
using System.Threading.Tasks;
using Mech3DotNet.Models;
using Mech3DotNet;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mech3DotNet.Massives;
using System.Net.Http;
using UnityEngine.Networking;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using UnityEngine.SpatialTracking;

public partial class Mech : MonoBehaviour {
    /// <summary>
    /// Static, so one dictionary is shared by every Mech instance rather than kept per mech.
    /// </summary>
    public static Dictionary<string, ZSound> cachedSounds = new Dictionary<string, ZSound>();
    /// <summary>
    /// Cockpit audio for one mech. Every clip is resolved once in the constructor, and all of them
    /// play through the same AudioSource, so only one cockpit sound can be heard at a time. The
    /// constructor needs owner.torso to exist already.
    /// </summary>
    public class CockpitSounds {
        public Mech owner;
        public ZSound snd_heatWarning, snd_heatWarning1, snd_coreMeltdown, snd_shutdownSeq, snd_shuttingDown, snd_shutdownOverride;
        public ZSound snd_mascEngaged, snd_criticalHit, snd_gyro_overload;
        public ZSound snd_weaponLocking, snd_weaponLocked, snd_beep1, mechlab_move;
        public AudioSource source;
        public CockpitSounds(Mech newOwner) {
            owner = newOwner;
            // Each construction adds a new AudioSource component to the torso, so building a
            // second CockpitSounds for the same mech leaves two sources on it.
            source = owner.torso.gameObject.AddComponent<AudioSource>();
            source.bypassEffects = true;
            source.dopplerLevel = 0;
            // spatialBlend 0 makes the source fully 2D, and dopplerLevel 0 removes pitch shift, so
            // cockpit sounds do not change with the camera's position or motion.
            source.spatialBlend = 0;

            // Each call takes a sound name and the set folder it is looked up in; the mechlab and
            // common sets are used alongside the mech set.
            snd_heatWarning = QuickSoundLoad("mech_heat_warning", "SETS/mech");
            snd_heatWarning1 = QuickSoundLoad("mech_heat_warning1", "SETS/mech");
            snd_coreMeltdown = QuickSoundLoad("mech_shutdown_warning", "SETS/mech");
            snd_shutdownSeq = QuickSoundLoad("mech_shutdown_init", "SETS/mech");
            snd_shuttingDown = QuickSoundLoad("mech_shutdown", "SETS/mech");
            snd_shutdownOverride = QuickSoundLoad("mech_shutdown_off", "SETS/mech");
            snd_mascEngaged = QuickSoundLoad("masc_engaged", "SETS/mech");
            snd_criticalHit = QuickSoundLoad("mech_chit_main", "SETS/mech");
            snd_gyro_overload = QuickSoundLoad("snd_gyro_overload", "SETS/mech");
            snd_weaponLocking = QuickSoundLoad("mech_acquirelock", "SETS/mech");
            snd_weaponLocked = QuickSoundLoad("mech_missilelock", "SETS/mech");
            snd_beep1 = QuickSoundLoad("pckt_select", "SETS/common");
            mechlab_move = QuickSoundLoad("mechlab_move", "SETS/MECHLAB");
        }
        /// <summary>
        /// Plays only for a player-controlled owner, so AI mechs stay silent here. Any current clip
        /// is stopped first, which means a new alert replaces the one playing. Volume is read from
        /// Main.reader.soundVolume at the moment of playing, so a later settings change does not
        /// affect a clip that is already playing. Unity's Play(ulong) overload takes its delay in
        /// samples.
        /// </summary>
        public void Play(ZSound z, bool loop = false, ulong delay = 0) {
            if (owner != null && owner.controlMode == UnitEntity.ControlMode.Player) {
                Stop();
                source.clip = z.clip;
                source.loop = loop;
                source.volume = Main.reader.soundVolume;
                source.Play(delay);
            }
        }
        /// <summary>
        /// Stops the shared source only if something is playing; nothing happens otherwise.
        /// </summary>
        public void Stop() {
            if (source.isPlaying) {
                source.Stop();
            }
        }
        /// <summary>
        /// Compares the current clip by reference with the two heat warning clips, so it is true
        /// only while one of them is the one playing. topHeatAlarm narrows this to the second
        /// warning clip.
        /// </summary>
        public bool anyHeatAlarm =>
            (source.clip == snd_heatWarning.clip || source.clip == snd_heatWarning1.clip) && source.isPlaying;
        public bool topHeatAlarm =>
            (source.clip == snd_heatWarning1.clip) && source.isPlaying;
    }
    /// <summary>
    /// A command for the mech. target is untyped, and the helper properties give typed views of it.
    /// </summary>
    public struct Task {
        public object target;
        public TaskType taskType;
        /// <summary>
        /// Yields null both when target is null and when it holds something that is not a
        /// UnitEntity, so mBody is null in both of those cases too.
        /// </summary>
        public UnitEntity mTarget => (target != null) ? ((target is UnitEntity) ? target as UnitEntity : null) : null;
        public Transform mBody => mTarget != null ? mTarget.mainBody : null;
        public enum TaskType {
            None,
            EngageAtWill,
            Escort,
            FullEngage
        }
    }
    /// <summary>
    /// Per-chassis, per-animation-type data: the clip and its offsets and speeds. The wrapper
    /// classes are reference types, so an unset offset or speed is null and can be told apart from
    /// a real zero.
    /// </summary>
    public class CachedMechAnimation {
        public class CustomVectorOffset {
            public Vector3 position;
            public CustomVectorOffset(Vector3 pos) {
                position = pos;
            }
        }
        public class CustomFloat {
            public float distance;
            public CustomFloat(float pos) {
                distance = pos;
            }
        }
        public Mech.Chassis mechChassis;
        public MechAnimType mechAnimType;
        public string animationName;
        public AnimationClip finalClip;
        public CustomVectorOffset hipStandPosition;
        public CustomVectorOffset getupForwardOffset;
        public CustomFloat stepOffset, walkOffset, trotOffset, runOffset, limpOffset, limpbOffset;
        public CustomFloat stepSpeed, walkSpeed, trotSpeed, runSpeed, limpSpeed, limpbSpeed;
    }
    /// <summary>
    /// Both feet count as planted at start. AnimUpdate clears both flags whenever the animator is
    /// in any state other than Motion.
    /// </summary>
    public bool footR_planted = true, footL_planted = true;
    /// <summary>
    /// Called once per frame. The Motion branch blends locomotion clips by speed band. The fall,
    /// get-up and collapse branches advance myAnimator.customTimer toward 1 and sample a single
    /// clip at that time. After the switch, the animator is updated and the arm and hand positions
    /// are reapplied.
    /// </summary>
    public void AnimUpdate() {
        var anim = myAnimator.animComp;
        // XOR is true only when exactly one leg is not OK. With both legs broken it is false, and
        // the mech uses the normal speed bands.
        var oneDamagedDownLeg = leftLegOK ^ rightLegOK;
        // Capped at topSpeedLimit, so speeds beyond it give the same blend and playback rate as
        // the limit itself.
        var speed = Mathf.Clamp(mNode.absoluteSpeed, 0, topSpeedLimit);
        switch (myAnimator.state) {
            #region Motion
            case CustomAnimator.State.Motion:
                // A small threshold keeps near-zero drift from counting as movement.
                myAnimator.isMoving = mNode.absoluteSpeedNormalized > 0.001f;
                if (myAnimator.isMoving) {
                    // On the first moving frame the cycle starts at normalized time 0.5. The stop
                    // branch eases back to that same point.
                    if (!startMoving) {
                        startMoving = true;
                        myAnimator.normalizedTime = 0.5f;
                    }
                    myAnimator.lastStateBeforeFullStop = anim[anim_Walk.name];
                    if (!mNode.airborne) {
                        if (!oneDamagedDownLeg) {
                            // Below the run threshold the playback rate comes from the blend
                            // curve. Above it the rate grows in proportion to speed: with
                            // animation_Translation_Run 20 and animation_Speed_Run 2, a speed of
                            // 30 gives 30 × (1/20) / 2 = 0.75.
                            if (speed <= animation_Translation_Run) {
                                myAnimator.speed = 1 / speedBlendCurve.Evaluate(speed);
                            } else {
                                myAnimator.speed = speed * (1 / animation_Translation_Run) / animation_Speed_Run;
                            }
                        } else {
                            // Limping has its own curve, and its input is clamped to the limp
                            // translation, so the limp rate stops rising beyond that speed.
                            myAnimator.speed = 1 / speedBlendCurveLimp.Evaluate(Mathf.Clamp(speed, 0f, animation_Translation_Limp));
                        }
                        // A negative signed speed means moving backward, so the cycle plays in
                        // reverse at the same rate.
                        if (mNode.speed < 0) {
                            myAnimator.speed *= -1;
                        }
                    } else {
                        // In the air the cycle winds down toward a standstill at 2 per second; a
                        // rate of 1 reaches 0 after 0.5 seconds.
                        myAnimator.speed = Mathf.MoveTowards(myAnimator.speed, 0, Time.deltaTime * 2);
                    }

                    myAnimator.turnInPlace = false;

                    // In first person for the player, the torso rotation is captured before
                    // blending and later mixed back in, so the view does not pick up the full
                    // animated sway.
                    var torsoRestore = false;
                    var q = Quaternion.identity;
                    var t = 0f;
                    if (cameraMode == CameraMode.First && this.controlMode == UnitEntity.ControlMode.Player) {
                        var step = Mathf.Clamp01(Main.Remap(speed, 0, animation_Translation_Step, 0, 1));
                        // First-person player only: blends step and walk at a fixed weight of 0.5,
                        // before the speed-band blend below runs.
                        myAnimator.StraightBlend(
                            anim[anim_Step.name], 
                            anim[anim_Walk.name], 
                            0.5f, 
                            myAnimator.normalizedTime
                        );
                        torsoRestore = true;
                        q = torso.rotation;
                        // t is the share of top forward speed being used. Only the top quarter of
                        // that ratio, 0.75 to 1, is spread over 0 to 1, so at moderate speeds t
                        // stays 0 and the captured torso rotation is kept.
                        t = speed / Math.Clamp(mNode.topForwardSpeed, 0, topSpeedLimit);
                        t = Mathf.Clamp01(Main.Remap(t, 0.75f, 1, 0f, 1));
                    }

                    // A limp takes priority over the speed bands. Otherwise each band blends two
                    // neighbouring clips, with weight 0 at its lower threshold and 1 at its upper
                    // one, so the blend is continuous from one band into the next.
                    if (oneDamagedDownLeg) {
                        // The limp pose reaches full weight at one tenth of the limp translation
                        // speed. This branch and the step branch do not update footL_stepDown or
                        // footR_stepDown, so they keep their last values.
                        float limpWeight = Mathf.Clamp01(Main.Remap(speed, 0, animation_Translation_Limp / 10, 0, 1));
                        myAnimator.StraightBlend(
                            anim[anim_Stand.name],
                            anim[anim_Limp.name],
                            limpWeight,
                            myAnimator.normalizedTime
                        );
                    } else if (speed <= animation_Translation_Step) {
                        float stepWeight = Mathf.Clamp01(Main.Remap(speed, 0, animation_Translation_Step, 0, 1));
                        myAnimator.StraightBlend(
                            anim[anim_Stand.name],
                            anim[anim_Step.name],
                            stepWeight,
                            myAnimator.normalizedTime
                        );
                    } else if (speed <= animation_Translation_Walk) {
                        var walkWeight = Mathf.Clamp01(Main.Remap(speed, animation_Translation_Step, animation_Translation_Walk, 0, 1));
                        myAnimator.StraightBlend(
                            anim[anim_Step.name],
                            anim[anim_Walk.name],
                            walkWeight,
                            myAnimator.normalizedTime
                        );
                        // Step-down values are sampled from the walk curves at the same normalized
                        // time as the clips, so foot timing matches the pose.
                        footL_stepDown = footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime);
                        footR_stepDown = footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime);
                    } else if (speed <= animation_Translation_Trot) {
                        var trotWeight = Mathf.Clamp01(Main.Remap(speed, animation_Translation_Walk, animation_Translation_Trot, 0, 1));
                        myAnimator.StraightBlend(
                            anim[anim_Walk.name],
                            anim[anim_Trot.name],
                            trotWeight,
                            myAnimator.normalizedTime
                        );
                        // The walk and trot curves are mixed with the same weight as the clips, so
                        // step-down timing moves along with the visual blend.
                        footL_stepDown = Mathf.Lerp(footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime), footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime), trotWeight);
                        footR_stepDown = Mathf.Lerp(footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime), footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime), trotWeight);
                    } else if (speed <= animation_Translation_Run) {
                        var runWeight = Mathf.Clamp01(Main.Remap(speed, animation_Translation_Trot, animation_Translation_Run, 0, 1));
                        myAnimator.StraightBlend(
                            anim[anim_Trot.name],
                            anim[anim_Run.name],
                            runWeight,
                            myAnimator.normalizedTime
                        );
                        // The run band and the run-only case both use the trot curves; there are
                        // no separate run curves.
                        footL_stepDown = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
                        footR_stepDown = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
                    } else if (speed > animation_Translation_Run) {
                        myAnimator.Simple(
                            anim[anim_Run.name],
                            myAnimator.normalizedTime
                        );
                        footL_stepDown = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
                        footR_stepDown = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
                    }

                    if (torsoRestore) {
                        // Slerp with t = 0 keeps the captured pre-animation rotation, and t = 1
                        // keeps the animated one.
                        torso.rotation = Quaternion.Slerp(q, torso.rotation, t);
                    }

                    // Saved so that, once movement stops, the stop branch can ease from this cycle
                    // time instead of jumping.
                    animTimeBeforeStop = myAnimator.normalizedTime;
                } else {
                    // Standing still: any nonzero turning speed switches to turning in place.
                    myAnimator.turnInPlace = mNode.absoluteTurningSpeed != 0;
                    // Stopping transition: the step clip is eased from the saved time toward 0.5
                    // at 0.5 per second, so a stop at 0.8 settles in 0.6 seconds. MoveTowards
                    // lands exactly on 0.5 once it is within reach, which lets the equality check
                    // end the transition. Starting to turn cancels the transition at once.
                    if (startMoving) {
                        if (myAnimator.turnInPlace) {
                            startMoving = false;
                        } else {
                            animTimeBeforeStop = Mathf.MoveTowards(animTimeBeforeStop, 0.5f, Time.deltaTime / 2);
                            myAnimator.Simple(
                                anim[anim_Step.name],
                                animTimeBeforeStop
                            );
                            if (animTimeBeforeStop == 0.5f) {
                                startMoving = false;
                            }
                        }
                    }

                    // Once settled, the mech turns in place using the step clip, or idles on the
                    // stand clip, both at a fixed playback rate of 0.5.
                    if (!startMoving) {
                        if (myAnimator.turnInPlace) {
                            myAnimator.Simple(
                                anim[anim_Step.name],
                                myAnimator.normalizedTime
                            );
                        } else {
                            myAnimator.Simple(
                                anim[anim_Stand.name],
                                myAnimator.normalizedTime
                            );
                        }

                        myAnimator.speed = 0.5f;
                    }
                }
                break;
            #endregion
            // The timer advances by the clip length each second, so it reaches 1 after 1/length
            // seconds: a 2-second clip finishes in 0.5 seconds. It then holds at 1, so the last
            // frame stays until another state is set.
            case CustomAnimator.State.FallenForward:
            case CustomAnimator.State.FallenBackward:
                AnimationState target = null;
                if (myAnimator.state == CustomAnimator.State.FallenBackward) {
                    target = anim[anim_fallb.name];
                } else {
                    target = anim[anim_fallf.name];
                }
                myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * target.length);
                myAnimator.Simple(
                    target,
                    myAnimator.customTimer
                );
                break;

            case CustomAnimator.State.GetUpForward:
            case CustomAnimator.State.GetUpBackward:
                AnimationState target2 = null;
                if (myAnimator.state == CustomAnimator.State.GetUpBackward) {
                    target2 = anim[anim_getupb.name];
                } else {
                    target2 = anim[anim_getupf.name];
                }
                // This rate is a quarter of the fall rate: a 2-second clip reaches 1 in 2 seconds.
                myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * target2.length / 4);
                myAnimator.Simple(
                    target2,
                    myAnimator.customTimer
                );

                // When the get-up finishes, the forward variant shifts mNode by the negated
                // getupForwardOffset in its own space. Then the state switches to Motion and
                // AnimUpdate runs again in the same frame, so there is no frame without a
                // locomotion pose. The inner call also runs myAnimator.Update and the arm resets,
                // and those run once more when this call returns.
                if (myAnimator.customTimer == 1) {
                    if (myAnimator.state == CustomAnimator.State.GetUpForward) {
                        mNode.transform.Translate(-getupForwardOffset, Space.Self);
                    }
                    // The get-up clip is recorded as the last state, which hands it to the
                    // animator as the pose that motion starts from.
                    myAnimator.lastStateBeforeFullStop = target2;
                    myAnimator.state = CustomAnimator.State.Motion;
                    AnimUpdate();
                }
                break;

            case CustomAnimator.State.Collapsed:
                // Advances at the same quarter rate as the get-up.
                if (state != State.Fallen) { //collapse intro, disabled by persistence so some edited death animation stay in effect
                    AnimationState statee = anim[anim_collapse.name];
                    myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * statee.length / 4);
                    myAnimator.Simple(
                        statee,
                        myAnimator.customTimer
                    );
                }
                break;
        }
        // Any state other than Motion unplants both feet.
        if (myAnimator.state != CustomAnimator.State.Motion) {
            footL_planted = footR_planted = false;
        }
        // Arm and hand local positions are reapplied after the animator update, so any position
        // the animation writes to those bones is overwritten.
        myAnimator.Update();
        rarm.localPosition = rarmLocPosition;
        larm.localPosition = larmLocPosition;
        rhand.localPosition = rHandLocPosition;
        lhand.localPosition = lHandLocPosition;
    }
    /// <summary>
    /// Bends a real thigh and calf so the foot reaches footGoal. All work is done on temporary
    /// transforms, and only rotations are copied back. YZplane sets the bend plane through a cross
    /// product, and chicken picks which way the knee bends.
    /// </summary>
    public static void WholeLegIK(Transform thigh, Transform calf, Transform footFKLeaf, Transform footGoal, Vector3 YZplane, bool chicken = true) {
        // putting the target at the FK end of the foot
        TransformOperator _foot0 = TransformOperator.Get();
        // Four temporary transforms: copies of hip, knee and foot, plus a copy of the goal.
        Transform foot0 = _foot0.tr;

        TransformOperator _foot1 = TransformOperator.Get();
        Transform foot1 = _foot1.tr;

        TransformOperator _foot2 = TransformOperator.Get();
        Transform foot2 = _foot2.tr;

        TransformOperator _misc0 = TransformOperator.Get();
        Transform footGoalTemp = _misc0.tr;
        footGoalTemp.position = footGoal.position;
        footGoalTemp.rotation = footGoal.rotation;
        // The goal is copied and footGoal is pointed at the copy, so the clamp below moves only
        // the temporary and never the caller's transform.
        footGoal = footGoalTemp;

        // copying the FK chain
        foot0.position = thigh.position;
        foot0.rotation = thigh.rotation;

        foot1.position = calf.position;
        foot1.rotation = calf.rotation;

        foot2.position = footFKLeaf.position;
        foot2.rotation = footFKLeaf.rotation;

        // Each joint is parented under the next one down, its local x is zeroed to flatten the
        // chain onto that parent's YZ plane, and it is then detached again.
        foot1.SetParent(foot2);
        foot0.SetParent(foot1);
        foot0.localPosition = new Vector3(0, foot0.localPosition.y, foot0.localPosition.z);
        foot1.localPosition = new Vector3(0, foot1.localPosition.y, foot1.localPosition.z);
        foot0.SetParent(null);
        foot1.SetParent(null);

        // The chain is rebuilt in hip-to-foot order, so rotating foot0 carries the knee and foot
        // with it.
        foot2.SetParent(foot1);
        foot1.SetParent(foot0);

        // check if foot goal is in the range
        footGoalTemp.position = foot0.position + Vector3.ClampMagnitude(footGoalTemp.position - foot0.position, (Vector3.Distance(foot0.position, foot1.position) + Vector3.Distance(foot1.position, foot2.position)) * 0.99f);

        // The goal was clamped to 99% of the leg's total length, so the distance passed here is
        // always within reach.
        IK_Matrix(Vector3.Distance(foot0.position, footGoal.position), footGoal, foot0, foot1, foot2, chicken);

        // Twist alignment. The helper at the hip first aims at where the solved foot currently is.
        // A second helper records foot0's rotation as a child of it. The first helper is then
        // re-aimed at the goal, with up taken from the cross product of YZplane and the
        // hip-to-goal vector. Copying the child's rotation to foot0 swings the whole solved chain
        // onto the goal.
        TransformOperator _foot3 = TransformOperator.Get();
        var foot0ToManipulate = _foot3.tr;
        TransformOperator _foot4 = TransformOperator.Get();
        var foot1ToManipulate = _foot4.tr;
        foot0ToManipulate.SetParent(foot0);
        foot0ToManipulate.localPosition = Vector3.zero;
        foot0ToManipulate.LookAt(foot2.position, -foot0.up);
        foot1ToManipulate.SetParent(foot0);
        foot1ToManipulate.localPosition = Vector3.zero;
        foot1ToManipulate.localRotation = Quaternion.identity;
        foot1ToManipulate.SetParent(foot0ToManipulate);
        var angles1 = Vector3.Cross(YZplane, footGoal.position - foot0.position);
        foot0ToManipulate.LookAt(footGoal.position, angles1);
        foot0.rotation = foot1ToManipulate.rotation;
        // Every transform taken from TransformOperator.Get in this method is returned with
        // Release, the inner pair first.
        _foot4.Release();
        _foot3.Release();

        // Only rotations are written back, so the real bones keep their lengths and positions.
        thigh.rotation = foot0.rotation;
        calf.rotation = foot1.rotation;
        
        _misc0.Release();
        _foot2.Release();
        _foot1.Release();
        _foot0.Release();
    }
    /// <summary>
    /// Two-bone solver using the law of cosines. The knee is rotated about its local x axis only,
    /// and ur flips the bend direction when chicken is false.
    /// </summary>
    public static void IK_Matrix(float ikMaxDist, Transform ikGoal, Transform upperLimb, Transform lowerLimb, Transform endOfChain, bool chicken = true) {
        var ur = chicken ? 1 : -1;
        var target = ikGoal.position;
        var distToTarget = Vector3.Distance(upperLimb.position, target);

        // Lifts the knee slightly as the leg nears full extension. Called from WholeLegIK,
        // ikMaxDist equals distToTarget, so the ratio is 0.8. Subtracting 0.75 and dividing by
        // 0.25 gives 0.2, CosWave(36) ≈ 0.095, and the knee moves up by about 0.0048 in its own
        // space.
        var extendFactor = distToTarget / (ikMaxDist * 1.25f);
        extendFactor = Mathf.Clamp01(extendFactor);
        extendFactor -= 0.75f;
        extendFactor = Mathf.Clamp01(extendFactor);
        extendFactor /= 0.25f;
        extendFactor = CosWave(180 * extendFactor);
        // The translation happens before A and B are measured, so the bone lengths include this
        // shift.
        lowerLimb.Translate(0, 0.05f * extendFactor, 0, Space.Self);

        // have to calculate these since we're breaking an entity
        float A = Vector3.Distance(upperLimb.position, lowerLimb.position);
        // B is measured after the shift too, so any children of lowerLimb have moved with it.
        float B = Vector3.Distance(lowerLimb.position, endOfChain.position);

        // Law of cosines for the knee. With A = B = d = 1, cos = 0.5, which is 60°, and the local
        // x angle becomes ur × 120.
        if (distToTarget <= A + B) {
            var kneeAngle = (A * A + B * B - distToTarget * distToTarget) / (2 * A * B);
            // A zero bone length, or a cosine outside [-1, 1], yields NaN. In that case the
            // rotation is left unchanged.
            if (!float.IsNaN(kneeAngle)) {

                kneeAngle = Mathf.Acos(kneeAngle);
                kneeAngle *= Mathf.Rad2Deg;
                if (!float.IsNaN(kneeAngle)) {
                    lowerLimb.localEulerAngles = new Vector3(ur * (180 - kneeAngle), 0, 0);
                    return;
                }
            }
        } else {
            // Beyond reach the limb is set straight, with zero local angles.
            lowerLimb.localEulerAngles = Vector3.zero;
        }
    }
    /// <summary>
    /// Maps 0° to 0, 90° to 0.5 and 180° to 1 along a smooth cosine ease.
    /// </summary>
    public static float CosWave(float value) {
        return (Mathf.Cos((180 - value) * Mathf.Deg2Rad) + 1) / 2;
    }
    /// <summary>
    /// Fixed top speed per chassis. Vulture and Madcat share one value, and every other chassis
    /// gets the default.
    /// </summary>
    public static float TemporaryMaxSpeedValues(Chassis chassis) {
        switch (chassis) {
            case Chassis.Bushwacker:
                return 32.81713f;
            case Chassis.Shadowcat:
                return 28.17623f;
            case Chassis.Avatar:
                return 33.14891f;
            case Chassis.Vulture:
            case Chassis.Madcat:
                return 36.4637f;
            default:
                return 28.33336f;
        }

    }
    /// <summary>
    /// Default internal value for a part at a given tonnage. Head is 3 for any tonnage. Any other
    /// part returns 0 unless tonnage is a multiple of 5 from 10 to 100, so 52 tons gives 0. Parts
    /// not listed in a case take that case's largest value, for example 16 at 50 tons.
    /// </summary>
    public static int Internals_Defaults(int tonnage, Critical.MechPart part) {
        if (part == Critical.MechPart.Head) { return 3; }
        switch (tonnage) {
            case 10:
            switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 3;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 1;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 2;
                    default:
                        return 4;
                }
            case 15:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 4;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 2;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 3;
                    default:
                        return 5;
                }
            case 20:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 5;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 3;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 4;
                    default:
                        return 6;
                }
            case 25:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 6;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 4;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 6;
                    default:
                        return 8;
                }
            case 30:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 7;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 5;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 7;
                    default:
                        return 10;
                }
            case 35:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 8;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 6;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 8;
                    default:
                        return 11;
                }
            case 40:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 10;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 6;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 10;
                    default:
                        return 12;
                }
            case 45:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 11;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 7;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 11;
                    default:
                        return 14;
                }
            case 50:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 12;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 8;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 12;
                    default:
                        return 16;
                }
            case 55:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 13;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 9;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 13;
                    default:
                        return 18;
                }
            case 60:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 14;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 10;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 14;
                    default:
                        return 20;
                }
            case 65:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 15;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 10;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 15;
                    default:
                        return 21;
                }
            case 70:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 15;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 11;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 15;
                    default:
                        return 22;
                }
            case 75:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 16;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 12;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 16;
                    default:
                        return 23;
                }
            case 80:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 17;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 13;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 17;
                    default:
                        return 25;
                }
            case 85:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 18;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 14;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 18;
                    default:
                        return 27;
                }
            case 90:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 19;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 15;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 19;
                    default:
                        return 29;
                }
            case 95:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 20;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 16;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 20;
                    default:
                        return 30;
                }
            case 100:
                switch (part) {
                    case Critical.MechPart.TorsoL:
                    case Critical.MechPart.TorsoR:
                        return 21;
                    case Critical.MechPart.ArmL:
                    case Critical.MechPart.ArmR:
                        return 17;
                    case Critical.MechPart.LegL:
                    case Critical.MechPart.LegR:
                        return 21;
                    default:
                        return 31;
                }
            default:
                return 0;
        }

    }
    int rapidNetworkTimer_length = 4;
    int slowNetworkTimer_length = 15;
    internal int leftLegActuators = 4, rightLegActuators = 4;
    /// <summary>
    /// AnimUpdate uses the limp blend when exactly one of these flags is false.
    /// </summary>
    internal bool leftLegOK = true, rightLegOK = true;
    /// <summary>
    /// Unlike CockpitSounds, these play for any mech, placed in the world at its position, with
    /// volume from reader.soundVolume.
    /// </summary>
    public void Sound_Landing() {
        AudioSource.PlayClipAtPoint(sound_landing.clip, transform.position, reader.soundVolume);
    }
    public void Sound_Fallen() {
        AudioSource.PlayClipAtPoint(sound_fallen.clip, transform.position, reader.soundVolume);
    }
    public void Sound_Flush() {
        AudioSource.PlayClipAtPoint(sound_flush.clip, transform.position, reader.soundVolume);
    }
    /// <summary>
    /// Identity means no recoil rotation is applied.
    /// </summary>
    public Quaternion torsoRecoil = Quaternion.identity;
}
