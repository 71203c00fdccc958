/*
 * Turns animation definitions read through the Mech3DotNet anim types into Unity-side objects and
 * plays them in the scene. FromLib copies one raw definition, binds it to a scene node with a
 * ZAnimDefInstance, fills in node pointers, and converts its sequences and events into SeqDef and
 * Event objects. SetupWorldAnimMachine does this for the whole world and then starts reset and
 * startup sequences. At runtime SeqDef.Flow is a coroutine that steps through a sequence: it
 * evaluates If, Elif, Else, Endif and Loop events itself and passes every other event through
 * Event.ExecuteEventData to that kind's Execute method. Name-keyed dictionaries hold either one
 * object or a List of objects when a name repeats, so every lookup checks both shapes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using static AnimDef;
using static Mech;
using System.IO;
using Mech3DotNet.Types.Anim;
using UnityEngine.Rendering;
using Mech3DotNet.Types.Anim.Events;
using Mech3DotNet.Types;
using Mech3DotNet.Types.World;

/// <summary>
/// One animation definition in runtime form. Its sequences, node pointers and the scene node it is
/// bound to are filled by FromLib. Event objects reach back to it through SeqDef.owner whenever
/// they need node or sequence lookups.
/// </summary>
[System.Serializable]
public class AnimDef
{
    /// <summary>
    /// The library object this definition was built from; each field below is a copy or conversion
    /// of part of it.
    /// </summary>
    public Mech3DotNet.Types.Anim.AnimDef rawData;
    /// <summary>
    /// STRING NAME
    /// The name of the top node and this animation will run from.
    /// </summary>
    public string topNodeName;
    /// <summary>
    /// Overall name for this animation. Like SHIP1_ANIM0#0
    /// </summary>
    public string anim_name;
    /// <summary>
    /// LONG PTR but treated as a name string for debugging.
    /// </summary>
    public string anim_root;
    /// <summary>
    /// STRING NAME
    /// The anim.zbd file name. For something like "LEVEL3/S_ACT03/SHIP1_ANIM.ZBD" It's
    /// usually in the format of SHIP1_ANIM#.ZBD Which means there are multiple animations
    /// packed into one file. I suppose this is for levels with one hundred or more door/mechanism animations.
    /// </summary>
    public string file_name;

    /// <summary>
    /// Decides what starts the animation. SetupWorldAnimMachine starts Initial sequences only for
    /// OnStartup, SetHealthProcess starts them at zero health only for the three hit kinds, and
    /// CallAnimation.Execute skips a target set to Invalid.
    /// </summary>
    public AnimActivation activation;
    /// <summary>
    /// Range gate read by CallAnimation.Execute before it starts this definition; None lets every
    /// call through.
    /// </summary>
    public Execution execution;

    public bool network_log;
    public bool save_log;
    public bool has_callbacks;

    /// <summary>
    /// Zero when the raw definition has no reset time.
    /// </summary>
    public float reset_time;
    /// <summary>
    /// For WeaponHit, CollideHit and WeaponOrCollideHit, FromLib raises a value of zero or below to
    /// 0.001, so these definitions start with positive health. SetHealthProcess lowers it.
    /// </summary>
    public float health;
    public int activ_prereq_min_to_satisfy;
    
    public string[] objects;
    /// <summary>
    /// Node names from the raw definition. FromLib resolves each pointer's ZNode only when a scene
    /// node was bound, and SoundNode may attach a placeholder node later. RemoveNodePointer clears
    /// pointers when a ZNode goes away.
    /// </summary>
    public NamePtr[] nodes;
    /// <summary>
    /// When this is non-null, CommonExt.actualNode in Nodes mode searches only these GameObjects by
    /// their name and ignores nodes entirely.
    /// </summary>
    public GameObject[] overrideNodes;
    /// <summary>
    /// Light names. CommonExt.actualNode in Lights mode creates an inactive placeholder node for a
    /// pointer that has none yet.
    /// </summary>
    public NamePtr[] lights;
    public Dictionary<string, GameObject> puffers;
    public NamePtr[] dynamic_sounds;
    public string[] static_sounds;
    /// <summary>
    /// Read by prereqReady; each entry's target is resolved later by Recache.
    /// </summary>
    public ActivationPrereq[] activ_prereqs;
    public string[] anim_refs;

    /// <summary>
    /// Built from the raw reset state with the fixed name RESET_SEQUENCE. It is kept apart from
    /// sequences, so CallAllSequencesOfType and Stop do not touch it.
    /// </summary>
    public SeqDef reset_sequence;
    /// <summary>
    /// Keyed by sequence name. The value is a SeqDef, or a List&lt;SeqDef&gt; when several
    /// sequences share the name, in file order.
    /// </summary>
    public Dictionary<string, object> sequences;

    /// <summary>
    /// The scene node this definition was bound to. It stays null when no matching node was found,
    /// and then range checks and position moves that need it are skipped.
    /// </summary>
    public ZNode mainManagerNode;
    /// <summary>
    /// Component added to mainManagerNode's GameObject that links the scene object back to this
    /// definition.
    /// </summary>
    public ZAnimDefInstance defInstance;
    /// <summary>
    /// Other definitions test this through their ActivationPrereq.cachedPrereq in prereqReady.
    /// </summary>
    public bool ranAtLeastOnce;

    public bool auto_reset_node_states = true;
    public bool proximity_damage = true;
    internal List<SeqDef> runningSequences = new List<SeqDef>();

    public bool executingAnySequence
    {
        get
        {
            return runningSequences.Count > 5;
        }
    }

    /// <summary>
    /// Runtime form of the execution rule. CallAnimation.Execute reads execType and, for ByRange,
    /// the distance window.
    /// </summary>
    public class Execution
    {
        public enum ExecType { ByRange, ByZone, None }
        public ExecType execType;
        public Vector2 ByRange;

        /// <summary>
        /// Maps the library variant to ExecType. Null input gives null rather than an Execution of
        /// type None.
        /// </summary>
        public static Execution FromLib(Mech3DotNet.Types.Anim.Execution data)
        {
            if (data == null)
                return null;

            switch (data.Variant)
            {
                case Mech3DotNet.Types.Anim.Execution.Variants.ByRange:
                    {
                        // ByRange holds the two distance limits; CallAnimation.Execute plays only
                        // when the player's distance lies strictly between x and y.
                        var sres = data.AsByRange();
                        return new Execution() { execType = ExecType.ByRange, ByRange = Conversions.ToUnity(sres) };
                    }
                case Mech3DotNet.Types.Anim.Execution.Variants.ByZone:
                    {
                        return new Execution() { execType = ExecType.ByZone };
                    }
                // Any variant not listed here falls through to None, which CallAnimation.Execute
                // treats as play unconditionally.
                default:
                case Mech3DotNet.Types.Anim.Execution.Variants.None:
                    {
                        return new Execution() { execType = ExecType.None };
                    }
            }
        }
    }

    /// <summary>
    /// A name from the raw definition paired with the ZNode it resolves to. The node stays null
    /// until something binds it.
    /// </summary>
    [Serializable]
    public class NamePtr
    {
        public string name;
        public ZNode node;

        /// <summary>
        /// Copies names only; every node field starts null. Null input gives null and an empty list
        /// gives an empty array.
        /// </summary>
        public static NamePtr[] FromLib(List<Mech3DotNet.Types.Anim.NamePtr> data)
        {
            if (data == null)
                return null;

            var res = new NamePtr[data.Count];

            for (int i = 0; i < data.Count; i++)
            {
                res[i] = new NamePtr() { name = data[i].name };
            }

            return res;
        }
    }

    public class NamePtrFlags
    {
        public string name;
        public int pointer;
        public int flags;
    }

    /// <summary>
    /// A named animation whose having run at least once is tested before this definition counts as
    /// ready.
    /// </summary>
    public class ActivationPrereq
    {
        public string animation;
        public AnimDef topParent;
        public AnimDef cachedPrereq;

        /// <summary>
        /// All three raw variants, Animation, Object and Parent, are reduced to just the name they
        /// carry.
        /// </summary>
        public static ActivationPrereq[] FromLib(List<Mech3DotNet.Types.Anim.ActivationPrereq> data)
        {
            if (data == null)
                return null;

            var res = new ActivationPrereq[data.Count];

            for (int i = 0; i < data.Count; i++)
            {
                var src = data[i];
                string sres = null;
                switch (src.Variant)
                {
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Animation:
                        {
                            sres = src.AsAnimation().name;
                            break;
                        }
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Object:
                        {
                            sres = src.AsObject().name;
                            break;
                        }
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Parent:
                        {
                            sres = src.AsParent().name;
                            break;
                        }
                    default:
                        continue;
                }
                var rez = new ActivationPrereq() { animation = sres };

                // Each prereq is registered with the reader so that its Recache can later look up
                // the named animation. The lookup is not done here.
                Main.reader.fineTuneCallAnimEvents.Add(rez);

                res[i] = rez;
            }

            return res;
        }

        /// <summary>
        /// Stores the first world animation with this name. If the name matches nothing,
        /// cachedPrereq is left as WorldAnimation_FirstOf returns it.
        /// </summary>
        public void Recache()
        {
            if (animation != null)
            {
                cachedPrereq = Main.reader.world.WorldAnimation_FirstOf(animation);
            }
        }
    }

    /// <summary>
    /// True when there are no prereqs, or when every prereq with a resolved target has
    /// ranAtLeastOnce. An unresolved target counts as satisfied: one resolved prereq that has run
    /// plus one unresolved prereq gives true.
    /// </summary>
    public bool prereqReady
    {
        get
        {
            if (activ_prereqs != null)
            {
                bool defaultRet = true;
                foreach (var i in activ_prereqs)
                {
                    // The loop stops at the first resolved prereq that has not run yet, because
                    // one failure already decides the result.
                    if (i.cachedPrereq != null)
                    {
                        if (!i.cachedPrereq.ranAtLeastOnce)
                        {
                            defaultRet = false;
                            break;
                        }
                    }
                }
                return defaultRet;
            }
            return true;
        }
    }

    /// <summary>
    /// Builds a definition and, when Main.reader exists, binds it to a scene node. With
    /// onSpecificNode given, that node is used directly. Otherwise the node is picked by
    /// topNodeName and the instance number after '#' in anim_name. Sequences are built last, so
    /// their events can reach nodes already resolved here.
    /// </summary>
    public static AnimDef FromLib(Mech3DotNet.Types.Anim.AnimDef data, ZNode onSpecificNode = null)
    {
        if (data == null)
            return null;

        AnimDef rez = new AnimDef();
        // topNodeName is the raw name field, while anim_name is the separate animation name; the
        // node search below matches scene nodes against topNodeName.
        rez.rawData = data;
        rez.topNodeName = data.name;
        rez.anim_name = data.animName.name;
        rez.anim_root = data.animRoot.name;
        rez.file_name = data.fileName;
        rez.health = data.health;
        // A missing reset time becomes 0.
        rez.reset_time = data.resetTime.HasValue ? (float)data.resetTime.Value : 0f;
        rez.activation = Conversions.ToUnity(data.activation);

        // Only the three hit activations are adjusted; every other activation keeps the raw
        // health, including zero.
        switch (rez.activation)
        {
            case AnimActivation.WeaponHit:
            case AnimActivation.CollideHit:
            case AnimActivation.WeaponOrCollideHit:
                {
                    if (rez.health <= 0f)
                    {
                        rez.health = 0.001f;
                    }
                    break;
                }
        }

        // Building prereqs here adds each one to Main.reader.fineTuneCallAnimEvents, so
        // Main.reader must already exist at this point even though the binding block below checks
        // it.
        rez.activ_prereqs = ActivationPrereq.FromLib(data.activPrereqs);
        rez.nodes = NamePtr.FromLib(data.nodes);
        rez.lights = NamePtr.FromLib(data.lights);
        rez.objects = Conversions.ToUnity(data.objects);
        rez.static_sounds = Conversions.ToUnity(data.staticSounds);
        rez.execution = Execution.FromLib(data.execution);

        // Without a reader there is no world to search, so the definition stays unbound and every
        // node pointer stays null. Sequences are still built below.
        if (Main.reader != null)
        {
            ZNode mainNode = null;
            if (onSpecificNode == null)
            {
                // The number after the first '#' selects which same-named node to use. For
                // "DOOR_ANIM#3", instanceIndex is 3 and the fourth matching node is taken. A name
                // with no '#', or with text that does not parse, such as "A#1#2" giving "1#2",
                // leaves the index at 0.
                int instanceIndex = 0;
                if (rez.anim_name != null)
                {
                    // The count of 2 splits at the first '#' only, so any later '#' stays inside
                    // the second part.
                    string[] nameParts = rez.anim_name.Split(new char[] { '#' }, 2);
                    if (nameParts.Length == 2)
                    {
                        int.TryParse(nameParts[1], out instanceIndex);
                    }
                }
                int foundCount = 0;
                // Candidates are counted in the enumeration order of world.nodes. Only nodes that
                // already have a GameObject and whose name equals topNodeName count.
                foreach (var n in Main.reader.world.nodes.Values)
                {
                    if (n.unityOb != null && rez.topNodeName == n.name)
                    {
                        // foundCount is compared before it is incremented, so index 0 picks the
                        // first match.
                        if (foundCount == instanceIndex)
                        {
                            mainNode = n;
                            break;
                        }
                        foundCount++;
                    }
                }
            }
            else
            {
                mainNode = onSpecificNode;
            }

            // If no node matched, defInstance and mainManagerNode stay null, and the pointer loop
            // below resolves nothing.
            if (mainNode != null)
            {
                // AddComponent lets one GameObject carry several ZAnimDefInstance components, one
                // for each definition bound to it; CallAnimation.Execute reads them all with
                // GetComponents.
                rez.defInstance = mainNode.unityOb.AddComponent<ZAnimDefInstance>();
                rez.defInstance.def = rez;
                rez.mainManagerNode = mainNode;
            }

            if (rez.nodes != null)
            {
                // Resolves each named pointer against the bound node's hierarchy. Names are
                // matched under mainNode only, so a same-named object elsewhere in the world is
                // not picked.
                foreach (var ptr in rez.nodes)
                {
                    if (mainNode != null)
                    {
                        // A pointer naming the main node itself is bound directly, without a
                        // search or a ZAnimDefRefNode.
                        if (mainNode.name == ptr.name)
                        {
                            ptr.node = mainNode;
                        }
                        else
                        {
                            // Main.FindByName searches below mainNode's transform. A match without
                            // a ZNodeInstance component leaves the pointer unresolved.
                            Transform found = Main.FindByName(mainNode.unityOb.transform, ptr.name);
                            if (found != null)
                            {
                                var instance = found.gameObject.GetComponent<ZNodeInstance>();
                                if (instance != null)
                                {
                                    ptr.node = instance.zNode;
                                    // Marks the found object as referenced by this definition
                                    // through ZAnimDefRefNode.AddRef.
                                    ZAnimDefRefNode.AddRef(found.gameObject, rez);
                                }
                            }
                        }
                    }
                }
            }
        }

        // A null raw reset state gives a null reset_sequence, and ResetSequenceStart then does
        // nothing.
        rez.reset_sequence = SeqDef.FromLib(data.resetState, rez);
        rez.sequences = new Dictionary<string, object>();
        // Each SeqDef.FromLib call converts the events too, and those constructors look back at
        // this definition's nodes and lights through the owner chain.
        for (int i = 0; i < data.sequences.Count; i++)
        {
            var seq = SeqDef.FromLib(data.sequences[i], rez);
            // Duplicate names are folded into one entry. The first stays a SeqDef, the second
            // turns the entry into a List holding both, and later ones are appended. Three
            // sequences named OPEN become one List of three, in file order.
            if (!rez.sequences.ContainsKey(seq.name))
            {
                rez.sequences.Add(seq.name, seq);
            }
            else
            {
                // The entry is removed and added again because its value changes type from SeqDef
                // to List<SeqDef>.
                object existing = rez.sequences[seq.name];
                if (existing is SeqDef)
                {
                    var duplicates = new List<SeqDef>();
                    duplicates.Add(existing as SeqDef);
                    duplicates.Add(seq);
                    rez.sequences.Remove(seq.name);
                    rez.sequences.Add(seq.name, duplicates);
                }
                else if (existing is List<SeqDef>)
                {
                    (rez.sequences[seq.name] as List<SeqDef>).Add(seq);
                }
            }
        }

        return rez;
    }

    /// <summary>
    /// Builds every definition in the input and keys the result by anim_name; the input's own keys
    /// are not used. Same-named definitions are grouped the way FromLib groups sequences: one
    /// AnimDef, or a List&lt;AnimDef&gt; once a name repeats.
    /// </summary>
    public static Dictionary<string, object> ReadAllAnimFiles(Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> data)
    {
        if (data == null)
            return null;

        var res = new Dictionary<string, object>();
        // Each definition is built with no specific node, so FromLib picks its node by topNodeName
        // and the '#' index.
        foreach (var item in data)
        {
            AnimDef def = FromLib(item.Value, null);
            object existing;
            // TryAdd stores the first definition with a name. Only when that fails is the existing
            // entry fetched and grouped.
            if (def != null && !res.TryAdd(def.anim_name, def) && res.TryGetValue(def.anim_name, out existing))
            {
                // An existing List is extended in place; a single AnimDef is replaced by a new
                // List holding it and the new definition.
                if (existing is List<AnimDef>)
                {
                    (existing as List<AnimDef>).Add(def);
                }
                else if (existing is AnimDef)
                {
                    var duplicates = new List<AnimDef>();
                    duplicates.Add(existing as AnimDef);
                    duplicates.Add(def);
                    res.Remove(def.anim_name);
                    res.Add(def.anim_name, duplicates);
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Runs the reset sequence if it is still Initial. After InvalidateAnimation marks it Invalid,
    /// the Start call below matches nothing.
    /// </summary>
    public void ResetSequenceStart()
    {
        if (reset_sequence != null)
        {
            reset_sequence.Start(SeqActivation.Initial);
        }
    }

    /// <summary>
    /// Starts every sequence whose activation is Initial.
    /// </summary>
    public void InitSequencesStart()
    {
        StartSequences(SeqActivation.Initial);
    }

    /// <summary>
    /// Forwards to CallAllSequencesOfType; SeqDef.Start decides which sequences actually run.
    /// </summary>
    public void StartSequences(SeqActivation actType = SeqActivation.Initial)
    {
        CallAllSequencesOfType(actType);
    }

    /// <summary>
    /// Passes the type to every sequence, including each member of a grouped List. SeqDef.Start
    /// ignores sequences whose activation differs, so only matching ones restart.
    /// </summary>
    public void CallAllSequencesOfType(SeqActivation activationType)
    {
        if (sequences != null)
        {
            foreach (var s in sequences.Values)
            {
                if (s is SeqDef)
                {
                    (s as SeqDef).Start(activationType);
                }
                else if (s is List<SeqDef>)
                {
                    foreach (var item in s as List<SeqDef>)
                    {
                        item.Start(activationType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the coroutines of every named sequence. The reset sequence is not in sequences and
    /// keeps running.
    /// </summary>
    public void Stop()
    {
        if (sequences != null)
        {
            foreach (var s in sequences.Values)
            {
                if (s is SeqDef)
                {
                    (s as SeqDef).FullStop();
                }
                else if (s is List<SeqDef>)
                {
                    foreach (var item in s as List<SeqDef>)
                    {
                        item.FullStop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears every node and light pointer that refers to this ZNode, compared by reference. A null
    /// argument does nothing, and other references such as mainManagerNode are left as they are.
    /// </summary>
    public void RemoveNodePointer(ZNode z)
    {
        if (z != null)
        {
            if (nodes != null)
            {
                foreach (var n in nodes)
                {
                    // A pointer cleared here can be filled again later, for example by SoundNode
                    // or by CommonExt creating a placeholder light node.
                    if (n.node == z)
                    {
                        n.node = null;
                    }
                }
            }
            if (lights != null)
            {
                foreach (var l in lights)
                {
                    if (l.node == z)
                    {
                        l.node = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads every definition in the world and starts them. FineTuneAnimations runs right after
    /// loading and before anything starts.
    /// </summary>
    public static void SetupWorldAnimMachine()
    {
        // The result replaces worldAnimation; it is null only when the raw data is null, which
        // leads to the error below.
        Main.reader.world.worldAnimation = ReadAllAnimFiles(Main.reader.world.rawWorldAnimStateMachineData);
        // Runs before the start loop, so anything it prepares is in place before the first
        // sequence runs.
        Main.reader.FineTuneAnimations();
        if (Main.reader.world.worldAnimation != null)
        {
            // Flattens single entries and grouped Lists into one list, so each definition is
            // started once whether or not its name repeats.
            var allAnims = new List<AnimDef>();
            foreach (var entry in Main.reader.world.worldAnimation.Values)
            {
                if (entry is AnimDef)
                {
                    allAnims.Add((AnimDef)entry);
                }
                else if (entry is List<AnimDef>)
                {
                    foreach (var anim in entry as List<AnimDef>)
                    {
                        allAnims.Add(anim);
                    }
                }
            }

            // For each definition the reset sequence starts first and any startup sequences start
            // after it. SeqDef.Start stops and restarts, so each starts cleanly.
            foreach (var anim in allAnims)
            {
                // Every definition runs its reset sequence, whatever its activation.
                anim.ResetSequenceStart();
                // Only OnStartup definitions begin their Initial sequences here; hit and call
                // activations wait for SetHealthProcess or a CallAnimation event.
                if (anim.activation == AnimActivation.OnStartup)
                {
                    anim.CallAllSequencesOfType(SeqActivation.Initial);
                }
                // In a networked session, any health already known for this animation is applied
                // locally.
                if (Main.reader.networked)
                {
                    NetworkedZNodeState state = null;
                    Main.reader.netBenchWrapper.NetZNodeList(Main.worldIDUnsafe).TryGetValue(anim.anim_name, out state);
                    if (state != null)
                    {
                        // broadcast false makes SetHealthProcess apply the value directly instead
                        // of queueing it back to the network.
                        anim.SetHealthProcess(state.life, false);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("No anim.zbd has been loaded!");
        }
    }

    /// <summary>
    /// Sets health and starts hit-activated definitions once health is zero or below. In a
    /// networked session a broadcast change is only queued in netZnodeQue and local health stays as
    /// it was; the change takes effect when it returns with broadcast false.
    /// </summary>
    internal void SetHealthProcess(float newHealth, bool broadcast = true)
    {
        bool applyLocally = true;
        // Nothing is queued when the value does not change; then the value is applied locally
        // below.
        if (broadcast && Main.reader.networked && newHealth != health)
        {
            NetworkedZNodeState queued = null;
            Main.reader.netBenchWrapper.netZnodeQue.TryGetValue(anim_name, out queued);
            if (queued != null)
            {
                // An entry already queued is moved by the same difference. With health 10,
                // newHealth 7 and queued life 6, life becomes MoveTowards(6, 0, 3), which is 3. A
                // rise gives a negative step, so MoveTowards moves away from 0 and raises life by
                // that amount.
                queued.life = Mathf.MoveTowards(queued.life, 0f, health - newHealth);
            }
            else
            {
                // First change in this batch: queue the new absolute value for this animation name
                // on this client's shard channel.
                queued = new NetworkedZNodeState();
                queued.nodeName = anim_name;
                queued.shard = Main.reader.network.myShardChannel;
                queued.life = newHealth;
                Main.reader.netBenchWrapper.netZnodeQue.Add(anim_name, queued);
            }
            // The local value stays as it was until the queued change comes back in.
            applyLocally = false;
        }
        // Reached when not broadcasting, when not networked, or when the value did not change.
        if (applyLocally)
        {
            health = newHealth;
            // Each call that leaves health at zero or below restarts the Initial sequences again,
            // because SeqDef.Start stops and restarts them.
            if (health <= 0f)
            {
                switch (activation)
                {
                    case AnimActivation.WeaponHit:
                    case AnimActivation.CollideHit:
                    case AnimActivation.WeaponOrCollideHit:
                        {
                            StartSequences(SeqActivation.Initial);
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// A named list of events plus the activation type it answers to. Flow plays the events; Start
    /// and FullStop control its coroutines through ZAnimSeqProcess.
    /// </summary>
    [Serializable]
    public class SeqDef
    {
        /// <summary>
        /// RESET_SEQUENCE for "INIT" type animations.
        /// </summary>
        public string name;
        /// <summary>
        /// Start runs this sequence only when the requested type equals this value;
        /// InvalidateAnimation sets it to Invalid.
        /// </summary>
        public SeqActivation activation;
        public List<Event> events;

        public AnimDef owner { get; set; }

        /// <summary>
        /// How many Flow coroutines of this sequence are currently inside Flow: raised on entry and
        /// lowered at the normal end.
        /// </summary>
        internal int timesRunning = 0;

        /// <summary>
        /// The event Flow is working on. Its timer is reset when Flow moves to another event and
        /// when Flow begins.
        /// </summary>
        public Event currentEventExecution;

        /// <summary>
        /// The reset state becomes a sequence named RESET_SEQUENCE with Initial activation, so
        /// ResetSequenceStart's Start(Initial) matches it.
        /// </summary>
        public static SeqDef FromLib(Mech3DotNet.Types.Anim.ResetState data, AnimDef owner)
        {
            if (data == null)
                return null;

            SeqDef s = new SeqDef()
            {
                owner = owner,
                name = "RESET_SEQUENCE",
                activation = SeqActivation.Initial,
                events = new List<Event>()
            };
            SetupEvents(s, data.events);
            return s;
        }

        /// <summary>
        /// Same construction as the reset form, but the name and activation come from the raw
        /// sequence.
        /// </summary>
        public static SeqDef FromLib(Mech3DotNet.Types.Anim.SeqDef data, AnimDef owner)
        {
            if (data == null)
                return null;

            SeqDef s = new SeqDef()
            {
                owner = owner,
                name = data.name,
                activation = Conversions.ToUnity(data.activation),
                events = new List<Event>()
            };

            SetupEvents(s, data.events);

            return s;
        }

        /// <summary>
        /// Each Event is given its owner before EventData.FromLib runs, because the per-kind
        /// constructors walk ownerEvent.owner.owner to reach the AnimDef's nodes and lights.
        /// Reversing these steps would leave topParent null during construction.
        /// </summary>
        private static void SetupEvents(SeqDef s, List<Mech3DotNet.Types.Anim.Events.Event> events)
        {
            foreach (var rawEv in events)
            {
                // The event is added to the list first, so the sequence already contains it while
                // its data is built.
                var ev = new Event();
                s.events.Add(ev);
                // Must precede EventData.FromLib, which uses owner.owner.name in its null-data
                // error and reaches topParent through this link.
                ev.owner = s;
                // A null raw payload leaves data null after an error is logged.
                ev.data = Event.EventData.FromLib(rawEv.data, ev);
                // Events without a start entry have no delay and run as soon as Flow reaches them.
                if (rawEv.start != null)
                {
                    ev.start = Event.StartOffsetVar.FromLib(rawEv.start);
                }
            }
        }

        /// <summary>
        /// Restarts the sequence from its first event if the type matches. Timers are cleared
        /// first, then any running coroutine of this sequence is stopped, then a fresh Flow begins.
        /// </summary>
        public void Start(SeqActivation actType = SeqActivation.Initial)
        {
            if (activation == actType)
            {
                foreach (var ev in events)
                {
                    // Clears the per-event timers so timed events play their full length again
                    // rather than resuming.
                    ev.ResetEventTimer();
                }
                // Stopping before starting keeps a second Start from leaving two Flow runs of the
                // same sequence going side by side.
                FullStop();
                // Handing Flow to ZAnimSeqProcess lets it run as a coroutine there and be stopped
                // later by StopAll.
                KickStart();
            }
        }

        /// <summary>
        /// Starts a Flow coroutine without checking activation, resetting timers or stopping
        /// earlier runs.
        /// </summary>
        public void KickStart()
        {
            ZAnimSeqProcess.StartRutine(this, Flow());
        }

        /// <summary>
        /// Runs the events in order. If/Elif/Else/Endif switch one pair of flags for the whole
        /// sequence, since nesting is not tracked. Loop events jump back by index. Timed events
        /// run once per frame until their time runs out.
        /// </summary>
        public IEnumerator Flow()
        {
            // Counted on entry, before the wait below, so the limit check sees this run too.
            timesRunning++;

            // flowExec says whether non-conditional events run; branchDone records that some
            // branch of the current If chain has already run. Both start open for the first event.
            bool flowExec = true;
            bool branchDone = false;
            // An empty sequence skips straight to the cleanup below.
            if (events.Count > 0)
            {
                // i changes only through the Loop jump or the increment at the bottom; the loop
                // has no condition and ends through the break when i reaches events.Count.
                for (int i = 0; ; )
                {
                    // While more than ten Flow runs of this sequence are active, this run yields
                    // each frame without moving on.
                    if (timesRunning > 10)
                    {
                        yield return null;
                        continue;
                    }
                    // Events advance only in the InGame stage; in any other stage Flow waits a
                    // frame and checks again, keeping its place.
                    if (MainUI.mainUI.stage == MainUI.Stage.InGame)
                    {
                        var foundLoop = false;
                        var ev = events[i];
                        // The previous event's timer is reset before the next one starts, so
                        // coming back to it by a loop plays it from the beginning.
                        if (currentEventExecution != null)
                        {
                            currentEventExecution.ResetEventTimer();
                        }
                        currentEventExecution = ev;
                        switch (ev.data.rawData.Variant)
                        {
                            // An If inside a branch that is not running keeps flowExec false, so
                            // nested conditions cannot reopen the flow.
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.If:
                                {
                                    if (flowExec)
                                        flowExec = ev.data.IfC.FlowCheck();
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Elif:
                                {
                                    // A branch that ran ends here and also closes every later
                                    // Elif and Else up to Endif.
                                    branchDone |= flowExec;
                                    flowExec = !branchDone && ev.data.elifC.ifC.FlowCheck();
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Else:
                                {
                                    // Else flips whatever the flag holds at that point, unless an
                                    // earlier branch already ran.
                                    flowExec = !flowExec && !branchDone;
                                    break;
                                }
                            // Endif clears both flags, so the next If starts from open flow with
                            // no branch taken.
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Endif:
                                {
                                    flowExec = true;
                                    branchDone = false;
                                    break;
                                }
                            // A Loop jumps back while its count is below the maximum. With
                            // maxLoopCount 2 the jump happens twice and the third pass continues
                            // past the Loop.
                            case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:
                                {
                                    if (flowExec)
                                    {
                                        if (ev.start != null)
                                        {
                                            // The switch has only a default case, so every start
                                            // offset type is handled the same way: wait duration
                                            // seconds.
                                            var origRef = ev.start.startOffset;
                                            switch (origRef)
                                            {
                                                default:
                                                    {
                                                        yield return new WaitForSeconds(ev.start.duration);
                                                        break;
                                                    }
                                            }
                                        }
                                        // loop_count is stored on the event data, so the limit
                                        // counts every jump made by this Loop event.
                                        if (ev.data.loop.loop_count < ev.data.loop.maxLoopCount)
                                        {
                                            ev.data.loop.loop_count++;
                                            foundLoop = true;
                                            // Setting i to goToEventIndex minus one, with
                                            // foundLoop blocking the increment below, makes the
                                            // next event events[goToEventIndex - 1]. A
                                            // goToEventIndex of 3 resumes at index 2.
                                            i = ev.data.loop.goToEventIndex - 1;
                                        }
                                    }
                                    break;
                                }
                            // Every other event kind: wait for its start delay, then run it once
                            // or, if it is timed, every frame until its time runs out.
                            default:
                                {
                                    if (flowExec)
                                    {
                                        if (ev.start != null)
                                        {
                                            var origRef = ev.start.startOffset;
                                            switch (origRef)
                                            {
                                                default:
                                                    {
                                                        yield return new WaitForSeconds(ev.start.duration);
                                                        break;
                                                    }
                                            }
                                        }
                                        // Kinds with a timeLeft run again each frame until it
                                        // reaches zero. An ObjectMotionFromTo with runTimeMax 2
                                        // runs for about two seconds of frames before Flow moves
                                        // on.
                                        if (ev.data.timeLeft > 0f)
                                        {
                                            do
                                            {
                                                ev.ExecuteEventData();
                                                // Waiting for end of frame makes each pass one
                                                // rendered frame, so Time.deltaTime inside Execute
                                                // matches the step.
                                                yield return new WaitForEndOfFrame();
                                            }
                                            while (ev.data.timeLeft > 0f);
                                        }
                                        else
                                        {
                                            // Kinds whose timeLeft is zero, such as CallAnimation
                                            // or ObjectActiveState, act once and Flow moves
                                            // straight on.
                                            ev.ExecuteEventData();
                                        }
                                    }
                                    break;
                                }
                        }

                        // A loop jump has already set i, so the increment is skipped; otherwise
                        // moving past the last event ends the sequence.
                        if (!foundLoop)
                        {
                            if (++i == events.Count)
                                break;
                        }
                    }
                    else
                        yield return null;
                }
            }
            // Clearing the current event and stopping this sequence's coroutines through
            // ZAnimSeqProcess happen only when Flow reaches its end.
            currentEventExecution = null;
            FullStop();
            timesRunning--;
        }

        /// <summary>
        /// Stops every coroutine ZAnimSeqProcess runs for this sequence; event timers are left as
        /// they are.
        /// </summary>
        internal void FullStop()
        {
            ZAnimSeqProcess.StopAll(this);
        }
    }

    /// <summary>
    /// Parameters of a CallAnimation event. Only atNode and TargetNode are filled by
    /// CallAnimation.FromLib.
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// A node reference given by name. Setting name resolves ptr against the parent
        /// definition's pointers at that moment.
        /// </summary>
        public class AtNode
        {
            public AnimDef parentAnimDef;
            string _name;
            public string name
            {
                get
                {
                    return _name;
                }
                // The search compares against each pointer's resolved node name, not the pointer's
                // own name, so pointers still without a node can never match.
                set
                {
                    if (value != _name)
                    {
                        // An empty name clears ptr. A name that matches nothing leaves ptr as it
                        // was, and setting the same name again does nothing.
                        if (value == "")
                        {
                            ptr = null;
                        }
                        else
                        {
                            if (parentAnimDef != null)
                            {
                                if (parentAnimDef.nodes != null)
                                {
                                    foreach (var n in parentAnimDef.nodes)
                                    {
                                        // Pointers are checked in order and the first match wins.
                                        if (n.node != null)
                                        {
                                            if (n.node.name == value)
                                            {
                                                ptr = n;
                                                break;
                                            }   
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The name is stored even when no pointer matched.
                    _name = value;
                }
            }
            public NamePtr ptr;
            public Vector3 translation;
            public Vector3 vecB;
            public AtNode(AnimDef parent)
            {
                parentAnimDef = parent;
            }
        }
        public class WithNode
        {
            public string str;
            public Vector3 vecA;
        }
        public AtNode atNode;
        public WithNode withNode;

        public AtNode TargetNode;
    }

    [Serializable]
    public class Event
    {
        public SeqDef owner { get; set; }
        public EventData data;
        public StartOffsetVar start;

        internal Event myNext;
        internal Event myPrevious;

        /// <summary>
        /// True for If, Elif, Else and Endif events, judged by which of their fields
        /// EventData.FromLib filled.
        /// </summary>
        public bool isConditional
        {
            get
            {
                return data.IfC != null || data.elifC != null || data.elseC != null || data.endifC != null;
            }
        }

        /// <summary>
        /// Per-event payload. FromLib fills exactly one of the kind-specific fields below, chosen
        /// by the raw variant, and the rest stay null. ExecuteEventData and timeLeft switch on the
        /// same raw variant to find it.
        /// </summary>
        [Serializable]
        public class EventData
        {
            /// <summary>
            /// Definition of eventdata from the .zbd
            /// </summary>
            public Mech3DotNet.Types.Anim.Events.EventData rawData;

            public Event ownerEvent { get; set; }

            /// <summary>
            /// Remaining play time for the five timed kinds. Flow repeats an event while this is
            /// positive.
            /// </summary>
            public float timeLeft
            {
                get
                {
                    switch (rawData.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                            {
                                return object_motion_from_to.timeLeft;
                            }
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                            {
                                return object_opacity_from_to.timeLeft;
                            }
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                            {
                                return object_motion.timeLeft;
                            }
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionScript:
                            {
                                return object_motion_si_script.timeLeft;
                            }
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnim:
                            {
                                return light_animation.timeLeft;
                            }
                        case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                            {
                                return 0f;
                            }
                        // Any other kind reports no time, so Flow runs it once.
                        default:
                            return 0f;
                    }
                }
            }

            /// <summary>
            /// Needs owner.owner set, because the error message reads the sequence name.
            /// SetupEvents ensures this.
            /// </summary>
            public static EventData FromLib(Mech3DotNet.Types.Anim.Events.EventData data, Event owner)
            {
                // With no data the event keeps a null payload; Flow and ExecuteEventData read
                // data.rawData, so such an event must not be reached.
                if (data == null)
                {
                    Debug.LogError("Data is null and cannot further execute for " + owner.owner.name);
                    return null;
                }

                EventData rez = new EventData();
                rez.ownerEvent = owner;
                rez.rawData = data;

                // Variants without a case here, such as PufferThing and CallObjectConnector, get
                // no kind field. ExecuteEventData reads PufferThing straight from rawData.
                switch (data.Variant)
                {
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Sound:
                        {
                            rez.sound = Sound.FromLib(data.AsSound(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.SoundNode:
                        {
                            rez.sound_node = SoundNode.FromLib(data.AsSoundNode(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightState:
                        {
                            rez.light_state = LightState.FromLib(data.AsLightState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnim:
                        {
                            rez.light_animation = LightAnimation.FromLib(data.AsLightAnimation(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectActiveState:
                        {
                            rez.object_active_state = ObjectActiveState.FromLib(data.AsObjectActiveState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectTranslateState:
                        {
                            rez.object_translate_state = ObjectTranslateState.FromLib(data.AsObjectTranslateState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectScaleState:
                        {
                            rez.object_scale_state = ObjectScaleState.FromLib(data.AsObjectScaleState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectRotateState:
                        {
                            rez.object_rotate_state = ObjectRotateState.FromLib(data.AsObjectRotateState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                        {
                            rez.object_motion = ObjectMotion.FromLib(data.AsObjectMotion(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                        {
                            rez.object_motion_from_to = ObjectMotionFromTo.FromLib(data.AsObjectMotionFromTo(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionScript:
                        {
                            rez.object_motion_si_script = ObjectMotionSIScript.FromLib(data.AsObjectMotionSIScript(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityState:
                        {
                            rez.object_opacity_state = ObjectOpacityState.FromLib(data.AsObjectOpacityState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                        {
                            rez.object_opacity_from_to = ObjectOpacityFromTo.FromLib(data.AsObjectOpacityFromTo(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectAddChild:
                        {
                            rez.object_add_child = ObjectAddChild.FromLib(data.AsObjectAddChild(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallSequence:
                        {
                            rez.callSequence = CallSequence.FromLib(data.AsCallSequence(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopSequence:
                        {
                            rez.stopSequence = StopSequence.FromLib(data.AsStopSequence(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                        {
                            rez.call_animation = CallAnimation.FromLib(data.AsCallAnimation(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopAnimation:
                        {
                            rez.stopAnimation = StopAnimation.FromLib(data.AsStopAnimation(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ResetAnimation:
                        {
                            rez.resetAnimation = ResetAnimation.FromLib(data.AsResetAnimation(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.InvalidateAnimation:
                        {
                            rez.invalidateAnimation = InvalidateAnimation.FromLib(data.AsInvalidateAnimation(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.FogState:
                        {
                            rez.fog_state = FogState.FromLib(data.AsFogState(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:
                        {
                            rez.loop = Loop.FromLib(data.AsLoop(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.If:
                        {
                            rez.IfC = If.FromLib(data.AsIf(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Else:
                        {
                            rez.elseC = new If.Else();
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Elif:
                        {
                            rez.elifC = If.Elseif.FromLib(data.AsElif(), rez);
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Endif:
                        {
                            rez.endifC = new Endif();
                            break;
                        }
                }
                return rez;
            }

            //Sound
            //Sndnode
            //LightAnimation

            //Obj active state
            //Obj translate state
            //Obj scale state
            //Obj rotate state
            //ObjMotion
            //ObjMotionFromTo
            //ObjMotionSIScript
            //CallObjectConnector
            //ObjectOpacityState
            //ObjectOpacityFromTo


            //ObjectAddChild

            //CallSequence
            //StopSequence

            //CallAnimation
            //StopAnimation

            //Loop
            //If
            //Else
            //Elif
            //ENDIF

            public Sound sound;
            /// <summary>
            /// A one-shot sound played at a node's position using AudioSource.PlayClipAtPoint.
            /// </summary>
            public class Sound
            {
                public CommonExt common;

                public ZSound cached;
                public Parameters.AtNode at_node;

                /// <summary>
                /// Resolves the sound file once, when the event is built. The current world's set
                /// "SETS/" plus cWorld is searched first, then "SETS/common"; an entry matches when
                /// its first element equals the event name.
                /// </summary>
                public static Sound FromLib(Mech3DotNet.Types.Anim.Events.Sound data, EventData owner)
                {
                    Sound rez = new Sound();

                    rez.common = new CommonExt(rez, owner);

                    rez.at_node = rez.common.AtNodeNoTransform(data.atNode);

                    rez.common.name = data.name;

                    // The matched entry's second element is a path, and only its file name without
                    // extension is passed to ZSound.FromFile. An entry pairing DOOR with
                    // sounds/door1.wav loads door1.
                    string soundName = null;
                    foreach (var item in (ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/" + Main.reader.cWorld)))
                    {
                        JSONNode t = (JSONNode)item;
                        if (t[0] == rez.common.name)
                        {
                            soundName = Path.GetFileNameWithoutExtension(t[1]);
                            break;
                        }
                    }
                    // Only names missing from the world set fall back to the common set.
                    if (soundName == null)
                    {
                        foreach (var item in (ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/common")))
                        {
                            JSONNode t = (JSONNode)item;
                            if (t[0] == rez.common.name)
                            {
                                soundName = Path.GetFileNameWithoutExtension(t[1]);
                                break;
                            }
                        }
                    }
                    if (soundName != null)
                    {
                        rez.cached = ZSound.FromFile(soundName);
                    }
                    return rez;
                }

                /// <summary>
                /// Plays only when a clip was found. The position is the at_node's node when it has
                /// a GameObject, otherwise the event's own node, otherwise the origin. The at_node
                /// translation is added whenever at_node exists.
                /// </summary>
                public void Execute()
                {
                    if (cached != null)
                    {
                        bool overrideByAtNode = false;
                        Vector3 pos = Vector3.zero;
                        Vector3 offset = Vector3.zero;
                        // With a node at (1, 2, 3) and translation (0, 1, 0) the sound plays at
                        // (1, 3, 3).
                        if (at_node != null)
                        {
                            if (at_node.ptr != null)
                            {
                                if (at_node.ptr.node != null)
                                {
                                    if (at_node.ptr.node.unityOb != null)
                                    {
                                        pos = at_node.ptr.node.unityOb.transform.position;
                                        overrideByAtNode = true;
                                    }
                                }
                            }
                            // The offset is applied even when the pointer is unresolved and the
                            // base position falls back to the event node or the origin.
                            offset = at_node.translation;
                        }
                        // The event's own node is used only when the at_node did not supply a
                        // position.
                        if (!overrideByAtNode)
                        {
                            if (common.actualNode != null)
                            {
                                pos = common.actualNode.transform.position;
                            }
                        }
                        for (int i = 0; i < 10; i++)
                        {
                            AudioSource.PlayClipAtPoint(cached.clip, pos + offset, Main.reader.soundVolume);
                        }
                    }
                }
            }

            public SoundNode sound_node;
            /// <summary>
            /// A sound played through an AudioSource on the event's node. The node moves to the
            /// sound position before each play, and the looping flag comes from the sound table.
            /// </summary>
            public class SoundNode
            {
                public CommonExt common;
                public bool active_state;
                public Parameters.AtNode at_node;

                public ZSound cached;
                public AudioSource aSource;

                /// <summary>
                /// The placeholder node is created before actualNode is read below, so the
                /// AudioSource can be added to it. actualNode caches only a node it actually finds.
                /// </summary>
                public static SoundNode FromLib(Mech3DotNet.Types.Anim.Events.SoundNode data, EventData owner)
                {
                    SoundNode rez = new SoundNode();
                    rez.common = new CommonExt(rez, owner);

                    rez.at_node = rez.common.AtNodeNoTransform(data.atNode);

                    rez.common.name = data.name;

                    // For a topParent pointer with this name and no node, a bare GameObject is
                    // built under world node 0 with ZNodeInstance and ZAnimDefRefNode, and stored
                    // in the pointer so lookups by name find it.
                    foreach (var item in rez.common.topParent.nodes)
                    {
                        if (item.name == rez.common.name)
                        {
                            if (item.node == null)
                            {
                                var g = new ZEmpty();
                                g.name = item.name;
                                g.parent = -1;
                                var n = new ZNode();
                                n.abstractNodeType = ZNode.NodeType.Empty;
                                n.obj = g;
                                n.name = item.name;
                                n.unityOb = new GameObject(n.name);
                                var ni = n.unityOb.AddComponent<ZNodeInstance>();
                                ni.zNode = n;
                                var ar = n.unityOb.AddComponent<ZAnimDefRefNode>();
                                ar.parentAnimDef = rez.common.topParent;
                                item.node = n;
                                // Parented to world node 0, which must already have a GameObject.
                                n.unityOb.transform.SetParent(Main.reader.world.nodes[0].unityOb.transform);
                                // The placeholder starts inactive, and Execute plays only while
                                // the node is active in the hierarchy, so it stays silent until
                                // something activates it.
                                n.unityOb.SetActive(false);
                            }
                        }
                    }

                    // The AudioSource is added once, here; with no node at this point aSource
                    // stays null and Execute never plays.
                    if (rez.common.actualNode != null)
                    {
                        rez.aSource = rez.common.actualNode.AddComponent<AudioSource>();
                        // spatialBlend 1 makes the source fully 3D, so position affects how it
                        // sounds.
                        rez.aSource.spatialBlend = 1f;
                    }

                    // looping starts false and is set only by a match in the common set. A match
                    // in the world set never reads the LOOPED token.
                    string soundName = null;
                    bool looping = false;
                    foreach (var item in (ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/" + Main.reader.cWorld)))
                    {
                        JSONNode t = (JSONNode)item;
                        if (t[0] == rez.common.name)
                        {
                            soundName = Path.GetFileNameWithoutExtension(t[1]);
                            break;
                        }
                    }
                    if (soundName == null)
                    {
                        foreach (var item in (ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/common")))
                        {
                            JSONNode t = (JSONNode)item;
                            if (t[0] == rez.common.name)
                            {
                                soundName = Path.GetFileNameWithoutExtension(t[1]);

                                // Any element of the matched entry equal to LOOPED marks the sound
                                // as looping.
                                foreach (var token in t)
                                {
                                    JSONNode tt = (JSONNode)token;
                                    if (tt == "LOOPED")
                                    {
                                        looping = true;
                                    }
                                }

                                break;
                            }
                        }
                    }
                    if (soundName != null)
                    {
                        rez.cached = ZSound.FromFile(soundName);
                        if (rez.cached != null)
                        {
                            rez.cached.looped = looping;
                        }
                    }
                    return rez;
                }
                /// <summary>
                /// Chooses a position the same way as Sound.Execute, moves the event's node there,
                /// and plays from the start. Calls while the node is inactive do nothing apart from
                /// the move.
                /// </summary>
                public void Execute()
                {
                    if (cached != null)
                    {
                        bool overrideByAtNode = false;
                        Vector3 pos = Vector3.zero;
                        Vector3 offset = Vector3.zero;
                        if (at_node != null)
                        {
                            if (at_node.ptr != null)
                            {
                                if (at_node.ptr.node != null)
                                {
                                    pos = at_node.ptr.node.unityOb.transform.position;
                                    overrideByAtNode = true;
                                }
                            }
                            offset = at_node.translation;
                        }
                        if (!overrideByAtNode)
                        {
                            if (common.actualNode != null)
                            {
                                pos = common.actualNode.transform.position;
                            }
                        }
                        if (common.actualNode != null)
                        {
                            // The node itself moves to the sound position, so anything attached to
                            // it moves with the sound.
                            common.actualNode.transform.position = pos + offset;

                            if (common.actualNode.activeInHierarchy)
                            {

                                if (aSource != null)
                                {
                                    if (aSource.gameObject.activeInHierarchy)
                                    {
                                        // The clip is assigned only when it differs, since
                                        // assigning a clip to an AudioSource stops what it is
                                        // playing.
                                        if (aSource.clip != cached.clip)
                                        {
                                            aSource.clip = cached.clip;
                                        }
                                        if (aSource.isActiveAndEnabled)
                                        {
                                            aSource.loop = cached.looped;
                                            aSource.volume = Main.reader.soundVolume;
                                            aSource.Play();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            public LightState light_state;
            /// <summary>
            /// Creates or updates a Unity Light on the event's light node from the state's fields.
            /// </summary>
            public class LightState
            {
                public CommonExt common;
                public bool active_state;
                public bool directional;
                public bool saturated;
                public bool subdivide;
                public bool static_;
                public Parameters.AtNode at_node;
                public Vector2 range;
                public Color color;
                public float ambient;
                public float diffuse;

                public static LightState FromLib(Mech3DotNet.Types.Anim.Events.LightState data, EventData owner)
                {
                    LightState rez = new LightState();
                    // onList and name are set before AtNodeTransform because that call reads
                    // actualNode, which in Lights mode finds or creates the light node by name.
                    rez.common = new CommonExt(rez, owner);
                    // Lights mode makes actualNode look in the definition's lights list instead of
                    // its nodes.
                    rez.common.onList = CommonExt.OnList.Lights;
                    rez.common.name = data.name;
                    rez.at_node = rez.common.AtNodeTransform(data.atNode);
                    rez.active_state = data.activeState;
                    // Each optional field is copied only when present; absent ones keep their
                    // defaults: black colour, zero range, zero ambient and false flags.
                    if (data.ambient != null)
                    {
                        rez.ambient = data.ambient.Value;
                    }
                    if (data.color != null)
                    {
                        rez.color = Conversions.ToUnity(data.color.Value);
                    }
                    if (data.directional != null)
                    {
                        rez.directional = data.directional.Value;
                    }
                    if (data.directional != null)
                    {
                        rez.directional = data.directional.Value;
                    }
                    if (data.range != null)
                    {
                        rez.range = Conversions.ToUnity(data.range.Value);
                    }
                    if (data.saturated != null)
                    {
                        rez.saturated = data.saturated.Value;
                    }
                    if (data.static_ != null)
                    {
                        rez.static_ = data.static_.Value;
                    }
                    if (data.subdivide != null)
                    {
                        rez.subdivide = data.subdivide.Value;
                    }
                    return rez;
                }
                /// <summary>
                /// Configures the light component on every call. The Light is added on first use
                /// with the reader's flare, and its range is range.y times 8, so range.y 25 gives
                /// 200.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        var lightComp = common.actualNode.GetComponent<Light>();
                        // Only a newly added Light gets the flare; an existing component keeps its
                        // own.
                        if (lightComp == null)
                        {
                            lightComp = common.actualNode.AddComponent<Light>();
                            lightComp.flare = Main.reader.lightFlare;
                        }
                        if (directional == true)
                        {
                            lightComp.type = LightType.Directional;
                        }
                        else
                        {
                            lightComp.type = LightType.Point;
                        }
                        lightComp.color = color;
                        // The raw range's second value is scaled by 8 to give the Unity range.
                        lightComp.range = range.y * 8f;
                        // With a resolved at_node, the light is placed at that node plus the
                        // translation and then parented to it, so it follows that node afterwards.
                        if (at_node != null && at_node.ptr != null && at_node.ptr.node != null)
                        {
                            common.actualNode.transform.position = at_node.ptr.node.unityOb.transform.position + at_node.translation;
                            common.actualNode.transform.SetParent(at_node.ptr.node.unityOb.transform);
                        }
                        // SetActive switches the whole light GameObject, not just the Light
                        // component.
                        lightComp.gameObject.SetActive(active_state);

                        if (active_state == true)
                        {
                            lightComp.shadows = LightShadows.Hard;
                        }
                        else
                        {
                            lightComp.shadows = LightShadows.None;
                        }
                    }
                }
            }

            public LightAnimation light_animation;
            /// <summary>
            /// Animates a light's colour and range for lightAnimation.runtime seconds; runtime is
            /// the time used so far.
            /// </summary>
            public class LightAnimation
            {
                public CommonExt common;
                public Mech3DotNet.Types.Anim.Events.LightAnimation lightAnimation;
                public float runtime;
                public static LightAnimation FromLib(Mech3DotNet.Types.Anim.Events.LightAnimation data, EventData owner)
                {
                    LightAnimation rez = new LightAnimation();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.onList = CommonExt.OnList.Lights;
                    rez.lightAnimation = data;
                    rez.common.name = data.name;

                    // Captures the pointer's node as it is now. A light whose node is still null
                    // at construction leaves nodeWithLight null, and Execute then only advances
                    // time.
                    foreach (var item in rez.common.sequence.owner.lights)
                    {
                        if (item.name == data.name)
                        {
                            rez.nodeWithLight = item.node;
                            break;
                        }
                    }

                    return rez;
                }
                ZNode nodeWithLight;
                Light lightComponent;

                /// <summary>
                /// Zero once runtime has reached the raw runtime, which ends this event in Flow.
                /// </summary>
                internal float timeLeft
                {
                    get { return lightAnimation.runtime - runtime; }
                }

                /// <summary>
                /// Reading actualNode in Lights mode may create the light node, but colour and
                /// range are written to nodeWithLight's Light, which must already exist.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        if (nodeWithLight != null)
                        {
                            if (lightComponent == null)
                            {
                                lightComponent = nodeWithLight.unityOb.GetComponent<Light>();
                            }
                            if (lightComponent != null)
                            {
                                lightComponent.color = new Color(lightAnimation.color.r, lightAnimation.color.g, lightAnimation.color.b);
                                // Range moves linearly from min to max by the fraction of time
                                // used, clamped at zero. With min 10, max 30, 1 of 4 seconds used,
                                // the range is 15.
                                lightComponent.range = Mathf.Clamp(Mathf.Lerp(lightAnimation.range.min, lightAnimation.range.max, runtime / lightAnimation.runtime), 0f, Mathf.Infinity);
                            }
                        }
                    }

                    // Time advances after the values are applied, so the first frame uses fraction
                    // 0. MoveTowards stops exactly at the raw runtime.
                    runtime = Mathf.MoveTowards(runtime, lightAnimation.runtime, Time.deltaTime);
                }
            }

            public ObjectMotion object_motion;
            /// <summary>
            /// Moves a node each frame using several parts together: gravity, a random direction
            /// and speed, forward spin, rotation toward a target, translation, scale growth and an
            /// optional bounce. Each part is skipped when its data is absent.
            /// </summary>
            public class ObjectMotion
            {
                Mech3DotNet.Types.Anim.Events.ObjectMotion data;
                public bool impact_force;
                Gravity? gravity;
                public Vector4 translation_range_min;
                public Vector4 translation_range_max;
                bool _translation_range_chosen;
                Vector4 _translation_range_sel;
                public FixedTriVector3 translation;
                public ForwardRotation forward_rotation;
                public FixedBiVector3 xyz_rotation;
                public FixedBiVector3 scale;
                public string bounce_sound;

                public float maxRuntime;
                public float runtime;

                public CommonExt common;

                public Vector3 custom1;
                public Vector3 custom2;
                public Vector3 custom3;
                public float customF1;

                Mech3DotNet.Types.Anim.Events.BounceSequence bounceSequence;

                Vector3 randomB;

                public class ForwardRotation
                {
                    public Vector2 Time;
                    public float distance;
                }
                public class BounceSound
                {
                    public string name;
                    public float volume;
                }
                public class FixedTriVector3
                {
                    public Vector3 a;
                    public Vector3 b;
                    public Vector3 c;
                }
                public class FixedBiVector3
                {
                    public Vector3 a;
                    public Vector3 b;
                }
                public class FixedTriString
                {
                    public string a;
                    public string b;
                    public string c;
                }

                public float timeLeft
                {
                    get { return maxRuntime - runtime; }
                }

                /// <summary>
                /// Converts the raw motion. Rotations become degrees and are mirrored across the x
                /// axis. The three translation vectors go into a, b and c; Execute moves b toward c
                /// at the speed given by a and uses b as the velocity.
                /// </summary>
                public static ObjectMotion FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotion data, EventData owner)
                {
                    ObjectMotion rez = new ObjectMotion();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.data = data;
                    rez.impact_force = data.impactForce;
                    rez.gravity = data.gravity;

                    if (data.xyzRotation != null)
                    {
                        rez.xyz_rotation = new FixedBiVector3();
                        rez.xyz_rotation.a = Conversions.ToUnity(data.xyzRotation.value);
                        rez.xyz_rotation.b = Conversions.ToUnity(data.xyzRotation.unk);
                        // The raw rotation values are in radians; Quaternion.Euler expects
                        // degrees.
                        rez.xyz_rotation.a *= Mathf.Rad2Deg;
                        rez.xyz_rotation.b *= Mathf.Rad2Deg;

                        // Main.ReflectRotation with Vector3.right mirrors the rotation across the
                        // x axis; the result is stored back as Euler angles.
                        rez.xyz_rotation.a = Main.ReflectRotation(Quaternion.Euler(rez.xyz_rotation.a), Vector3.right).eulerAngles;
                        rez.xyz_rotation.b = Main.ReflectRotation(Quaternion.Euler(rez.xyz_rotation.b), Vector3.right).eulerAngles;
                    }

                    if (data.scale != null)
                    {
                        rez.scale = new FixedBiVector3();
                        rez.scale.a = Conversions.ToUnity(data.scale.value);
                        rez.scale.b = Conversions.ToUnity(data.scale.unk);
                    }

                    // a holds delta, b initial and c unk. b changes during Execute, so this
                    // event's starting velocity is lost after the first run.
                    if (data.translation != null)
                    {
                        rez.translation = new FixedTriVector3();
                        rez.translation.a = Conversions.ToUnity(data.translation.delta);
                        rez.translation.b = Conversions.ToUnity(data.translation.initial);
                        rez.translation.c = Conversions.ToUnity(data.translation.unk);
                    }

                    if (data.translationRangeMin.HasValue)
                    {
                        rez.translation_range_min = new Vector4(data.translationRangeMin.Value.x, data.translationRangeMin.Value.y, data.translationRangeMin.Value.z, data.translationRangeMin.Value.w);
                    }
                    if (data.translationRangeMax.HasValue)
                    {
                        rez.translation_range_max = new Vector4(data.translationRangeMax.Value.x, data.translationRangeMax.Value.y, data.translationRangeMax.Value.z, data.translationRangeMax.Value.w);
                    }

                    // A raw forward rotation may hold a time pair or a distance; Execute reads
                    // only Time.x.
                    if (data.forwardRotation != null)
                    {
                        rez.forward_rotation = new ForwardRotation();
                        if (data.forwardRotation.IsTime())
                        {
                            var tt = data.forwardRotation.AsTime();
                            rez.forward_rotation.Time = new Vector2(tt.v1, tt.v2);
                        }
                        if (data.forwardRotation.IsDistance())
                        {
                            var ff = data.forwardRotation.AsDistance();
                            rez.forward_rotation.distance = ff.v1;
                        }
                    }

                    float runtime;
                    // Without a runtime, maxRuntime is infinite, so timeLeft never reaches zero
                    // and Flow keeps running this event every frame until the sequence is stopped.
                    if (data.runtime != null)
                    {
                        runtime = data.runtime.GetValueOrDefault();
                        rez.maxRuntime = runtime;
                    }
                    else
                        rez.maxRuntime = Mathf.Infinity;

                    rez.bounceSequence = data.bounceSequence;

                    // Drawn once per construction; only the x component is read, as the lerp
                    // factor for scale growth, so every run of this event grows by the same
                    // amount.
                    rez.randomB = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                    return rez;
                }

                public enum GravityMode { Local, Complex, NoAltitude }

                /// <summary>
                /// Runs once per frame from Flow. Each active part moves the node with world-space
                /// translations scaled by Time.deltaTime, then checks for a bounce along the path
                /// travelled.
                /// </summary>
                public void Execute()
                {

                    if (common != null)
                    {
                        if (common.actualNode != null)
                        {
                            // The position before any movement this frame; RaycastCheck casts from
                            // here to the new position.
                            Vector3 oldPosition = common.actualNode.transform.position;
                            bool oobe = false;

                            // custom1 acts as a velocity: each frame it gains gravity times
                            // deltaTime, then the node moves by velocity times deltaTime. With
                            // value -9.8 and deltaTime 0.02, custom1.y drops by 0.196 per frame.
                            if (gravity != null)
                            {
                                switch (gravity.Value.mode)
                                {
                                    case Mech3DotNet.Types.Anim.Events.GravityMode.Local:
                                    case Mech3DotNet.Types.Anim.Events.GravityMode.Complex:
                                        {
                                            custom1 += (Vector3.up * gravity.Value.value) * Time.deltaTime;
                                            common.actualNode.transform.Translate(custom1 * Time.deltaTime, Space.World);
                                            break;
                                        }
                                    // Same motion as the other modes, but oobe set true skips the
                                    // bounce raycast for this frame.
                                    case Mech3DotNet.Types.Anim.Events.GravityMode.NoAltitude:
                                        {
                                            custom1 += (Vector3.up * gravity.Value.value) * Time.deltaTime;
                                            common.actualNode.transform.Translate(custom1 * Time.deltaTime, Space.World);
                                            oobe = true;
                                            break;
                                        }
                                }
                            }

                            Vector3 randomForward = Vector3.forward;
                            float dt = Time.deltaTime;

                            // The direction and speed are drawn once from the min and max ranges:
                            // x is yaw, y pitch, z starting speed and w the speed change. Absent
                            // ranges are zero vectors, which gives zero speed.
                            if (!_translation_range_chosen)
                            {
                                _translation_range_chosen = true;
                                _translation_range_sel = new Vector4(UnityEngine.Random.Range(translation_range_min.x, translation_range_max.x), UnityEngine.Random.Range(translation_range_min.y, translation_range_max.y), UnityEngine.Random.Range(translation_range_min.z, translation_range_max.z), UnityEngine.Random.Range(translation_range_min.w, translation_range_max.w));
                            }

                            // Pitch is applied first and then yaw. A selection of (90, 0, 5, 1)
                            // points along +x.
                            randomForward = Quaternion.Euler(-_translation_range_sel.y, 0f, 0f) * randomForward;
                            randomForward = Quaternion.Euler(0f, _translation_range_sel.x, 0f) * randomForward;

                            // Speed grows by w times twice deltaTime, so in that example the speed
                            // rises by 2 per second from 5.
                            _translation_range_sel.z += _translation_range_sel.w * (dt * 2f);

                            randomForward = randomForward.normalized * _translation_range_sel.z;

                            common.actualNode.transform.Translate(randomForward * dt, Space.World);

                            // Spins the node about the horizontal axis at right angles to its
                            // travel direction, only when it has a parent. The angle per frame is
                            // Time.x converted from radians, times a third of deltaTime.
                            if (forward_rotation != null)
                            {
                                if (common.actualNode.transform.parent != null)
                                {
                                    var rotDir = (Vector3.Cross(Vector3.up, randomForward)).normalized * randomForward.magnitude;
                                    common.actualNode.transform.rotation *= Quaternion.AngleAxis(Mathf.Rad2Deg * forward_rotation.Time.x * (Time.deltaTime / 3f), rotDir);
                                }
                            }

                            // Rotation toward the target happens only with a finite runtime. When
                            // runtime is zero the angle to the target is stored in customF1, and
                            // the step per frame then spreads it evenly: 90 degrees over a
                            // maxRuntime of 2 turns 45 degrees per second.
                            if (xyz_rotation != null)
                            {
                                if (maxRuntime < Mathf.Infinity)
                                {
                                    if (runtime == 0f)
                                        customF1 = Quaternion.Angle(common.actualNode.transform.localRotation, Quaternion.Euler(xyz_rotation.a));
                                    common.actualNode.transform.localRotation = Quaternion.RotateTowards(common.actualNode.transform.localRotation, Quaternion.Euler(xyz_rotation.a), ((customF1 * (Time.deltaTime / maxRuntime))));
                                }
                            }

                            // Each component of b moves toward c at the absolute rate in a, and b
                            // is then used as the world velocity.
                            if (translation != null)
                            {
                                translation.b.x = Mathf.MoveTowards(translation.b.x, translation.c.x, Mathf.Abs(translation.a.x) * Time.deltaTime);
                                translation.b.y = Mathf.MoveTowards(translation.b.y, translation.c.y, Mathf.Abs(translation.a.y) * Time.deltaTime);
                                translation.b.z = Mathf.MoveTowards(translation.b.z, translation.c.z, Mathf.Abs(translation.a.z) * Time.deltaTime);
                                // With mirrored data the velocity is reflected across the x axis,
                                // which negates x.
                                if (Main.mirrorData)
                                {
                                    common.actualNode.transform.Translate((Vector3.Reflect(translation.b, Vector3.right)) * Time.deltaTime, Space.World);
                                }
                                else
                                {
                                    common.actualNode.transform.Translate((translation.b) * Time.deltaTime, Space.World);
                                }
                            }

                            // Scale grows by the lerp of a and b at randomB.x per second; it is
                            // added to, not set.
                            if (scale != null)
                            {
                                common.actualNode.transform.localScale += (Vector3.Lerp(scale.a, scale.b, randomB.x)) * Time.deltaTime;
                            }

                            // The bounce check runs only when the node moved without NoAltitude
                            // gravity this frame.
                            if (oobe == false)
                            {
                                if (RaycastCheck(oldPosition))
                                {
                                    Bounce();
                                }
                            }
                        }
                    }
                    // Time advances even when the node was missing; with an infinite maxRuntime it
                    // grows without end.
                    runtime = Mathf.MoveTowards(runtime, maxRuntime, Time.deltaTime);
                }

                /// <summary>
                /// Starts every OnCall sequence named by the bounce data in the same definition,
                /// then drops gravity, translation, scale, rotation and forward spin from this
                /// event. The random direction part is not dropped and keeps moving the node.
                /// </summary>
                private void Bounce()
                {
                    if (bounceSequence != null)
                    {
                        object searchRes = null;
                        if (common.topParent.sequences.TryGetValue(bounceSequence.seqName0, out searchRes))
                        {
                            if (searchRes is List<SeqDef>)
                            {
                                foreach (var item in searchRes as List<SeqDef>)
                                {
                                    item.Start(SeqActivation.OnCall);
                                    // Clearing these fields on the shared event data keeps them
                                    // null for later runs of the same event.
                                    gravity = null;
                                    translation = null;
                                    scale = null;
                                    xyz_rotation = null;
                                    forward_rotation = null;
                                }
                            }
                            else if (searchRes is SeqDef)
                            {
                                (searchRes as SeqDef).Start(SeqActivation.OnCall);
                                gravity = null;
                                translation = null;
                                scale = null;
                                xyz_rotation = null;
                                forward_rotation = null;
                            }
                        }
                    }
                }

                /// <summary>
                /// True when the path from oldPosition to the node's new position hits a node whose
                /// object3D flags mark an altitude surface. Checked only when a bounce sequence
                /// exists.
                /// </summary>
                private bool RaycastCheck(Vector3 oldPosition)
                {
                    bool result = false;
                    if (bounceSequence != null)
                    {
                        RaycastHit hit;
                        //turn off anim node because the ray will hit it first.
                        bool mainActive = common.actualNode.transform.parent.gameObject.activeInHierarchy;
                        // The parent is deactivated during the cast so the ray does not hit the
                        // moving object's own colliders.
                        common.actualNode.transform.parent.gameObject.SetActive(false);
                        // The ray length is the distance moved this frame, so only surfaces
                        // crossed during this step count.
                        if (Physics.Raycast(oldPosition, (common.actualNode.transform.position - oldPosition), out hit, Vector3.Distance(common.actualNode.transform.position, oldPosition)))
                        {
                            var instance = hit.collider.gameObject.GetComponent<ZNodeInstance>();
                            if (instance != null)
                            {
                                if (instance.zNode.object3D != null)
                                {
                                    // A hit on an object without ZNodeInstance or object3D counts
                                    // as no bounce.
                                    result = instance.zNode.object3D.flags.altitude_surface;
                                }
                            }
                        }
                        // The parent's earlier active state is restored, whatever the cast found.
                        common.actualNode.transform.parent.gameObject.SetActive(mainActive);
                    }
                    return result;
                }
            }

            public ObjectMotionFromTo object_motion_from_to;
            /// <summary>
            /// Interpolates local position, scale and rotation from their start values to their end
            /// values over runTimeMax seconds, writing absolute values each frame.
            /// </summary>
            public class ObjectMotionFromTo
            {
                public CommonExt common;
                public float runTime;
                public float runTimeMax;
                public FloatFromTo morph;
                public Vec3FromTo translate;
                public Vec3FromTo rotate;
                public Vec3FromTo scale;

                internal float timeLeft
                {
                    get { return runTimeMax - runTime; }
                }

                public class FloatFromTo
                {
                    public float from;
                    public float to;
                    public float delta;
                }
                public class Vec3FromTo
                {
                    public Vector3 from;
                    public Vector3 to;
                    public Vector3 delta;
                }

                /// <summary>
                /// Translate and scale vectors pass through VectorHack, and rotations are converted
                /// to degrees and mirrored, so they match the mirrored scene when Main.mirrorData
                /// is set.
                /// </summary>
                public static ObjectMotionFromTo FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotionFromTo data, EventData owner)
                {
                    ObjectMotionFromTo rez = new ObjectMotionFromTo();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.runTimeMax = data.runTime;

                    if (data.morph != null)
                    {
                        rez.morph = new FloatFromTo();
                        rez.morph.from = data.morph.from;
                        rez.morph.to = data.morph.to;
                        rez.morph.delta = data.morph.delta;
                    }

                    if (data.translate != null)
                    {
                        rez.translate = new Vec3FromTo();
                        rez.translate.from = Conversions.ToUnity(data.translate.from);
                        rez.translate.to = Conversions.ToUnity(data.translate.to);
                        rez.translate.delta = Conversions.ToUnity(data.translate.delta);
                        // VectorHack negates x only when Main.mirrorData is set; otherwise the
                        // values are unchanged.
                        rez.translate.from = CommonExt.VectorHack(rez.translate.from);
                        rez.translate.to = CommonExt.VectorHack(rez.translate.to);
                        rez.translate.delta = CommonExt.VectorHack(rez.translate.delta);
                    }

                    if (data.rotate != null)
                    {
                        rez.rotate = new Vec3FromTo();
                        rez.rotate.from = Conversions.ToUnity(data.rotate.from);
                        rez.rotate.to = Conversions.ToUnity(data.rotate.to);
                        rez.rotate.delta = Conversions.ToUnity(data.rotate.delta);
                        // Raw rotations are radians; they are converted to degrees before
                        // Quaternion.Euler reads them.
                        rez.rotate.to *= Mathf.Rad2Deg;
                        rez.rotate.from *= Mathf.Rad2Deg;
                        rez.rotate.delta *= Mathf.Rad2Deg;
                        rez.rotate.from = Main.ReflectRotation(Quaternion.Euler(rez.rotate.from), Vector3.right).eulerAngles;
                        rez.rotate.to = Main.ReflectRotation(Quaternion.Euler(rez.rotate.to), Vector3.right).eulerAngles;
                    }

                    if (data.scale != null)
                    {
                        rez.scale = new Vec3FromTo();
                        rez.scale.from = Conversions.ToUnity(data.scale.from);
                        rez.scale.to = Conversions.ToUnity(data.scale.to);
                        rez.scale.delta = Conversions.ToUnity(data.scale.delta);
                        rez.scale.from = CommonExt.VectorHack(rez.scale.from);
                        rez.scale.to = CommonExt.VectorHack(rez.scale.to);
                        rez.scale.delta = CommonExt.VectorHack(rez.scale.delta);
                    }

                    return rez;
                }

                /// <summary>
                /// Time advances before the fraction is taken, so the first frame already moves.
                /// With runTimeMax 2 and deltaTime 0.5, t goes 0.25, 0.5, 0.75, 1.
                /// </summary>
                public void Execute()
                {
                    runTime = Mathf.MoveTowards(runTime, runTimeMax, Time.deltaTime);
                    // MoveTowards caps runTime at runTimeMax, so t ends at exactly 1.
                    float t = runTime / runTimeMax;
                    // Time still advances with no node, so the event still ends in Flow.
                    if (common.actualNode == null)
                        return;
                    if (translate != null)
                    {
                        common.actualNode.transform.localPosition = Vector3.Lerp(translate.from, translate.to, t);
                    }
                    if (scale != null)
                    {
                        common.actualNode.transform.localScale = Vector3.Lerp(scale.from, scale.to, t);
                    }
                    if (rotate != null)
                    {
                        common.actualNode.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(rotate.from), Quaternion.Euler(rotate.to), t);
                    }
                }
            }

            public ObjectMotionSIScript object_motion_si_script;
            /// <summary>
            /// Plays a keyframe script on a node. Each frame is a time window with an optional
            /// target position and rotation, and the node moves from its pose on entering the
            /// window to that target.
            /// </summary>
            public class ObjectMotionSIScript
            {
                private Mech3DotNet.Types.Anim.Events.ObjectMotionSiScript sisAnim;
                public CommonExt common;

                public class ZTranslation
                {
                    public Vector3 value { get; set; }
                }
                public class ZRotation
                {
                    public Quaternion value { get; set; }
                }
                public class ZScale
                {
                    public Vector3 value { get; set; }
                }

                public float totalTime = 0f;
                public float ellapsedTime = 0f;
                public float timeLeft
                {
                    get { return totalTime-ellapsedTime; }
                }

                Quaternion prevRot;
                Vector3 prevPos;
                Mech3DotNet.Types.Anim.Events.ObjectMotionSiFrame prevFrame;

                public static ObjectMotionSIScript FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotionSiScript data, EventData owner)
                {
                    ObjectMotionSIScript rez = new ObjectMotionSIScript();
                    rez.sisAnim = data;

                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;

                    // The script lasts until the latest frame end time; with no frames totalTime
                    // stays 0 and the event runs once.
                    foreach (var item in rez.sisAnim.frames)
                    {
                        rez.totalTime = UnityEngine.Mathf.Max(rez.totalTime, item.endTime);
                    }

                    return rez;
                }

                /// <summary>
                /// Advances the clock, then finds the first frame whose window contains it. That
                /// frame's start and end map the clock to a fraction from 0 to 1.
                /// </summary>
                public void Execute()
                {
                    // Time advances even without a node, so the script still ends on schedule.
                    ellapsedTime = Mathf.MoveTowards(ellapsedTime, totalTime, Time.deltaTime);
                    if (common.actualNode == null)
                        return;

                    // Windows are half-open: a time equal to a frame's end belongs to the next
                    // frame, not this one.
                    foreach (var frame in sisAnim.frames)
                    {
                        if (ellapsedTime >= frame.startTime && ellapsedTime < frame.endTime)
                        {
                            // On entering a new frame the node's current local pose is stored, so
                            // each frame blends from where the last one left off rather than from
                            // a fixed start.
                            if (prevFrame != frame)
                            {
                                prevFrame = frame;
                                prevRot = common.actualNode.transform.localRotation;
                                prevPos = common.actualNode.transform.localPosition;
                            }
                            // With a frame from 1.0 to 2.0 and a clock of 1.5, t is 0.5 and the
                            // node sits halfway between the stored pose and the target.
                            var t = Main.Remap(ellapsedTime, frame.startTime, frame.endTime, 0f, 1f);
                            if (frame.translation != null)
                            {
                                common.actualNode.transform.localPosition = Vector3.Lerp(prevPos, CommonExt.VectorHack(Conversions.ToUnity(frame.translation.value)), t);
                            }
                            if (frame.rotation != null)
                            {
                                common.actualNode.transform.localRotation = Quaternion.Slerp(prevRot, Main.HackRotation(Conversions.ToUnity(frame.rotation.value)), t);
                            }
                            break;
                        }
                    }
                }
            }

            public ObjectConnector object_connector;
            public class ObjectConnector
            {
                public string node;
                public string from_node;
                public string to_node;
                public Vector3 from_pos;
                public Vector3 to_pos;
                public float max_length;

                public static ObjectConnector FromLib(Mech3DotNet.Types.Anim.Events.ObjectConnector data, EventData owner)
                {
                    ObjectConnector rez = new ObjectConnector();
                    rez.node = data.node;
                    rez.from_node = data.fromNode;
                    rez.from_pos = Conversions.ToUnity(data.fromPos);
                    rez.to_pos = Conversions.ToUnity(data.toPos);
                    rez.max_length = data.maxLength.GetValueOrDefault();
                    return rez;
                }
            }

            public ObjectActiveState object_active_state;
            /// <summary>
            /// Switches the event's node on or off with SetActive.
            /// </summary>
            public class ObjectActiveState
            {
                public CommonExt common;
                public bool state;
                public static ObjectActiveState FromLib(Mech3DotNet.Types.Anim.Events.ObjectActiveState data, EventData owner)
                {
                    ObjectActiveState rez = new ObjectActiveState();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.state = data.state;
                    return rez;
                }
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.SetActive(state);
                    }
                }
            }

            public ObjectTranslateState object_translate_state;
            /// <summary>
            /// Sets the node's world position, not its local position, to the converted vector.
            /// </summary>
            public class ObjectTranslateState
            {
                public CommonExt common;
                public Vector3 translate;
                public string at_node;
                public static ObjectTranslateState FromLib(Mech3DotNet.Types.Anim.Events.ObjectTranslateState data, EventData owner)
                {
                    ObjectTranslateState rez = new ObjectTranslateState();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.translate = Conversions.ToUnity(data.translate);
                    return rez;
                }
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        // Assigned without mirroring, unlike the vectors of ObjectMotionFromTo.
                        common.actualNode.transform.position = translate;
                    }
                }
            }

            public ObjectScaleState object_scale_state;
            /// <summary>
            /// Sets the node's local scale directly.
            /// </summary>
            public class ObjectScaleState
            {
                public CommonExt common;
                public Vector3 scale;
                public static ObjectScaleState FromLib(Mech3DotNet.Types.Anim.Events.ObjectScaleState data, EventData owner)
                {
                    ObjectScaleState rez = new ObjectScaleState();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.scale = Conversions.ToUnity(data.scale);
                    return rez;
                }
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.transform.localScale = scale;
                    }
                }
            }

            public ObjectRotateState object_rotate_state;
            /// <summary>
            /// Sets a node's rotation from the raw rotate state. Only the Absolute variant carries
            /// an angle vector.
            /// </summary>
            public class ObjectRotateState
            {
                public CommonExt common;
                public string node;
                Mech3DotNet.Types.Anim.Events.RotateState rotateData;
                public RotateState rotate;

                public class RotateState
                {
                    public enum RotateStateType { Absolute, AtNodeXYZ, AtNodeMatrix }
                    public RotateStateType rotateState;
                    public Vector3 absolute;
                    public int atNodeXYZ;
                    public int atNodeMatrix;
                }

                public static ObjectRotateState FromLib(Mech3DotNet.Types.Anim.Events.ObjectRotateState data, EventData owner)
                {
                    ObjectRotateState rez = new ObjectRotateState();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.node = data.node;
                    rez.rotateData = data.rotate;

                    // The variant is copied into RotateState; only Absolute copies values, and an
                    // unlisted variant leaves rotate null.
                    switch (data.rotate.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.Absolute:
                            {
                                var abs = data.rotate.AsAbsolute();
                                rez.rotate = new RotateState() { rotateState = RotateState.RotateStateType.Absolute, absolute = Conversions.ToUnity(abs) };
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeMatrix:
                            {
                                rez.rotate = new RotateState() { rotateState = RotateState.RotateStateType.AtNodeMatrix };
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeXYZ:
                            {
                                rez.rotate = new RotateState() { rotateState = RotateState.RotateStateType.AtNodeXYZ };
                                break;
                            }
                    }
                    return rez;
                }

                /// <summary>
                /// Absolute sets the world rotation from Euler angles passed through
                /// Main.HackRotation. AtNodeMatrix sets the local rotation the same way from the
                /// same field.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        switch (rotateData.Variant)
                        {
                            case Mech3DotNet.Types.Anim.Events.RotateState.Variants.Absolute:
                                {
                                    common.actualNode.transform.rotation = Main.HackRotation(Quaternion.Euler(rotate.absolute));
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeMatrix:
                                {
                                    common.actualNode.transform.localRotation = Main.HackRotation(Quaternion.Euler(rotate.absolute));
                                    break;
                                }
                        }
                    }
                }
            }

            public ObjectOpacityState object_opacity_state;
            /// <summary>
            /// Sets the alpha of the node's materials from a fixed opacity value.
            /// </summary>
            public class ObjectOpacityState
            {
                public CommonExt common;
                public bool is_set;
                public bool state;
                public float opacity;

                public static ObjectOpacityState FromLib(Mech3DotNet.Types.Anim.Events.ObjectOpacityState data, EventData owner)
                {
                    ObjectOpacityState rez = new ObjectOpacityState();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.opacity = data.opacity;
                    rez.state = data.state;
                    rez.is_set = data.isSet;
                    return rez;
                }

                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        // Only a MeshRenderer on the node itself is changed; child renderers are
                        // not.
                        var meshRenderer = common.actualNode.GetComponent<MeshRenderer>();
                        if (meshRenderer != null)
                        {
                            // Reading MeshRenderer.materials gives this renderer its own material
                            // copies, so the change does not spread to other objects sharing a
                            // material.
                            foreach (var mat in meshRenderer.materials)
                            {
                                if (mat.HasProperty("_Color"))
                                {
                                    // Alpha is one minus opacity: an opacity of 0.25 gives alpha
                                    // 0.75. Materials without a _Color property are skipped.
                                    mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, 1f - opacity);
                                }
                            }
                        }
                    }
                }
            }

            public ObjectOpacityFromTo object_opacity_from_to;
            /// <summary>
            /// Fades the node's material alpha from one value to another over maxRunTime seconds.
            /// </summary>
            public class ObjectOpacityFromTo
            {
                public CommonExt common;
                public string node;
                public FloatInt opacity_from;
                public FloatInt opacity_to;
                public float maxRunTime;
                public float runtime;

                public class FloatInt
                {
                    public float f;
                    public short i;
                }

                internal float timeLeft
                {
                    get { return maxRunTime - runtime; }
                }

                /// <summary>
                /// Only the float part of each raw opacity is used for the fade; the state is
                /// stored in i.
                /// </summary>
                public static ObjectOpacityFromTo FromLib(Mech3DotNet.Types.Anim.Events.ObjectOpacityFromTo data, EventData owner)
                {
                    ObjectOpacityFromTo rez = new ObjectOpacityFromTo();
                    rez.common = new CommonExt(rez, owner);
                    rez.common.name = data.node;
                    rez.maxRunTime = data.runtime;
                    rez.opacity_from = new FloatInt() { f = data.opacityFrom.value, i = data.opacityFrom.state };
                    rez.opacity_to = new FloatInt() { f = data.opacityTo.value, i = data.opacityTo.state };
                    return rez;
                }

                /// <summary>
                /// Advances the fade clock and writes the interpolated alpha to every material on
                /// the node's MeshRenderer.
                /// </summary>
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        runtime = Mathf.MoveTowards(runtime, maxRunTime, Time.deltaTime);
                        var meshRenderer = common.actualNode.GetComponent<MeshRenderer>();
                        if (opacity_to != null && opacity_from != null && meshRenderer != null)
                        {
                            foreach (var mat in meshRenderer.materials)
                            {
                                // Alpha is the lerp from opacity_from.f to opacity_to.f, clamped
                                // to 0 to 1. From 0 to 1 over 4 seconds gives 0.5 at the 2-second
                                // mark.
                                mat.color = new Color(mat.color.r, mat.color.g, mat.color.b, Mathf.Clamp01(Mathf.Lerp(opacity_from.f, opacity_to.f, runtime / maxRunTime)));
                            }
                        }
                    }
                }
            }

            public ObjectAddChild object_add_child;
            /// <summary>
            /// Re-parents one of the definition's nodes under another and resets its local
            /// transform.
            /// </summary>
            public class ObjectAddChild
            {
                CommonExt common;
                public NamePtr parent;
                public NamePtr child;

                /// <summary>
                /// Both names are resolved to pointers when the event is built. A name with no
                /// pointer leaves that side null, and Execute then does nothing.
                /// </summary>
                public static ObjectAddChild FromLib(Mech3DotNet.Types.Anim.Events.ObjectAddChild data, EventData owner)
                {
                    ObjectAddChild rez = new ObjectAddChild();
                    rez.common = new CommonExt(rez, owner);
                    foreach (var item in rez.common.topParent.nodes)
                    {
                        if (item.name == data.parent)
                        {
                            rez.parent = item;
                            break;
                        }
                    }
                    foreach (var item in rez.common.topParent.nodes)
                    {
                        if (item.name == data.child)
                        {
                            rez.child = item;
                            break;
                        }
                    }
                    return rez;
                }

                /// <summary>
                /// The child takes the parent's position, rotation and scale exactly, because its
                /// local values are reset after parenting.
                /// </summary>
                public void Execute()
                {
                    // The same pointer on both sides is refused, so a node is never made its own
                    // child.
                    if (parent != null && child != null && parent != child)
                    {
                        child.node.unityOb.transform.SetParent(parent.node.unityOb.transform);
                        child.node.unityOb.transform.localPosition = Vector3.zero;
                        child.node.unityOb.transform.localRotation = Quaternion.identity;
                        child.node.unityOb.transform.localScale = Vector3.one;
                    }
                }
            }

            /// <summary>
            /// Shared helper for event kinds: finds the event's GameObject by name, walks back to
            /// the owning AnimDef and sequence, and resolves at-node references.
            /// </summary>
            public class CommonExt
            {
                public enum OnList { Nodes, Lights }
                public OnList onList;
                /// <summary>
                /// Any type of "node" in a sequential list.
                /// This includes lights, nodes, and so on.
                /// </summary>
                public string name;

                /// <summary>
                /// Without parent data, topParent and sequence stay null, and actualNode returns
                /// null in both modes.
                /// </summary>
                public CommonExt(object owner)
                {
                    obj = owner;
                }
                public CommonExt(object owner, EventData parent)
                {
                    obj = owner;
                    parentData = parent;
                }

                /// <summary>
                /// Rebuilds the rotation as angle and axis, negates the axis z, and converts back
                /// to Euler angles. With mirrored data the z angle is also negated.
                /// </summary>
                public static Vector3 EulerHack(Vector3 eulerDegrees)
                {
                    Quaternion.Euler(eulerDegrees).ToAngleAxis(out float angle, out Vector3 axis);
                    axis.z *= -1f;
                    eulerDegrees = Quaternion.AngleAxis(angle, axis).eulerAngles;
                    if (Main.mirrorData)
                    {
                        eulerDegrees.z *= -1f;
                    }
                    return eulerDegrees;
                }

                /// <summary>
                /// With mirrored data, reflecting across the plane whose normal is right negates x:
                /// (1, 2, 3) becomes (-1, 2, 3).
                /// </summary>
                public static Vector3 VectorHack(Vector3 inputVector)
                {
                    if (Main.mirrorData)
                    {
                        inputVector = Vector3.Reflect(inputVector, Vector3.right);
                    }
                    return inputVector;
                }

                public EventData parentData { get; set; }

                public object obj { get; set; }

                GameObject _overrideNode;
                GameObject _actualNode;

                /// <summary>
                /// Looks the event's GameObject up by name in the owning definition. Nodes mode
                /// searches overrideNodes when present, otherwise resolved node pointers. Lights
                /// mode searches lights and creates a missing light node. A found result is cached
                /// for later calls.
                /// </summary>
                public GameObject actualNode
                {
                    get
                    {
                        // onList is Nodes unless the constructor of an event kind sets Lights.
                        switch (onList)
                        {
                            case OnList.Nodes:
                                {
                                    if (topParent != null)
                                    {
                                        // Once overrideNodes exists it takes over: regular node
                                        // pointers are not consulted even if nothing in the
                                        // override list matches.
                                        if (topParent.overrideNodes != null)
                                        {
                                            if (_overrideNode == null)
                                            {
                                                foreach (var item in topParent.overrideNodes)
                                                {
                                                    if (item.name == name)
                                                    {
                                                        _overrideNode = item;
                                                        break;
                                                    }
                                                }
                                            }
                                            // A miss returns null and is not cached, so the list
                                            // is searched again on the next call.
                                            return _overrideNode;
                                        }
                                        else
                                        {
                                            // Only pointers with a resolved node take part, so a
                                            // node bound later can still be found on a later call.
                                            if (_actualNode == null)
                                            {
                                                foreach (var item in topParent.nodes)
                                                {
                                                    if (item.node != null)
                                                    {
                                                        if (item.name == name)
                                                        {
                                                            _actualNode = item.node.unityOb;
                                                            break;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        // Reached only without overrideNodes; clearing the
                                        // override cache keeps an old override from being returned
                                        // later.
                                        _overrideNode = null;
                                        return _actualNode;
                                    }
                                    _actualNode = null;
                                    return null;
                                }
                            // Lights mode searches the definition's lights list by name and caches
                            // the first match.
                            case OnList.Lights:
                                {
                                    if (_actualNode == null)
                                    {
                                        if (topParent != null)
                                        {
                                            if (topParent.lights != null)
                                            {
                                                foreach (var item in topParent.lights)
                                                {
                                                    if (item.name == name)
                                                    {
                                                        // A light with no node gets a placeholder built like
                                                        // SoundNode's: an inactive GameObject under world
                                                        // node 0 with ZNodeInstance and ZAnimDefRefNode,
                                                        // marked as a Light node.
                                                        if (item.node == null)
                                                        {

                                                            var g = new ZEmpty();
                                                            g.name = item.name;
                                                            g.parent = -1;
                                                            var n = new ZNode();
                                                            n.abstractNodeType = ZNode.NodeType.Light;
                                                            n.obj = g;
                                                            n.name = item.name;
                                                            n.unityOb = new GameObject(n.name);
                                                            var ni = n.unityOb.AddComponent<ZNodeInstance>();
                                                            ni.zNode = n;
                                                            var ar = n.unityOb.AddComponent<ZAnimDefRefNode>();
                                                            ar.parentAnimDef = topParent;
                                                            item.node = n;
                                                            n.unityOb.transform.SetParent(Main.reader.world.nodes[0].unityOb.transform);
                                                            n.unityOb.SetActive(false);
                                                        }

                                                        _actualNode = item.node.unityOb;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                return _actualNode;
                                            }
                                        }
                                        else
                                        {
                                            return _actualNode;
                                        }
                                    }
                                    return _actualNode;
                                }
                            default:
                                {
                                    return _actualNode;
                                }
                        }
                    }
                }

                /// <summary>
                /// Follows EventData to Event to SeqDef to AnimDef and gives null at the first
                /// missing link. It is not cached, so it reflects the current owners.
                /// </summary>
                public AnimDef topParent
                {
                    get
                    {
                        AnimDef topAnim = null;
                        if (parentData != null)
                            if (parentData.ownerEvent != null)
                                if (parentData.ownerEvent.owner != null)
                                    if (parentData.ownerEvent.owner.owner != null)
                                        topAnim = parentData.ownerEvent.owner.owner;
                        return topAnim;
                    }
                }

                SeqDef _sequence;
                /// <summary>
                /// Cached after the first successful lookup; until then each call tries again.
                /// </summary>
                public SeqDef sequence
                {
                    get
                    {
                        if (_sequence == null)
                        {
                            if (parentData != null)
                            {
                                if (parentData.ownerEvent != null)
                                {
                                    _sequence = parentData.ownerEvent.owner;
                                }
                            }
                        }
                        return _sequence;
                    }
                }
                /// <summary>
                /// Builds an AtNode for the pointer with the given name in the definition's nodes,
                /// with translation converted, without moving anything. The pointer's node may
                /// still be null here.
                /// </summary>
                public Parameters.AtNode AtNodeNoTransform(Mech3DotNet.Types.Anim.Events.AtNode atNode)
                {
                    if (atNode == null)
                        return null;

                    // A failure during the search, such as a missing topParent or node list, is
                    // logged and gives null instead of stopping the event's construction.
                    try
                    {
                        foreach (var n in topParent.nodes)
                        {
                            if (n.name == atNode.node)
                            {
                                var newAt = new Parameters.AtNode(topParent);
                                newAt.ptr = n;
                                newAt.translation = Conversions.ToUnity(atNode.translation);
                                return newAt;
                            }
                        }
                    }
                    catch
                    {
                        Debug.Log("Error parsing AtNode entry.");
                    }
                    return null;
                }
                /// <summary>
                /// Like AtNodeNoTransform, but when the pointer already has a node the event's own
                /// GameObject is moved to that node's position plus the translation at once.
                /// </summary>
                public Parameters.AtNode AtNodeTransform(Mech3DotNet.Types.Anim.Events.AtNode atNode)
                {
                    if (atNode == null)
                        return null;


                    try
                    {
                        if (topParent != null)
                        {
                            foreach (var n in topParent.nodes)
                            {
                                if (n.name == atNode.node)
                                {
                                    var newAt = new Parameters.AtNode(topParent);
                                    newAt.ptr = n;
                                    newAt.translation = Conversions.ToUnity(atNode.translation);
                                    // A node translated by (0, 2, 0) from a target at (5, 0, 5)
                                    // lands at (5, 2, 5). A failure while moving, such as
                                    // actualNode being null, is caught and gives null.
                                    if(n.node != null)
                                        this.actualNode.transform.position = n.node.unityOb.transform.position + newAt.translation;
                                    return newAt;
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("AtNodeTransform attempt failed: no topParent array exists.");
                        }
                    }
                    catch
                    {
                        Debug.Log("Error parsing AtNode entry.");
                    }
                    return null;
                }

            }

            public StopAnimation stopAnimation;
            /// <summary>
            /// Stops all named sequences of another animation, found by name.
            /// </summary>
            public class StopAnimation
            {
                public CommonExt common;
                public string name;

                public AnimDef cachedAnimDef;

                /// <summary>
                /// Registered so that Recache can later resolve the named animation; nothing is
                /// looked up here.
                /// </summary>
                public static StopAnimation FromLib(Mech3DotNet.Types.Anim.Events.StopAnimation data, EventData owner)
                {
                    StopAnimation rez = new StopAnimation();
                    rez.common = new CommonExt(rez, owner);
                    rez.name = data.name;
                    Main.reader.fineTuneCallAnimEvents.Add(rez);
                    return rez;
                }

                public void Recache()
                {
                    if(name != null)
                    {
                        cachedAnimDef = Main.reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                /// <summary>
                /// The reset sequence of the target keeps running, because AnimDef.Stop touches
                /// only its named sequences.
                /// </summary>
                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        cachedAnimDef.Stop();
                    }
                }
            }
            

            public ResetAnimation resetAnimation;
            /// <summary>
            /// Holds a reference by name to another animation, resolved in Recache.
            /// </summary>
            public class ResetAnimation
            {
                public CommonExt common;
                public AnimDef cachedAnimDef;
                public string name;

                public static ResetAnimation FromLib(Mech3DotNet.Types.Anim.Events.ResetAnimation data, EventData owner)
                {
                    ResetAnimation rez = new ResetAnimation();
                    rez.common = new CommonExt(rez, owner);
                    rez.name = data.name;
                    Main.reader.fineTuneCallAnimEvents.Add(rez);
                    return rez;
                }

                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = Main.reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                public void Execute()
                {

                    if (cachedAnimDef != null)
                    {
                        Debug.LogError("resetting...  " + cachedAnimDef.anim_name + " from " + common.sequence.name + " on " + common.topParent.file_name);
                    }
                }
            }

            public InvalidateAnimation invalidateAnimation;
            /// <summary>
            /// Disables another animation by name so it cannot be started again by the checks that
            /// test for Invalid.
            /// </summary>
            public class InvalidateAnimation
            {
                public CommonExt common;
                public AnimDef cachedAnimDef;
                public string name;
                public static InvalidateAnimation FromLib(Mech3DotNet.Types.Anim.Events.InvalidateAnimation data, EventData owner)
                {
                    InvalidateAnimation rez = new InvalidateAnimation();
                    rez.common = new CommonExt(rez, owner);
                    rez.name = data.name;
                    Main.reader.fineTuneCallAnimEvents.Add(rez);
                    return rez;
                }

                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = Main.reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                /// <summary>
                /// Marks the target animation, its reset sequence, and any of its sequences named
                /// like this event's target as Invalid. After that, SeqDef.Start and
                /// CallAnimation.Execute no longer run them.
                /// </summary>
                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        // CallAnimation.Execute skips a target whose activation is Invalid.
                        cachedAnimDef.activation = AnimActivation.Invalid;
                        // An Invalid reset sequence no longer matches ResetSequenceStart's Initial
                        // request.
                        if (cachedAnimDef.reset_sequence != null)
                        {
                            cachedAnimDef.reset_sequence.activation = SeqActivation.Invalid;
                        }

                            object searchRes = null;
                        // The event's animation name is also looked up as a sequence key inside
                        // the target; no match leaves its sequences as they were.
                        if (cachedAnimDef.sequences.TryGetValue(name, out searchRes))
                        {
                            if (searchRes is SeqDef)
                            {
                                (searchRes as SeqDef).activation = SeqActivation.Invalid;
                            }
                            else if (searchRes is List<SeqDef>)
                            {
                                foreach (var item in searchRes as List<SeqDef>)
                                {
                                    item.activation = SeqActivation.Invalid;
                                }
                            }
                        }
                    }
                }
            }

            public FogState fog_state;
            /// <summary>
            /// Sets global fog shader values from the event.
            /// </summary>
            public class FogState
            {
                public enum FogType { Off, Linear, Exponential }
                public EventData owner;
                public string name;
                public FogType fog_type;
                public Color color;
                public Vector2 altitude;
                public Vector2 range;

                public AnimDef topParent
                {
                    get
                    {
                        AnimDef topAnim = null;
                        if (owner != null)
                            if (owner.ownerEvent != null)
                                if (owner.ownerEvent.owner != null)
                                    if (owner.ownerEvent.owner.owner != null)
                                        topAnim = owner.ownerEvent.owner.owner;
                        return topAnim;
                    }
                }

                public static FogState FromLib(Mech3DotNet.Types.Anim.Events.FogState data, EventData owner)
                {
                    FogState rez = new FogState();

                    rez.owner = owner;

                    rez.name = data.name;
                    switch (data.fogType)
                    {
                        case Mech3DotNet.Types.Anim.Events.FogType.Off:
                            {
                                rez.fog_type = FogType.Off;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.FogType.Linear:
                            {
                                rez.fog_type = FogType.Linear;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.FogType.Exponential:
                            {
                                rez.fog_type = FogType.Exponential;
                                break;
                            }
                    }
                    rez.color = Conversions.ToUnity(data.color);
                    rez.altitude = Conversions.ToUnity(data.altitude);
                    rez.range = Conversions.ToUnity(data.range);
                    return rez;
                }

                /// <summary>
                /// Writes colour, start and end to global shader properties, so every shader
                /// reading them changes at once. A range of (50, 300) sets _FogStart 50 and _FogEnd
                /// 300.
                /// </summary>
                public void Execute()
                {
                    Shader.SetGlobalColor("_FogColor", color);
                    Shader.SetGlobalFloat("_FogStart", range.x);
                    Shader.SetGlobalFloat("_FogEnd", range.y);
                }
            }

            public CallObjectConnector call_object_connector;
            public class CallObjectConnector
            {
                public string node;
                public string from_node;
                public string to_node;
                public Vector3 to_pos;
                public static CallObjectConnector FromLib(Mech3DotNet.Types.Anim.Events.CallObjectConnector data, EventData owner)
                {
                    CallObjectConnector rez = new CallObjectConnector();
                    rez.node = data.node;
                    rez.from_node = data.fromNode;
                    rez.to_node = data.toNode;
                    rez.to_pos = Conversions.ToUnity(data.toPos);
                    return rez;
                }
            }

            public Loop loop;
            /// <summary>
            /// Data for Flow's loop handling: the target event index and the jump limit.
            /// </summary>
            public class Loop
            {
                public CommonExt common;
                public int goToEventIndex;
                public int loop_count;
                public int maxLoopCount;

                /// <summary>
                /// goToEventIndex takes the raw start value; Flow resumes at events[goToEventIndex
                /// - 1].
                /// </summary>
                public static Loop FromLib(Mech3DotNet.Types.Anim.Events.Loop data, EventData owner)
                {
                    Loop rez = new Loop();
                    rez.common = new CommonExt(rez, owner);
                    rez.goToEventIndex = data.start;
                    rez.maxLoopCount = data.loopCount;
                    return rez;
                }
                public void Execute()
                {

                }
            }
            public If IfC;
            /// <summary>
            /// One condition of an If or Elif event; FlowCheck evaluates it each time Flow reaches
            /// the event.
            /// </summary>
            public class If
            {
                /// <summary>
                /// - RandomWeight: A random chance between [0.0 - 1.0] that during activation if this event will allow the execution flow in 
                ///   the sequence to enter this event operator chain.
                /// - PlayerRange: Condition that is met during when object or sound nodes are active.
                /// - AnimationLOD: The weight of the most important animation in this file.
                /// </summary>
                public enum ConditionType { RandomWeight, PlayerRange, AnimationLod, HwRender, PlayerFirstPerson }
                public CommonExt common;
                public ConditionType conditionType;

                public float randomWeight;
                public float playerRange;
                public int animationLod;
                public bool hwRender;
                public bool playerFirstPerson;

                public class Else
                {
                    List<Event> _events;
                    public List<Event> events
                    {
                        get
                        {
                            if (_events == null)
                            {
                                _events = new List<Event>();
                            }
                            return _events;
                        }
                    }
                }

                /// <summary>
                /// Wraps an If built from an Elif's raw condition, so Flow can call the same
                /// FlowCheck.
                /// </summary>
                public class Elseif
                {
                    If _ifC;
                    public If ifC
                    {
                        get
                        {
                            if (_ifC == null)
                            {
                                _ifC = new If();
                            }
                            return _ifC;
                        }
                    }

                    /// <summary>
                    /// Fills an If exactly as If.FromLib does, but from the ElseIf variants; a
                    /// variant not listed leaves RandomWeight with weight 0.
                    /// </summary>
                    public static Elseif FromLib(Mech3DotNet.Types.Anim.Events.ElseIf data, EventData owner)
                    {
                        If rez = new If();
                        rez.common = new CommonExt(rez, owner);

                        switch (data.Variant)
                        {
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.RandomWeight:
                                {
                                    rez.conditionType = ConditionType.RandomWeight;
                                    rez.randomWeight = data.AsRandomWeight().value;
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.PlayerRange:
                                {
                                    rez.conditionType = ConditionType.PlayerRange;
                                    rez.playerRange = data.AsPlayerRange().value;
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.FirstPerson:
                                {
                                    rez.conditionType = ConditionType.PlayerFirstPerson;
                                    rez.playerFirstPerson = data.AsPlayerFirstPerson().value;
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.AnimationLOD:
                                {
                                    rez.conditionType = ConditionType.AnimationLod;
                                    rez.animationLod = (int)data.AsAnimationLod().value;
                                    break;
                                }
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.HWRender:
                                {
                                    rez.conditionType = ConditionType.HwRender;
                                    rez.hwRender = data.AsHwRender().value;
                                    break;
                                }
                        }
                        return new Elseif { _ifC = rez };
                    }
                }
                Else _finalElse;
                public Else finalElse
                {
                    get
                    {
                        if (_finalElse == null)
                        {
                            _finalElse = new Else();
                        }
                        return _finalElse;
                    }
                }
                List<Elseif> _elseIfs;
                public List<Elseif> elseIfs
                {
                    get
                    {
                        if (_elseIfs == null)
                        {
                            _elseIfs = new List<Elseif>();
                        }
                        return _elseIfs;
                    }
                }

                List<Event> _events;
                public List<Event> events
                {
                    get
                    {
                        if (_events == null)
                        {
                            _events = new List<Event>();
                        }
                        return _events;
                    }
                }

                /// <summary>
                /// Copies the single condition carried by the raw variant. A variant not listed
                /// leaves the default RandomWeight type with a weight of 0.
                /// </summary>
                public static If FromLib(Mech3DotNet.Types.Anim.Events.If data, EventData owner)
                {
                    If rez = new If();
                    rez.common = new CommonExt(rez, owner);

                    switch (data.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.If.Variants.RandomWeight:
                            {
                                rez.conditionType = ConditionType.RandomWeight;
                                rez.randomWeight = data.AsRandomWeight().value;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.If.Variants.PlayerRange:
                            {
                                rez.conditionType = ConditionType.PlayerRange;
                                rez.playerRange = data.AsPlayerRange().value;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.If.Variants.FirstPerson:
                            {
                                rez.conditionType = ConditionType.PlayerFirstPerson;
                                rez.playerFirstPerson = data.AsPlayerFirstPerson().value;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.If.Variants.AnimationLOD:
                            {
                                rez.conditionType = ConditionType.AnimationLod;
                                rez.animationLod = (int)data.AsAnimationLod().value;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.If.Variants.HWRender:
                            {
                                rez.conditionType = ConditionType.HwRender;
                                rez.hwRender = data.AsHwRender().value;
                                break;
                            }
                    }
                    return rez;
                }

                /// <summary>
                /// Returns true or false from the stored condition, read fresh on each call, so
                /// random and distance checks can differ between runs.
                /// </summary>
                internal bool FlowCheck()
                {
                    bool doNotExecuteBranch = false;
                    switch (conditionType)
                    {
                        // Random.Range on floats includes both ends. With weight 0.3, a roll of
                        // 0.5 returns true and a roll of 0.2 returns false.
                        case ConditionType.RandomWeight:
                            {
                                if (UnityEngine.Random.Range(0f, 1f) >= randomWeight)
                                    doNotExecuteBranch = true;
                                break;
                            }
                        // True when the player's camera is in first-person mode; false when there
                        // is no player mech.
                        case ConditionType.PlayerFirstPerson:
                            {
                                if (Main.reader.playerMech != null)
                                {
                                    doNotExecuteBranch = Main.reader.playerMech.cameraMode == CameraMode.First;
                                }
                                break;
                            }
                        // True when the player is closer than playerRange to the definition's main
                        // node. False when either the main node or the player mech is missing.
                        case ConditionType.PlayerRange:
                            {
                                if (common.topParent.mainManagerNode != null)
                                {
                                    if (Main.reader.playerMech != null)
                                    {
                                        doNotExecuteBranch = playerRange > Vector3.Distance(Main.reader.playerMech.mNode.transform.position, common.topParent.mainManagerNode.unityOb.transform.position);
                                    }
                                }
                                break;
                            }
                        // Returns the inverse of the stored flag.
                        case ConditionType.HwRender:
                            {
                                doNotExecuteBranch = !hwRender;
                                break;
                            }
                        // True when animationLod is 2 or less: 2 gives true and 3 gives false.
                        case ConditionType.AnimationLod:
                            {
                                doNotExecuteBranch = 2 >= animationLod;
                                break;
                            }
                    }
                    return doNotExecuteBranch;
                }
            }
            public If.Elseif elifC;
            public If.Else elseC;

            public Endif endifC;
            public class Endif
            {
            
            }

            public CallSequence callSequence;
            /// <summary>
            /// Starts sequences of the same definition by name.
            /// </summary>
            public class CallSequence
            {
                public CommonExt common;
                public string name;
                public static CallSequence FromLib(Mech3DotNet.Types.Anim.Events.CallSequence data, EventData owner)
                {
                    CallSequence rez = new CallSequence();
                    rez.common = new CommonExt(rez, owner);
                    rez.name = data.name;
                    return rez;
                }

                /// <summary>
                /// Sequences of the named entry whose activation is not OnCall ignore the request,
                /// because SeqDef.Start filters by type. A missing name does nothing.
                /// </summary>
                public void Execute()
                {
                    if (common != null)
                    {
                        if (name != null)
                        {
                            object searchRes = null;
                            if (common.topParent.sequences.TryGetValue(name, out searchRes))
                            {
                                if (searchRes is SeqDef)
                                {
                                    (searchRes as SeqDef).Start(SeqActivation.OnCall);
                                }
                                else if (searchRes is List<SeqDef>)
                                {
                                    foreach (var item in searchRes as List<SeqDef>)
                                    {
                                        item.Start(SeqActivation.OnCall);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            public StopSequence stopSequence;
            /// <summary>
            /// Stops sequences of the same definition by name.
            /// </summary>
            public class StopSequence
            {
                public CommonExt common;
                public string name;
                public static StopSequence FromLib(Mech3DotNet.Types.Anim.Events.StopSequence data, EventData owner)
                {
                    StopSequence rez = new StopSequence();
                    rez.common = new CommonExt(rez, owner);
                    rez.name = data.name;
                    return rez;
                }

                /// <summary>
                /// Stops every coroutine of each sequence with that name; a missing name does
                /// nothing.
                /// </summary>
                public void Execute()
                {

                    object searchRes = null;
                    if (common.topParent.sequences.TryGetValue(name, out searchRes))
                    {
                        if (searchRes is List<SeqDef>)
                        {
                            foreach (var item in searchRes as List<SeqDef>)
                            {
                                item.FullStop();
                            }
                        }
                        else if (searchRes is SeqDef)
                        {
                            (searchRes as SeqDef).FullStop();
                        }
                    }
                }
            }

            public CallAnimation call_animation;
            /// <summary>
            /// Starts another animation's Initial sequences, gated by that animation's execution
            /// rule and its Invalid state. It can also move the target first or start instances on
            /// a target node.
            /// </summary>
            public class CallAnimation
            {
                public CommonExt common;
                public string name;
                public AnimDef cachedAnimDef;
                public ushort wait_for_completion;
                public Parameters parameters;

                /// <summary>
                /// The parameter variant decides which Parameters field is filled. The AtNode and
                /// TargetNode names are resolved through the AtNode name setter, against pointers
                /// already bound in the calling definition.
                /// </summary>
                public static CallAnimation FromLib(Mech3DotNet.Types.Anim.Events.CallAnimation data, EventData owner)
                {
                    CallAnimation rez = new CallAnimation();
                    rez.common = new CommonExt(rez, owner);
                    rez.name = data.name;
                    if (data.waitForCompletion != null)
                    {
                        rez.wait_for_completion = data.waitForCompletion.Value;
                    }
                    rez.parameters = new Parameters();

                    // The parameters are read without a null check, so every raw CallAnimation
                    // must carry them.
                    switch (data.parameters.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.AtNode:
                            {
                                var atIns = data.parameters.AsAtNode();
                                rez.parameters.atNode = new Parameters.AtNode(rez.common.topParent);
                                // Setting name here runs the search in the setter, so ptr is bound
                                // now or not at all.
                                rez.parameters.atNode.name = atIns.node;
                                rez.parameters.atNode.translation = Conversions.ToUnity(atIns.translation);
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.TargetNode:
                            {
                                var atIns = data.parameters.AsTargetNode();
                                rez.parameters.TargetNode = new Parameters.AtNode(rez.common.topParent);
                                // The operand node name is matched the same way; the resulting
                                // pointer's name is later compared to anim_name on the target
                                // node's instances.
                                rez.parameters.TargetNode.name = atIns.operandNode;
                                break;
                            }
                        // WithNode parameters are not copied, so such calls start the target with
                        // no move or target node.
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.WithNode:
                            {
                                break;
                            }
                    }

                    // Registered so Recache can resolve the target animation by name later.
                    Main.reader.fineTuneCallAnimEvents.Add(rez);
                    return rez;
                }

                public void Recache()
                {
                    if (name != null)
                    {
                        cachedAnimDef = Main.reader.world.WorldAnimation_FirstOf(name);
                    }
                }

                /// <summary>
                /// Starts the cached target only if the execution rule allows it and the target is
                /// not Invalid. The target keeps its own sequences' activation filter, so only
                /// Initial sequences start.
                /// </summary>
                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        bool play = false;
                        switch (cachedAnimDef.execution.execType)
                        {
                            // Plays only when the distance from the target's main node to the
                            // player is strictly between the range limits. With (10, 100), 50
                            // plays and 5 or 150 do not; no player or no main node means no play.
                            case Execution.ExecType.ByRange:
                                {
                                    if (Main.reader.playerMech != null && cachedAnimDef.mainManagerNode != null)
                                    {
                                        float dist = Vector3.Distance(cachedAnimDef.mainManagerNode.unityOb.transform.position, Main.reader.playerMech.transform.position);
                                        if (dist > cachedAnimDef.execution.ByRange.x)
                                        {
                                            if (dist < cachedAnimDef.execution.ByRange.y)
                                            {
                                                play = true;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case Execution.ExecType.None:
                                {
                                    play = true;
                                    break;
                                }
                        }

                        // An execution type with no case above, such as ByZone, leaves play false.
                        if (play)
                        {
                            if (cachedAnimDef.activation != AnimActivation.Invalid)
                            {
                                bool foundZAnimDef = false;
                                if (cachedAnimDef.mainManagerNode != null)
                                {
                                    // Moves the target's main node onto the at-node's position;
                                    // the at-node translation is not added.
                                    if (parameters.atNode != null)
                                    {
                                        if (parameters.atNode.ptr != null && parameters.atNode.ptr.node != null)
                                        {
                                            cachedAnimDef.mainManagerNode.unityOb.transform.position = parameters.atNode.ptr.node.unityOb.transform.position;
                                        }
                                    }

                                    // When the target pointer is bound, every ZAnimDefInstance on
                                    // that node whose anim_name equals the pointer name has its
                                    // Initial sequences started.
                                    if (parameters.TargetNode != null)
                                    {
                                        if (parameters.TargetNode.ptr != null)
                                        {
                                            // Set as soon as a bound target exists, even if no
                                            // instance matches, which stops the cached animation
                                            // from also being started below.
                                            foundZAnimDef = true;
                                            var instances = parameters.TargetNode.ptr.node.unityOb.GetComponents<ZAnimDefInstance>();
                                            if (instances != null)
                                            {
                                                foreach (var item in instances)
                                                {
                                                    if(item.def.anim_name == parameters.TargetNode.ptr.name)
                                                    {
                                                        item.def.StartSequences();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Without a target node, the cached animation itself starts its
                                // Initial sequences.
                                if(!foundZAnimDef)
                                    cachedAnimDef.StartSequences(SeqActivation.Initial);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches one run of the event to its kind's Execute. Flow calls this once for instant
        /// kinds and once per frame for timed kinds. The kind field must have been filled by
        /// EventData.FromLib.
        /// </summary>
        public void ExecuteEventData()
        {
            switch (data.rawData.Variant)
            {
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Sound:
                    {
                        data.sound.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.SoundNode:
                    {
                        data.sound_node.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightState:
                    {
                        data.light_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnim:
                    {
                        data.light_animation.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectActiveState:
                    {
                        data.object_active_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectScaleState:
                    {
                        data.object_scale_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectTranslateState:
                    {
                        data.object_translate_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectRotateState:
                    {
                        data.object_rotate_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                    {
                        data.object_motion.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                    {
                        data.object_motion_from_to.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionScript:
                    {
                        data.object_motion_si_script.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallObjectConnector:
                    {
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityState:
                    {
                        data.object_opacity_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                    {
                        data.object_opacity_from_to.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectAddChild:
                    {
                        data.object_add_child.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallSequence:
                    {
                        data.callSequence.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopSequence:
                    {
                        data.stopSequence.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                    {
                        data.call_animation.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopAnimation:
                    {
                        data.stopAnimation.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.ResetAnimation:
                    {
                        data.resetAnimation.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.InvalidateAnimation:
                    {
                        data.invalidateAnimation.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.FogState:
                    {
                        data.fog_state.Execute();
                        break;
                    }
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:
                    {
                        data.loop.Execute();
                        break;
                    }
                // Conditional kinds do nothing here, because Flow evaluates them before deciding
                // whether to call this.
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.If:
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Else:
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Elif:
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.Endif:
                    {
                        break;
                    }
                // Builds a particle effect from the raw data on each run with the state flag set;
                // a false state does nothing.
                case Mech3DotNet.Types.Anim.Events.EventData.Variants.PufferThing:
                    {
                        var rope = data.rawData.AsPufferState();
                        if (rope.state)
                        {
                            // Each run makes a new copy of the first puffer prefab; cleanup relies
                            // on the stop action and the timed destroy below.
                            var pufferThing = GameObject.Instantiate(Main.reader.puffers[0]);

                            var particleSys = pufferThing.GetComponent<ParticleSystem>();

                            // The system is stopped while its modules are changed, then played at
                            // the end.
                            particleSys.Stop();

                            // MainModule and EmissionModule are views onto the particle system, so
                            // setting properties on these local copies changes the system itself.
                            var mm = particleSys.main;
                            var eM = particleSys.emission;

                            // A copy of the shared particle material is made so the texture set
                            // below affects only this effect.
                            var matGodBlessAlphaShaders = GameObject.Instantiate(ParticleMachine.mat_particlesAlpha);

                            if (rope.textures != null)
                            {
                                List<string> textureNames = new List<string>();
                                if (rope.textures.texture1 != null)
                                    textureNames.Add(rope.textures.texture1);
                                if (rope.textures.texture2 != null)
                                    textureNames.Add(rope.textures.texture2);
                                if (rope.textures.texture3 != null)
                                    textureNames.Add(rope.textures.texture3);
                                if (rope.textures.texture4 != null)
                                    textureNames.Add(rope.textures.texture4);
                                if (rope.textures.texture5 != null)
                                    textureNames.Add(rope.textures.texture5);
                                if (rope.textures.texture6 != null)
                                    textureNames.Add(rope.textures.texture6);

                                // One of the named textures is chosen at random each run and read
                                // from the world texture table by name.
                                matGodBlessAlphaShaders.SetTexture("_MainTex", Main.reader.world.zTextures[textureNames[UnityEngine.Random.Range(0, textureNames.Count)]].texture);
                            }

                            particleSys.gameObject.GetComponent<ParticleSystemRenderer>().material = matGodBlessAlphaShaders;

                            // A lifetime range makes the effect a single non-looping burst with
                            // duration at the maximum and a start lifetime drawn from the range.
                            // With a range of 1 to 3, the duration is 3 and each lifetime falls
                            // between 1 and 3.
                            if (rope.lifetimeRange != null)
                            {
                                var r = rope.lifetimeRange.Value;
                                mm.duration = r.max;
                                mm.loop = false;
                                mm.stopAction = ParticleSystemStopAction.Destroy;
                                mm.startLifetime = UnityEngine.Random.Range(r.min, r.max);
                                // A backup destroy at twice the duration removes the object even
                                // if the particle stop action does not, for example after 6
                                // seconds when the duration is 3.
                                GameObject.Destroy(pufferThing, mm.duration * 2f);
                            }

                            // The interval type selects the emission setting; with no interval the
                            // prefab's emission is kept.
                            if (rope.interval != null)
                            {
                                switch (rope.interval.intervalType)
                                {
                                    //"Object hit Ground"
                                    case Mech3DotNet.Types.Anim.Events.IntervalType.ObjectHitGround:
                                        {
                                            eM.rateOverTime = 1f;
                                            break;
                                        }
                                    //"Time between Particles in seconds."
                                    case Mech3DotNet.Types.Anim.Events.IntervalType.TimeBetweenParticles:
                                        {
                                            eM.rateOverTime = rope.interval.intervalValue;
                                            break;
                                        }
                                    //"Distance between Particles in meters."
                                    case Mech3DotNet.Types.Anim.Events.IntervalType.DistanceBetweenParticles:
                                        {
                                            eM.rateOverDistance = rope.interval.intervalValue;
                                            break;
                                        }
                                }
                            }

                            // Places the effect at the named node of the owning definition, with
                            // the translation taken in that node's local space through
                            // TransformPoint.
                            if (rope.atNode != null)
                            {
                                foreach (var item in owner.owner.nodes)
                                {
                                    if (item.name == rope.atNode.node)
                                    {
                                        // The first pointer with the matching name is used, and
                                        // its node must be bound.
                                        pufferThing.transform.position = item.node.unityOb.transform.TransformPoint(Conversions.ToUnity(rope.atNode.translation));
                                        break;
                                    }
                                }
                            }
                            // Played after every setting is in place.
                            particleSys.Play();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Resets the clock of the four kinds that time themselves from zero, so they play their
        /// full length when Flow reaches them again.
        /// </summary>
        public void ResetEventTimer()
        {
            if (data.rawData != null)
            {
                switch (data.rawData.Variant)
                {
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                        {
                            data.object_motion_from_to.runTime = 0f;
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                        {
                            data.object_opacity_from_to.runtime = 0f;
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionScript:
                        {
                            data.object_motion_si_script.ellapsedTime = 0f;
                            break;
                        }
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightAnim:
                        {
                            data.light_animation.runtime = 0f;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The values start at 1; every value is handled alike by Flow, which waits the duration
        /// whatever the offset.
        /// </summary>
        public enum StartOffset { Animation = 1, Sequence, Event }

        public class StartOffsetVar
        {
            public StartOffset startOffset;
            public float duration;

            /// <summary>
            /// Gives null when the event has no start entry, and Flow then runs the event at once.
            /// </summary>
            public static StartOffsetVar FromLib(EventStart? data)
            {
                StartOffsetVar rez = null;
                if (data.HasValue)
                {
                    var start = data.GetValueOrDefault();
                    rez = new StartOffsetVar();
                    switch (start.offset)
                    {
                        case Mech3DotNet.Types.Anim.Events.StartOffset.Animation:
                            {
                                rez.startOffset = StartOffset.Animation;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.StartOffset.Event:
                            {
                                rez.startOffset = StartOffset.Event;
                                break;
                            }
                        case Mech3DotNet.Types.Anim.Events.StartOffset.Sequence:
                            {
                                rez.startOffset = StartOffset.Sequence;
                                break;
                            }
                        // An offset not listed is logged and left at the enum's default 0, which
                        // matches none of the named values.
                        default:
                            {
                                Debug.LogError("that's...weird");
                                break;
                            }
                    }
                    // The start time in seconds that Flow waits, through WaitForSeconds, before
                    // running the event.
                    rez.duration = start.time;
                }

                return rez;
            }
        }
    }

    /// <summary>
    /// Start runs a sequence only when its activation equals the requested type, and the callers
    /// here request Initial or OnCall, so a sequence set to Invalid never starts.
    /// </summary>
    public enum SeqActivation { Invalid = -1, Initial = 0, OnCall = 3 }

    /// <summary>
    /// Compared by equality, not combined as flags. Invalid, at 0, is what InvalidateAnimation
    /// sets, and CallAnimation.Execute refuses such a target.
    /// </summary>
    public enum AnimActivation : int
    {
        Invalid = 0,
        WeaponHit = 1,
        CollideHit = 2,
        WeaponOrCollideHit = 4,
        OnCall = 8,
        OnStartup = 16,
    };
}
