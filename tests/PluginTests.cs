/*
 * Tests a Harmony postfix on CharacterItem.Equip that repaints the second object Equip returns,
 * the mirror, from the unit-editor palette. Each test builds a five-slot model, equips it on a
 * blue unit and reads back the mirror's material names. Output captures the console and sets the
 * patch's static log switches, restoring both afterwards. The static constructor creates the
 * plugin once and installs a two-colour palette with one red/blue team pair, so only palette
 * indices 0 and 1 and team index 0 are valid.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using TFBGames;
using UnityEngine;
using Xunit;
using 镜像修复模组;

// One class, so its tests never run side by side: they read the console and flip static switches.
public class PluginTests
{
    static PluginTests()
    {
        // The plugin must exist before any test runs, since nothing else here is the source of the
        // postfix that LoadingThePluginPutsAPostfixOnEquip looks for.
        new GameObject("BepInEx").AddComponent<Plugin>();
        ContentDatabase.Instance().m_unitEditorColorPalette = new ColorPalette
        {
            Colors = new[] { new PaletteColor { m_material = new Material("White") }, new PaletteColor { m_material = new Material("Black") } },
            TeamColors = new[] { new PaletteTeamColor { m_redMaterial = new Material("Red"), m_blueMaterial = new Material("Blue") } },
        };
    }

    // A model of two renderers, with 2 and 3 slots, the second on a child, and a TeamColor.
    static GameObject[] Equip(int[] colors, bool[] isTeamColor = null, bool bothSides = true, bool indexed = false)
    {
        var model = new GameObject("Item");
        model.AddComponent<Renderer>().sharedMaterials = new[] { new Material("A"), new Material("B") };
        model.AddComponent<TeamColor>();
        if (indexed) model.AddComponent<LodGroupMaterialIndexer>();
        new GameObject("Child", model).AddComponent<Renderer>().sharedMaterials =
            new[] { new Material("C"), new Material("D"), new Material("E") };
        var item = new CharacterItem { m_model = model, m_wornOnBothSides = bothSides };
        // Null colours give null prop data, which the exception test relies on.
        var propData = colors == null ? null : new PropItemData { m_colors = colors, m_isTeamColor = isTeamColor };
        // Equip returns the worn object first and the mirror second; a one-sided item gives one
        // object only.
        return item.Equip(new GameObject("Unit"), propData, null, Team.Blue, false);
    }

    /// <summary>
    /// Lists the parent's two slots, then the child's three, so a model reads as five names, such
    /// as "A B C D E".
    /// </summary>
    static string Slots(GameObject mirror) => string.Join(" ",
        mirror.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Select(m => m.name));

    static string Output(bool debug, bool verbose, Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        CharacterItem_Equip_Patch.EnableDebugLog = debug;
        CharacterItem_Equip_Patch.EnableVerboseLog = verbose;
        try { action(); }
        finally
        {
            Console.SetOut(console);
            // Both switches return to false even if the action throws, so later tests start
            // silent.
            CharacterItem_Equip_Patch.EnableDebugLog = CharacterItem_Equip_Patch.EnableVerboseLog = false;
        }
        return output.ToString();
    }

    [Fact]
    public void LoadingThePluginPutsAPostfixOnEquip()
    {
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(CharacterItem), "Equip"));
        Assert.Contains(patches.Postfixes, p => p.owner == "com.MirrorColorFixMod.mirrorcolorfix");
    }

    [Fact]
    public void MirrorIsRepaintedFromPaletteAndTeamColours()
    {
        var objects = Equip(new[] { 0, 0, 1, 0, 0 }, new[] { false, true, false, true });
        // Entry 0 is palette 0, White; entry 1 is team colour 0, Blue for the blue team; entry 2
        // is palette 1, Black; entry 3 is Blue; entry 4 is past m_isTeamColor, so it reads as
        // palette 0, White.
        Assert.Equal("White Blue Black Blue White", Slots(objects[1]));
        Assert.Equal(Team.Blue, objects[1].GetComponent<TeamColor>().m_team);
        Assert.NotNull(objects[1].GetComponent<LodGroupMaterialIndexer>());
    }

    [Fact]
    public void VerboseMessagesNeedBothSwitches()
    {
        Assert.Contains("成功修复镜像装备颜色", Output(true, true, () => Equip(new[] { 0 })));
        // With debug off, verbose alone prints nothing.
        Assert.Equal("", Output(false, true, () => Equip(new[] { 0 })));
    }

    [Fact]
    public void OneSidedItemAndIndexedMirrorAreLeftAlone()
    {
        GameObject[] objects = null;
        Assert.Equal("", Output(true, true, () => objects = Equip(new[] { 0 }, bothSides: false)));
        Assert.Single(objects);
        // A mirror that already has a LodGroupMaterialIndexer keeps its original materials.
        Assert.Equal("A B C D E", Slots(Equip(new[] { 0 }, indexed: true)[1]));
    }

    [Fact]
    public void UnusableEntriesKeepTheirSlotAndStillCount()
    {
        // -1, an out-of-range palette index, an out-of-range team index, then an entry past the short
        // m_isTeamColor, which is a palette colour; the fifth slot has no entry.
        Assert.Equal("A B C White E", Slots(Equip(new[] { -1, 5, 5, 0 }, new[] { false, false, true })[1]));
        // A single entry repaints only the first slot.
        Assert.Equal("Black B C D E", Slots(Equip(new[] { 1 })[1]));
    }

    [Fact]
    public void EmptyColoursChangeNothingAndAreWarnedOf()
    {
        GameObject[] objects = null;
        Assert.Contains("propData 颜色数组为空", Output(true, false, () => objects = Equip(new int[0])));
        Assert.Equal("A B C D E", Slots(objects[1]));
        // When nothing is repainted, no indexer is added, unlike the repainted mirror in the
        // second test.
        Assert.Null(objects[1].GetComponent<LodGroupMaterialIndexer>());
    }

    [Fact]
    public void AnExceptionIsLoggedWithoutDebugLogAndEquipStillReturns()
    {
        GameObject[] objects = null;
        // The error is logged even with both switches off, and Equip still returns both objects.
        Assert.Contains("修复颜色时发生异常", Output(false, false, () => objects = Equip(null)));
        Assert.Equal(2, objects.Length);
    }
}
