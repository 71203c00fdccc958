/*
 * Turns player input and an autopilot into movement, aiming and targeting for a mech, and also
 * handles weapon-group and ammo cycling, radar visibility shared over C3 links, and heat. AI()
 * runs AutoPilot, which picks a target through TargetIdleSearch and EnemyMechTargetCycle, twists
 * the torso toward it, and then drives through EngageTowardsTaskUnit, FollowPath and
 * DriveTowardsPoint. Those driving helpers all act on a MovementNode's steering flags and
 * speedTarget. The state shared between these calls is target, task, the cached path and mNode.
 * ResetAllMovementNeed runs after the driving step, so it overrides any movement set earlier in
 * the same frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

public partial class Mech : MonoBehaviour
{
	/// <summary>
	/// In Single or Linked mode this defers to NextWeapon. In Group mode it steps weaponGroup
	/// through Group1 to Group6 and back to Group1, with None jumping to Group1. It keeps stepping
	/// until it reaches a group holding a functional weapon that has unlimited ammo, or loaded ammo
	/// with totalAmmo above zero and OSdepleted false.
	/// </summary>
	private void NextWeaponOrGroup()
	{
		switch (fireMode)
		{
			case UnitEntity.FireMode.Single:
			case UnitEntity.FireMode.Linked:
				NextWeapon(true, false);
				break;
			case UnitEntity.FireMode.Group:
				// This caps the search at ten advances, so every one of the six groups is tried.
				// If none is usable, the loop stops after the tenth step: starting from Group1 it
				// ends on Group5.
				byte stepsLeft = 10;
				bool groupUsable;
				do
				{
					stepsLeft--;
					switch (weaponGroup)
					{
						case Critical.Group.Group1:
							weaponGroup = Critical.Group.Group2;
							break;
						case Critical.Group.Group2:
							weaponGroup = Critical.Group.Group3;
							break;
						case Critical.Group.Group3:
							weaponGroup = Critical.Group.Group4;
							break;
						case Critical.Group.Group4:
							weaponGroup = Critical.Group.Group5;
							break;
						case Critical.Group.Group5:
							weaponGroup = Critical.Group.Group6;
							break;
						case Critical.Group.None:
						case Critical.Group.Group6:
							weaponGroup = Critical.Group.Group1;
							break;
					}
					groupUsable = false;
					foreach (Weapon weapon in weapons.Values)
					{
						// Membership is a bit test, so a weapon whose group has several bits set
						// counts for each of those groups.
						if ((weapon.crit.group & weaponGroup) != Critical.Group.None && weapon.crit.functional)
						{
							if (weapon.crit.unlimitedAmmo)
							{
								groupUsable = true;
								break;
							}
							if (weapon.crit.currentAmmo != null && weapon.crit.totalAmmo > 0 && !weapon.OSdepleted)
							{
								groupUsable = true;
								break;
							}
						}
					}
				}
				while (!groupUsable && stepsLeft > 0);
				break;
		}
	}

	/// <summary>
	/// Each input helper returns a neutral value unless this mech is player-controlled and
	/// MainUI.interfaceBusy is false, so AI mechs never read the shared input axes.
	/// </summary>
	private float InputNeedThrottle()
	{
		if (controlMode == UnitEntity.ControlMode.Player && !MainUI.interfaceBusy)
		{
			return Main.inputAxes.upDown;
		}
		return 0f;
	}

	private float InputNeedTurn()
	{
		if (controlMode == UnitEntity.ControlMode.Player && !MainUI.interfaceBusy)
		{
			return Main.inputAxes.leftRightP;
		}
		return 0f;
	}

	/// <summary>
	/// Unlike the other helpers, this one ignores MainUI.interfaceBusy, so a key press still counts
	/// while the interface is busy.
	/// </summary>
	private bool InputNeedAnyButtonDown()
	{
		return controlMode == UnitEntity.ControlMode.Player && Keyboard.current.anyKey.wasPressedThisFrame;
	}

	/// <summary>
	/// iName indexes reader.inputs.actions. This helper is true only on the frame of the press,
	/// while InputNeedButton stays true for every frame the action is held.
	/// </summary>
	private bool InputNeedButtonDown(string iName)
	{
		return controlMode == UnitEntity.ControlMode.Player && !MainUI.interfaceBusy && reader.inputs.actions[iName].WasPressedThisFrame();
	}

	private bool InputNeedButton(string iName)
	{
		return controlMode == UnitEntity.ControlMode.Player && !MainUI.interfaceBusy && reader.inputs.actions[iName].IsPressed();
	}

	/// <summary>
	/// Only weapons with ammoUsed set and recharge exactly 1 switch ammo, and each one that does
	/// has its recharge reset to 0. The result is true if at least one weapon switched; in Group
	/// mode every weapon sharing a bit with weaponGroup is tried.
	/// </summary>
	public bool NextAmmo()
	{
		bool result = false;
		switch (fireMode)
		{
			case UnitEntity.FireMode.Single:
			case UnitEntity.FireMode.Linked:
				if (currentWeapon != null && currentWeapon.ammoUsed != null && currentWeapon.recharge == 1f)
				{
					currentWeapon.crit.NextAmmo();
					currentWeapon.recharge = 0f;
					result = true;
				}
				break;
			case UnitEntity.FireMode.Group:
				foreach (Weapon weapon in weapons.Values)
				{
					if ((weapon.crit.group & weaponGroup) != Critical.Group.None && weapon.ammoUsed != null && weapon.recharge == 1f)
					{
						weapon.crit.NextAmmo();
						weapon.recharge = 0f;
						result = true;
					}
				}
				break;
		}
		return result;
	}

	public ReticleZoom retZoom
	{
		get
		{
			// AI mechs get null here, which makes reticleZoomed false for them.
			if (controlMode != UnitEntity.ControlMode.Player)
			{
				return null;
			}
			return ui.retZoom;
		}
	}

	public bool reticleZoomed
	{
		get
		{
			return retZoom != null && retZoom.mode == ReticleZoom.Mode.Open;
		}
	}

	public float maxInstability
	{
		get
		{
			// Tonnage maps to a 0–1 factor between 30 and 80 tons, and the result blends the base
			// up to one and a half times the base. For a 55-ton mech with no gyro, the base is 3
			// and the result is 3.75.
			float tonnageFactor = Mathf.Clamp01(Main.Remap(tonnage, 30f, 80f, 0f, 1f));
			float baseInstability = 3f;
			if (variant.gyro != null)
			{
				if (variant.gyro.functional)
				{
					// A functional gyro with customInt1 of 3 raises the base from 3 to 3.45. A
					// nonfunctional gyro makes the result 0 at any tonnage.
					if (variant.gyro.customInt1 == 3)
					{
						baseInstability += baseInstability * 0.15f;
					}
				}
				else
				{
					baseInstability = 0f;
				}
			}
			return Mathf.Lerp(baseInstability, baseInstability * 1.5f, tonnageFactor);
		}
	}

	public bool CanSeeOnRadar(UnitEntity b)
	{
		// Inside 1000 units the answer comes only from direct detection, and C3 sharing is never
		// consulted. The target must pass CanDetectOnRadar and also be powered, or be unpowered
		// while this mech has activeProbe, or be alive and within 120 units.
		if (Vector3.Distance(torso.position, b.mainBody.position) < 1000f)
		{
			if (unit.CanDetectOnRadar(b, Radar.radarFeed) && (b.power || (!b.power && activeProbe) || (b.alive && Vector3.Distance(torso.position, b.mainBody.position) < 120f)))
			{
				return b.alive;
			}
			return false;
		}
		// Beyond 1000 units, visibility comes only from C3 enemy lists. A master checks the
		// enemies of its allied slaves and of other masters; a slave, handled below, checks its
		// allied masters. A mech that is both runs both checks.
		if (c3Master)
		{
			foreach (Mech alliedSlave in variant.c3MasterComs.alliedSlaves)
			{
				if (alliedSlave != this && alliedSlave.c3Slave)
				{
					foreach (Mech slaveEnemy in alliedSlave.variant.c3SlaveComs.enemies)
					{
						if (b == slaveEnemy.unit)
						{
							return true;
						}
					}
				}
			}
			foreach (Mech c3m in variant.c3MasterComs.alliedMasters)
			{
				if (c3m != this && c3m.c3Master)
				{
					foreach (Mech masterEnemy in c3m.variant.c3MasterComs.enemies)
					{
						if (b == masterEnemy.unit)
						{
							return true;
						}
					}
				}
			}
		}
		if (!c3Slave)
		{
			return false;
		}
		foreach (Mech alliedMaster in variant.c3SlaveComs.alliedMasters)
		{
			if (alliedMaster != this && alliedMaster.c3Master)
			{
				foreach (Mech masterEnemy in alliedMaster.variant.c3MasterComs.enemies)
				{
					if (b == masterEnemy.unit)
					{
						return true;
					}
				}
				foreach (Mech masterSlave in alliedMaster.variant.c3MasterComs.alliedSlaves)
				{
					if (b == masterSlave.unit && masterSlave != this)
					{
						foreach (Mech slaveEnemy in masterSlave.variant.c3SlaveComs.enemies)
						{
							if (b == slaveEnemy.unit)
							{
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Nothing happens without sensors. A target that is no longer an enemy, or is dead, is dropped
	/// first, so the branches below see either no target or a valid one.
	/// </summary>
	public void EnemyMechTargetCycle()
	{
		if (!sensors)
		{
			return;
		}
		if (targetUnit != null && !iff.IsEnemy(targetUnit.iff))
		{
			target = null;
		}
		if (targetUnit != null && !targetUnit.alive)
		{
			target = null;
		}
		if (targetUnit == null)
		{
			// A cleared target is replaced first by the first enemy in targetedBy that is alive
			// and powered. If there is none, the nearest visible mech is used, then vehicle, then
			// turret.
			foreach (UnitEntity unitEntity in targetedBy)
			{
				if (unitEntity.iff.IsEnemy(iff) && unitEntity.alive && unitEntity.power && unitEntity != unit)
				{
					target = unitEntity;
					break;
				}
			}
			if (target != null)
			{
				return;
			}
			UnitEntity nearestEnemyUnit = GetNearestEnemyUnit(true, UnitEntity.UnitType.Mech);
			if (nearestEnemyUnit == null)
			{
				nearestEnemyUnit = GetNearestEnemyUnit(true, UnitEntity.UnitType.Vehicle);
			}
			if (nearestEnemyUnit == null)
			{
				nearestEnemyUnit = GetNearestEnemyUnit(true, UnitEntity.UnitType.Turret);
			}
			if (nearestEnemyUnit != null)
			{
				target = nearestEnemyUnit;
				return;
			}
		}
		else
		{
			UnitEntity originalTarget = targetUnit;
			switch (controlMode)
			{
				case UnitEntity.ControlMode.AI:
				case UnitEntity.ControlMode.NetAILocal:
					// An AI whose target is not aiming back at it switches to the first enemy mech
					// in Main.reader.mechs that is aiming at it.
					if (targetUnit.targetUnit != unit)
					{
						foreach (Mech mech in Main.reader.mechs)
						{
							if (mech != this && iff.IsEnemy(mech.iff) && mech.state != Mech.State.Destroyed && mech.power && mech.targetUnit == unit)
							{
								target = mech.unit;
								break;
							}
						}
					}
					break;
			}
			if (originalTarget == targetUnit)
			{
				// When the target was not changed above, the next candidate is taken from enemy
				// mechs within 1000 units, in Main.reader.mechs order.
				LinkedList<UnitEntity> nearbyEnemies = new LinkedList<UnitEntity>();
				foreach (Mech mech in Main.reader.mechs)
				{
					if (mech != this && iff.IsEnemy(mech.iff) && (mech.power || (!mech.power && activeProbe)) && Vector3.Distance(mech.mNode.transform.position, mNode.transform.position) < 1000f)
					{
						nearbyEnemies.AddLast(mech.unit);
					}
				}
				// Find returns null when the current target is not in the list, for example a
				// vehicle or a mech beyond 1000 units, and then no cycling happens. With the list
				// A, B, C and current target C, the loop wraps to A; with a single entry it
				// returns to the original target.
				LinkedListNode<UnitEntity> next = nearbyEnemies.Find(targetUnit);
				while (next != null)
				{
					next = next.Next ?? next.List.First;
					if (next.Value == originalTarget || (next.Value.iff.IsEnemy(iff) && (next.Value.power || (!next.Value.power && activeProbe))))
					{
						break;
					}
				}
				if (next != null)
				{
					target = next.Value;
				}
			}
		}
	}

	/// <summary>
	/// Returns null without sensors or before _began. Candidates must be alive, hostile, not this
	/// unit, powered or caught by activeProbe, of specificType when specific is set, and visible
	/// through CanSeeOnRadar.
	/// </summary>
	public UnitEntity GetNearestEnemyUnit(bool specific = false, UnitEntity.UnitType specificType = UnitEntity.UnitType.Mech)
	{
		if (!sensors || !_began)
		{
			return null;
		}
		float nearestDistance = 1000f;
		UnitEntity result = null;
		foreach (UnitEntity unitEntity in Main.reader.units)
		{
			if (!(!unitEntity.iff.IsEnemy(iff) || !unitEntity.alive || unitEntity == unit) && (unitEntity.power || (!unitEntity.power && activeProbe)) && (!specific || (specific && specificType == unitEntity.unitType)))
			{
				float distance = Vector3.Distance(unitEntity.transform.position, mNode.transform.position);
				if (CanSeeOnRadar(unitEntity))
				{
					// The first visible candidate is accepted at any distance, because
					// nearestDistance is overwritten here. Only later candidates must be closer.
					if (result == null)
					{
						result = unitEntity;
						nearestDistance = distance;
					}
					else if (distance < nearestDistance)
					{
						result = unitEntity;
						nearestDistance = distance;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null when the path has no nodes left, which makes EngageTowardsTaskUnit build a new
	/// one on its next call.
	/// </summary>
	public static AStar.Path FollowPath(MovementNode mNode, AStar.Path path)
	{
		if (path == null)
		{
			return null;
		}
		mNode.allMovementNeed = false;
		path.Update();
		if (path.currentPath.Count > 0)
		{
			AStar.Node waypoint = path.currentPath.Last.Value;
			// Zeroing the local y places the waypoint on mNode's horizontal plane, so height
			// differences do not change the steering angle or the distance.
			Vector3 position = mNode.transform.InverseTransformPoint(waypoint.position);
			position.y = 0f;
			position = mNode.transform.TransformPoint(position);
			DriveTowardsPoint(mNode, position, 7.5f, 0f, path.checkDistance);
		}
		else
		{
			path = null;
		}
		return path;
	}

	/// <summary>
	/// When a dead target is dropped, the task target is also cleared, but only if the task was
	/// aimed at that same unit.
	/// </summary>
	private void TargetIdleSearch()
	{
		if (target == null)
		{
			EnemyMechTargetCycle();
			return;
		}
		if (targetUnit != null && !targetUnit.alive)
		{
			if (task.mTarget == targetUnit)
			{
				task.target = null;
			}
			target = null;
		}
	}

	public void AI ()
	{
		if (controlMode == UnitEntity.ControlMode.AI || controlMode == UnitEntity.ControlMode.NetAILocal)
		{
			AutoPilot();
		}
	}

	/// <summary>
	/// A powered-down mech restarts once heat falls below 30. A Fallen mech begins getting up after
	/// its animator's customTimer reaches 1.
	/// </summary>
	private void AutoPilot()
	{
		if (state == State.Destroyed)
		{
			ResetAllMovementNeed();
			return;
		}
		if (!power && heat < 30f)
		{
			power = true;
		}
		if (power)
		{
			if (state == State.Fallen && myAnimator.customTimer >= 1f)
			{
				state = State.GetUp;
			}
			switch (task.taskType)
			{
			case Task.TaskType.None:
			case Task.TaskType.FullEngage:
			case Task.TaskType.EngageAtWill:
				TargetIdleSearch();
				switch (task.taskType)
				{
				// In None and FullEngage, the task follows the chosen target, and a None task is
				// promoted to FullEngage. EngageAtWill keeps its own task target.
				case Task.TaskType.None:
				case Task.TaskType.FullEngage:
					if (target != null && target != task.target)
					{
						task.target = target;
					}
					if (task.taskType == Task.TaskType.None)
					{
						task.taskType = Task.TaskType.FullEngage;
					}
					break;
				}
				break;
			}

			switch (task.taskType)
			{
				case Task.TaskType.None:
				case Task.TaskType.FullEngage:
				case Task.TaskType.EngageAtWill:
					if (targetUnit != null)
					{
						// torso.rotation is put back to the value read here, so this block changes
						// only torsoTwist.
						Quaternion rotation = torso.rotation;
						float yawToTarget = Main.SignedVectorAngle(-torso.parent.forward, (targetUnit.mainBody.position - torso.parent.position).normalized, torso.parent.up);
						Vector3 from = torso.parent.InverseTransformPoint(targetUnit.mainBody.position);
						// from and to start equal; flattening from removes the vertical component,
						// so pitchToTarget is the pitch to the target measured about the local right axis.
						Vector3 to = torso.parent.InverseTransformPoint(targetUnit.mainBody.position);
						from.y = 0f;
						float pitchToTarget = Main.SignedVectorAngle(from, to, Vector3.right);
						float twistRate = 240f;
						// Each twist axis moves at most 240 degrees a second, which is 4 degrees
						// in a 1/60 s frame.
						torsoTwist.x = Mathf.MoveTowards(torsoTwist.x, -yawToTarget, Time.deltaTime * twistRate);
						torsoTwist.y = Mathf.MoveTowards(torsoTwist.y, -pitchToTarget, Time.deltaTime * twistRate);
						torso.rotation = rotation;
					}
					break;
			}

			switch (task.taskType)
			{
				case Task.TaskType.Escort:
					EngageTowardsTaskUnit();
					break;
				case Task.TaskType.EngageAtWill:
				case Task.TaskType.FullEngage:
					if (task.mTarget != null)
					{
						// Beyond 90 units the mech closes in. Within 90 units and with line of
						// sight, it drives to a point 10 units from the target. That point is
						// offset along a random blend of the task target's right and forward axes,
						// picked again on every call.
						if (Vector3.Distance(task.mBody.position, torso.position) > 90f)
						{
							EngageTowardsTaskUnit();
						}
						else if (CanSeePoint(targetMainBodyCenter))
						{
							DriveTowardsPoint(mNode, task.mBody.position - Vector3.Slerp(task.mTarget.transform.right, task.mTarget.transform.forward, Random.Range(0f, 1f)) * 10f, 0f, 0f, 20f);
						}
						else
						{
							EngageTowardsTaskUnit();
						}
					}
					break;
			}
		}

		// These resets run after the driving code above, so a mech that is not in Motion, or has
		// no target or task target, ends the frame with no movement.
		if (state != State.Motion)
		{
			ResetAllMovementNeed();
		}
		else if (targetUnit == null)
		{
			ResetAllMovementNeed();
		}
		if (task.target == null)
		{
			ResetAllMovementNeed();
		}
	}

	private void AI_Aim()
	{
		if (controlMode != UnitEntity.ControlMode.AI && controlMode != UnitEntity.ControlMode.NetAILocal)
		{
			return;
		}
		if (targetMainBody != null)
		{
			float maxScatter = 5f;
			aimInaccuracyTimer = Mathf.MoveTowards(aimInaccuracyTimer, 0f, Time.deltaTime);
			if (aimInaccuracyTimer == 0f)
			{
				// Every 0.5–1.5 s a new random aim offset is picked. Its radius grows from 1 at 30
				// units or closer to 5 at 120 units or farther; at 75 units it is 3.
				aimInaccuracyMax = Random.insideUnitSphere * Mathf.Clamp(Main.Remap(Vector3.Distance(torso.position, targetMainBody.position), 30f, 120f, 1f, maxScatter), 1f, maxScatter);
				aimInaccuracyTimer = Random.Range(0.5f, 1.5f);
			}
			aimInaccuracy = Vector3.MoveTowards(aimInaccuracy, aimInaccuracyMax, Time.deltaTime * 10f);
			Vector3 aimOffset = aimPoint.position - torso.position;
			Quaternion fromRotation = Quaternion.LookRotation(-torso.forward, torso.up);
			Quaternion toRotation = Quaternion.LookRotation(aimOffset.normalized, torso.up);
			// The aim point is first held within 90 degrees of -torso.forward. Then it turns
			// toward the clamped target direction by at most a quarter of pi radians, 45 degrees,
			// and its length changes by at most 30 units per call.
			Vector3 clampedDirection = Quaternion.RotateTowards(fromRotation, toRotation, 90f) * Vector3.forward;
			aimOffset = clampedDirection.normalized * aimOffset.magnitude;
			aimPoint.position = torso.position + aimOffset;
			Vector3 targetOffset = targetMainBody.transform.position + aimInaccuracy - torso.position;
			Quaternion fromRotation2 = Quaternion.LookRotation(-torso.forward, torso.up);
			Quaternion toRotation2 = Quaternion.LookRotation(targetOffset.normalized, torso.up);
			clampedDirection = Quaternion.RotateTowards(fromRotation2, toRotation2, 90f) * Vector3.forward;
			targetOffset = clampedDirection.normalized * targetOffset.magnitude;
			aimPoint.position = torso.position + Vector3.RotateTowards(aimPoint.position - torso.position, targetOffset, 0.7853982f, 30f);
			return;
		}
		// With no target, the aim point drifts at 60 units a second to a spot 30 units along
		// -torso.forward.
		aimPoint.position = Vector3.MoveTowards(aimPoint.position, torso.position + -torso.forward * 30f, Time.deltaTime * 60f);
		shit = Vector3.MoveTowards(shit, Vector3.zero, 60f * Time.deltaTime);
	}

	public void ResetAllMovementNeed()
	{
		mNode.allMovementNeed = false;
		// Dropping the path here means the next EngageTowardsTaskUnit call builds a new one.
		path = null;
		mNode.speedTarget = 0f;
	}

	public bool CanSeePoint(Vector3 point)
	{
		return CanSeePoint(point, torso.position);
	}

	public static bool CanSeePoint(Vector3 point, Vector3 from)
	{
		RaycastHit raycastHit;
		int layerMask = -65029;
		// The ray stops 10 units short of the point, so colliders in those last 10 units do not
		// count as blocking.
		return !Physics.Raycast(from, point - from, out raycastHit, Vector3.Distance(from, point) - 10f, layerMask);
	}

	/// <summary>
	/// The angle is signed about mNode's up axis. With faceAngle 5, an angle of 12 sets leftNeed,
	/// and any angle within ±5 clears both flags.
	/// </summary>
	public static float SteerTowardsPoint(MovementNode mNode, Vector3 point, float faceAngle, bool apply = true)
	{
		float angleToPoint = Main.SignedVectorAngle(mNode.transform.forward, (point - mNode.transform.position).normalized, mNode.transform.up);
		if (apply)
		{
			mNode.rightNeed = (angleToPoint < -faceAngle);
			mNode.leftNeed = (angleToPoint > faceAngle);
		}
		return angleToPoint;
	}

	public static float SteerTowardsPoint(MovementNode mNode, Vector3 point, float faceAngle, float away, bool apply = true)
	{
		float angleToPoint = Main.SignedVectorAngle(mNode.transform.forward, (point - mNode.transform.position).normalized, mNode.transform.up);
		// Adding away moves where steering settles. With away 30, the flags clear when the raw
		// angle to the point is near -30.
		angleToPoint += away;
		if (apply)
		{
			mNode.rightNeed = (angleToPoint < -faceAngle);
			mNode.leftNeed = (angleToPoint > faceAngle);
		}
		return angleToPoint;
	}

	public static AStar.Path GetPathToSubject(MovementNode mNode, GameObject sbj, Vector3 followerPosition)
	{
		AStar.Path result = null;
		// Returns null when ClosestToPoint finds no net for the follower's position.
		AStar.Net net = AStar.Net.ClosestToPoint(Main.reader.world.aiNets, followerPosition, false);
		if (net != null)
		{
			result = new AStar.Path(mNode.gameObject, 20f);
			result.BuildPath(mNode.transform.position, sbj.transform.position, net);
		}
		return result;
	}

	public void EngageTowardsTaskUnit()
	{
		if (task.mTarget == null)
		{
			return;
		}
		float distance = Vector3.Distance(torso.position, task.mBody.position);
		bool driveStraight = false;
		RaycastHit raycastHit;
		int layerMask = -517;
		// When the ray to the task body hits something, the mech follows a path. The path is
		// cached in the path field across calls and rebuilt only after it has been cleared. If no
		// path can be built, it falls back to driving straight.
		if (Physics.Raycast(torso.position, task.mBody.position - torso.position, out raycastHit, distance, layerMask))
		{
			if (path == null)
			{
				path = GetPathToSubject(mNode, task.mTarget.transform.gameObject, torso.position);
			}
			if (path != null)
			{
				path = FollowPath(mNode, path);
			}
			else
			{
				driveStraight = true;
			}
		}
		else
		{
			path = null;
			driveStraight = true;
		}
		if (driveStraight)
		{
			// faceAngle narrows from 80 degrees at 20 units or closer to 5 degrees at 40 or
			// farther; at 30 units it is 42.5.
			float distanceFactor = Mathf.Clamp01(Main.Remap(distance, 20f, 40f, 0f, 1f));
			float faceAngle = Mathf.Lerp(80f, 5f, distanceFactor);
			DriveTowardsPoint(mNode, task.mTarget.transform.transform.position, faceAngle, 20f, 20f);
		}
	}

	public static void DriveTowardsPoint(MovementNode mNode, Vector3 point, float faceAngle, float approachMargin = 0f, float maxDist = 20f)
	{
		float targetSpeed = mNode.speedTarget;
		float angleToPoint = SteerTowardsPoint(mNode, point, faceAngle, false);
		float distance = Mathf.Clamp(Vector3.Distance(point, mNode.transform.position), approachMargin, float.PositiveInfinity);
		// Heading factor: 1 when facing the point, 0 at 24.5 degrees off, and negative (down to -1
		// at 49 degrees) beyond that. Multiplied by distance, this selects full forward at 0.5 or
		// more, or reverse at -0.5 or less. Otherwise the previous speed target is kept, scaled by
		// the average of headingFactor and 1.
		float headingFactor = Mathf.Clamp(Main.Remap(Mathf.Abs(angleToPoint), 0f, 24.5f, 1f, 0f), -1f, 1f);
		float driveFactor = headingFactor * Mathf.Clamp01(Main.Remap(distance, approachMargin, maxDist, 0f, 1f));
		// For example, at 12.25 degrees off and at least maxDist away, driveFactor is 0.5. That
		// selects top forward speed, and the result is 0.75 of topForwardSpeed.
		SteerTowardsPoint(mNode, point, faceAngle, true);
		if (driveFactor >= 0.5f)
		{
			targetSpeed = mNode.topForwardSpeed;
		}
		if (driveFactor <= -0.5f && mNode.speedForward > mNode.speedBackward)
		{
			targetSpeed = -mNode.topBackwardSpeed;
		}
		mNode.speedTarget = targetSpeed * Mathf.Lerp(headingFactor, 1f, 0.5f);
	}

	private void HeatUpdate()
	{
		// Heat is not simulated here for remote AI or online players. When skipCoolingThisCycle is
		// set, that frame only clears the flag.
		if (remoteAIorOnlinePlayer)
		{
			return;
		}
		if (!skipCoolingThisCycle)
		{
			float deltaTime = Time.deltaTime;
			if (heat > 0f)
			{
				if (power)
				{
					// While powered, moving at top forward speed adds 3 heat points a second. With
					// no ambient heat and heatsinkPower 2, that nets 1 point a second.
					heat += Outside_Heatpoints * deltaTime + mNode.absoluteSpeed * 3f / mNode.topForwardSpeed * deltaTime - deltaTime * heatsinkPower;
				}
				else
				{
					// Unpowered, there is no movement heat, and heatsinks cool at twice their
					// rate.
					heat += Outside_Heatpoints * deltaTime - 2f * deltaTime * heatsinkPower;
				}
			}
			else
			{
				// Heat at or below zero is reset to 0 instead of being updated, so engine damage
				// below is the only source that can raise it from zero.
				heat = 0f;
			}
			if (variant.engine != null)
			{
				// Engine damage adds heat each second: 0 with no hits, rising to 15 at three times
				// Critical.criticalHitMultiplier.
				heat += Main.Remap(variant.engine.hits, 0f, 3f * Critical.criticalHitMultiplier, 0f, 15f) * deltaTime;
				return;
			}
		}
		else
		{
			skipCoolingThisCycle = false;
		}
	}

	private float temperature
	{
		get
		{
			return Main.temperature;
		}
	}

	private float Outside_Heatpoints
	{
		get
		{
			// Ambient heat is negative below -30 and positive above 50, at one point a second per
			// 10 degrees beyond each limit. Between them it is zero.
			if (temperature < -30f)
			{
				return (this.temperature + 30f) / 10f;
			}
			// At 70 degrees this gives 2 heat points a second; at -50 the branch above gives -2.
			if (temperature > 50f)
			{
				return (temperature - 50f) / 10f;
			}
			return 0f;
		}
	}

	public int heatsinkNumber
	{
		get
		{
			return _heatsinkNumber;
		}
	}

	/// <summary>
	/// This is the per-second cooling rate that HeatUpdate subtracts, doubled when the mech is
	/// unpowered.
	/// </summary>
	public float heatsinkPower
	{
		get
		{
			return _heatsinkPower;
		}
	}
}
