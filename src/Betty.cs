using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cockpit voice of the player's mech. A queued line waits for the current one; any other line
/// cuts it off.
/// </summary>
public class Betty : MonoBehaviour
{
    Mech owner;
    AudioSource source;
    readonly Queue<ZSound> queue = new Queue<ZSound>();

    public ZSound snd_firstPowerup;
    public ZSound snd_shuttingDown;
    public ZSound snd_shutdownOverride;
    public ZSound snd_heatLevelCritical;
    public ZSound snd_coreMeltdown;
    public ZSound snd_mascEngaged;
    public ZSound snd_gyro_ok;
    public ZSound snd_gyro_overload;
    public ZSound snd_targetDestroyed;
    public ZSound snd_linkFire;
    public ZSound snd_singleFire;
    public ZSound snd_groupFire;

    public void SetOwner(Mech mech)
    {
        owner = mech;
        source = gameObject.AddComponent<AudioSource>();
        source.spatialBlend = 0;
        source.dopplerLevel = 0;
        source.bypassEffects = true;

        snd_firstPowerup = Mech.QuickSoundLoad("betty_online", "SETS/betty");
        snd_shuttingDown = Mech.QuickSoundLoad("betty_shutdown", "SETS/betty");
        snd_shutdownOverride = Mech.QuickSoundLoad("betty_override", "SETS/betty");
        snd_heatLevelCritical = Mech.QuickSoundLoad("betty_heat_critical", "SETS/betty");
        snd_coreMeltdown = Mech.QuickSoundLoad("betty_meltdown", "SETS/betty");
        snd_mascEngaged = Mech.QuickSoundLoad("betty_masc", "SETS/betty");
        snd_gyro_ok = Mech.QuickSoundLoad("betty_gyro_ok", "SETS/betty");
        snd_gyro_overload = Mech.QuickSoundLoad("betty_gyro_overload", "SETS/betty");
        snd_targetDestroyed = Mech.QuickSoundLoad("betty_target_destroyed", "SETS/betty");
        snd_linkFire = Mech.QuickSoundLoad("betty_link_fire", "SETS/betty");
        snd_singleFire = Mech.QuickSoundLoad("betty_single_fire", "SETS/betty");
        snd_groupFire = Mech.QuickSoundLoad("betty_group_fire", "SETS/betty");
    }

    /// <summary>
    /// Says a line, after delay samples, on the player's mech only. With queue set it waits for the
    /// line being said.
    /// </summary>
    public void Play(ZSound z, ulong delay = 0, bool queue = false)
    {
        if (z == null || owner == null || owner.controlMode != UnitEntity.ControlMode.Player)
            return;
        if (queue && source.isPlaying)
        {
            this.queue.Enqueue(z);
            return;
        }
        Stop();
        source.clip = z.clip;
        source.volume = Main.reader.soundVolume;
        source.Play(delay);
    }

    /// <summary>
    /// Silences the current line and drops the queued ones.
    /// </summary>
    public void Stop()
    {
        queue.Clear();
        if (source != null && source.isPlaying)
            source.Stop();
    }

    void Update()
    {
        if (source != null && !source.isPlaying && queue.Count > 0)
        {
            source.clip = queue.Dequeue().clip;
            source.volume = Main.reader.soundVolume;
            source.Play();
        }
    }
}
