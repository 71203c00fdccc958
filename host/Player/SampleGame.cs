using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

/// <summary>
/// The sample game data that runs and tests make for themselves (no original game files are used).
/// Writes a complete minimal game location (zip archives, entry name = block name, in the shapes the game-data
/// stand-in reads) and points MECH3_GAME_LOCATION at it: reader.zbd (fonts, sound sets, strings, the Puma's dfn,
/// weapons), rimage/mechtex textures, mechlib (materials, Puma model and cockpit), motions, sounds, and world c1
/// with mission reader01 (player and one AI Puma, an AI net, a region with a valve, an animated beacon with a
/// startup sequence, a lamp animation run on call (light, motion, sound, fog) and a destructible bunker). The game
/// keeps some of this data in static caches for the whole
/// process (ZRoot.cachedWorlds by world name, Mech.mechDefinitions, ZBallistic, sounds): edits to those blocks
/// belong in a new world folder or name rather than in c1's or the Puma's.
/// </summary>
public static class SampleGame
{
    public const string World = "c1", Mission = "reader01";

    /// <summary>Archive path (relative to the location) → block name → content: byte[] raw, string text, else JSON.</summary>
    public class Archives : Dictionary<string, Dictionary<string, object>> { }

    /// <summary>Builds the archives, lets edit change them, writes them under folder and sets MECH3_GAME_LOCATION.</summary>
    public static string Create(string folder, Action<Archives> edit = null)
    {
        Archives a = Build();
        edit?.Invoke(a);
        foreach (var archive in a)
        {
            string path = Path.Combine(folder, archive.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (var block in archive.Value)
                    using (Stream s = zip.CreateEntry(block.Key).Open())
                    {
                        byte[] data = block.Value as byte[] ?? Encoding.UTF8.GetBytes(block.Value as string ?? Json(block.Value));
                        s.Write(data, 0, data.Length);
                    }
        }
        Environment.SetEnvironmentVariable("MECH3_GAME_LOCATION", folder);
        return folder;
    }

    public static string Json(object o) { return JsonSerializer.Serialize(o); }
    public static object V(float x, float y, float z) { return new { x, y, z }; }
    public static object[] L(params object[] items) { return items; }
    /// <summary>A block whose content is a one-entry list around the given list.</summary>
    public static object[] Top(object list) { return new[] { list }; }
    public static object N(params float[] n) { return n; }

    // Sound sets by name: keys the game asks for (the launch takes its sound from c4's set); each key's file is
    // "<set>/<key>.wav", a block of sounds.zbd.
    static readonly Dictionary<string, string> soundSets = new Dictionary<string, string>
    {
        ["mech"] = "mech_heat_warning mech_heat_warning1 mech_shutdown_warning mech_shutdown_init mech_shutdown mech_shutdown_off masc_engaged mech_chit_main snd_gyro_overload mech_acquirelock mech_missilelock mech_engine mech_engine_up mech_engine_down mech_jumpjet mech_landing mech_falling mech_crushed mech_flush_coolant ammo_reload energy_recharge soilDefault wep_flame_fire_loop wep_slaser_on",
        ["common"] = "pckt_select ui_sfx_button2 ui_sfx_button6 wep_ac2_fire wep_ac5_fire wep_ac10_fire wep_ac20_fire wep_erppc_fire wep_flame_fire_beg wep_gauss_fire wep_lrm_fire wep_lrm05_fire wep_lrm10_fire wep_lrm15_fire wep_lrm20_fire wep_mgun_fire wep_mort_fire wep_pulse_fire wep_slaser_fire wep_slaser_medium_fire",
        ["betty"] = "betty_online betty_shutdown betty_override betty_heat_critical betty_meltdown betty_masc betty_gyro_ok betty_gyro_overload betty_target_destroyed betty_link_fire betty_single_fire betty_group_fire betty_autocannon betty_gauss_rifle betty_large_laser betty_lrm betty_machine_gun betty_medium_laser betty_plasma betty_ppc betty_small_laser betty_srm",
        ["weapons"] = "lrm_hit ppc_hit gauss_hit ac2_hit ac5_hit ac10_hit ac20_hit wep_ricochet1 wep_ricochet2 wep_ricochet3 wep_ricochet4 wep_ricochet5 wep_ricochet6 wep_ricochet7 wep_ricochet8",
        ["MECHLAB"] = "mechlab_move mechlab_error mechlab_select mechlab_rollover mechlab_rollovertick mechlab_ballistic mechlab_energy",
        [World] = "beacon_hum",
        ["c4"] = "snd_m7takeoff",
    };
    static readonly string[] fonts = "mech_string wepstring_grey wepstring_yellow wepstring_red wepstring_green ia_small_green lab_large_green lab_large_white main_darkgreen main_green main_red".Split(' ');
    static readonly string[] weapons = "small_laser medium_laser large_laser ppc er_medium_laser autocannon_10 machine_gun gauss_rifle lrm_10 srm_4 plasma_rifle ams".Split(' ');
    // The interface images the UI and HUD ask for, and the world's satellite map.
    const string images = "circlebtn_small common_background hud_ally_arrow_left hud_ally_arrow_right hud_compass hud_compass_frame hud_en_arrow_left hud_en_arrow_right hud_en_arrow_up hud_heat_bar hud_heat_meter hud_mech_ally_sm hud_mech_enemy_sm hud_mech_other_sm hud_reticle_blue hud_reticle_green hud_reticle_red hud_reticle_yellow hud_target_ally_sm hud_target_enemy_sm hud_target_other_sm hud_veh_ally_sm hud_veh_enemy_sm hud_veh_other_sm hud_waypoint_center hud_weapon_chain hud_weapon_select icon_launch_yellow icon_notmech_green icon_puma_red icon_replay_red lab_accept_green lab_accept_red lab_arrow_left lab_arrow_right lab_glow lab_groups_green lab_groups_red lab_mainedit_green lab_mainedit_red lab_overview_green lab_overview_red lab_panel_center lab_panel_leftsingle lab_panel_rightdouble lab_panel_rightsingle lab_text_glow lab_togglel_green lab_toggler_green main_line1 main_mech3 ui_checked ui_cursor_orange ui_dropdown1 ui_dropdown2 ui_popup_box ui_progress_filled ui_progress_unfilled ui_unchecked satmap_" + World;
    static readonly string[] gaits = "stand step walk trot run limp fallf fallb getupf getupb collapser".Split(' ');

    static Archives Build()
    {
        Archives a = new Archives();
        // reader.zbd
        var reader = a["zbd/reader.zbd"] = new Dictionary<string, object>();
        reader["fonts"] = Top(L(0, 0, 0, fonts.SelectMany((f, i) => L(f, L("face", L("Arial"), "height", N(12 + i), "color", N(0, 200 + i * 5, 0), "shadow", N(1)))).ToArray()));
        reader["sounds"] = Top(L("SETS", soundSets.SelectMany(s => L(s.Key, s.Value.Split(' ').Select(k => s.Key == World ? L(k, s.Key + "/" + k + ".wav", "LOOPED") : L(k, s.Key + "/" + k + ".wav")).ToArray())).ToArray()));
        reader["strings"] = Enumerable.Range(0, 6).Select(i => "Message " + i).ToArray();
        reader["miscStrings"] = Enumerable.Range(0, 14).Select(i => "Comment " + i + ": {0}" + (i == 1 || i >= 9 && i <= 11 ? " and {1}" : "") + (i == 1 ? " of {2}" : "")).ToArray();
        reader["dfn_puma"] = Top(L("accel_rate", N(8), "decel_rate", N(12), "max_mass", N(35), "max_turn_rate", N(90), "chicken", N(0), "torso_limits", N(90, -30, 30))
            .Concat(gaits.SelectMany(g => L("anim_" + g, L("puma_" + g))))
            .Concat(L("attach_camera", L("desired_pos", N(0, 1, 0.5f)), "firepoints", L("Head", L("fp_torso"), "TorsoC", L("fp_torso"), "TorsoL", L("fp_larm"), "TorsoR", L("fp_rarm"), "ArmL", L("fp_larm"), "ArmR", L("fp_rarm")))).ToArray());
        // The Catapult's dfn: its rig and clips are Main's own; only the mass and firepoints are read from here.
        reader["dfn_catapult"] = Top(L("max_mass", N(65), "firepoints", L("Head", L("fp_torso"), "TorsoC", L("fp_torso"), "TorsoL", L("fp_larm"), "TorsoR", L("fp_rarm"), "ArmL", L("fp_larm"), "ArmR", L("fp_rarm"))));
        reader["weapons"] = Top(weapons.SelectMany((w, i) => L(w, L("damage", N(2 + i), "range", N(300 + 50 * i), "recoil", N(0.1f), "impact_force", N(1), "velocity", N(400), "acceleration", N(0),
            "recycle_time", N(2), "fire_time", N(0.5f), "heat", N(1 + i % 4)).Concat(w.StartsWith("lrm") || w.StartsWith("srm") || w.StartsWith("autocannon") || w.StartsWith("gauss") ? L("salvo", N(1)) : L()).ToArray())).ToArray());
        // textures, mechlib, motions, sounds
        a["zbd/rimage.zbd"] = images.Split(' ').ToDictionary(n => n, n => (object)(n == "main_mech3" ? Png(16, 4) : Png(16, 16)));
        a["zbd/mechtex.zbd"] = new Dictionary<string, object> { ["puma_skin"] = Png(4, 4), ["puma_skin_skin1"] = Png(4, 4) };
        a["zbd/mechlib.zbd"] = new Dictionary<string, object>
        {
            ["materials"] = L(new { texture = "puma_skin" }, new { color = new { r = 0.5f, g = 0.5f, b = 0.5f } }),
            ["mech_puma.flt"] = Model(("puma", -1, 0, 0, false), ("hip", 0, 0, 5, false), ("torso", 1, 0, 2, false), ("torso_polys", 2, 0, 0, true), ("head", 2, 0, 2, true),
                ("rarm", 2, 2, 0, true), ("fp_rarm", 5, 0, 0, false), ("larm", 2, -2, 0, true), ("fp_larm", 7, 0, 0, false), ("fp_torso", 2, 0, 1, false),
                ("rthigh", 1, 1, 0, true), ("rcalf", 10, 0, -2.5f, true), ("rfoot", 11, 0, -2.5f, true), ("lthigh", 1, -1, 0, true), ("lcalf", 13, 0, -2.5f, true), ("lfoot", 14, 0, -2.5f, true)),
            ["mech_puma_hud.flt"] = Model(("cockpit", -1, 0, 0, true)),
        };
        var motion = a["zbd/motion.zbd"] = new Dictionary<string, object>();
        foreach (string g in gaits)
            motion["puma_" + g] = new { loopTime = 1f, parts = new[] { "hip", "torso", "rthigh", "lthigh" }.Select(p => new { name = p, frames = Enumerable.Range(0, 4).Select(f => new { translation = V(0, p == "hip" ? 5 : 0, p == "hip" ? f : 0), rotation = new { x = 0f, y = 0f, z = 0f, w = 1f } }) }) };
        a["zbd/sounds.zbd"] = soundSets.SelectMany(s => s.Value.Split(' ')).Distinct().ToDictionary(k => k + ".wav", k => (object)Wav(k == "beacon_hum" ? 1000 : 1));
        // world c1: World, ground (an altitude surface), beacon (startup sequence), bunker (health 50, hit sequence)
        a["zbd/" + World + "/rtexture.zbd"] = new Dictionary<string, object> { ["ground"] = Png(8, 8) };
        a["zbd/" + World + "/gamez.zbd"] = new Dictionary<string, object>
        {
            ["gametype"] = "MW",
            ["materials"] = L(new { texture = "ground" }, new { color = new { r = 1f, g = 0f, b = 0f } }),
            ["meshes"] = L(Quad(100, 0), Quad(4, 1), Wall(4, 1)),
            ["nodes"] = L(WNode("World", null, 0, 0, null), WNode("ground", 0, 0, 0, 0, "AltitudeSurface"), WNode("beacon", 0, 20, 30, 1), WNode("lamp_a", 2, 0, 2, null), WNode("lamp_b", 2, 0, 3, null),
                WNode("bunker", 0, -20, 40, 2), WNode("bunker_top", 5, 0, 4, 1)),
        };
        a["zbd/" + World + "/anim.zbd"] = new Dictionary<string, object>
        {
            ["beacon"] = Anim("beacon", "beacon_anim", "OnStartup", 0, L("beacon", "lamp_a", "lamp_b"), null, "blink",
                Ev(new { Sound = new { name = "beacon_hum", atNode = new { node = "beacon", translation = V(0, 0, 0) } } }),
                Ev(new { If = new { HWRender = new { value = true } } }),
                Ev(new { ObjectActiveState = new { node = "lamp_a", state = false } }),
                Ev("Else"),
                Ev(new { ObjectActiveState = new { node = "lamp_b", state = false } }),
                Ev("Endif"),
                Ev(new { ObjectTranslateState = new { node = "beacon", translate = V(20, 10, 30) } }, 0.5f)),
            ["bunker"] = Anim("bunker", "bunker_anim", "WeaponHit", 50, L("bunker", "bunker_top"), null, "destroyed",
                Ev(new { ObjectActiveState = new { node = "bunker_top", state = false } })),
            // Called (valve, console): a light, a motion over half a second, a sound and fog.
            ["lamp"] = Anim("lamp_a", "signal_anim", "OnCall", 0, L("lamp_a"), L("signal_light"), "signal",
                Ev(new { LightState = new { name = "signal_light", activeState = true, color = new { r = 1f, g = 0f, b = 0f }, range = new { min = 0f, max = 5f } } }),
                Ev(new { ObjectMotionFromTo = new { node = "lamp_a", runTime = 0.5f, translate = new { from = V(0, 2, 0), to = V(0, 6, 0), delta = V(0, 8, 0) } } }),
                Ev(new { Sound = new { name = "beacon_hum", atNode = new { node = "lamp_a", translation = V(0, 0, 0) } } }),
                Ev(new { FogState = new { name = "fog", fogType = "Linear", color = new { r = 0.5f, g = 0.5f, b = 0.6f }, altitude = new { min = 0f, max = 50f }, range = new { min = 10f, max = 200f } } })),
        };
        // mission reader01: units, valve, AI net (route 0-1-2-3 shorter than 0-4-3), region with four corners
        a["zbd/" + World + "/" + Mission + ".zbd"] = new Dictionary<string, object>
        {
            ["aiv"] = Top(L("player", L(0, N(0, 0, 0), 0, 1, "vlist", Top(L(0, 0, 0, 0, 0, 0, 0, 0, 0, "reg_1", 0, 0, 0, 0, 0, "valve1"))),
                "puma001", L(0, N(60, 0, 60), 180, 2, "skin", N(0)))),
            ["valves"] = Top(L("valve1", L("CALL", L("beacon_anim", "")))),
            ["net_main"] = Net((0, 0, 1, 4), (10, 0, 0, 2), (20, 0, 1, 3), (30, 0, 2, 4), (15, 40, 0, 3)),
            ["reg_1"] = Net((-10, -10, 1, 3), (10, -10, 0, 2), (10, 10, 1, 3), (-10, 10, 0, 2)),
        };
        return a;
    }

    static object Model(params (string name, int parent, float x, float y, bool mesh)[] nodes)
    {
        return new { nodes = nodes.Select(n => new { n.name, parent = n.parent < 0 ? (int?)null : n.parent, translation = V(n.x, n.y, 0), rotation = V(0, 0, 0), scale = V(1, 1, 1), meshIndex = n.mesh ? 0 : (int?)null, active = true }), meshes = L(Quad(1, 0)) };
    }

    public static object WNode(string name, int? parent, float x, float z, int? mesh, string flags = "None")
    {
        return new { name, parent, translation = V(x, 0, z), rotation = V(0, 0, 0), scale = V(1, 1, 1), meshIndex = mesh, active = true, flags };
    }

    /// <summary>A square of the given half size on the ground plane.</summary>
    public static object Quad(float s, int material)
    {
        return new { vertices = L(V(-s, 0, -s), V(s, 0, -s), V(s, 0, s), V(-s, 0, s)), normals = L(), polygons = L(new { vertexIndices = new[] { 0, 1, 2, 3 }, uvs = L(new { x = 0f, y = 0f }, new { x = 1f, y = 0f }, new { x = 1f, y = 1f }, new { x = 0f, y = 1f }), materialIndex = material }) };
    }

    /// <summary>An upright square of the given half size facing z, standing on the ground.</summary>
    public static object Wall(float s, int material)
    {
        return new { vertices = L(V(-s, 0, 0), V(s, 0, 0), V(s, 2 * s, 0), V(-s, 2 * s, 0)), normals = L(), polygons = L(new { vertexIndices = new[] { 0, 1, 2, 3 }, uvs = L(new { x = 0f, y = 0f }, new { x = 1f, y = 0f }, new { x = 1f, y = 1f }, new { x = 0f, y = 1f }), materialIndex = material }) };
    }

    public static object Ev(object data, float? start = null)
    {
        return new { data, start = start.HasValue ? new { offset = "Animation", time = start.Value } : null };
    }

    public static object Anim(string node, string animName, string activation, float health, object[] nodes, object[] lights, string seq, params object[] events)
    {
        return new
        {
            name = node, animName = new { name = animName }, animRoot = new { name = node }, fileName = animName + ".zbd", health, activation, execution = "None",
            nodes = nodes.Select(n => new { name = n }), lights = lights?.Select(n => new { name = n }), sequences = L(new { name = seq, activation = "Initial", events }),
        };
    }

    /// <summary>A net block: four header entries, then "node_i" and [12, [x, 0, z], [linked indices]].</summary>
    public static object Net(params (float x, float z, int a, int b)[] nodes)
    {
        return Top(L(0, 0, 0, 0).Concat(nodes.SelectMany((n, i) => L("node_" + i, L(12, N(n.x, 0, n.z), new[] { n.a, n.b }, "name", L("point " + i))))).ToArray());
    }

    /// <summary>A valid RGBA PNG of the given size, one colour.</summary>
    public static byte[] Png(int w, int h)
    {
        MemoryStream raw = new MemoryStream();
        using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            for (int y = 0; y < h; y++)
            {
                z.WriteByte(0);
                for (int x = 0; x < w; x++)
                    z.Write(new byte[] { 80, 120, 60, 255 });
            }
        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", BE(w).Concat(BE(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static byte[] BE(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (byte b in td)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
        }
        s.Write(BE(data.Length));
        s.Write(td);
        s.Write(BE((int)~crc));
    }

    /// <summary>A valid 16-bit mono PCM WAV of a wave of 8 samples, repeated (1000 times: a second).</summary>
    public static byte[] Wav(int repeat = 1)
    {
        short[] samples = Enumerable.Repeat(new short[] { 0, 8000, 16000, 8000, 0, -8000, -16000, -8000 }, repeat).SelectMany(w => w).ToArray();
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples.Length * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * 2);
        foreach (short s in samples)
            w.Write(s);
        return m.ToArray();
    }
}
