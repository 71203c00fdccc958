// Stand-in for the game-data library's animation definitions (Mech3DotNet.Types.Anim), one per block of a world's
// anim.zbd archive, read by Mech3DotNet.Zbd.AnimMw.
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Mech3DotNet.Types.Anim.Events;

namespace Mech3DotNet.Types.Anim
{
    public enum AnimActivation { WeaponHit, CollideHit, WeaponOrCollideHit, OnCall, OnStartup }

    public enum SeqActivation { Initial, OnCall }

    public class NamePtr
    {
        public string name;
    }

    public class AnimDef
    {
        /// <summary>Name of the scene node the animation runs from.</summary>
        public string name;
        public NamePtr animName;
        public NamePtr animRoot;
        public string fileName;
        public float health;
        public float? resetTime;
        public AnimActivation activation;
        public Execution execution;
        public List<ActivationPrereq> activPrereqs;
        public List<NamePtr> nodes;
        public List<NamePtr> lights;
        public List<NamePtr> objects;
        public List<NamePtr> staticSounds;
        public ResetState resetState;
        public List<SeqDef> sequences = new List<SeqDef>();
    }

    public class SeqDef
    {
        public string name;
        public SeqActivation activation;
        public List<Event> events = new List<Event>();
    }

    public class ResetState
    {
        public List<Event> events = new List<Event>();
    }

    /// <summary>Limits when the animation may be called.</summary>
    [JsonConverter(typeof(UnionConverter<Execution, Execution.Variants>))]
    public class Execution : Union<Execution.Variants>
    {
        public enum Variants { [Payload(typeof(MinMax))] ByRange, ByZone, None }
        public MinMax AsByRange() { return As<MinMax>(Variants.ByRange); }
    }

    public class PrereqRef
    {
        public string name;
    }

    [JsonConverter(typeof(UnionConverter<ActivationPrereq, ActivationPrereq.Variants>))]
    public class ActivationPrereq : Union<ActivationPrereq.Variants>
    {
        public enum Variants { [Payload(typeof(PrereqRef))] Animation, [Payload(typeof(PrereqRef))] Object, [Payload(typeof(PrereqRef))] Parent }
        public PrereqRef AsAnimation() { return As<PrereqRef>(Variants.Animation); }
        public PrereqRef AsObject() { return As<PrereqRef>(Variants.Object); }
        public PrereqRef AsParent() { return As<PrereqRef>(Variants.Parent); }
    }
}

namespace Mech3DotNet.Types.Anim.Events
{
    public enum StartOffset { Animation, Sequence, Event }

    public struct EventStart
    {
        public StartOffset offset;
        public float time;
    }

    public class Event
    {
        public EventData data;
        public EventStart? start;
    }

    /// <summary>One event of a sequence: a union of the event types.</summary>
    [JsonConverter(typeof(UnionConverter<EventData, EventData.Variants>))]
    public class EventData : Union<EventData.Variants>
    {
        public enum Variants
        {
            [Payload(typeof(Sound))] Sound,
            [Payload(typeof(SoundNode))] SoundNode,
            [Payload(typeof(LightState))] LightState,
            [Payload(typeof(LightAnimation))] LightAnim,
            [Payload(typeof(ObjectActiveState))] ObjectActiveState,
            [Payload(typeof(ObjectTranslateState))] ObjectTranslateState,
            [Payload(typeof(ObjectScaleState))] ObjectScaleState,
            [Payload(typeof(ObjectRotateState))] ObjectRotateState,
            [Payload(typeof(ObjectMotion))] ObjectMotion,
            [Payload(typeof(ObjectMotionFromTo))] ObjectMotionFromTo,
            [Payload(typeof(ObjectMotionSiScript))] ObjectMotionScript,
            [Payload(typeof(ObjectOpacityState))] ObjectOpacityState,
            [Payload(typeof(ObjectOpacityFromTo))] ObjectOpacityFromTo,
            [Payload(typeof(ObjectAddChild))] ObjectAddChild,
            [Payload(typeof(ObjectConnector))] ObjectConnector,
            [Payload(typeof(CallObjectConnector))] CallObjectConnector,
            [Payload(typeof(CallSequence))] CallSequence,
            [Payload(typeof(StopSequence))] StopSequence,
            [Payload(typeof(CallAnimation))] CallAnimation,
            [Payload(typeof(StopAnimation))] StopAnimation,
            [Payload(typeof(ResetAnimation))] ResetAnimation,
            [Payload(typeof(InvalidateAnimation))] InvalidateAnimation,
            [Payload(typeof(FogState))] FogState,
            [Payload(typeof(Loop))] Loop,
            [Payload(typeof(If))] If,
            Else,
            [Payload(typeof(ElseIf))] Elif,
            Endif,
            [Payload(typeof(PufferState))] PufferThing,
        }

        public Sound AsSound() { return As<Sound>(Variants.Sound); }
        public SoundNode AsSoundNode() { return As<SoundNode>(Variants.SoundNode); }
        public LightState AsLightState() { return As<LightState>(Variants.LightState); }
        public LightAnimation AsLightAnimation() { return As<LightAnimation>(Variants.LightAnim); }
        public ObjectActiveState AsObjectActiveState() { return As<ObjectActiveState>(Variants.ObjectActiveState); }
        public ObjectTranslateState AsObjectTranslateState() { return As<ObjectTranslateState>(Variants.ObjectTranslateState); }
        public ObjectScaleState AsObjectScaleState() { return As<ObjectScaleState>(Variants.ObjectScaleState); }
        public ObjectRotateState AsObjectRotateState() { return As<ObjectRotateState>(Variants.ObjectRotateState); }
        public ObjectMotion AsObjectMotion() { return As<ObjectMotion>(Variants.ObjectMotion); }
        public ObjectMotionFromTo AsObjectMotionFromTo() { return As<ObjectMotionFromTo>(Variants.ObjectMotionFromTo); }
        public ObjectMotionSiScript AsObjectMotionSIScript() { return As<ObjectMotionSiScript>(Variants.ObjectMotionScript); }
        public ObjectOpacityState AsObjectOpacityState() { return As<ObjectOpacityState>(Variants.ObjectOpacityState); }
        public ObjectOpacityFromTo AsObjectOpacityFromTo() { return As<ObjectOpacityFromTo>(Variants.ObjectOpacityFromTo); }
        public ObjectAddChild AsObjectAddChild() { return As<ObjectAddChild>(Variants.ObjectAddChild); }
        public CallSequence AsCallSequence() { return As<CallSequence>(Variants.CallSequence); }
        public StopSequence AsStopSequence() { return As<StopSequence>(Variants.StopSequence); }
        public CallAnimation AsCallAnimation() { return As<CallAnimation>(Variants.CallAnimation); }
        public StopAnimation AsStopAnimation() { return As<StopAnimation>(Variants.StopAnimation); }
        public ResetAnimation AsResetAnimation() { return As<ResetAnimation>(Variants.ResetAnimation); }
        public InvalidateAnimation AsInvalidateAnimation() { return As<InvalidateAnimation>(Variants.InvalidateAnimation); }
        public FogState AsFogState() { return As<FogState>(Variants.FogState); }
        public Loop AsLoop() { return As<Loop>(Variants.Loop); }
        public If AsIf() { return As<If>(Variants.If); }
        public ElseIf AsElif() { return As<ElseIf>(Variants.Elif); }
        public PufferState AsPufferState() { return As<PufferState>(Variants.PufferThing); }
    }

    /// <summary>A node named by the event, with an offset from it.</summary>
    public class AtNode
    {
        public string node;
        public Vec3 translation;
    }

    public class Sound
    {
        public string name;
        public AtNode atNode;
    }

    public class SoundNode
    {
        public string name;
        public AtNode atNode;
    }

    public class LightState
    {
        public string name;
        public AtNode atNode;
        public bool activeState;
        public float? ambient;
        public Rgb? color;
        public bool? directional;
        public MinMax? range;
        public bool? saturated;
        public bool? static_;
        public bool? subdivide;
    }

    public class LightAnimation
    {
        public string name;
        public float runtime;
        public Rgb color;
        public MinMax range;
    }

    public class ObjectActiveState
    {
        public string node;
        public bool state;
    }

    public class ObjectTranslateState
    {
        public string node;
        public Vec3 translate;
    }

    public class ObjectScaleState
    {
        public string node;
        public Vec3 scale;
    }

    [JsonConverter(typeof(UnionConverter<RotateState, RotateState.Variants>))]
    public class RotateState : Union<RotateState.Variants>
    {
        public enum Variants { [Payload(typeof(Vec3))] Absolute, AtNodeXYZ, AtNodeMatrix }
        public Vec3 AsAbsolute() { return As<Vec3>(Variants.Absolute); }
    }

    public class ObjectRotateState
    {
        public string node;
        public RotateState rotate;
    }

    public enum GravityMode { Local, Complex, NoAltitude }

    public struct Gravity
    {
        public GravityMode mode;
        public float value;
    }

    public class ValueUnk
    {
        public Vec3 value;
        public Vec3 unk;
    }

    public class MotionTranslation
    {
        public Vec3 delta;
        public Vec3 initial;
        public Vec3 unk;
    }

    public class ForwardRotationTime
    {
        public float v1;
        public float v2;
    }

    public class ForwardRotationDistance
    {
        public float v1;
    }

    [JsonConverter(typeof(UnionConverter<ForwardRotation, ForwardRotation.Variants>))]
    public class ForwardRotation : Union<ForwardRotation.Variants>
    {
        public enum Variants { [Payload(typeof(ForwardRotationTime))] Time, [Payload(typeof(ForwardRotationDistance))] Distance }
        public bool IsTime() { return Is(Variants.Time); }
        public bool IsDistance() { return Is(Variants.Distance); }
        public ForwardRotationTime AsTime() { return As<ForwardRotationTime>(Variants.Time); }
        public ForwardRotationDistance AsDistance() { return As<ForwardRotationDistance>(Variants.Distance); }
    }

    /// <summary>The sequence called when a moving object hits the ground.</summary>
    public class BounceSequence
    {
        public string seqName0;
    }

    public class ObjectMotion
    {
        public string node;
        public bool impactForce;
        public Gravity? gravity;
        public ValueUnk xyzRotation;
        public ValueUnk scale;
        public MotionTranslation translation;
        public Vec4? translationRangeMin;
        public Vec4? translationRangeMax;
        public ForwardRotation forwardRotation;
        public float? runtime;
        public BounceSequence bounceSequence;
    }

    public class FloatFromTo
    {
        public float from;
        public float to;
        public float delta;
    }

    public class Vec3FromTo
    {
        public Vec3 from;
        public Vec3 to;
        public Vec3 delta;
    }

    public class ObjectMotionFromTo
    {
        public string node;
        public float runTime;
        public FloatFromTo morph;
        public Vec3FromTo translate;
        public Vec3FromTo rotate;
        public Vec3FromTo scale;
    }

    public class TranslateFrame
    {
        public Vec3 value;
    }

    public class RotateFrame
    {
        public Quat value;
    }

    public class ObjectMotionSiFrame
    {
        public float startTime;
        public float endTime;
        public TranslateFrame translation;
        public RotateFrame rotation;
    }

    public class ObjectMotionSiScript
    {
        public string node;
        public List<ObjectMotionSiFrame> frames = new List<ObjectMotionSiFrame>();
    }

    public class ObjectConnector
    {
        public string node;
        public string fromNode;
        public Vec3 fromPos;
        public Vec3 toPos;
        public float? maxLength;
    }

    public class CallObjectConnector
    {
        public string node;
        public string fromNode;
        public string toNode;
        public Vec3 toPos;
    }

    public class ObjectOpacityState
    {
        public string node;
        public bool isSet;
        public bool state;
        public float opacity;
    }

    public class OpacityValue
    {
        public float value;
        public short state;
    }

    public class ObjectOpacityFromTo
    {
        public string node;
        public float runtime;
        public OpacityValue opacityFrom;
        public OpacityValue opacityTo;
    }

    public class ObjectAddChild
    {
        public string parent;
        public string child;
    }

    public class CallSequence
    {
        public string name;
    }

    public class StopSequence
    {
        public string name;
    }

    public class StopAnimation
    {
        public string name;
    }

    public class ResetAnimation
    {
        public string name;
    }

    public class InvalidateAnimation
    {
        public string name;
    }

    public class TargetNode
    {
        public string operandNode;
    }

    [JsonConverter(typeof(UnionConverter<CallAnimationParameters, CallAnimationParameters.Variants>))]
    public class CallAnimationParameters : Union<CallAnimationParameters.Variants>
    {
        public enum Variants { [Payload(typeof(AtNode))] AtNode, [Payload(typeof(TargetNode))] TargetNode, [Payload(typeof(AtNode))] WithNode, None }
        public AtNode AsAtNode() { return As<AtNode>(Variants.AtNode); }
        public TargetNode AsTargetNode() { return As<TargetNode>(Variants.TargetNode); }
    }

    public class CallAnimation
    {
        public string name;
        public ushort? waitForCompletion;
        public CallAnimationParameters parameters = new CallAnimationParameters { Variant = CallAnimationParameters.Variants.None };
    }

    public enum FogType { Off, Linear, Exponential }

    public class FogState
    {
        public string name;
        public FogType fogType;
        public Rgb color;
        public MinMax altitude;
        public MinMax range;
    }

    public class Loop
    {
        /// <summary>Index of the event the loop goes back to.</summary>
        public int start;
        public int loopCount;
    }

    public class FloatValue
    {
        public float value;
    }

    public class UIntValue
    {
        public uint value;
    }

    public class BoolValue
    {
        public bool value;
    }

    /// <summary>The condition of an If or ElseIf event: one of the variants with its value.</summary>
    public abstract class Condition : Union<Condition.Variants>
    {
        public enum Variants
        {
            [Payload(typeof(FloatValue))] RandomWeight,
            [Payload(typeof(FloatValue))] PlayerRange,
            [Payload(typeof(BoolValue))] FirstPerson,
            [Payload(typeof(UIntValue))] AnimationLOD,
            [Payload(typeof(BoolValue))] HWRender,
        }
        public FloatValue AsRandomWeight() { return As<FloatValue>(Variants.RandomWeight); }
        public FloatValue AsPlayerRange() { return As<FloatValue>(Variants.PlayerRange); }
        public BoolValue AsPlayerFirstPerson() { return As<BoolValue>(Variants.FirstPerson); }
        public UIntValue AsAnimationLod() { return As<UIntValue>(Variants.AnimationLOD); }
        public BoolValue AsHwRender() { return As<BoolValue>(Variants.HWRender); }
    }

    [JsonConverter(typeof(UnionConverter<If, Condition.Variants>))]
    public class If : Condition
    {
    }

    [JsonConverter(typeof(UnionConverter<ElseIf, Condition.Variants>))]
    public class ElseIf : Condition
    {
    }

    public class PufferTextures
    {
        public string texture1;
        public string texture2;
        public string texture3;
        public string texture4;
        public string texture5;
        public string texture6;
    }

    public enum IntervalType { ObjectHitGround, TimeBetweenParticles, DistanceBetweenParticles }

    public class PufferInterval
    {
        public IntervalType intervalType;
        public float intervalValue;
    }

    public class PufferState
    {
        public string name;
        public bool state;
        public AtNode atNode;
        public PufferTextures textures;
        public MinMax? lifetimeRange;
        public PufferInterval interval;
    }
}
