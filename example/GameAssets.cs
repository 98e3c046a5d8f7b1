/*
 * Builds, in one constructor, every data asset the generated scenes refer to: unlock conditions
 * and the composite conditions made from them, one-variant sound assets with blank clips, gameplay
 * tags, and the knight's movement, sound, idle and material settings. Objects are created before
 * anything that holds them, because the composite conditions and the knight's sound set keep
 * references to fields filled earlier in the constructor. Level metadata is made on demand through
 * Meta and cached by scene name, so each scene gets one shared object.
 */
using System.Collections.Generic;
using CalmeTec;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    /// <summary>
    /// The project's asset files (unlock conditions, sounds, tags, configs) as objects. Art is a
    /// blank placeholder: an empty clip, material or mesh.
    /// </summary>
    public class GameAssets
    {
        // Unlock conditions: one per level ("complete"), gates, and the conditions built on them.
        public readonly UnlockCondition TutorialDone, L11, L12, L13, Gate1Open, L21, L22, L23, L24, L25, World2Done, GameComplete;
        public readonly UnlockConditionCount Gate1Goals;
        public readonly AllLevelsInWorldsComplete World1Complete;
        public readonly UnlockConditionAnd AllWorldsDone;
        public readonly UnlockConditionList AllConditions;

        public readonly SoundVariants UndoSound, ResetSound, LevelEndSound, UISelectSound, UIPressSound, NodeUnlockSound,
            WorldUnlockSound, WorldCompleteSound, BridgeDownSound, BridgeUpSound, GoalMusic, Step, MudStep, Refuse, Selected;

        public readonly GameplayTag Knight, Lady, Pig, NoBridge;
        public readonly CharacterMoveConfig MoveConfig;
        public readonly CharacterSounds KnightSounds;
        public readonly CharacterIdleAnimationParams KnightIdle;
        public readonly CharacterMaterials RedKnight, BlueKnight, MetalKnight;
        /// <summary>
        /// Filled only by Meta and keyed by scene name.
        /// </summary>
        public readonly Dictionary<string, LevelMetadata> Metadata = new Dictionary<string, LevelMetadata>();

        public GameAssets()
        {
            TutorialDone = Cond("TutorialComplete");
            L11 = Cond("Level1-1Complete", "ACH_FIRST_STEPS");
            L12 = Cond("Level1-2Complete");
            L13 = Cond("Level1-3Complete");
            Gate1Open = Cond("Gate1Open");
            L21 = Cond("Level2-1Complete");
            L22 = Cond("Level2-2Complete");
            L23 = Cond("Level2-3Complete");
            L24 = Cond("Level2-4Complete");
            L25 = Cond("Level2-5Complete");
            World2Done = Cond("World2Complete", "ACH_WORLD_2");
            GameComplete = Cond("GameComplete");
            // This must come after L11–L13, because the array takes their current values; if it
            // were moved above them it would hold nulls. It gets a RequiredCount of 2 over those
            // three conditions, while World1Complete below uses the same three with 3 and world
            // index 1.
            Gate1Goals = Asset<UnlockConditionCount>("Gate1Goals", "Conditions", new UnlockConditionBase[] { L11, L12, L13 }, "RequiredCount", 2);
            World1Complete = Asset<AllLevelsInWorldsComplete>("World1AllLevels", "Conditions", new UnlockConditionBase[] { L11, L12, L13 },
                "RequiredCount", 3, "WorldOneBasedIndexes", new[] { 1 });
            AllWorldsDone = Asset<UnlockConditionAnd>("AllWorldsDone", "_Conditions", new UnlockConditionBase[] { World1Complete, World2Done });
            // Holds every condition field of this class, 15 in all. GameManagerScene hands this
            // list to the UnlockManager, so a new condition must be added here as well.
            AllConditions = Asset<UnlockConditionList>("AllUnlockConditions", "_List", new UnlockConditionBase[]
            {
                TutorialDone, L11, L12, L13, Gate1Open, L21, L22, L23, L24, L25, World2Done, GameComplete, Gate1Goals, World1Complete, AllWorldsDone
            });

            // Refuse, Selected, MudStep and Step are reused by KnightSounds below, so they must
            // exist before that set is built.
            UndoSound = Snd("undo"); ResetSound = Snd("reset"); LevelEndSound = Snd("level_end");
            UISelectSound = Snd("ui_select"); UIPressSound = Snd("ui_press"); NodeUnlockSound = Snd("level_unlocked");
            WorldUnlockSound = Snd("world_unlocked"); WorldCompleteSound = Snd("world_complete");
            BridgeDownSound = Snd("bridge_down"); BridgeUpSound = Snd("bridge_up"); GoalMusic = Snd("goal_fanfare");
            Step = Snd("step_stone"); MudStep = Snd("step_mud"); Refuse = Snd("refuse_step"); Selected = Snd("knight_selected");

            Knight = Asset<GameplayTag>("Knight");
            Lady = Asset<GameplayTag>("Ladylike");
            Pig = Asset<GameplayTag>("Pig");
            NoBridge = Asset<GameplayTag>("Heavy");

            // _StepHorizontalOffset is a flat curve at 0 from time 0 to 1.
            MoveConfig = Asset<CharacterMoveConfig>("KnightMoveConfig", "_MoveDuration", 0.4f,
                "_HopAnimationTrigger", "Hop", "_RefuseStepAnimationTrigger", "Refuse", "_RefuseDirtyStepAnimationTrigger", "RefuseDirty",
                "_LoseBalanceForwardAnimationTrigger", "LoseBalanceForward", "_LoseBalanceSidewaysAnimationTrigger", "LoseBalanceSideways",
                "_StepHorizontalOffset", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)));
            // The other step and cape sounds are made inline by Snd and are held only by this set,
            // not by fields.
            KnightSounds = Asset<CharacterSounds>("KnightSounds", "_FailedMoveSound", Refuse, "_SelectedSound", Selected,
                "_IdleAnimationSound", Snd("idle_hum"), "MudStepSound", MudStep, "StoneStepSound", Step, "ScaffoldStepSound", Snd("step_wood"),
                "KnightsHeadStepSound", Snd("step_helmet"), "CapeOnMudStepSound", Snd("step_cape_mud"), "CapeOnStoneStepSound", Snd("step_cape"),
                "CapeOnScaffoldStepSound", Snd("step_cape_wood"), "CapeOnKnightsHeadStepSound", Snd("step_cape_helmet"));
            KnightIdle = Asset<CharacterIdleAnimationParams>("KnightIdleAnimationParams", "_MinIdleAnimationInterval", 6f, "_MaxIdleAnimationInterval", 10f,
                "_MinIdleAnimationStartDelay", 3f, "_MaxIdleAnimationStartDelay", 6f);
            // Each Mat call makes a new Material, so the three knights hold separate cape and
            // helmet material objects. They differ in cape colour and in sort keys 0, 1 and 2, and
            // only MetalKnight sets _UntearableCape.
            RedKnight = Asset<CharacterMaterials>("RedKnight", "_CapeMaterial", Mat("KnightCape"), "_CapeColor", Color.red, "_HelmetMaterial", Mat("KnightMetal"), "_CharacterSortKey", 0);
            BlueKnight = Asset<CharacterMaterials>("BlueKnight", "_CapeMaterial", Mat("KnightCape"), "_CapeColor", Color.blue, "_HelmetMaterial", Mat("KnightMetal"), "_CharacterSortKey", 1);
            MetalKnight = Asset<CharacterMaterials>("MetalKnight", "_CapeMaterial", Mat("KnightCape"), "_CapeColor", Color.gray, "_HelmetMaterial", Mat("KnightMetal"),
                "_UntearableCape", true, "_CharacterSortKey", 2);
        }

        /// <summary>
        /// Every level and gate condition goes through here. The achievement ID is optional and is
        /// stored on the condition as given.
        /// </summary>
        static UnlockCondition Cond(string name, string achievement = "")
        {
            var c = Asset<UnlockCondition>(name);
            c.SteamAchievementID = achievement;
            return c;
        }

        /// <summary>A sound asset with one variant: a blank clip under the sound's name.</summary>
        public static SoundVariants Snd(string name)
        {
            // The clip is 4410 mono samples at 44100 Hz, which is 0.1 s long, and it is named
            // after the sound.
            var sound = new Sound { Name = name };
            Kit.SerializerDefaults(sound, 0);
            Set(sound, "Clip", AudioClip.Create(name, 4410, 1, 44100, false));
            return Asset<SoundVariants>(name, "Variants", new List<Sound> { sound });
        }

        public static Material Mat(string name)
        {
            // Uses Unity's built-in Standard shader.
            var m = new Material(Shader.Find("Standard"));
            m.name = name;
            return m;
        }

        /// <summary>
        /// Results are cached by scene name, so a second call for the same scene returns the first
        /// object and ignores its new arguments. For example, Meta("A", 1, 2, "x") followed by
        /// Meta("A", 3, 4, "y") gives world 1 and number 2 both times.
        /// </summary>
        public LevelMetadata Meta(string sceneName, int world, int number, string visibleName)
        {
            if (!Metadata.TryGetValue(sceneName, out var m))
            {
                m = Asset<LevelMetadata>(sceneName, "LevelSelectWorldNumber", world, "LevelSelectNumber", number, "_VisibleName", visibleName);
                Metadata[sceneName] = m;
            }
            return m;
        }
    }
}
