using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SimpleJSON;
using Mech3DotNet;
using Mech3DotNet.Meshes;
using Mech3DotNet.Models;
using Mech3DotNet.Motions;
using Mech3DotNet.Textures;
using Mech3DotNet.Types.Gamez;
using Mech3DotNet.Types.Motion;
using Mech3DotNet.Zbd;
using static Mech3AxInterop.Wrapper;

/// <summary>
/// Main's game data: the archives under the game location's zbd folder (and the Pirate's Moon
/// location's), read on first use, and the objects built from them.
/// </summary>
public partial class Main
{
    public string mech3ZbdLocation
    {
        get { return mech3GameLocation + "/zbd"; }
    }

    public string PMZbdLocation
    {
        get { return quickSettings.pmLocation + "/zbd"; }
    }

    /// <summary>
    /// Whether this session uses the Pirate's Moon data: the setting, when its mechlib loaded at
    /// start. A changed setting takes effect at the next start.
    /// </summary>
    public bool usePMData;

    public Flare lightFlare;
    /// <summary>
    /// Particle prefabs that animation puffer events copy.
    /// </summary>
    public GameObject[] puffers;
    /// <summary>
    /// The definitions of the chassis that come with their own rigs (UnMech3), and the icons of
    /// every chassis; GetNewMechDFN adds one per chassis asked for.
    /// </summary>
    public List<NewMechDFN> newMechs = new List<NewMechDFN>();

    /// <summary>
    /// Sets up the data members that the rest of the start relies on. Called from Awake after the
    /// settings are read.
    /// </summary>
    void LoadData()
    {
        usePMData = false;
        if (quickSettings.usePMData)
        {
            try
            {
                LoadMechlibPM(PMZbdLocation);
                usePMData = true;
            }
            catch (System.Exception e)
            {
                Debug.LogError("Pirate's Moon data not loaded: " + e.Message);
            }
        }

        lightFlare = new Flare();
        lightFlare.name = "lightFlare";

        GameObject puffer = new GameObject("puffer");
        puffer.transform.SetParent(transform);
        puffer.AddComponent<ParticleSystem>().Stop();
        puffer.AddComponent<ParticleSystemRenderer>();
        puffers = new GameObject[] { puffer };

        LoadCatapultDFN();
    }

    /// <summary>
    /// The Catapult's definition, first of newMechs, as the scene held it: a placeholder rig with
    /// the nodes that the mech code looks up (the cockpit under the torso), placeholder clips
    /// and its numbers.
    /// </summary>
    void LoadCatapultDFN()
    {
        NewMechDFN dfn = GetNewMechDFN(Mech.Chassis.Catapult);
        GameObject holder = new GameObject("Catapult rig");
        holder.transform.SetParent(dfn.transform);
        holder.SetActive(false);
        dfn.rig = new GameObject("Model");
        dfn.rig.transform.SetParent(holder.transform);
        // name, parent index, position, whether it is a mesh
        var nodes = new (string name, int parent, Vector3 pos, bool mesh)[]
        {
            ("catapult", -1, Vector3.zero, false), ("hip", 0, new Vector3(0, 6, 0), false),
            ("torso", 1, new Vector3(0, 2, 0), false), ("torso_polys", 2, Vector3.zero, true),
            ("head", 2, new Vector3(0, 2, 0), true), ("cockpit", 2, new Vector3(0, 1, 1), true),
            ("rarm", 2, new Vector3(3, 1, 0), true), ("fp_rarm", 6, Vector3.zero, false),
            ("larm", 2, new Vector3(-3, 1, 0), true), ("fp_larm", 8, Vector3.zero, false),
            ("fp_torso", 2, new Vector3(0, 1, 1), false),
            ("rthigh", 1, new Vector3(1, 0, 0), true), ("rcalf", 11, new Vector3(0, -3, 0), true),
            ("rfoot", 12, new Vector3(0, -3, 0), true), ("lthigh", 1, new Vector3(-1, 0, 0), true),
            ("lcalf", 14, new Vector3(0, -3, 0), true), ("lfoot", 15, new Vector3(0, -3, 0), true),
        };
        Transform[] t = new Transform[nodes.Length];
        for (int i = 0; i < nodes.Length; i++)
        {
            t[i] = new GameObject(nodes[i].name).transform;
            t[i].SetParent(i == 0 ? dfn.rig.transform : t[nodes[i].parent]);
            t[i].localPosition = nodes[i].pos;
            if (nodes[i].mesh)
            {
                t[i].gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
                t[i].gameObject.AddComponent<MeshRenderer>();
            }
        }
        dfn.cockpit = t[5].gameObject;

        AnimationClip[] clips = new AnimationClip[11];
        string[] gaits = { "stand", "step", "walk", "trot", "run", "limp", "fallf", "fallb", "getupf", "getupb", "collapser" };
        for (int i = 0; i < clips.Length; i++)
        {
            // One second with the hip at rest, so that each clip has the length the gaits time.
            clips[i] = new AnimationClip();
            clips[i].name = "catapult_" + gaits[i];
            clips[i].SetCurve("catapult/hip", typeof(Transform), "localPosition.y",
                new AnimationCurve(new Keyframe(0, 6), new Keyframe(1, 6)));
        }
        dfn.stand = clips[0];
        dfn.step = clips[1];
        dfn.walk = clips[2];
        dfn.trot = clips[3];
        dfn.run = clips[4];
        dfn.limp = clips[5];
        dfn.fallenF = clips[6];
        dfn.fallenB = clips[7];
        dfn.getUpF = clips[8];
        dfn.getUpB = clips[9];
        dfn.collapser = clips[10];

        dfn.maxTurnRate = 60;
        dfn.torsoLimits = new Vector3(90, -30, 30);
        dfn.chickenWalker = true;
        dfn.animation_Translation_Step = dfn.animation_Translation_Limp = dfn.animation_Translation_Limpb = 1;
        dfn.animation_Translation_Walk = 4;
        dfn.animation_Translation_Trot = 8;
        dfn.animation_Translation_Run = 16;
        dfn.animation_Speed_Step = dfn.animation_Speed_Walk = dfn.animation_Speed_Trot = 1;
        dfn.animation_Speed_Run = dfn.animation_Speed_Limp = dfn.animation_Speed_Limpb = 1;
        dfn.hipStandPosition = new Vector3(0, 6, 0);
        dfn.torsoBox = new Bounds(new Vector3(0, 8, 0), new Vector3(6, 4, 6));
    }

    RawDataBlock[] _rawMainReaderData;
    /// <summary>
    /// The blocks of zbd/reader.zbd.
    /// </summary>
    public RawDataBlock[] rawMainReaderData
    {
        get
        {
            if (_rawMainReaderData == null)
                _rawMainReaderData = ReaderMain(mech3ZbdLocation + "/reader.zbd", GameType.MW);
            return _rawMainReaderData;
        }
    }

    RawDataBlock[] _PMMainReaderData;
    /// <summary>
    /// The blocks of the Pirate's Moon reader.zbd.
    /// </summary>
    public RawDataBlock[] PMMainReaderData
    {
        get
        {
            if (_PMMainReaderData == null)
                _PMMainReaderData = ReaderMain(PMZbdLocation + "/reader.zbd", GameType.PM);
            return _PMMainReaderData;
        }
    }

    JSONNode _mainReaderSoundDefs;
    /// <summary>
    /// The "sounds" block of reader.zbd: its first entry is a tag list whose "SETS" entry names,
    /// per world and for "common" and "mech", lists of [sound name, file path, flags...].
    /// </summary>
    public JSONNode mainReaderSoundDefs
    {
        get
        {
            if (_mainReaderSoundDefs == null)
                _mainReaderSoundDefs = JSON.Parse(GetBlockEntry(rawMainReaderData, "sounds").dataAsText);
            return _mainReaderSoundDefs;
        }
    }

    string[] _strings;
    /// <summary>
    /// The message texts: the "strings" block of reader.zbd, a JSON list of strings.
    /// </summary>
    public string[] strings
    {
        get
        {
            if (_strings == null)
                _strings = StringsBlock("strings");
            return _strings;
        }
    }

    string[] _miscStrings;
    /// <summary>
    /// The battle comment formats: the "miscStrings" block of reader.zbd, a JSON list of strings.
    /// </summary>
    public string[] miscStrings
    {
        get
        {
            if (_miscStrings == null)
                _miscStrings = StringsBlock("miscStrings");
            return _miscStrings;
        }
    }

    string[] StringsBlock(string name)
    {
        JSONNode list = JSON.Parse(GetBlockEntry(rawMainReaderData, name).dataAsText);
        string[] res = new string[list.Count];
        for (int i = 0; i < res.Length; i++)
            res[i] = list[i];
        return res;
    }

    RawDataBlock[] _soundArchive;
    /// <summary>
    /// The blocks of zbd/sounds.zbd: WAV sounds named like the files of the sound definitions. A
    /// missing archive is logged once and holds no sounds.
    /// </summary>
    public RawDataBlock[] soundArchive
    {
        get
        {
            if (_soundArchive == null)
            {
                try
                {
                    _soundArchive = ReaderMain(mech3ZbdLocation + "/sounds.zbd", GameType.MW);
                }
                catch (FileNotFoundException)
                {
                    Debug.LogError("Sound archive not found: " + mech3ZbdLocation + "/sounds.zbd");
                    _soundArchive = new RawDataBlock[0];
                }
            }
            return _soundArchive;
        }
    }

    RawDataBlock[] _mechlibMW;
    RawDataBlock[] mechlibMW
    {
        get
        {
            if (_mechlibMW == null)
                _mechlibMW = ReaderMain(mech3ZbdLocation + "/mechlib.zbd", GameType.MW);
            return _mechlibMW;
        }
    }

    RawDataBlock[] _mechlibPM;

    /// <summary>
    /// Reads the Pirate's Moon mechlib.zbd of the given zbd folder and its material list; throws
    /// when either is missing.
    /// </summary>
    public void LoadMechlibPM(string zbdLocation)
    {
        RawDataBlock[] mechlib = ReaderMain(zbdLocation + "/mechlib.zbd", GameType.PM);
        MechlibReader.ReadMaterials(mechlib);
        _mechlibPM = mechlib;
    }

    /// <summary>
    /// The named model ("mech_&lt;chassis&gt;.flt" and the like) of the mechlib, or null.
    /// </summary>
    public Model LoadData_MechnameAndPrefix(string name)
    {
        return MechlibReader.ReadModel(mechlibMW, name);
    }

    public Model LoadData_MechnameAndPrefixPM(string name)
    {
        if (_mechlibPM == null)
            LoadMechlibPM(PMZbdLocation);
        return MechlibReader.ReadModel(_mechlibPM, name);
    }

    ZMaterial[] _mechMaterialsMW;
    public ZMaterial[] mechMaterialsMW
    {
        get
        {
            MechMaterialDataSetup();
            return _mechMaterialsMW;
        }
    }

    ZMaterial[] _mechMaterialsPM;
    public ZMaterial[] mechMaterialsPM
    {
        get
        {
            MechMaterialDataSetup();
            return _mechMaterialsPM;
        }
    }

    /// <summary>
    /// Builds the mech materials once: the mechlib's material list with the textures of
    /// mechtex.zbd beside it, for the game and, when used, for Pirate's Moon.
    /// </summary>
    public void MechMaterialDataSetup()
    {
        if (_mechMaterialsMW == null)
            _mechMaterialsMW = MaterialsFromDotNet(MechlibReader.ReadMaterials(mechlibMW), LoadTextures(mech3ZbdLocation, null, "mechtex.zbd"));
        if (_mechMaterialsPM == null && usePMData)
        {
            if (_mechlibPM == null)
                LoadMechlibPM(PMZbdLocation);
            _mechMaterialsPM = MaterialsFromDotNet(MechlibReader.ReadMaterials(_mechlibPM), LoadTextures(PMZbdLocation, null, "mechtex.zbd"));
        }
    }

    Dictionary<string, Motion<Quaternion, Vector3>> _motions;
    /// <summary>
    /// The mech motions of zbd/motion.zbd, by name.
    /// </summary>
    public Dictionary<string, Motion<Quaternion, Vector3>> motions
    {
        get
        {
            if (_motions == null)
                _motions = MotionReader.ReadAsDict<Quaternion, Vector3>(mech3ZbdLocation + "/motion.zbd", GameType.MW);
            return _motions;
        }
    }

    Dictionary<string, Motion<Quaternion, Vector3>> _motionsPM;
    public Dictionary<string, Motion<Quaternion, Vector3>> motionsPM
    {
        get
        {
            if (_motionsPM == null)
                _motionsPM = MotionReader.ReadAsDict<Quaternion, Vector3>(PMZbdLocation + "/motion.zbd", GameType.PM);
            return _motionsPM;
        }
    }

    /// <summary>
    /// The world's zbd/&lt;world&gt;/gamez.zbd; throws when it is missing or of another game.
    /// </summary>
    public GameZDataMw LoadGamezMw(string worldName)
    {
        return GameZ.ReadMw(mech3ZbdLocation + "/" + worldName + "/gamez.zbd");
    }

    public GameZDataPm LoadGamezPm(string worldName)
    {
        return GameZ.ReadPm(mech3ZbdLocation + "/" + worldName + "/gamez.zbd");
    }

    public GameZDataRc LoadGamezRc(string worldName)
    {
        return GameZ.ReadRc(mech3ZbdLocation + "/" + worldName + "/gamez.zbd");
    }

    /// <summary>
    /// The textures of zbdLocation/[folder/]archive by name. A missing archive is logged and gives
    /// an empty set.
    /// </summary>
    public static Dictionary<string, ZTexture> LoadTextures(string zbdLocation, string folder, string archive)
    {
        string path = zbdLocation + (string.IsNullOrEmpty(folder) ? "" : "/" + folder) + "/" + archive;
        Dictionary<string, ZTexture> res = new Dictionary<string, ZTexture>();
        try
        {
            foreach (KeyValuePair<string, byte[]> t in TextureReader.ReadAll(path, GameType.MW))
                res[t.Key] = ZTexture.FromBytes(t.Key, t.Value);
        }
        catch (FileNotFoundException)
        {
            Debug.LogError("Texture archive not found: " + path);
        }
        return res;
    }

    public static ZMaterial[] MaterialsFromDotNet(List<Mech3DotNet.Types.Gamez.Materials.Material> data, Dictionary<string, ZTexture> textures)
    {
        if (data == null)
            return null;
        ZMaterial[] res = new ZMaterial[data.Count];
        for (int i = 0; i < data.Count; i++)
            res[i] = ZMaterial.FromDotNet(data[i], textures);
        return res;
    }

    /// <summary>
    /// Builds a model as a GameObject whose children are the model's root nodes, each node with its
    /// transform and mesh. Null for a null model.
    /// </summary>
    public static GameObject LoadIndObject3D(Model model, ZMaterial[] materials, int skin = 0)
    {
        if (model == null)
            return null;
        GameObject root = new GameObject("Model");
        GameObject[] obs = new GameObject[model.nodes.Count];
        for (int i = 0; i < obs.Length; i++)
            obs[i] = new GameObject(model.nodes[i].name);
        for (int i = 0; i < obs.Length; i++)
        {
            NodeData d = model.nodes[i];
            Transform t = obs[i].transform;
            bool hasParent = d.parent.HasValue && d.parent.Value >= 0 && d.parent.Value < obs.Length;
            t.SetParent(hasParent ? obs[d.parent.Value].transform : root.transform, false);
            t.localPosition = AnimDef.Event.EventData.CommonExt.VectorHack(Conversions.ToUnity(d.translation));
            t.localRotation = ReflectRotation(Quaternion.Euler(Conversions.ToUnity(d.rotation) * Mathf.Rad2Deg), Vector3.right);
            t.localScale = Conversions.ToUnity(d.scale);
            if (d.meshIndex.HasValue && d.meshIndex.Value >= 0 && d.meshIndex.Value < model.meshes.Count)
                ZMesh.ToUnity(model.meshes[d.meshIndex.Value], materials, obs[i], skin);
        }
        for (int i = 0; i < obs.Length; i++)
            if (!model.nodes[i].active)
                obs[i].SetActive(false);
        return root;
    }

    /// <summary>
    /// Switches to the resolution at that position of Screen.resolutions (-1 keeps the current
    /// one), then, once the swipe has closed, returns the UI to the options.
    /// </summary>
    public void ChangeResExt(int index = -1)
    {
        Resolution[] resolutions = Screen.resolutions;
        if (index >= 0 && index < resolutions.Length)
            Screen.SetResolution(resolutions[index].width, resolutions[index].height, Screen.fullScreenMode);
        StartCoroutine(ReturnFromChangeRes());
    }

    IEnumerator ReturnFromChangeRes()
    {
        yield return new WaitForSeconds(0.25f);
        if (MainUI.mainUI.stage == MainUI.Stage.ChangeRes)
            MainUI.mainUI.stage = MainUI.Stage.Options;
    }

    /// <summary>
    /// The chassis' entry of newMechs; a chassis without one gets an entry on first use, with its
    /// two icons (normal and pressed).
    /// </summary>
    public NewMechDFN GetNewMechDFN(Mech.Chassis chassis)
    {
        foreach (NewMechDFN n in newMechs)
            if (n.chassis == chassis)
                return n;
        GameObject g = new GameObject(chassis + " DFN");
        g.transform.SetParent(transform);
        NewMechDFN dfn = g.AddComponent<NewMechDFN>();
        dfn.chassis = chassis;
        dfn.icons = new Sprite[] { Icon(chassis + "_icon"), Icon(chassis + "_icon_pressed") };
        newMechs.Add(dfn);
        return dfn;
    }

    static Sprite Icon(string name)
    {
        Texture2D t = new Texture2D(64, 64);
        t.name = name;
        return Sprite.Create(t, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    }
}
