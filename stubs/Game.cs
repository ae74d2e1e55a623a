// Stand-in for the game's own types that the plugin uses: equipping an item, its colour data, the unit
// editor's palette and the components on an item's model. The game itself is not here.
using System.Linq;
using System.Runtime.CompilerServices;
using DM;
using TFBGames;
using UnityEngine;

namespace Landfall.TABS
{
    public class CharacterItem
    {
        public GameObject m_model;
        // An item worn on both sides is spawned twice: a left copy and its mirror copy.
        public bool m_wornOnBothSides;

        GameObject[] m_gameObjects;
        RendererMaterialWrapper[] m_materials;

        public class RendererMaterialWrapper { }

        // Only the left copy gets the material data and an indexer; the mirror copy keeps the model's
        // own materials, which is what the plugin repairs.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject[] Equip(GameObject unitRoot, PropItemData propData, Stitcher.TransformCatalog catalog, Team team, bool isUnitEditor)
        {
            var left = Object.Instantiate(m_model, unitRoot);
            m_gameObjects = m_wornOnBothSides ? new[] { left, Object.Instantiate(m_model, unitRoot) } : new[] { left };
            m_materials = left.GetComponentsInChildren<Renderer>(true)
                .Select(r => new RendererMaterialWrapper()).ToArray();
            left.AddComponent<LodGroupMaterialIndexer>();
            return m_gameObjects;
        }
    }

    public class PropItemData
    {
        public int[] m_colors;
        public bool[] m_isTeamColor;
    }

    public class ContentDatabase
    {
        static readonly ContentDatabase instance = new ContentDatabase();

        public static ContentDatabase Instance() => instance;

        public ColorPalette m_unitEditorColorPalette;

        public ColorPalette GetUnitEditorColorPalette() => m_unitEditorColorPalette;
    }

    public class ColorPalette
    {
        public PaletteColor[] Colors;
        public PaletteTeamColor[] TeamColors;
    }

    public class PaletteColor
    {
        public Material m_material;
    }

    public class PaletteTeamColor
    {
        public Material m_redMaterial;
        public Material m_blueMaterial;

        public Material GetMaterial(Team team) => team == Team.Red ? m_redMaterial : m_blueMaterial;
    }

    public class TeamColor : MonoBehaviour
    {
        public Team m_team;

        public void SetTeamColor(Team team) => m_team = team;
    }
}

namespace TFBGames
{
    public enum Team { Red, Blue }

    public class LodGroupMaterialIndexer : MonoBehaviour { }
}

namespace DM
{
    public class Stitcher
    {
        public class TransformCatalog { }
    }
}
