/*
 * Packages a typed payload for sending: sequenced builds a fresh array of the 4-byte dType value,
 * the 4-byte subID, then the data bytes, in BitConverter byte order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class NBPCustomData {
  public NetWrapper.DataType dType;
  public int subID;
  public byte[] data = null;

  public byte[] sequenced {
    get {
      List<byte> returnData = new List<byte>();
      byte[] idData = BitConverter.GetBytes((int)dType);
      byte[] subData = BitConverter.GetBytes(subID);

      foreach(byte b in idData) {
        returnData.Add(b);
      }
      foreach(byte s in subData) {
        returnData.Add(s);
      }
      // With null data the result is just the 8-byte header.
      if( data != null ) {
        foreach(byte d in data) {
          returnData.Add(d);
        }
      }
      return returnData.ToArray();
    }
  }
}
