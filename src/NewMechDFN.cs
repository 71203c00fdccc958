/*
 * Holds a mech chassis definition as a MonoBehaviour: rig, cockpit and animation clips per gait,
 * turn rate, torso limits and box, icons, and translation and speed values for each gait. A Mech
 * takes its gait tuning from here through AnimSpeeds, which pushes the numeric animation values
 * onto it.
 */
using UnityEngine;

public class NewMechDFN : MonoBehaviour {
  public Mech.Chassis chassis;
  public GameObject rig;
  public AnimationClip stand;
  public AnimationClip step;
  public AnimationClip walk;
  public AnimationClip trot;
  public AnimationClip run;
  public AnimationClip fallenF;
  public AnimationClip getUpF;
  public AnimationClip fallenB;
  public AnimationClip getUpB;
  public AnimationClip collapser;
  public AnimationClip limp;
  public GameObject cockpit;
  public float maxTurnRate;
  public Vector3 torsoLimits;
  public bool chickenWalker;
  /// <summary>
  /// Translation and speed come in matching per-gait pairs; Limp and Limpb are separate entries.
  /// </summary>
  public float animation_Translation_Step;
  public float animation_Translation_Walk;
  public float animation_Translation_Trot;
  public float animation_Translation_Run;
  public float animation_Translation_Limp;
  public float animation_Translation_Limpb;
  public float animation_Speed_Step;
  public float animation_Speed_Walk;
  public float animation_Speed_Trot;
  public float animation_Speed_Run;
  public float animation_Speed_Limp;
  public float animation_Speed_Limpb;
  public Vector3 hipStandPosition;
  public Bounds torsoBox;
  public Sprite[] icons;

  /// <summary>
  /// Copies only the twelve translation and speed values and hipStandPosition onto mech; clips,
  /// limits, chickenWalker and the rest are not touched here. A null mech throws on the first
  /// assignment.
  /// </summary>
  internal void AnimSpeeds(Mech mech) {
    mech.animation_Translation_Step = this.animation_Translation_Step;
    mech.animation_Translation_Walk = this.animation_Translation_Walk;
    mech.animation_Translation_Trot = this.animation_Translation_Trot;
    mech.animation_Translation_Run = this.animation_Translation_Run;
    mech.animation_Translation_Limp = this.animation_Translation_Limp;
    mech.animation_Translation_Limpb = this.animation_Translation_Limpb;
    mech.animation_Speed_Step = this.animation_Speed_Step;
    mech.animation_Speed_Walk = this.animation_Speed_Walk;
    mech.animation_Speed_Trot = this.animation_Speed_Trot;
    mech.animation_Speed_Run = this.animation_Speed_Run;
    mech.animation_Speed_Limp = this.animation_Speed_Limp;
    mech.animation_Speed_Limpb = this.animation_Speed_Limpb;
    mech.hipStandPosition = this.hipStandPosition;
  }
}
