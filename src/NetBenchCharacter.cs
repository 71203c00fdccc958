/*
 * Per-character record that links a client record and a UnitEntity and keeps an initialization
 * status, a stats flag and two UI positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetBenchCharacter {

  public NetBenchClient myClientData;
  public UnitEntity owner;
  public Status status;
  public bool showStats = false;
  private LinkedList<string> _cComsUsed = null;

  /// <summary>
  /// Never returns null: the list is created on first read and kept after that.
  /// </summary>
  public LinkedList<string> cComsUsed {
    get {
      if(_cComsUsed == null) {
        _cComsUsed = new LinkedList<string>();
      }
      return _cComsUsed;
    }
  }

  public Vector2 cComsPos;
  public Vector2 buffPos;

  public enum Status { NotInitialized = 0, Initialized = 1 }

  public void Clear() {

  }
}
