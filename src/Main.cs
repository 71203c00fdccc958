using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The class that starts the game. Every script reaches it through Main.reader. It holds the player's
/// settings (quickSettings), saved as JSON in the persistent-data folder, and the game-location setting.
/// </summary>
public partial class Main : MonoBehaviour
{
    public static Main reader;

    [Serializable]
    public class QuickSettings
    {
        public string playerName = "Pilot";
        public int team = 0;
        public string map = "c1";
        public string mission = "";
        public string lastServer = "";
        public string lastPort = "";
        public string pmLocation = "";
        public bool usePMData = false;
        public int uiScale = 0;
        public float masterVolume = 1f;
        public float soundVolume = 1f;
        public float musicVolume = 1f;
        public bool bettyWeapons = true;
        public bool trapMouse = false;
        public float axisXsens = 1f;
        public float axisYsens = 1f;
        public float axisZsens = 1f;
        public float axisXdeadZone = 0.1f;
        public float axisYdeadZone = 0.1f;
        public float axisZdeadZone = 0.1f;
        public float torsoTwistMouseSens = 1f;
        public bool torsoAutoReturn = true;
        public Mech.Chassis chassis = Mech.Chassis.Puma;
    }

    public QuickSettings quickSettings = new QuickSettings();

    /// <summary>The folder that holds the game's data archives (its "zbd" folder): MECH3_GAME_LOCATION, else the program's folder.</summary>
    public string mech3GameLocation;

    /// <summary>Developer console switches: the mech lab lists the stock variants; inflicted damage shows on the HUD.</summary>
    public bool loadStockMechs = true;
    public bool debugDamage = false;

    static string settingsPath { get { return Application.persistentDataPath + "/settings.json"; } }

    void Awake()
    {
        reader = this;
        string location = Environment.GetEnvironmentVariable("MECH3_GAME_LOCATION");
        mech3GameLocation = string.IsNullOrEmpty(location) ? Application.dataPath : location;
        LoadSettings();
        cWorld = quickSettings.map;
        LoadData();
        MainUI.MechLab.ReadAllVariants();
        ReadUserMechs();
        StartNetwork();
        CreateUI();
    }

    void LoadSettings()
    {
        if (!File.Exists(settingsPath)) {
            return;
        }
        try {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(settingsPath), quickSettings);
        }
        catch (Exception e) {
            Debug.LogError("Settings file could not be read: " + e.Message);
        }
    }

    /// <summary>
    /// The lobby roster that the lobby's mech lab saved (usermechs.json), taken from the variants
    /// read; a variant no longer there keeps its slot as it was.
    /// </summary>
    static void ReadUserMechs()
    {
        string path = Application.persistentDataPath + "/usermechs.json";
        if (!File.Exists(path)) {
            return;
        }
        UserMechListEntry[] entries = JsonUtility.FromJson<UserMechList>(File.ReadAllText(path)).variants;
        for (int i = 0; i < entries.Length && i < variantSelection.Length; i++) {
            Dictionary<string, Variant> variants;
            if (MainUI.MechLab.allVariants.TryGetValue(entries[i].chassis, out variants)
                && variants.ContainsKey(entries[i].name)) {
                variantSelection[i] = variants[entries[i].name];
            }
        }
    }

    public void SaveSettings()
    {
        File.WriteAllText(settingsPath, JsonUtility.ToJson(quickSettings, true));
    }
}
