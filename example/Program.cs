// Does the hosts' part: loads the plugin, sets the palette, equips an item worn on both sides and
// prints its mirror copy. Usage: Example TEAM ENTRY... [--log], an entry per m_colors element:
// a palette index, t and a team colour index, or -1.
using System;
using System.Linq;
using Landfall.TABS;
using TFBGames;
using UnityEngine;
using 镜像修复模组;

var log = args.Contains("--log");
CharacterItem_Equip_Patch.EnableDebugLog = CharacterItem_Equip_Patch.EnableVerboseLog = log;
var entries = args.Skip(1).Where(a => a != "--log").ToArray();

new GameObject("BepInEx").AddComponent<Plugin>();
ContentDatabase.Instance().m_unitEditorColorPalette = new ColorPalette
{
    Colors = new[] { "White", "Black", "Green" }.Select(n => new PaletteColor { m_material = new Material(n) }).ToArray(),
    TeamColors = new[] { "Light", "Dark" }.Select(n => new PaletteTeamColor
    {
        m_redMaterial = new Material(n + "Red"), m_blueMaterial = new Material(n + "Blue"),
    }).ToArray(),
};

var model = new GameObject("Gloves");
model.AddComponent<Renderer>().sharedMaterials = new[] { new Material("ModelA"), new Material("ModelB") };
model.AddComponent<TeamColor>();
new GameObject("Cuff", model).AddComponent<Renderer>().sharedMaterials =
    new[] { new Material("ModelC"), new Material("ModelD"), new Material("ModelE") };

var propData = new PropItemData
{
    m_colors = entries.Select(e => int.Parse(e.TrimStart('t'))).ToArray(),
    m_isTeamColor = entries.Select(e => e.StartsWith("t")).ToArray(),
};
var item = new CharacterItem { m_model = model, m_wornOnBothSides = true };
var mirror = item.Equip(new GameObject("Unit"), propData, null, Enum.Parse<Team>(args[0]), false)[1];

var slot = 0;
foreach (var renderer in mirror.GetComponentsInChildren<Renderer>(true))
    foreach (var material in renderer.sharedMaterials)
        Console.WriteLine($"slot {slot++}: {material.name}");
Console.WriteLine($"TeamColor: {mirror.GetComponent<TeamColor>().m_team}");
Console.WriteLine($"LodGroupMaterialIndexer: {mirror.GetComponent<LodGroupMaterialIndexer>() != null}");
