using System;
using System.IO;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>GameManager's serialized RunAutoTest flag: on when the start is run with --autotest.</summary>
        public static bool RunAutoTest;

        /// <summary>GameManager's serialized developer-controls flag: on when the start is run with --developer.</summary>
        public static bool DeveloperControls;

        /// <summary>Takes the test switches out of the arguments and sets the flags the scenes are built with.</summary>
        public static string[] TakeTestSwitches(string[] args)
        {
            RunAutoTest = Array.IndexOf(args, "--autotest") >= 0;
            DeveloperControls = Array.IndexOf(args, "--developer") >= 0;
            return Array.FindAll(args, a => a != "--autotest" && a != "--developer");
        }

        /// <summary>
        /// The levels look for their logs in "ActionLogs" in the working folder, as in the editor's
        /// project folder; the start's logs are copied beside the program.
        /// </summary>
        public static void UseProgramFolderForActionLogs()
        {
            if (RunAutoTest) Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }
    }
}

namespace Example
{
    public static partial class Levels
    {
        /// <summary>
        /// What a level scene keeps for its developers: the decorative settings (the glance key,
        /// with the level UI and selection markers left on), the camera's orbit (closing in as it rises) with a
        /// second radius to cycle to, and a head on each knight to glance with.
        /// </summary>
        static void DeveloperParts(UnityEngine.Transform root)
        {
            Kit.Obj("DecorativeLevelSettings", root).Add<DecorativeLevelSettings>("EnableDeveloperControls", Scenes.DeveloperControls, "InLevelUIEnabled", true, "SelectedIndicatorEnabled", true);
            var rig = root.Find("CameraRig");
            rig.Find("Main Camera").gameObject.Add<CameraController>("_focus", rig.gameObject, "ToggleableRadius", new System.Collections.Generic.List<float> { 10 },
                "radiusMultiplierFromHeight", new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(-1, 1.4f), new UnityEngine.Keyframe(0, 1), new UnityEngine.Keyframe(1, 0.6f)));
            var config = Kit.Asset<HeadTurnerConfig>("KnightHead", "_GlanceIn", UnityEngine.AnimationCurve.Linear(0, 0, 1, 1),
                "_GlanceOut", UnityEngine.AnimationCurve.Linear(0, 0, 1, 1));
            foreach (var ch in root.GetComponentsInChildren<Character>(true))
            {
                var body = Kit.Obj("Body", ch.transform).At(0, 0.6f, 0);
                var head = Kit.Obj("Head", body.transform).At(0, 0.4f, 0);
                ch.gameObject.Add<HeadTurner>("Head", head.transform, "Config", config);
            }
        }
    }
}
