using CalmeTec;
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// The map's connection prefab: a dotted path of blank dots, one every 10 units, each at
        /// half size. Nodes spawn a copy from each node that unlocks them.
        /// </summary>
        static DottedPath ConnectionPrefab()
        {
            var dot = EngineHost.CreatePrefab("PathDot");
            dot.AddComponent<RectTransform>();
            dot.Add<Image>().sprite = new Sprite { name = "path_dot" };
            var path = EngineHost.CreatePrefab("LevelConnection");
            path.AddComponent<RectTransform>();
            return path.Add<DottedPath>("_DotPrefab", dot, "_Scale", 0.5f, "_Interval", 10f);
        }

        /// <summary>
        /// A level button's kind and its decorations (inactive in the button prefab; the kind's own
        /// list is switched on when the button wakes).
        /// </summary>
        static void ButtonVisual(LevelSelectNode node, LevelSelectButtonVisual.LevelType type)
        {
            var visual = node.transform.Find("Visual");
            node.gameObject.Add<LevelSelectButtonVisual>("_Type", type,
                "ActivateForMetalCapeLevel", new[] { Image("MetalCapeBadge", visual, active: false).gameObject },
                "ActivateForExtraLevel", new[] { Image("ExtraBadge", visual, active: false).gameObject },
                "ActivateForGameEnd", new[] { Image("GameEndBadge", visual, active: false).gameObject });
        }
    }
}
