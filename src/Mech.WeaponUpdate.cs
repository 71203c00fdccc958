/*
 * Poses the mech after animation each frame, then drives its weapons, headlight, camera, heat and
 * network pacing. LateUpdate runs the sequence: torso twist with limits and recoil, a foot pass
 * that tilts the feet onto the slope with temporary transforms and then solves leg IK,
 * WeaponUpdate, HeadLightUpdate, camera placement, and finally HeatUpdate. The fireNeed property
 * is where player input and AI decisions meet; it can change currentWeapon and sends changes over
 * the network. The recoil coroutines multiply into torsoRecoil. LateUpdate consumes torsoRecoil
 * and resets it to identity each frame, so it only ever holds the current frame's offset.
 * FixedUpdate paces state packets and sends queued reliable packets one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Mech3DotNet;
using UnityEngine.UI;
using UnityEngine.UIElements;

public partial class Mech : MonoBehaviour
{
	/// <summary>
	/// Runs after every Update and after animation has been applied, so the overrides to the torso,
	/// hands, feet and camera here are written on top of the animated pose.
	/// </summary>
	private void LateUpdate()
	{
		if (power)
		{
			LockedTorsoTwistProcess();
		}

		if (networkedLocalPlayer)
		{
			// Counts down at one unit per second and stops at zero, only on the local player of a
			// networked game.
			respawnTimer = Mathf.MoveTowards(respawnTimer, 0f, Time.deltaTime);
		}

		// Resets the child before applying the bank, so the banking angle is set fresh each frame
		// instead of piling up.
		transform.GetChild(0).localRotation = Quaternion.identity;
		transform.GetChild(0).Rotate(0, 0, bankingBySpeed, Space.Self);

		landNudgeTimer = Mathf.MoveTowards(landNudgeTimer, 0f, Time.deltaTime);

		// First-person player view only, and only while the mech is not fully fallen.
		if (cameraMode == Mech.CameraMode.First && controlMode == UnitEntity.ControlMode.Player && myAnimator.fallenBlend < 1f)
		{
			// The pose from before these corrections is kept so the result can be blended back
			// toward it, first by half and then by fallenBlend.
			Quaternion preSlerpRotation = torso.rotation;
			torso.localRotation = Quaternion.Slerp(torso.localRotation, torso.localRotation * Quaternion.Inverse(torso.parent.localRotation), 0.5f);
			torso.localRotation = Quaternion.SlerpUnclamped(torso.localRotation, torso.localRotation * torso.localRotation, -1f);

			// Weight is (1 - speed) * (1 - fallen) * 0.5. Standing still and upright it pulls
			// halfway toward the node's rotation flipped 180° about y; at full speed or fully
			// fallen the weight is 0.
			torso.rotation = Quaternion.Slerp(torso.rotation, mNode.transform.rotation * Quaternion.Euler(0, 180, 0), (1 - mNode.absoluteSpeedNormalized) * (1 - myAnimator.fallenBlend) * 0.5f);
			// Flattens the torso's facing onto the node's ground plane, which removes pitch while
			// keeping yaw.
			Vector3 forward = Vector3.ProjectOnPlane(torso.forward, mNode.transform.up);
			torso.LookAt(torso.position + forward, mNode.transform.up);

			torso.rotation = Quaternion.Slerp(preSlerpRotation, torso.rotation, 0.5f);

			// At fallenBlend 1 the original pose is restored completely, so a falling mech keeps
			// its animated torso.
			torso.rotation = Quaternion.Slerp(torso.rotation, preSlerpRotation, myAnimator.fallenBlend);
		}

		// The nudge decays toward zero by a deltaTime fraction each frame.
		torsoNudge = Vector3.Lerp(torsoNudge, Vector3.zero, Time.deltaTime);

		float twistSpeed = Main.appliedTorsoTwist;

		// torsoTwist.x is used as yaw and .y as pitch; this frame's recoil is layered on top.
		Quaternion torsoTwistTo = Quaternion.Euler(torsoTwist.y, torsoTwist.x, 0) * torsoRecoil;

		torsoTwistRotation = Quaternion.Slerp(torsoTwistRotation, torsoTwistTo, Time.deltaTime * twistSpeed);

		// Recoil is cleared right after use, so each coroutine must add its share again every
		// frame.
		torsoRecoil = Quaternion.identity;

		Vector3 clampedTwist = torsoTwistRotation.eulerAngles;

		float chickenDegreeHeadZone = 180f;
		float chickenDegreeLimit = 90f;
		float chickenDegreeReverseLimit = -90f;

		if (clampedTwist.y < 360 - chickenDegreeHeadZone && clampedTwist.y > chickenDegreeHeadZone)
		{
			if (clampedTwist.y >= 180)
			{
				clampedTwist.y = -chickenDegreeHeadZone;
			}
			else
			{
				clampedTwist.y = chickenDegreeHeadZone;
			}
		}

		// eulerAngles.x is in 0..360. Below 180 the pitch is capped at 90; above 180 it is kept
		// within 90 of 360. For example, 120 becomes 90 and 200 becomes 270.
		if (clampedTwist.x < 180)
		{
			clampedTwist.x = Mathf.MoveTowards(0, clampedTwist.x, Mathf.Abs(chickenDegreeLimit));
		}
		else
		{
			clampedTwist.x = Mathf.MoveTowards(360, clampedTwist.x, Mathf.Abs(chickenDegreeReverseLimit));
		}

		// Writes the clamped value back, so the clamp also limits the next frame's smoothing.
		torsoTwistRotation = Quaternion.Euler(clampedTwist);

		// A second smoothing stage, so the first-person camera trails the already-smoothed torso
		// twist.
		torsoTwistCameraRotation = Quaternion.Slerp(torsoTwistCameraRotation, torsoTwistRotation, Time.deltaTime * twistSpeed);
		// Any extra camera kick eases back to identity at 3 * deltaTime per frame.
		extraCameraRotation = Quaternion.Slerp(extraCameraRotation, Quaternion.identity, 3 * Time.deltaTime);

		// Used below with x as the yaw limit in degrees, z as the limit for pitch angles under
		// 180, and y as the limit for pitch angles of 180 and above.
		Vector3 torsoTwistLimits = DFN_TorsoLimits(chassis);

		// Fades the twist out as the mech falls.
		Quaternion newer = Quaternion.Slerp(Quaternion.Normalize(torsoTwistRotation), Quaternion.identity, myAnimator.fallenBlend);

		// Yaw and pitch are split so each can be limited separately. The x angle is read from the
		// full rotation.
		Quaternion newerQY = Quaternion.Euler(0f, newer.eulerAngles.y, 0f);

		Quaternion newerQX = Quaternion.identity;

		if (newer.eulerAngles.x >= 0f && newer.eulerAngles.x < 180f)
		{
			newerQX = Quaternion.Euler(Mathf.Clamp(newer.eulerAngles.x, 0f, Mathf.Abs(torsoTwistLimits.z)), 0f, 0f);
		}
		else if (newer.eulerAngles.x >= 180f && newer.eulerAngles.x <= 360f)
		{
			newerQX = Quaternion.Euler(Mathf.Clamp(newer.eulerAngles.x, 360f - Mathf.Abs(torsoTwistLimits.y), 360f), 0f, 0f);
		}

		// Caps the yaw angle at limits.x. For example, 120° with a limit of 90 gives 90°.
		newerQY = Quaternion.RotateTowards(Quaternion.identity, newerQY, torsoTwistLimits.x);

		newer = newerQY * newerQX;

		// Multiplies onto the current local rotation instead of replacing it.
		torso.localRotation *= newer;

		if (power)
		{
			// Both hands aim at aimPoint with the torso as up, take the same 180° y flip, fade to
			// identity as fallenBlend rises, and are then smoothed at 2 * deltaTime through the
			// stored hand rotations.
			rhand.LookAt(aimPoint.position, torso.up);
			rhand.Rotate(0, 180, 0, Space.Self);
			rhandRotation = Quaternion.Slerp(rhandRotation, Quaternion.Slerp(rhand.localRotation, Quaternion.identity, myAnimator.fallenBlend), Time.deltaTime * 2f);
			rhand.localRotation = rhandRotation;
			lhand.LookAt(aimPoint.position, torso.up);
			lhand.Rotate(0, 180, 0, Space.Self);
			lhandRotation = Quaternion.Slerp(lhandRotation, Quaternion.Slerp(lhand.localRotation, Quaternion.identity, myAnimator.fallenBlend), Time.deltaTime * 2f);
			lhand.localRotation = lhandRotation;
		}
		/*
		the ""correct"" approach to do this is to do cross-check based IK against each leg,
		but this way gives mostly identical results with a fraction of the complexity
		*/

		TransformOperator Fake = TransformOperator.Get();
		// Borrowed with Get and handed back with Release after the IK, once their parents have
		// been cleared.
		TransformOperator FakeL = TransformOperator.Get();
		TransformOperator FakeR = TransformOperator.Get();

		// The slope normal, tilted at most 30° (π/6) away from world up. A 45° slope is treated as
		// 30°.
		Vector3 averageFloorNormal = Vector3.RotateTowards(Vector3.up, mNode.slopeNormal, Mathf.PI / 6f, Mathf.Infinity);

		// Flat-plane foot offsets from the node, taken before the tilt so they can be compared
		// with the tilted offsets later.
		Vector3 lModelToFloor = Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, mNode.transform.up);

		Vector3 rModelToFloor = Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, mNode.transform.up);

		Fake.tr.SetParent(mNode.transform);
		Fake.tr.localPosition = Vector3.zero;
		Fake.tr.localRotation = Quaternion.identity;

		FakeL.tr.position = lFoot.transform.position;
		FakeL.tr.rotation = lFoot.transform.rotation;

		FakeR.tr.position = rFoot.transform.position;
		FakeR.tr.rotation = rFoot.transform.rotation;

		// SetParent keeps world poses by default, so the foot proxies keep their positions and
		// will swing with Fake about the node origin.
		FakeL.tr.SetParent(Fake.tr);
		FakeR.tr.SetParent(Fake.tr);

		// LookAt points Fake's z axis along the floor normal with the node's forward as up. The x
		// 90° turn then makes the normal Fake's up, and the y 180° turn restores a forward facing,
		// which tilts both proxies onto the floor plane.
		Fake.tr.LookAt(mNode.transform.position + averageFloorNormal, mNode.transform.forward);
		Fake.tr.Rotate(90, 0, 0, Space.Self);
		Fake.tr.Rotate(0, 180, 0, Space.Self);

		lFoot.transform.position = FakeL.tr.position;
		lFoot.transform.rotation = FakeL.tr.rotation;

		rFoot.transform.position = FakeR.tr.position;
		rFoot.transform.rotation = FakeR.tr.rotation;

		Vector3 lShearFloorNormal = Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, averageFloorNormal);
		Vector3 rShearFloorNormal = Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, averageFloorNormal);

		Vector3 lFootPos = lFoot.transform.position;
		Vector3 rFootPos = rFoot.transform.position;

		// Uses whichever foot the tilt lowered. legSlouch approaches that foot's tilted-minus-flat
		// offset at 2 units per second.
		if (lShearFloorNormal.y < lModelToFloor.y)
		{
			legSlouch = Vector3.MoveTowards(legSlouch, lShearFloorNormal - lModelToFloor, Time.deltaTime * 2f);
		}
		else
		{
			legSlouch = Vector3.MoveTowards(legSlouch, rShearFloorNormal - rModelToFloor, Time.deltaTime * 2f);
		}

		// Shifts the torso's parent in world space by the slouch and the nudge.
		torso.parent.Translate(legSlouch + torsoNudge, Space.World);

		// Restores the tilted foot positions, so the translation above does not drag the feet.
		lFoot.transform.position = lFootPos;
		rFoot.transform.position = rFootPos;

		// Proxies are unparented before they are released.
		FakeR.tr.SetParent(null);
		FakeL.tr.SetParent(null);
		Fake.tr.SetParent(null);

		// The leg chain starts from a neutral pose, so the IK result does not depend on the
		// previous frame.
		rThigh.localRotation = Quaternion.identity;
		lThigh.localRotation = Quaternion.identity;
		rCalf.localRotation = Quaternion.identity;
		lCalf.localRotation = Quaternion.identity;

		Vector3 kneeFaceDirection = mNode.transform.right;

		// The two chassis games use opposite knee conventions. UnMech3 flips the knee direction
		// for chicken legs; the other flips it for non-chicken legs.
		if (chasGame == ChassisGame.UnMech3)
		{
			if (chicken)
			{
				kneeFaceDirection = -kneeFaceDirection;
			}
		}
		else
		{
			if (!chicken)
			{
				kneeFaceDirection = -kneeFaceDirection;
			}
		}

		WholeLegIK(rThigh, rCalf, rFootLeaf, rFoot, kneeFaceDirection, chicken);
		WholeLegIK(lThigh, lCalf, lFootLeaf, lFoot, kneeFaceDirection, chicken);

		FakeR.Release();
		FakeL.Release();
		Fake.Release();

		// A planted foot keeps its stored rotation. An unplanted foot's stored rotation chases the
		// IK result at 5 * deltaTime. Either way the stored value overwrites the foot.
		if (!footR_planted)
		{
			footR_plantedRot = Quaternion.Slerp(footR_plantedRot, rFoot.rotation, Time.deltaTime * 5f);
		}
		rFoot.rotation = footR_plantedRot;

		if (!footL_planted)
		{
			footL_plantedRot = Quaternion.Slerp(footL_plantedRot, lFoot.rotation, Time.deltaTime * 5f);
		}
		lFoot.rotation = footL_plantedRot;

		// Runs after the torso and hands have been posed this frame.
		WeaponUpdate();

		HeadLightUpdate();

		if (controlMode == UnitEntity.ControlMode.Player)
		{
			Camera cam = Camera.main;
			
			// Yaws the camera by a quarter of the left-minus-right turning speed, smoothed.
			turningRotationPush = Quaternion.Slerp(turningRotationPush, Quaternion.Euler(0, (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f, 0), Time.deltaTime * 2f);
			
			if (cam != null)
			{
				// During the highlight stage the camera is handed to the highlighted unit's mech.
				if (ui.stage != MainUI.Stage.InGameHighLight)
				{
                    switch (cameraMode)
                    {
                        case CameraMode.First:

                            // The cockpit point is read in torso space, but the camera's base
                            // rotation comes from the node, with turn push, a quarter of the
                            // banking, the inverse of the mirrored twist and the extra kick
                            // layered on.
                            Vector3 cockpitPosition = DFN_CockpitCameraPos(chassis);
                            cam.transform.position = torso.TransformPoint(cockpitPosition);
                            cam.transform.rotation = mNode.transform.rotation;
                            cam.transform.localRotation *= turningRotationPush;
                            cameraBanking = Quaternion.Slerp(cameraBanking, Quaternion.Euler(0f, 0f, banking / 4), 0.125f);
                            cam.transform.localRotation *= cameraBanking;
                            cam.transform.localRotation *= Quaternion.Inverse(Main.MirrorQuaternionAxis(torsoTwistCameraRotation, -Vector3.up));
                            cam.transform.localRotation *= extraCameraRotation;
                            // The torso is flipped temporarily so the fallen blend targets its
                            // forward side, then flipped back. These two Rotate calls must stay
                            // paired.
                            torso.Rotate(0, 180, 0, Space.Self);
                            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, torso.rotation, myAnimator.fallenBlend);
                            torso.Rotate(0, 180, 0, Space.Self);
                            break;
                        case CameraMode.ThirdSide:
                            // The pivot yaws with the twist, and the node pitches by the twist
                            // plus 7° more. The camera's offset from the node shrinks toward zero
                            // at 4 * deltaTime, so it glides in.
                            cameraNodes_center.localRotation = Quaternion.identity;
                            cameraNodes_center.Rotate(0, torsoTwist.x, 0, Space.Self);
                            cameraNode_2.localRotation = Quaternion.identity;
                            cameraNode_2.Rotate(0, 180, 0, Space.Self);
                            cameraNode_2.Rotate(-torsoTwist.y, 0, 0, Space.Self);
                            cameraNode_2.Rotate(-7, 0, 0, Space.Self);
                            cam.transform.position = cameraNode_2.TransformPoint(Vector3.Slerp(cameraNode_2.InverseTransformPoint(cam.transform.position), Vector3.zero, Time.deltaTime * 4));
                            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, cameraNode_2.rotation, Time.deltaTime * 4);
                            break;
                        // Same as ThirdSide but with the higher node.
                        case CameraMode.ThirdHigh:
                            cameraNodes_center.localRotation = Quaternion.identity;
                            cameraNodes_center.Rotate(0, torsoTwist.x, 0, Space.Self);
                            cameraNode_3.localRotation = Quaternion.identity;
                            cameraNode_3.Rotate(0, 180, 0, Space.Self);
                            cameraNode_3.Rotate(-torsoTwist.y, 0, 0, Space.Self);
                            cameraNode_3.Rotate(-7, 0, 0, Space.Self);
                            cam.transform.position = cameraNode_3.TransformPoint(Vector3.Slerp(cameraNode_3.InverseTransformPoint(cam.transform.position), Vector3.zero, Time.deltaTime * 4));
                            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, cameraNode_3.rotation, Time.deltaTime * 4);
                            break;
                        case CameraMode.Ejected:
                            // camEjectAccel drains at gravity's magnitude per second. Rise speed
                            // goes from 30 units/s when it is 1 to 1 unit/s at 0, and the camera
                            // also follows the node's movement while turning to look down.
                            camEjectAccel = Mathf.MoveTowards(camEjectAccel, 0f, Time.deltaTime * -Physics.gravity.y);
                            cam.transform.Translate(Vector3.Lerp(Vector3.up * 30f, Vector3.up, 1 - camEjectAccel) * Time.deltaTime, Space.World);
                            cam.transform.Translate(mNode.finalTranslate, Space.World);
                            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, Quaternion.Euler(90, transform.rotation.eulerAngles.y + 180, 0), Time.deltaTime * 4);
                            break;
                    }
				}
				else
				{
					if (ui.highLightScreen != null && ui.highLightScreen.unit != null && ui.highLightScreen.unit.mechOwner != null)
					{
						ui.highLightScreen.unit.mechOwner.HighLightCamera(cam);
					}
				}
			}
			
		}
		else
		{
			// Non-player mechs hide their cockpit every frame.
			cockpit.gameObject.SetActive(false);
		}

		HeatUpdate();
	}

	/// <summary>
	/// Called on the highlighted mech with the player's camera. Distance comes from Main.Remap of
	/// progress: 0..0.5 onto 10..15, 0.5..1 onto 30..35, and beyond 1 from 1..1.3 onto 35..240. The
	/// camera sits 8 units up, behind the flattened cockpit facing tilted by 20°.
	/// </summary>
	private void HighLightCamera(Camera cam)
	{
		if (controlMode == UnitEntity.ControlMode.Player)
		{
			cameraMode = CameraMode.ThirdSide;
		}
		
		float progress = ui.highLightScreen.progress;
		float distance = Main.Remap(progress, 0, 0.5f, 10, 15);
		if (progress > 0.5f && progress <= 1f)
		{
			distance = Main.Remap(progress, 0.5f, 1f, 30, 35);
		}
		else if (progress > 1)
		{
			distance = Main.Remap(progress, 1, 1.3f, 35, 240);
		}

		Vector3 normalizedCameraVector = Quaternion.Euler(20, 0, 0) * Vector3.ProjectOnPlane(cockpit.forward, Vector3.up).normalized;

		Vector3 camPos = transform.position + new Vector3(0, 8, 0) - (normalizedCameraVector * distance);
        cam.transform.position = camPos;
		cam.transform.rotation = Quaternion.LookRotation(normalizedCameraVector, Vector3.up);
	}

	/// <summary>
	/// Toggles on a button press. Only the networked local player sends the on/off trigger.
	/// </summary>
	private void HeadLightUpdate()
	{
		if (InputNeedButtonDown("Headlights"))
		{
			headlightState = !headlightState;
			if (reader.networked && networkedLocalPlayer)
			{
				if (headlightState)
				{
					netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOn, -2), 1);
				}
				else
				{
					netBench.SendReliableFile(unit.Network_TriggerPacket(NetWrapper.DataType.HeadLightsOff, -2), 1);
				}
			}
		}

		// The light turns toward the aim point at no more than 180° per second.
		headLight.transform.rotation = Quaternion.RotateTowards(headLight.transform.rotation, Quaternion.LookRotation(aimPoint.position - headLight.gameObject.transform.position), Time.deltaTime * 180f);

		if (headlightState && power)
		{
			headLightComponent.enabled = true;
			selfLightComponent.enabled = true;

			// Intensity ramps toward 3 at 3 per second, taking one second from zero. The self
			// light mirrors it.
			headLightComponent.intensity = Mathf.MoveTowards(headLightComponent.intensity, 3f, Time.deltaTime * 3f);
			selfLightComponent.intensity = headLightComponent.intensity;
		}
		else
		{
			headLightComponent.intensity = Mathf.MoveTowards(headLightComponent.intensity, 0f, Time.deltaTime * 3f);
			selfLightComponent.intensity = headLightComponent.intensity;

			// The lights are disabled only once fully faded, so switching off dims them instead of
			// cutting them.
			if (Mathf.Approximately(headLightComponent.intensity, 0f))
			{
				headLightComponent.enabled = false;
				selfLightComponent.enabled = false;
			}
		}
	}

	/// <summary>
	/// Counters tick once per fixed step and fire when they equal their length, so the period is
	/// length + 1 steps. A length of 4 sends on every fifth step.
	/// </summary>
	private void FixedUpdate()
	{
		if (rapidNetworkTimer == rapidNetworkTimer_length)
		{
			NetworkUpdate(false);
			rapidNetworkTimer = 0;
		}
		else
		{
			rapidNetworkTimer++;
		}

		if (slowNetworkTimer == slowNetworkTimer_length)
		{
			NetworkUpdate(true);
			slowNetworkTimer = 0;
		}
		else
		{
			slowNetworkTimer++;
		}

		if (spacedReliablePackets.Count > 0)
		{
			// Sends the head of the queue on every third fixed step (timer 0, 1, 2). On failure
			// the packet stays queued and the timer stays at 2, so it retries on the next step.
			if (spacedPacketTimer == 2)
			{
				NetBenchPacket p = spacedReliablePackets[0];
				if (netBench.SendReliableFile(p, 1) == NetworkError.Ok)
				{
					spacedReliablePackets.Remove(p);
					spacedPacketTimer = 0;
				}
			}
			else
			{
				spacedPacketTimer++;
			}
		}
		else
		{
			spacedPacketTimer = 0;
		}
	}

	/// <summary>
	/// Bit mask of weapon groups the mech wants to fire.
	/// </summary>
	public Critical.Group fireNeed
	{
		get
		{
			return this._fireNeed;
		}
		set
		{

			// Side effects run only when the mask changes; the value itself is always stored.
			if (value != this._fireNeed)
			{
				switch (fireMode)
				{
					case UnitEntity.FireMode.Single:
					case UnitEntity.FireMode.Linked:
						// If the current weapon is not in the new mask, the first weapon in
						// dictionary order that overlaps it is chosen. A None mask matches no
						// weapon, so currentWeapon stays unchanged.
						if (currentWeapon != null && (value & currentWeapon.crit.group) == Critical.Group.None)
						{
							foreach (Weapon weap in weapons.Values)
							{
								if ((value & weap.crit.group) != Critical.Group.None)
								{
									currentWeapon = weap;
									break;
								}
							}
						}
						break;
				}

				if (networkedLocalPlayer)
				{
					// The mask is sent as an int so other peers mirror the trigger state.
					NetBenchPacket b = unit.Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)value, -2);
					netBench.SendReliableFile(b, 1);
				}
			}

			this._fireNeed = value;

		}
	}

	/// <summary>
	/// Acts only when powered, with a known target whose body centre is visible. Plain AI otherwise
	/// keeps its previous fireNeed, while NetAILocal clears it at the end.
	/// </summary>
	private void AIWeaponTriggerHandling()
	{

		bool shooting = false;

		if (power)
		{
			if (targetUnit != null && targetMainBody != null)
			{
				if (this.CanSeePoint(targetMainBodyCenter))
				{
					switch (controlMode)
					{
						case UnitEntity.ControlMode.AI:
						case UnitEntity.ControlMode.NetAILocal:

							if (fireMode != UnitEntity.FireMode.Group)
							{
								fireMode = UnitEntity.FireMode.Group;
							}

							if (weaponGroup == Critical.Group.None)
							{
								NextWeaponOrGroup();
							}

							float targetDist = Vector3.Distance(transform.position, targetMainBodyCenter);

							if (!heatLevelWarning)
							{
								bool validTargetCheck = false;
								foreach (Weapon weap in weapons.Values)
								{

									// A weapon qualifies when it is in the group, functional,
									// fully recharged and in range, passes the lock-on test, and
									// GunCentered(5f) holds.
									if ((weap.crit.group & weaponGroup) != Critical.Group.None && weap.crit.functional && weap.recharge >= 1f && weap.def.range >= targetDist)
									{
										bool lockOnCheck = true;
										// A lockOn of 0 or below skips the test. Otherwise lockOn
										// must reach customFloat9.
										if (weap.lockOn > 0)
										{

											if (weap.crit.blueprint.customFloat9 > weap.lockOn)
											{
												lockOnCheck = false;
											}
										}
										if (lockOnCheck && weap.GunCentered(5f))
										{
											validTargetCheck = true;
										}
									}

								}

								// With no qualifying weapon the AI moves to another weapon or
								// group and holds fire this frame.
								if (!validTargetCheck)
								{
									NextWeaponOrGroup();
								}
								else
								{
									shooting = true;
								}
							}

							if (shooting)
							{
								fireNeed = weaponGroup;
							}
							else
							{
								fireNeed = Critical.Group.None;
							}
							break;
					}
				}
			}
		}
		if (!shooting)
		{
			switch (controlMode)
			{
				case UnitEntity.ControlMode.NetAILocal:
					fireNeed = Critical.Group.None;
					break;
			}
		}
	}

	/// <summary>
	/// Same first four tests as the AI check, without lock-on or aim.
	/// </summary>
	internal bool GroupInRange(Critical.Group weaponGroup, float distance)
	{
		foreach (Weapon weap in weapons.Values)
		{
			if ((weap.crit.group & weaponGroup) != Critical.Group.None && weap.crit.functional && weap.recharge >= 1f && weap.def.range >= distance)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Builds this frame's fireNeed from input or AI, updates every weapon, then fires according to
	/// fireMode. An unpowered mech clears fireNeed but still updates its weapons.
	/// </summary>
	private void WeaponUpdate()
	{
		if (power)
		{
			switch (controlMode)
			{
				case UnitEntity.ControlMode.Player:
					Critical.Group inputedNeed = Critical.Group.None;

					switch (fireMode)
					{
						case UnitEntity.FireMode.Single:
						case UnitEntity.FireMode.Linked:
							// Single and Linked modes fire the current weapon's groups; Group mode
							// fires the selected weaponGroup.
							if (InputNeedButton("Fire"))
							{
								if (currentWeapon != null)
								{
									inputedNeed = currentWeapon.crit.group;
								}
							}
							else
							{
								inputedNeed = Critical.Group.None;
							}
							break;
						case UnitEntity.FireMode.Group:
							if (InputNeedButton("Fire"))
							{
								inputedNeed = weaponGroup;
							}
							break;
					}
					// Each held group button adds its bit, so several groups can fire at once.
					if (InputNeedButton("Fire group 1"))
					{
						if (inputedNeed == Critical.Group.None)
						{
							inputedNeed = Critical.Group.Group1;
						}
						else
						{
							inputedNeed |= Critical.Group.Group1;
						}
					}
					if (InputNeedButton("Fire group 2"))
					{
						if (inputedNeed == Critical.Group.None)
						{
							inputedNeed = Critical.Group.Group2;
						}
						else
						{
							inputedNeed |= Critical.Group.Group2;
						}
					}
					if (InputNeedButton("Fire group 3"))
					{
						if (inputedNeed == Critical.Group.None)
						{
							inputedNeed = Critical.Group.Group3;
						}
						else
						{
							inputedNeed |= Critical.Group.Group3;
						}
					}
					if (InputNeedButton("Fire group 4"))
					{
						if (inputedNeed == Critical.Group.None)
						{
							inputedNeed = Critical.Group.Group4;
						}
						else
						{
							inputedNeed |= Critical.Group.Group4;
						}
					}
					if (InputNeedButton("Fire group 5"))
					{
						if (inputedNeed == Critical.Group.None)
						{
							inputedNeed = Critical.Group.Group5;
						}
						else
						{
							inputedNeed |= Critical.Group.Group5;
						}
					}
					if (InputNeedButton("Fire group 6"))
					{
						if (inputedNeed == Critical.Group.None)
						{
							inputedNeed = Critical.Group.Group6;
						}
						else
						{
							inputedNeed |= Critical.Group.Group6;
						}
					}

					fireNeed = inputedNeed;

					break;
				case UnitEntity.ControlMode.AI:
				case UnitEntity.ControlMode.NetAILocal:
					AIWeaponTriggerHandling();
					break;
			}
		}
		else
		{
			fireNeed = Critical.Group.None;
		}

		foreach (Weapon w in weapons.Values)
		{
			w.Update();
		}

		if ((int)controlMode <= 4)
		{
			switch (fireMode)
			{
				case UnitEntity.FireMode.Linked:
					// Linked mode fires only the current weapon, and only if its group overlaps
					// the mask.
					if (currentWeapon != null && fireNeed != Critical.Group.None && fireNeed != Critical.Group.None)
					{
						if (currentWeapon != null && (currentWeapon.crit.group & fireNeed) != Critical.Group.None)
						{
							currentWeapon.Fire();
						}
					}
					break;
				case UnitEntity.FireMode.Group:
					// Group mode fires every weapon whose group overlaps the mask.
					foreach (Weapon weap in weapons.Values)
					{
						if ((weap.crit.group & fireNeed) != Critical.Group.None)
						{
							weap.Fire();
						}
					}
					break;
			}
			if (power)
			{
				if (controlMode == UnitEntity.ControlMode.Player)
				{
					// On a release edge (firing last frame, not now) a player outside Group mode
					// cycles to the next weapon in the same group.
					if (fireNeedOld != Critical.Group.None && fireNeed == Critical.Group.None)
					{
						if (fireMode != UnitEntity.FireMode.Group)
						{
							NextWeapon(true, true);
						}
					}
				}
			}

			fireNeedOld = fireNeed;
		}
	}

	public void TorsoTwistRecoil(Quaternion rot)
	{
		StartCoroutine(ApplyRecoil(rot));
	}

	/// <summary>
	/// Yaw recoil capped at 30°.
	/// </summary>
	public void TorsoTwistRecoil(float angle)
	{
		Quaternion b = Quaternion.Euler(0, angle, 0);

		Quaternion apply = Quaternion.RotateTowards(Quaternion.identity, b, 30);

		StartCoroutine(ApplyRecoil(apply));

		float angApplied = Quaternion.Angle(apply, b);
	}

	/// <summary>
	/// Only the vertical case acts. It pitches about the axis across the look direction by -0.125°
	/// per unit of direction magnitude, capped at 30°. A magnitude of 400 asks for 50°: 30° goes to
	/// recoil and the remaining 20° to rattle.
	/// </summary>
	public void TorsoTwistRecoil(Vector3 influencePoint, Vector3 direction, bool vertical = false)
	{
		if (vertical)
		{
			Vector3 look = (influencePoint - torso.position);
			Vector3 lookV = look.normalized;
			Quaternion b = Quaternion.LookRotation(lookV, Vector3.up);
			Vector3 axis = Vector3.Cross(lookV, torso.up);

			b = Quaternion.AngleAxis(-0.125f * direction.magnitude, axis);

			Quaternion apply = Quaternion.RotateTowards(Quaternion.identity, b, 30);

			StartCoroutine(ApplyRecoil(apply));

			float angApplied = Quaternion.Angle(apply, b);
			if (angApplied > 0f)
			{
				StartCoroutine(ApplyRattle(Quaternion.RotateTowards(Quaternion.identity, b, angApplied)));
			}
		}
	}

	/// <summary>
	/// prop rises at 0.5 per second, so the recoil lasts about 2 seconds, shaped by curve 0. The
	/// first step runs inside StartCoroutine, before the first yield.
	/// </summary>
	private IEnumerator ApplyRecoil(Quaternion apply)
	{
		Quaternion rot = Quaternion.identity;
		float prop = 0f;
		while (true)
		{
			prop = Mathf.MoveTowards(prop, 1f, Time.deltaTime * 0.5f);
			rot = Quaternion.Slerp(Quaternion.identity, apply, reader.curves[0].Evaluate(prop));
			torsoRecoil *= rot;
			if (Mathf.Approximately(prop, 1f))
			{
				break;
			}
			yield return null;
		}
		yield break;
	}

	private IEnumerator ApplyRattle(Quaternion apply)
	{
		// Main.Remap maps the angle from 0..180 onto 0..8, used as the rattle duration in seconds.
		float angle = Main.Remap(Quaternion.Angle(Quaternion.identity, apply), 0f, 180f, 0f, 8f);
		float time = 0f;
		float oscillate = 0f;

		while (true)
		{
			time = Mathf.MoveTowards(time, angle, Time.deltaTime);
			oscillate += Time.deltaTime * 3;
			// Oscillates three cycles per second through curve 1 under the curve 2 envelope over
			// time/angle, capped at 7°.
			Quaternion q = Quaternion.Slerp(Quaternion.identity, Quaternion.RotateTowards(Quaternion.identity, apply, 7f), reader.curves[1].Evaluate(Mathf.Repeat(oscillate, 1f)) * reader.curves[2].Evaluate(time / angle));
			torsoRecoil *= q;
			if (Mathf.Approximately(time, angle))
			{
				break;
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Needs more than one weapon. forceChange false blocks the change while a soloBeam weapon has
	/// burst tasks; lasers that have fired longer than 0.25 stop either way.
	/// </summary>
	private void NextWeapon(bool forceChange = true, bool inGroup = false)
	{
		if (weapons.Count > 1)
		{
			bool changeOk = true;
			if (currentWeapon.soloBeam != null)
			{
				foreach (Weapon.BurstFireTask burst in currentWeapon.burstFireTasks)
				{
					if (burst.weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser && burst.weap.laserFireTime > 0.25f)
					{
						burst.laserFiring = false;
					}

					if (!forceChange)
					{
						changeOk = false;
					}
				}
			}

			if (changeOk)
			{
				if (weapons.Count > 1)
				{
					Weapon weap_old = currentWeapon;
					Dictionary<int, Weapon> all = weapons;

					if (inGroup)
					{
						// The in-group set holds the current weapon plus functional weapons
						// sharing any of its group bits.
						all = new Dictionary<int, Weapon>();
						foreach (KeyValuePair<int, Weapon> p in weapons)
						{
							if (p.Value == weap_old || ((p.Value.crit.group & weap_old.crit.group) != Critical.Group.None && p.Value.crit.functional))
							{
								all.Add(p.Key, p.Value);
							}
						}
					}
					do
					{
						// Takes the entry after the current one in enumeration order, wrapping to
						// the first.
						if (inGroup)
						{
							Weapon first = null;
							Weapon nextWeapon = null;
							bool current = false;
							foreach (KeyValuePair<int, Weapon> p in all)
							{
								if (first == null)
								{
									first = p.Value;
								}

								if (p.Value == currentWeapon)
								{
									if (!current)
									{
										current = true;
									}
								}
								else
								{
									if (current)
									{
										nextWeapon = p.Value;
										break;
									}
								}
							}
							if (nextWeapon == null)
							{
								if (first != null)
								{
									currentWeapon = first;
								}
							}
							else
							{
								currentWeapon = nextWeapon;
							}
						}
						else
						{
							foreach (KeyValuePair<int, Weapon> p in all)
							{
								if (p.Value == currentWeapon)
								{
									// Steps by key and wraps to 0, which relies on keys running
									// from 0 to Count - 1.
									if (p.Key < all.Count - 1)
									{
										currentWeapon = all[p.Key + 1];
										break;
									}
									else
									{
										currentWeapon = all[0];
										break;
									}
								}
							}
						}
						// Stops at a functional weapon that has unlimited ammo or ammo left and is
						// not OSdepleted. Otherwise the loop ends back at the starting weapon.
						if (currentWeapon.crit.functional)
						{
							if (currentWeapon.crit.unlimitedAmmo || (currentWeapon.crit.currentAmmo != null && currentWeapon.crit.totalAmmo > 0 && !currentWeapon.OSdepleted))
							{
								break;
							}
						};
					}
					while (weap_old != currentWeapon);

					// The new selection is announced only if it changed.
					if (weap_old != currentWeapon)
					{
						NewWeaponSelect_Say(currentWeapon);
					}
				}
			}
		}
	}
}
