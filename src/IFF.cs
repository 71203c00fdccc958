using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A team (faction): its names, type and the teams it is allied with or hostile to. The teams are read from
/// Resources/Teams.json.
/// </summary>
[Serializable]
public class IFF
{
    public enum TeamType { InnerSphere, Clan, Pirate, Mercenary }

    [Serializable]
    class TeamList
    {
        public List<IFF> teams = new List<IFF>();
    }

    public int id;
    public TeamType teamType;
    public string shortName;
    public string demonym;
    public string title;
    public string info;
    /// <summary>
    /// Ids of the teams this one fights and of those it stands with (a team may list itself).
    /// </summary>
    public int[] enemies;
    public int[] allies;

    static Dictionary<int, IFF> _teams;
    /// <summary>
    /// All teams by id, in id order.
    /// </summary>
    public static Dictionary<int, IFF> teams
    {
        get
        {
            if (_teams == null)
            {
                _teams = new Dictionary<int, IFF>();
                TextAsset file = Resources.Load<TextAsset>("Teams");
                if (file != null)
                {
                    TeamList list = JsonUtility.FromJson<TeamList>(file.text);
                    list.teams.Sort((a, b) => a.id.CompareTo(b.id));
                    foreach (IFF t in list.teams)
                        _teams[t.id] = t;
                }
            }
            return _teams;
        }
    }

    /// <summary>
    /// Hostile when either team lists the other as an enemy.
    /// </summary>
    public bool IsEnemy(IFF other)
    {
        if (other == null)
            return false;
        return (enemies != null && Array.IndexOf(enemies, other.id) >= 0)
            || (other.enemies != null && Array.IndexOf(other.enemies, id) >= 0);
    }

    /// <summary>
    /// Allied when this team lists the other as an ally and neither is hostile to the other.
    /// </summary>
    public bool IsAllied(IFF other)
    {
        if (other == null || IsEnemy(other))
            return false;
        return allies != null && Array.IndexOf(allies, other.id) >= 0;
    }
}
