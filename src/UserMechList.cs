using System;

/// <summary>The player's lance as saved to usermechs.json: chassis and variant name of each mech.</summary>
[Serializable]
public class UserMechList
{
    public UserMechListEntry[] variants;
}

[Serializable]
public class UserMechListEntry
{
    public Mech.Chassis chassis;
    public string name;

    public UserMechListEntry(Mech.Chassis chassis, string name)
    {
        this.chassis = chassis;
        this.name = name;
    }
}
