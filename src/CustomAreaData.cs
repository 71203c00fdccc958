/*
 * Serializable settings for a custom area: radar feed, weather and lighting overrides, spawn
 * points and match limits. The networked record is kept in a non-serialized pdu, and
 * RepackageAndSend pushes the current settings to others as a persistent-data patch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Text;

[System.Serializable]
public class CustomAreaData
{
    private NetWrapper netWrapper { get { return Main.reader.netBenchWrapper; } }

    /// <summary>
    /// The values are bit flags and can be combined, so ComStar | Seismic is 0x5, while Blackout is
    /// 0, meaning no flag is set.
    /// </summary>
    [System.Flags]
    public enum RadarFeed
    {
        Blackout = 0x0,
        ComStar = 0x1,
        LOS = 0x2,
        Seismic = 0x4
    }

    public int ID;
    public string name;
    public RadarFeed radarFeed = RadarFeed.ComStar;
    public int basedOnWorldID = 1;
    public float temperature = 24f;
    public float tonnage = 100f;
    public float fogStart = 60f;
    public float fogEnd = 1000f;
    public float fogHeightStart = 0f;
    public float fogHeightEnd = 100f;

    public SerVector3[] spawnPoints;

    public bool hotDrop = true;
    public bool launched = true;

    public bool customFog;
    public SerVector3 cFog;
    
    public bool customSun;
    public SerVector3 cSun;

    public bool customSunAng;
    public SerVector3 cSunAng;

    public bool customAmbient;
    public SerVector3 cAmb;

    public bool hidden;
    public int customSky;

    public float timeLimit = -1;
    public bool enforceRules = false;
    public int scoreLimit = 0;
    public float tonnageLimit = -1;
    public float lowTonnageLimit = -1;

    [NonSerialized]
    public NetBenchPersistentData pdu;

    /// <summary>
    /// Builds the same patch as AreaAsset.ForceNetUpdate (pdu id bytes, a four-byte zero, then this
    /// object serialized), but it does not update pdu.data0 locally, and pdu must be set first.
    /// </summary>
    internal void RepackageAndSend()
    {
        List<byte[]> packagedPatch = new List<byte[]>();
        byte[] itemIndex = BitConverter.GetBytes(pdu.id);
        packagedPatch.Add(itemIndex);
        packagedPatch.Add(BitConverter.GetBytes((int)0));
        packagedPatch.Add(Main.reader.network.SerializeData(this).ToArray());
        byte[] actualSend = MainUI.JoinArray(packagedPatch);
        NetBenchPacket netSend = new NetBenchPacket()
        {
            msgType = NetBenchPacket.MessageType.PersistentDataPatch,
            data1 = actualSend,
            from = Main.reader.network.myClientID,
            to = -2
        };
        Main.reader.network.SendReliableFile(netSend, 1);
    }
}
