/*
 * Patches CharacterItem.Equip with a Harmony postfix that re-colors the mirrored (right-side) copy
 * of an equipped prop. After Equip returns, the postfix reads the item's private object array and
 * skips the fix when the mirror copy is absent or already has a LodGroupMaterialIndexer. Otherwise
 * FixMirrorColor writes palette or team materials into the mirror's renderer slots, following the
 * prop's color list in order. It then applies the team to every TeamColor component and adds the
 * indexer, so later calls on the same mirror return early.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Landfall.TABS;
using TFBGames;
using DM;

namespace 镜像修复模组
{
    [BepInPlugin("com.MirrorColorFixMod.mirrorcolorfix", "MirrorColorFixMod", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        void Awake()
        {
            // Uses the same ID string as the plugin GUID.
            var harmony = new Harmony("com.MirrorColorFixMod.mirrorcolorfix");

            // 明确指定要打补丁的方法（包含参数类型）
            var equipMethod = AccessTools.Method(typeof(CharacterItem), "Equip",
                new Type[] { typeof(GameObject), typeof(PropItemData), typeof(Stitcher.TransformCatalog), typeof(Team), typeof(bool) });

            // Without the target method nothing is patched, and the plugin only logs the error.
            if (equipMethod == null)
            {
                Logger.LogError("找不到 CharacterItem.Equip 方法！");
                return;
            }

            var postfix = AccessTools.Method(typeof(CharacterItem_Equip_Patch), "Postfix");
            // Harmony calls Postfix after Equip returns, passing Equip's arguments and its return
            // value as __result.
            harmony.Patch(equipMethod, postfix: new HarmonyMethod(postfix));
        }
    }

    [HarmonyPatch(typeof(CharacterItem))]
    [HarmonyPatch("Equip", new Type[] { typeof(GameObject), typeof(PropItemData), typeof(Stitcher.TransformCatalog), typeof(Team), typeof(bool) })]
    public class CharacterItem_Equip_Patch
    {
        // Both flags start false, so nothing is logged unless code sets them; the error logs in
        // the catch blocks ignore them.
        public static bool EnableDebugLog = false;
        public static bool EnableVerboseLog = false;

        // Writes only when both EnableDebugLog and EnableVerboseLog are true.
        static void LogVerbose(string message)
        {
            if (!EnableDebugLog || !EnableVerboseLog) return;
            Debug.Log($"[CharacterItem_Equip_Patch] {message}");
        }

        // When both isError and isWarning are set, the message is logged as an error.
        static void Log(string message, bool isWarning = false, bool isError = false)
        {
            if (!EnableDebugLog) return;
            if (isError) Debug.LogError($"[CharacterItem_Equip_Patch] {message}");
            else if (isWarning) Debug.LogWarning($"[CharacterItem_Equip_Patch] {message}");
            else Debug.Log($"[CharacterItem_Equip_Patch] {message}");
        }

        [HarmonyPostfix]
        public static void Postfix(CharacterItem __instance, GameObject unitRoot, PropItemData propData,
                                    Stitcher.TransformCatalog catalog, Team team, bool isUnitEditor,
                                    GameObject[] __result)
        {
            // Catching here keeps a failure in the fix from propagating out of the patched Equip
            // call.
            try
            {
                // 获取 m_gameObjects 数组（索引0为左侧/非镜像，索引1为右侧/镜像）
                var gameObjectsField = AccessTools.Field(typeof(CharacterItem), "m_gameObjects");
                if (gameObjectsField == null)
                {
                    Log("无法找到 m_gameObjects 字段", true);
                    return;
                }

                // The `as` cast yields null if the field holds something other than a GameObject
                // array, and the next check then exits.
                var gameObjects = gameObjectsField.GetValue(__instance) as GameObject[];
                // With fewer than two entries there is no mirror copy to fix, so it returns
                // without logging.
                if (gameObjects == null || gameObjects.Length < 2)
                    return;

                // 右侧装备对象（镜像副本）
                var mirrorObject = gameObjects[1];
                if (mirrorObject == null)
                {
                    Log("右侧装备对象为 null", true);
                    return;
                }

                // 检查是否已经有 LodGroupMaterialIndexer（如果有，说明不是缺失材质的情况）
                var existingIndexer = mirrorObject.GetComponent<LodGroupMaterialIndexer>();
                // An existing indexer is taken to mean the mirror's materials are already set up.
                if (existingIndexer != null)
                {
                    // 已有索引器，无需修复
                    return;
                }

                // 进入修复逻辑
                LogVerbose($"检测到缺少 LodGroupMaterialIndexer 的镜像装备: {mirrorObject.name}");
                FixMirrorColor(__instance, mirrorObject, propData, team);
            }
            catch (Exception e)
            {
                Debug.LogError($"[CharacterItem_Equip_Patch] 补丁执行异常: {e.Message}\n{e.StackTrace}");
            }
        }

        // Steps run in a fixed order, and any failed lookup returns before a renderer is touched,
        // so the indexer is added only after materials and team colors are applied.
        static void FixMirrorColor(CharacterItem original, GameObject mirrorObject, PropItemData propData, Team team)
        {
            try
            {
                // 1. 获取原始的 RendererMaterialWrapper 数组（m_materials）
                var materialsField = AccessTools.Field(typeof(CharacterItem), "m_materials");
                if (materialsField == null)
                {
                    Log("无法找到 m_materials 字段", true);
                    return;
                }

                // This array is only checked for presence; its contents are not used further.
                var materialsArray = materialsField.GetValue(original) as CharacterItem.RendererMaterialWrapper[];
                if (materialsArray == null || materialsArray.Length == 0)
                {
                    Log("原始材质数据为空", true);
                    return;
                }

                // 2. 获取镜像对象上所有 Renderer（包含子物体）
                var renderers = mirrorObject.GetComponentsInChildren<Renderer>(true);
                if (renderers == null || renderers.Length == 0)
                {
                    Log($"镜像对象没有 Renderer: {mirrorObject.name}", true);
                    return;
                }

                // 3. 获取调色板
                var palette = ContentDatabase.Instance().GetUnitEditorColorPalette();
                if (palette == null)
                {
                    Log("无法获取调色板", true);
                    return;
                }

                // 4. 重新分配材质（先重新设置 Renderer.material 数组）
                if (propData.m_colors == null || propData.m_colors.Length == 0)
                {
                    Log("propData 颜色数组为空", true);
                    return;
                }

                // 注意：propData.m_isTeamColor 是布尔数组，表示对应颜色是否为队伍色
                bool[] isTeamColor = propData.m_isTeamColor ?? new bool[0];

                // colorIndex runs across all renderers and slots in order. For example, renderers
                // with 2 and 3 slots and 4 colors: colors 0–1 go to the first renderer, colors 2–3
                // to the second renderer's slots 0–1, and its slot 2 stays unchanged.
                int colorIndex = 0;
                foreach (var renderer in renderers)
                {
                    if (renderer == null || renderer.sharedMaterials == null)
                        continue;

                    var mats = renderer.sharedMaterials;
                    for (int i = 0; i < mats.Length; i++)
                    {
                        // This exits only the inner loop, so later renderers still reach the
                        // reassignment with unchanged arrays.
                        if (colorIndex >= propData.m_colors.Length)
                            break;

                        // A negative or out-of-range index leaves the slot unchanged but still
                        // uses up one color entry.
                        int paletteIndex = propData.m_colors[colorIndex];
                        bool isTeam = colorIndex < isTeamColor.Length && isTeamColor[colorIndex];

                        // 如果颜色索引为 -1，跳过
                        if (paletteIndex < 0)
                        {
                            // 保持空，不设置材质
                        }
                        else if (!isTeam)
                        {
                            // 普通颜色
                            if (paletteIndex < palette.Colors.Length)
                            {
                                var colorData = palette.Colors[paletteIndex];
                                if (colorData.m_material != null)
                                    mats[i] = colorData.m_material;
                            }
                        }
                        else
                        {
                            // 队伍颜色
                            if (paletteIndex < palette.TeamColors.Length)
                            {
                                var teamColorData = palette.TeamColors[paletteIndex];
                                // Team slots take the material that the team color entry returns
                                // for the given team.
                                var teamMat = teamColorData.GetMaterial(team);
                                if (teamMat != null)
                                    mats[i] = teamMat;
                            }
                        }
                        colorIndex++;
                    }
                    // sharedMaterials returns a copy, so edits to mats take effect only when the
                    // array is assigned back.
                    renderer.sharedMaterials = mats;
                }

                // 5. 设置 TeamColor 组件（用于队伍颜色）
                var teamColorComponents = mirrorObject.GetComponentsInChildren<TeamColor>(true);
                // Null entries are skipped; every other TeamColor receives the same team passed to
                // Equip.
                foreach (var teamColor in teamColorComponents)
                {
                    if (teamColor != null)
                        teamColor.SetTeamColor(team);
                }

                // 6. 最关键修复：重建 LodGroupMaterialIndexer
                mirrorObject.AddComponent<LodGroupMaterialIndexer>();

                LogVerbose($"成功修复镜像装备颜色: {mirrorObject.name}");
            }
            catch (Exception e)
            {
                // Logged regardless of the debug flags, like the exception log in Postfix.
                Debug.LogError($"[CharacterItem_Equip_Patch] 修复颜色时发生异常: {e.Message}\n{e.StackTrace}");
            }
        }
    }
}
