using UnityEngine;

/// <summary>
/// The locomotion of a unit: the node it stands on accelerates toward the wanted speed, turns on
/// the turn requests, follows the ground and its slope, and flies and falls while airborne.
/// Forward speed is kept apart from backward speed, which is negative.
/// </summary>
public class MovementNode : MonoBehaviour
{
    public UnitEntity unit;

    public float acceleration;
    public float deceleration;
    public float topForwardSpeed;
    public float topBackwardSpeed;
    /// <summary>
    /// The wanted speed, from topBackwardSpeed (negative) to topForwardSpeed.
    /// </summary>
    public float speedTarget;
    /// <summary>
    /// Set while a chosen throttle holds the wanted speed.
    /// </summary>
    public bool constantThrottle;
    public float speedForward;
    public float speedBackward;
    public float speedVertical;
    public bool airborne;

    public float maxTurningSpeed;
    public float turningAcceleration;
    public float turningDeceleration;
    /// <summary>
    /// The share of the turning speed lost at full speed.
    /// </summary>
    public float turningDampenByForwardSpeedRatio;
    /// <summary>
    /// The stick's turn deflection, 0 to 1.
    /// </summary>
    public float turningSpeedStick = 1;
    /// <summary>
    /// A remote pilot holds the throttle forward or backward.
    /// </summary>
    public bool net_fwdTarget;
    public bool net_bwdTarget;
    bool netThrottleHeld;
    public bool leftNeed;
    public bool rightNeed;
    public float turningSpeed_L;
    public float turningSpeed_R;

    /// <summary>
    /// The ground's normal under the node.
    /// </summary>
    public Vector3 slopeNormal = Vector3.up;
    /// <summary>
    /// Holds the node's heading, free of its parent, for slope work.
    /// </summary>
    public Transform slopeDir;
    /// <summary>
    /// How far the node moved in the last frame.
    /// </summary>
    public Vector3 finalTranslate;

    const float gravity = 9.81f;
    const float groundProbe = 2f;
    float groundHeight;

    public float speed { get { return speedForward + speedBackward; } }
    public float absoluteSpeed { get { return Mathf.Abs(speed); } }
    public float absoluteSpeedNormalized
    {
        get { return topForwardSpeed > 0 ? Mathf.Clamp01(absoluteSpeed / topForwardSpeed) : 0; }
    }
    /// <summary>
    /// Speed as a share of the top speed in its direction: negative backward.
    /// </summary>
    public float speedNormalized
    {
        get
        {
            if (speed >= 0)
                return topForwardSpeed > 0 ? speed / topForwardSpeed : 0;
            return topBackwardSpeed < 0 ? -speed / topBackwardSpeed : 0;
        }
    }
    public float absoluteTurningSpeed { get { return Mathf.Abs(turningSpeed_R - turningSpeed_L); } }
    /// <summary>
    /// The heading in degrees.
    /// </summary>
    public float nodeDirection { get { return transform.eulerAngles.y; } }
    /// <summary>
    /// Whether any turn is asked for; clearing it drops the turn requests.
    /// </summary>
    public bool allMovementNeed
    {
        get { return leftNeed || rightNeed; }
        set
        {
            leftNeed = value;
            rightNeed = value;
        }
    }

    public void SetUp()
    {
        if (slopeDir == null)
            slopeDir = new GameObject("Slope direction").transform;
        slopeDir.position = transform.position;
        slopeDir.rotation = Quaternion.Euler(0, nodeDirection, 0);
        groundHeight = transform.position.y;
    }

    /// <summary>
    /// Puts the node at a place at once, with no travel.
    /// </summary>
    public void TeleportToPosition(Vector3 position)
    {
        transform.position = position;
        groundHeight = position.y;
        finalTranslate = Vector3.zero;
        if (slopeDir != null)
            slopeDir.position = position;
    }

    /// <summary>
    /// Turns the node to a heading at once.
    /// </summary>
    public void ForceDirection(float angle)
    {
        transform.rotation = Quaternion.Euler(0, angle, 0);
        if (slopeDir != null)
            slopeDir.rotation = transform.rotation;
    }

    void OnDestroy()
    {
        if (slopeDir != null)
            Destroy(slopeDir.gameObject);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        Vector3 start = transform.position;

        // Turning: each side speeds up while asked for and slows down otherwise; the top turning
        // speed follows the stick and drops with speed.
        float turnTop = maxTurningSpeed * turningSpeedStick * (1 - turningDampenByForwardSpeedRatio * absoluteSpeedNormalized);
        turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, leftNeed ? turnTop : 0, (leftNeed && turningSpeed_L < turnTop ? turningAcceleration : turningDeceleration) * dt);
        turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, rightNeed ? turnTop : 0, (rightNeed && turningSpeed_R < turnTop ? turningAcceleration : turningDeceleration) * dt);
        transform.Rotate(0, (turningSpeed_R - turningSpeed_L) * dt, 0, Space.World);

        // A remote pilot's held throttle asks for full speed; letting go ends it unless a chosen
        // throttle holds the speed.
        if (net_fwdTarget)
            speedTarget = topForwardSpeed;
        else if (net_bwdTarget)
            speedTarget = topBackwardSpeed;
        else if (netThrottleHeld && !constantThrottle)
            speedTarget = 0;
        netThrottleHeld = net_fwdTarget || net_bwdTarget;

        // Speed: only on the ground. A change of direction first brakes the other way to 0.
        if (!airborne)
        {
            float target = Mathf.Clamp(speedTarget, Mathf.Min(topBackwardSpeed, 0), Mathf.Max(topForwardSpeed, 0));
            if (target >= 0)
            {
                speedBackward = Mathf.MoveTowards(speedBackward, 0, deceleration * dt);
                if (speedBackward == 0)
                    speedForward = Mathf.MoveTowards(speedForward, target, (target > speedForward ? acceleration : deceleration) * dt);
            }
            else
            {
                speedForward = Mathf.MoveTowards(speedForward, 0, deceleration * dt);
                if (speedForward == 0)
                    speedBackward = Mathf.MoveTowards(speedBackward, target, (target < speedBackward ? acceleration : deceleration) * dt);
            }
        }

        Vector3 position = start + transform.forward * speed * dt;
        if (airborne)
        {
            speedVertical -= gravity * dt;
            position.y += speedVertical * dt;
        }

        // Ground: the node stands on solid ground found below it and lands on it from a jump or a
        // fall. Without ground below, the last ground height holds it.
        RaycastHit hit;
        bool grounded = Physics.Raycast(position + Vector3.up * groundProbe, Vector3.down, out hit, Mathf.Infinity, Main.layer_solidGround);
        float floor = grounded ? hit.point.y : groundHeight;
        if (grounded)
            slopeNormal = hit.normal;
        if (airborne)
        {
            if (position.y <= floor && speedVertical <= 0)
            {
                position.y = floor;
                airborne = false;
                speedVertical = 0;
            }
        }
        else
        {
            if (grounded && floor < position.y - groundProbe)
            {
                airborne = true;
            }
            else
            {
                position.y = floor;
            }
        }
        if (!airborne)
            groundHeight = position.y;

        transform.position = position;
        finalTranslate = position - start;
        if (slopeDir != null)
        {
            slopeDir.position = position;
            slopeDir.rotation = Quaternion.Euler(0, nodeDirection, 0);
        }
    }
}
