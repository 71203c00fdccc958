using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static AnimDef;

/// <summary>
/// Runs the world's animation sequences as coroutines on one shared object, and keeps track of
/// which coroutines belong to which sequence so they can be stopped together.
/// </summary>
public class ZAnimSeqProcess : MonoBehaviour
{
    static ZAnimSeqProcess _process;
    static ZAnimSeqProcess process
    {
        get
        {
            if (_process == null)
                _process = new GameObject("ZAnimSeqProcess").AddComponent<ZAnimSeqProcess>();
            return _process;
        }
    }

    /// <summary>
    /// One running flow. Stepping goes through here so a flow that ends by itself is dropped from
    /// its sequence's list.
    /// </summary>
    class Rutine : IEnumerator
    {
        public SeqDef seq;
        public IEnumerator inner;
        public Coroutine coroutine;

        public object Current { get { return inner.Current; } }
        public void Reset() { inner.Reset(); }
        public bool MoveNext()
        {
            stepping = this;
            bool more = inner.MoveNext();
            stepping = null;
            if (!more)
            {
                // A flow that reached its end counts as a run of its animation; the reset
                // sequence, which every animation runs at setup, does not.
                if (seq.owner != null && seq != seq.owner.reset_sequence)
                    seq.owner.ranAtLeastOnce = true;
                Forget(this);
            }
            return more;
        }
    }

    static Rutine stepping;
    static Dictionary<SeqDef, List<Rutine>> running = new Dictionary<SeqDef, List<Rutine>>();

    public static void StartRutine(SeqDef seq, IEnumerator routine)
    {
        Rutine r = new Rutine() { seq = seq, inner = routine };
        List<Rutine> list;
        if (!running.TryGetValue(seq, out list))
        {
            list = new List<Rutine>();
            running.Add(seq, list);
            if (seq.owner != null)
                seq.owner.runningSequences.Add(seq);
        }
        list.Add(r);
        Coroutine c = process.StartCoroutine(r);
        // A flow that finished before its first yield has already been forgotten.
        if (list.Contains(r))
            r.coroutine = c;
    }

    /// <summary>
    /// Stops every flow of the sequence. A stopped flow never reaches its own end, so its count in
    /// timesRunning is taken off here; the flow that asks to stop itself leaves its count to Flow.
    /// </summary>
    public static void StopAll(SeqDef seq)
    {
        List<Rutine> list;
        if (!running.TryGetValue(seq, out list))
            return;
        foreach (Rutine r in list.ToArray())
        {
            if (r != stepping)
                seq.timesRunning--;
            if (r.coroutine != null && _process != null)
                _process.StopCoroutine(r.coroutine);
            Forget(r);
        }
    }

    static void Forget(Rutine r)
    {
        List<Rutine> list;
        if (running.TryGetValue(r.seq, out list))
        {
            list.Remove(r);
            if (list.Count == 0)
            {
                running.Remove(r.seq);
                if (r.seq.owner != null)
                    r.seq.owner.runningSequences.Remove(r.seq);
            }
        }
    }
}
