using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Main's loaders read the archives of a game location that the test writes.</summary>
public class DataTests : GameTest
{
    public DataTests()
    {
        SampleGame.Create(Path.Combine(dataPath, "game"));
        PlayerHost.Start();
    }

    [Fact]
    public void ReaderBlocksDfnWeaponsAndFontsLoad()
    {
        Assert.Equal("Message 2", Main.reader.strings[2]);
        Assert.Equal("Comment 1: Ace and Clan of Steel", string.Format(Main.reader.miscStrings[1], "Ace", "Clan", "Steel"));

        ZMechDFN dfn = Mech.GetMechDFN(Mech.Chassis.Puma);
        Assert.Equal(8f, dfn.accel_rate);
        Assert.Equal(new Vector3(90, -30, 30), dfn.torso_limits);
        Assert.Equal("puma_walk", dfn.anim_walk);
        Assert.Equal(new Vector3(0, 1, 0.5f), dfn.attachCamera.desired_pos);
        Assert.Equal("fp_rarm", dfn.firePoints[Critical.MechPart.ArmR][0].actualName);

        ZBallistic lrm = ZBallistic.Find("LRM_10");
        Assert.NotNull(lrm.salvo);
        Assert.Equal(10f, lrm.damage);
        Assert.Null(ZBallistic.Find("medium_laser").salvo);

        Dictionary<string, MainUI.ZFont> fonts = MainUI.ZFont.GetAllFonts();
        Assert.Equal(11, fonts.Count);
        MainUI.ZFont red = MainUI.ZFont.GetByName(fonts, "wepstring_red");
        Assert.Equal(15, red.height);
        Assert.Equal(new Color(0, 215 / 255f, 0, 1), red.color);
        Assert.True(red.shadow);
    }

    [Fact]
    public void TexturesSoundsModelsAndMotionsLoad()
    {
        Dictionary<string, ZTexture> rimage = Main.LoadTextures(Main.reader.mech3ZbdLocation, null, "rimage.zbd");
        Assert.Equal(new Vector2(16, 4), new Vector2(rimage["main_mech3"].texture.width, rimage["main_mech3"].texture.height));
        Assert.Empty(Main.LoadTextures(Main.reader.mech3ZbdLocation, "c9", "rtexture.zbd"));

        ZMaterial[] materials = Main.reader.mechMaterialsMW;
        Assert.Equal("puma_skin", materials[0].textured.zTex.name);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), materials[1].color);

        ZSound betty = Mech.QuickSoundLoad("betty_online", "SETS/betty");
        Assert.Equal(8, betty.clip.samples);
        Assert.Equal(8000, betty.clip.frequency);
        Assert.Null(Mech.QuickSoundLoad("no_such_sound", "SETS/betty"));

        GameObject model = Main.LoadIndObject3D(Main.reader.LoadData_MechnameAndPrefix("mech_puma.flt"), materials);
        Transform foot = Main.FindByName(model.transform, "rfoot");
        Assert.Equal("hip/rthigh/rcalf", foot.parent.parent.parent.name + "/" + foot.parent.parent.name + "/" + foot.parent.name);
        Assert.NotNull(foot.GetComponent<MeshRenderer>());
        Assert.Null(Main.reader.LoadData_MechnameAndPrefix("mech_atlas.flt"));

        Assert.Equal(4, Main.reader.motions["puma_walk"].parts[0].frames.Count);
        Assert.Equal(3f, Main.reader.motions["puma_walk"].parts[0].frames[3].translation.z);
    }
}
