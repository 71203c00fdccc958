using System.Collections;
using Mech3DotNet;
using UnityEngine;
using Xunit;

/// <summary>Rules once broken by slips in the game's own code.</summary>
public class SlipTests : GameTest
{
    [Fact]
    public void OnlyTheFirstTrueBranchOfAnIfChainRuns()
    {
        // Sequences run only in game; the stage change clears the two menu backgrounds.
        MainUI.mainUI = new GameObject("Canvas").AddComponent<MainUI>();
        MainUI.mainUI.commonBG = MainUI.CreateRawImageRect(MainUI.mainUI.transform);
        MainUI.mainUI.bannerBG = MainUI.CreateRawImageRect(MainUI.mainUI.transform);
        MainUI.mainUI.stage = MainUI.Stage.InGame;
        // HWRender false is a condition that holds, true one that fails; each body hides its own node.
        string hide = "{{\"data\":{{\"ObjectActiveState\":{{\"node\":\"{0}\",\"state\":false}}}}}}";
        string json = "{\"name\":\"s\",\"events\":["
            + "{\"data\":{\"If\":{\"HWRender\":{\"value\":false}}}}," + string.Format(hide, "a")
            + ",{\"data\":{\"Elif\":{\"HWRender\":{\"value\":false}}}}," + string.Format(hide, "b")
            + ",{\"data\":\"Else\"}," + string.Format(hide, "c") + ",{\"data\":\"Endif\"}"
            + ",{\"data\":{\"If\":{\"HWRender\":{\"value\":true}}}}," + string.Format(hide, "d")
            + ",{\"data\":{\"Elif\":{\"HWRender\":{\"value\":false}}}}," + string.Format(hide, "e")
            + ",{\"data\":\"Else\"}," + string.Format(hide, "f") + ",{\"data\":\"Endif\"}]}";
        GameObject[] nodes = new GameObject[6];
        for (int i = 0; i < nodes.Length; i++)
            nodes[i] = new GameObject(((char)('a' + i)).ToString());
        AnimDef anim = new AnimDef() { overrideNodes = nodes };
        IEnumerator flow = AnimDef.SeqDef.FromLib(Archive.FromJson<Mech3DotNet.Types.Anim.SeqDef>(json), anim).Flow();
        while (flow.MoveNext()) { }

        Assert.Equal(new[] { false, true, true, true, false, true }, System.Array.ConvertAll(nodes, n => n.activeSelf));
    }

    [Fact]
    public void AHitPassedUpToDestructibleSceneryCountsAsAHit()
    {
        PlayerHost.Start();
        GameObject bunker = new GameObject("bunker");
        GameObject wall = new GameObject("wall");
        wall.transform.SetParent(bunker.transform);
        AnimDef anim = new AnimDef() { activation = AnimDef.AnimActivation.WeaponHit, health = 10 };
        ZAnimDefRefNode.AddRef(bunker, anim);

        Assert.True(Weapon.ProjectileDef.Collide(wall, 4, 0, Vector3.zero, Vector3.zero, null, AnimDef.AnimActivation.WeaponHit));
        Assert.Equal(6, anim.health);
    }
}
