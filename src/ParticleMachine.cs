/*
 * Builds short-lived effect objects, shared materials, a waypoint mesh and a reusable bullet
 * supply for weapons and wrecks. Every Quick and New effect method goes through Effect, which adds
 * one particle system and, if the effect is finite and not looping, destroys it on its own.
 * Materials and the mesh are built on first read and cached in static fields; hit sounds call
 * Mech.QuickSoundLoad on every read. NewBullet takes bullets back from bulletPool, switches them
 * on and detaches them, and makes a new one only when no live pooled bullet is left.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The effects factory: builds the fire, smoke, spark and trail objects of weapons and wrecks,
/// keeps the pool of reusable cannon bullets, and holds the shared effect materials and hit sounds.
/// </summary>
public static class ParticleMachine
{
    public const string m3shader_Add = "Particles/Additive";
    const string m3shader_Alpha = "Particles/Alpha Blended";

    /// <summary>
    /// Full effects (decals, extra sparks) on the higher quality levels.
    /// </summary>
    public static bool fullGraphics { get { return QualitySettings.GetQualityLevel() >= 2; } }

    /// <summary>
    /// Spent cannon bullets, switched off, waiting for NewBullet to use them again.
    /// </summary>
    public static List<GameObject> bulletPool = new List<GameObject>();

    static Material _mat_particlesAlpha;
    public static Material mat_particlesAlpha
    {
        get
        {
            // Unity's null check is also true for a destroyed material, so a destroyed cached
            // material is rebuilt on the next read.
            if (_mat_particlesAlpha == null)
                _mat_particlesAlpha = new Material(Shader.Find(m3shader_Alpha));
            return _mat_particlesAlpha;
        }
    }
    static Material _mat_gaussTrail;
    public static Material mat_gaussTrail
    {
        get
        {
            if (_mat_gaussTrail == null)
            {
                _mat_gaussTrail = new Material(Shader.Find(m3shader_Add));
                // Same blue as the particles of QuickGaussHit, so the trail and its impact match.
                _mat_gaussTrail.color = new Color(0.5f, 0.75f, 1f, 1f);
            }
            return _mat_gaussTrail;
        }
    }
    static Material _waypointMat;
    public static Material waypointMat
    {
        get
        {
            if (_waypointMat == null)
            {
                _waypointMat = new Material(Shader.Find(m3shader_Add));
                // Additive green at alpha 0.25 gives a faint ring marker.
                _waypointMat.color = new Color(0f, 1f, 0f, 0.25f);
            }
            return _waypointMat;
        }
    }
    static Mesh _waypointMesh;
    /// <summary>
    /// A flat ring of 32 segments, radius 1, lying on the ground plane.
    /// </summary>
    public static Mesh waypointMesh
    {
        get
        {
            if (_waypointMesh == null)
            {
                const int segments = 32;
                // Vertex 2i is on the inner edge at radius 0.9 and vertex 2i+1 on the outer edge
                // at radius 1, so the ring is 0.1 wide.
                Vector3[] vertices = new Vector3[segments * 2];
                int[] triangles = new int[segments * 6];
                for (int i = 0; i < segments; i++)
                {
                    // Each step is 2π/32, about 11.25 degrees; segment 8 sits at 90 degrees, on
                    // the +z axis.
                    float a = i * Mathf.PI * 2 / segments;
                    Vector3 dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                    vertices[i * 2] = dir * 0.9f;
                    vertices[i * 2 + 1] = dir;
                    // Wraps the last segment back to the first: for i = 31, n = 0, which closes
                    // the ring without a gap.
                    int n = (i + 1) % segments;
                    // Two triangles per segment fill the band: (inner i, inner n, outer i) and
                    // (outer i, inner n, outer n).
                    triangles[i * 6] = i * 2;
                    triangles[i * 6 + 1] = n * 2;
                    triangles[i * 6 + 2] = i * 2 + 1;
                    triangles[i * 6 + 3] = i * 2 + 1;
                    triangles[i * 6 + 4] = n * 2;
                    triangles[i * 6 + 5] = n * 2 + 1;
                }
                _waypointMesh = new Mesh();
                _waypointMesh.name = "waypoint";
                _waypointMesh.vertices = vertices;
                _waypointMesh.triangles = triangles;
            }
            return _waypointMesh;
        }
    }

    #region Hit sounds
    /// <summary>
    /// Each property reads its clip by name from the SETS/weapons folder through
    /// Mech.QuickSoundLoad on every access.
    /// </summary>
    public static ZSound snd_lrmHit { get { return Mech.QuickSoundLoad("lrm_hit", "SETS/weapons"); } }
    public static ZSound snd_ppcHit { get { return Mech.QuickSoundLoad("ppc_hit", "SETS/weapons"); } }
    public static ZSound snd_gaussHit { get { return Mech.QuickSoundLoad("gauss_hit", "SETS/weapons"); } }
    public static ZSound snd_ac2_hit { get { return Mech.QuickSoundLoad("ac2_hit", "SETS/weapons"); } }
    public static ZSound snd_ac5_hit { get { return Mech.QuickSoundLoad("ac5_hit", "SETS/weapons"); } }
    public static ZSound snd_ac10_hit { get { return Mech.QuickSoundLoad("ac10_hit", "SETS/weapons"); } }
    public static ZSound snd_ac20_hit { get { return Mech.QuickSoundLoad("ac20_hit", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet1 { get { return Mech.QuickSoundLoad("wep_ricochet1", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet2 { get { return Mech.QuickSoundLoad("wep_ricochet2", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet3 { get { return Mech.QuickSoundLoad("wep_ricochet3", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet4 { get { return Mech.QuickSoundLoad("wep_ricochet4", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet5 { get { return Mech.QuickSoundLoad("wep_ricochet5", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet6 { get { return Mech.QuickSoundLoad("wep_ricochet6", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet7 { get { return Mech.QuickSoundLoad("wep_ricochet7", "SETS/weapons"); } }
    public static ZSound snd_wep_ricochet8 { get { return Mech.QuickSoundLoad("wep_ricochet8", "SETS/weapons"); } }
    #endregion

    /// <summary>
    /// An effect object with one particle system. A finite lifetime removes it when done.
    /// </summary>
    static GameObject Effect(string name, Color color, float duration, float rate, float particleLife, bool loop = false)
    {
        GameObject g = new GameObject(name);
        ParticleSystem ps = g.AddComponent<ParticleSystem>();
        // The main and emission modules are handles onto the particle system, so setting fields on
        // these local copies changes the live system.
        var main = ps.main;
        main.duration = duration;
        main.loop = loop;
        main.startColor = color;
        main.startLifetime = particleLife;
        var emission = ps.emission;
        emission.rateOverTime = rate;
        ps.Play();
        // Looping or infinite effects are never removed here and must be destroyed by the caller.
        // The timed Destroy waits duration plus particle life so the last particles finish: an
        // explosion lasts 0.25 + 0.5 = 0.75 seconds.
        if (!loop && !float.IsInfinity(duration))
        {
            main.stopAction = ParticleSystemStopAction.Destroy;
            Object.Destroy(g, duration + particleLife);
        }
        return g;
    }

    public static GameObject QuickMissileTrail()
    {
        // A time rate of 0 means particles come only from movement, 4 per unit travelled, so a
        // missile that stops moving stops smoking. Looping, so Effect never destroys it.
        GameObject g = Effect("Missile trail", new Color(0.6f, 0.6f, 0.6f, 0.5f), 5f, 0f, 1.5f, true);
        var emission = g.GetComponent<ParticleSystem>().emission;
        emission.rateOverDistance = 4f;
        TrailRenderer trail = g.AddComponent<TrailRenderer>();
        trail.time = 0.5f;
        trail.material = mat_particlesAlpha;
        return g;
    }
    /// <summary>
    /// A burning fire that lasts the given seconds.
    /// </summary>
    public static GameObject QuickFire(float duration)
    {
        return Effect("Fire", new Color(1f, 0.5f, 0.1f, 1f), duration, 30f, 1f);
    }
    public static GameObject QuickExplosion(bool withSmoke)
    {
        GameObject g = Effect("Explosion", new Color(1f, 0.7f, 0.2f, 1f), 0.25f, 200f, 0.5f);
        if (withSmoke)
        {
            // Parented without keeping world position, so the smoke starts at the explosion's
            // origin and moves with it.
            GameObject smoke = Effect("Smoke", new Color(0.2f, 0.2f, 0.2f, 0.6f), 1f, 20f, 2f);
            smoke.transform.SetParent(g.transform, false);
        }
        return g;
    }
    public static GameObject QuickRicochet()
    {
        return Effect("Ricochet", new Color(1f, 0.9f, 0.5f, 1f), 0.1f, 100f, 0.3f);
    }
    public static GameObject QuickLarcochet()
    {
        return Effect("Large ricochet", new Color(0.7f, 0.85f, 1f, 1f), 0.2f, 150f, 0.5f);
    }
    public static GameObject QuickGaussHit()
    {
        return Effect("Gauss hit", new Color(0.5f, 0.75f, 1f, 1f), 0.25f, 200f, 0.6f);
    }
    public static GameObject QuickPPCHit()
    {
        return Effect("PPC hit", new Color(0.4f, 0.6f, 1f, 1f), 0.3f, 250f, 0.6f);
    }
    /// <summary>
    /// A scorch mark; the caller removes it.
    /// </summary>
    public static GameObject QuickSizzle()
    {
        return Effect("Sizzle", new Color(0.1f, 0.1f, 0.1f, 0.8f), 1f, 10f, 1f);
    }
    /// <summary>
    /// Flamer or plasma flames in the shot's colour; an infinite duration keeps them burning.
    /// </summary>
    public static GameObject QuickFLamer(Color color, float duration)
    {
        // Looping is chosen by the duration: infinity keeps burning until the caller destroys it,
        // while a finite duration such as 2 is removed after 2 + 0.5 = 2.5 seconds.
        return Effect("Flamer", color, duration, 60f, 0.5f, float.IsInfinity(duration));
    }
    /// <summary>
    /// Sparks that trail a PPC shot, as a child of the shot.
    /// </summary>
    public static GameObject QuickPPCTrailSparks(Transform shot)
    {
        // Like the missile trail, it emits only while moving, 10 particles per unit, and as a
        // child of the shot it follows the shot's path.
        GameObject g = Effect("PPC sparks", new Color(0.6f, 0.8f, 1f, 1f), 5f, 0f, 0.5f, true);
        var emission = g.GetComponent<ParticleSystem>().emission;
        emission.rateOverDistance = 10f;
        g.transform.SetParent(shot, false);
        return g;
    }
    /// <summary>
    /// The sparks where a beam touches; the caller starts and stops them.
    /// </summary>
    public static GameObject NewLaserSparkTemplate()
    {
        // Looping, so the object stays until the caller destroys it.
        return Effect("Laser sparks", new Color(1f, 0.8f, 0.6f, 1f), 1f, 80f, 0.3f, true);
    }
    /// <summary>
    /// A cannon bullet: a spent one from the pool, or a new one.
    /// </summary>
    public static GameObject NewBullet()
    {
        // Takes from the end of the list so removal needs no shifting. Entries whose object was
        // destroyed read as null and are dropped, and the loop goes on to the next one.
        while (bulletPool.Count > 0)
        {
            GameObject pooled = bulletPool[bulletPool.Count - 1];
            bulletPool.RemoveAt(bulletPool.Count - 1);
            if (pooled != null)
            {
                // Detaches the bullet from whatever it was left under, so it moves in world space
                // again.
                pooled.transform.SetParent(null);
                pooled.SetActive(true);
                return pooled;
            }
        }
        // Reached only when the pool is empty or holds only destroyed bullets; the new bullet's
        // trail lasts 0.05 seconds.
        GameObject g = new GameObject("Bullet");
        TrailRenderer trail = g.AddComponent<TrailRenderer>();
        trail.time = 0.05f;
        trail.material = mat_particlesAlpha;
        return g;
    }
}
