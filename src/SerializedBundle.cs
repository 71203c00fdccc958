/*
 * Packs an array of byte arrays into one length-prefixed buffer and back: sequenced writes each
 * inner array as a 4-byte BitConverter length followed by its bytes, and Unsequence walks those
 * prefixes to rebuild the arrays. Both reuse static builders shared by every instance and call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class SerializedBundle {
  public byte[][] bundle;

  static LinkedList<byte> _seqBuilder = null;
  static LinkedList<byte> seqBuilder {
    get {
      if(_seqBuilder == null) {
        _seqBuilder = new LinkedList<byte>();
      }
      return _seqBuilder;
    }
  }

  public byte[] sequenced {
    get {
      seqBuilder.Clear();
      // On a little-endian machine {{7,8},{}} becomes 02 00 00 00 07 08 00 00 00 00.
      foreach(byte[] edgeCase in bundle) {
        foreach(byte b in BitConverter.GetBytes(edgeCase.Length)) {
          seqBuilder.AddLast(b);
        }
        foreach(byte b in edgeCase) {
          seqBuilder.AddLast(b);
        }
      }
      byte[] returnData = new byte[seqBuilder.Count];
      seqBuilder.CopyTo(returnData, 0);
      return returnData;
    }
  }

  static List<byte[]> _unSeqBuilder;
  static List<byte[]> unSeqBuilder {
    get {
      if(_unSeqBuilder == null) {
        _unSeqBuilder = new List<byte[]>();
      }
      return _unSeqBuilder;
    }
  }

  public static byte[][] Unsequence(byte[] inData) {
    unSeqBuilder.Clear();
    List<byte> Unseq = inData.ToList<byte>();
    int firstInt = 0;

    byte[] intBuilder = new byte[4];
    int emergencyCounter = 10000;
    bool emergencyExit = false;

    // A prefix is read only with at least one byte after it, so a trailing zero-length segment is
    // not decoded and input of 4 bytes or fewer yields null.
    while( Unseq.Count > 4 ) {
      if(emergencyExit) { break; }
      intBuilder[0] = Unseq[0];
      intBuilder[1] = Unseq[1];
      intBuilder[2] = Unseq[2];
      intBuilder[3] = Unseq[3];

      firstInt = BitConverter.ToInt32(intBuilder, 0);
      // A negative length, or one longer than the bytes left, ends decoding and keeps the segments
      // already read.
      if(firstInt < 0 || firstInt > Unseq.Count - 4) {
        break;
      }

      byte[] subArray = new byte[firstInt];
      for(int i = 0; i < firstInt; i++) {
        if(Unseq.Count >= 4 + i + 1) {
          subArray[i] = Unseq[4+i];
        }
        else {
          emergencyExit = true;
        }
      }
      // A segment ending exactly at the buffer's end is still added below, and then the loop
      // stops.
      if(Unseq.Count >= (firstInt + 4) + 1) {
        Unseq.RemoveRange(0, firstInt + 4);
      }
      else {
        emergencyExit = true;
      }

      unSeqBuilder.Add(subArray);
      if(emergencyExit) {
        break;
      }
      // Stops after 10,001 segments at most.
      emergencyCounter--;
      if(emergencyCounter < 0) {
        break;
      }
    }

    // Returns null rather than an empty array when nothing was decoded.
    if(unSeqBuilder.Count > 0) {
      byte[][] final = new byte[unSeqBuilder.Count][];
      unSeqBuilder.CopyTo(final, 0);
      return final;
    }
    return null;
  }
}
