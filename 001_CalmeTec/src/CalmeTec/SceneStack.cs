/*
 * Tracks additively loaded scenes as a stack of layers and fades a full-screen Graphic to black
 * around scene changes. Each layer is a list of SceneTracker entries. A request adds a tracker in
 * the Loading state before starting the asynchronous load, and OnSceneLoaded later fills it in, or
 * adds a Loaded tracker to the top layer for scenes loaded by other code. Push and pop add or
 * remove whole layers, while the replace methods swap out the top layer or a single scene. Every
 * public load or unload request is refused while IsLoadingOrFadingOut is true, except
 * LoadSceneAtTop, which waits only for fading out. Update fades the screen back in once nothing is
 * busy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace CalmeTec
{
    public class SceneStack : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later instance logs an error and leaves it unchanged.
        /// </summary>
        public static SceneStack Instance;

        [SerializeField] private UnityEngine.UI.Graphic _BlackFade;
        public UnityEngine.UI.Graphic BlackFade => _BlackFade;

        [SerializeField] private float SceneFadeOutDuration = 0.8f;
        [SerializeField] private float SceneFadeInDuration = 0.8f;

        public bool IsFadingOut { get; private set; }

        /// <summary>
        /// Raised once per loaded scene and lowered one frame later, so the fade-in waits at least
        /// a frame after each load.
        /// </summary>
        private int BlockFadingInCounter = 0;

        /// <summary>
        /// Layers from bottom to top, and the last entry is the top. Awake seeds one layer and
        /// PopScenesOnTop never removes the last one, so indexing Count - 1 is always valid after
        /// Awake.
        /// </summary>
        private List<List<SceneTracker>> CurrentScenesStack;
        /// <summary>
        /// Path is known at request time, and Scene stays null until the load completes.
        /// </summary>
        private class SceneTracker
        {
            public string Path;
            public Scene? Scene;
            public enum SceneState { Loading, Loaded };
            public SceneState State;
            public SceneTracker(string path, Scene? scene = null, SceneState state = SceneState.Loading)
            {
                Path = path;
                Scene = scene;
                State = state;
            }

            /// <summary>
            /// Before loading, the name comes from the path, so "Assets/Scenes/Menu.unity" gives
            /// "Menu".
            /// </summary>
            public string Name => Scene.HasValue ? Scene.Value.name : System.IO.Path.GetFileNameWithoutExtension(Path);

            /// <summary>
            /// Null while the scene is still loading, so a Loading tracker reports Uninitialized,
            /// SetActiveOnLoad false and no secondary loading.
            /// </summary>
            public SceneInStack SceneInStack => Scene.HasValue ? Scene.Value.GetComponentInRootGameObjects<SceneInStack>() : null;

            public SceneInStack.SceneTypeType SceneType => SceneInStack != null ? SceneInStack.SceneType : SceneInStack.SceneTypeType.Uninitialized;
            public bool SetActiveOnLoad => SceneInStack != null ? SceneInStack.SetActiveOnLoad : false;
            public bool PerformingSecondaryLoading => SceneInStack != null ? SceneInStack.PerformingSecondaryLoading : false;
        }

        private List<AsyncOperation> UnloadOps;

        public bool IsAnySceneLoading
        {
            get
            {
                // Reading this property prunes finished unload operations from the list as a side
                // effect.
                UnloadOps = UnloadOps.Where((op) => !op.isDone).ToList();
                if(UnloadOps.Count > 0)
                {
                    return true;
                }

                // Only the top layer's loads are counted; trackers in lower layers are not
                // checked.
                foreach(var scene in CurrentScenesStack[CurrentScenesStack.Count - 1])
                {
                    if(scene.State == SceneTracker.SceneState.Loading || scene.PerformingSecondaryLoading)
                    {
                        return true;
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// The counter keeps the fade-in from starting in the same frame a scene finished loading.
        /// </summary>
        public bool IsLoadingOrFadingOut => IsFadingOut || IsAnySceneLoading || BlockFadingInCounter > 0;

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Only one SceneStack should exist at a time!", this);
                return;
            }

            Instance = this;

            CurrentScenesStack = new List<List<SceneTracker>>();
            // The bottom layer must exist before the loop below, because OnSceneLoaded adds
            // untracked scenes to the top layer.
            CurrentScenesStack.Add(new List<SceneStack.SceneTracker>());

            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                // Scenes already open at startup are recorded in the bottom layer before the event
                // is hooked, so none is counted twice.
                OnSceneLoaded(SceneManager.GetSceneAt(i), LoadSceneMode.Additive);
            }

            SceneManager.sceneLoaded += OnSceneLoaded;

            if(_BlackFade != null)
            {
                // The screen starts fully black, and Update fades it in once loading settles.
                _BlackFade.color = Color.black;
            }

            UnloadOps = new List<AsyncOperation>();
        }

        private void Update()
        {
            if (!IsLoadingOrFadingOut)
            {
                // Called every idle frame with ignoreTimeScale true, so the fade also runs while
                // the game is paused.
                BlackFade?.CrossFadeAlpha(0, SceneFadeInDuration, true);
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneInStack sceneInStack = scene.GetComponentInRootGameObjects<SceneInStack>();
            // Persistent manager scenes are never tracked, so this class never unloads them.
            if (sceneInStack != null && sceneInStack.SceneType == SceneInStack.SceneTypeType.PersistentManager)
            {
                return;
            }

            // A scene requested through this class already has a Loading tracker with the same
            // path, in the layer that asked for it (ReplaceScene may ask from a lower layer), so it
            // is filled in rather than added twice.
            SceneTracker tracker = null;
            for (int i = CurrentScenesStack.Count - 1; i >= 0 && tracker == null; i--)
            {
                tracker = CurrentScenesStack[i].Find((s) => s.Path == scene.path && s.State == SceneTracker.SceneState.Loading);
            }
            if (tracker != null)
            {
                tracker.Scene = scene;
                tracker.State = SceneTracker.SceneState.Loaded;
            }
            else
            {
                tracker = new SceneTracker(scene.path, scene, SceneTracker.SceneState.Loaded);
                // Scenes loaded outside this class join the current top layer.
                CurrentScenesStack[CurrentScenesStack.Count - 1].Add(tracker);
            }

            // Checked after Scene is set, because SetActiveOnLoad can only be read once the scene
            // is known.
            if (tracker.SetActiveOnLoad)
            {
                SceneManager.SetActiveScene(scene);
            }

            BlockFadingInCounter++;
            StartCoroutine(ReleaseFadingInAfterOneFrame());
        }

        IEnumerator ReleaseFadingInAfterOneFrame()
        {
            yield return null;
            BlockFadingInCounter--;
        }

        /// <summary>
        /// Returns true only when the fade-out has started, not when the new scene has loaded.
        /// After the fade, the whole top layer is replaced by the one scene.
        /// </summary>
        public bool TransitionToScene(string scenePath, bool fadeOutMusic = true, Action onUnloadCallback = null)
        {
            if (IsLoadingOrFadingOut)
            {
                return false;
            }
            if (string.IsNullOrEmpty(scenePath))
            {
                Debug.LogWarning("Tried to load a scene that doesn't exist!");
                return false;
            }

            if (fadeOutMusic)
            {
                // Uses the same duration as the screen fade, so the music and the picture go out
                // together.
                MusicPlayer.FirstInstance.FadeOutAndStopIfNeeded(SceneFadeOutDuration);
            }
            StartCoroutine(ReplaceTopScenesAfter(SceneFadeOutDuration, scenePath, onUnloadCallback));

            return true;
        }

        IEnumerator ReplaceTopScenesAfter(float fadeOutSeconds, string scenePath, Action onUnloadCallback)
        {
            // IsFadingOut stays true for the whole wait, which blocks every other request.
            // Realtime waiting ignores timeScale.
            IsFadingOut = true;
            BlackFade?.CrossFadeAlpha(1f, fadeOutSeconds, true);
            yield return new WaitForSecondsRealtime(fadeOutSeconds);
            // The callback runs after the screen is black and before any scene is unloaded.
            onUnloadCallback?.Invoke();
            ReplaceTopScenesInternal(scenePath);
            IsFadingOut = false;
        }

        /// <summary>
        /// Searches every layer. Because Loading trackers report Uninitialized, asking for that
        /// type also matches scenes still loading.
        /// </summary>
        public bool HasSceneWithType(SceneInStack.SceneTypeType type)
        {
            foreach (var list in CurrentScenesStack)
            {
                if (list.Find((scene) => scene.SceneType == type) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Also matches scenes still loading, since Name falls back to the path's file name.
        /// </summary>
        public bool HasSceneWithName(string name)
        {
            foreach (var list in CurrentScenesStack)
            {
                if (list.Find((scene) => scene.Name == name) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the top layer.
        /// </summary>
        public bool HasTopSceneWithType(SceneInStack.SceneTypeType type)
        {
            return CurrentScenesStack[CurrentScenesStack.Count - 1].Find((scene) => scene.SceneType == type) != null;
        }

        public bool HasTopSceneWithName(string name)
        {
            return CurrentScenesStack[CurrentScenesStack.Count - 1].Find((scene) => scene.Name == name) != null;
        }

        /// <summary>
        /// Unloads each scene in the top layer, then empties the layer; the number of layers stays
        /// the same.
        /// </summary>
        private void UnloadCurrentTopScenes()
        {
            foreach (var scene in CurrentScenesStack[CurrentScenesStack.Count - 1])
            {
                UnloadScene(scene);
            }


            CurrentScenesStack[CurrentScenesStack.Count - 1].Clear();
        }

        /// <summary>
        /// The tracker must hold a loaded scene: reading Value on an empty Nullable throws
        /// InvalidOperationException.
        /// </summary>
        private void UnloadScene(SceneTracker currentScene)
        {
            currentScene.SceneInStack?.OnUnloadBegin();

            // Recording the operation keeps IsAnySceneLoading true until the unload finishes.
            UnloadOps.Add(SceneManager.UnloadSceneAsync(currentScene.Scene.Value));
        }

        public bool PushSceneOnTop(string scenePath)
        {
            if (IsLoadingOrFadingOut)
            {
                return false;
            }
            if (string.IsNullOrEmpty(scenePath))
            {
                Debug.LogWarning("Tried to load a scene that doesn't exist!");
                return false;
            }

            // Scenes in the current top layer are told they are being covered before the new layer
            // is added.
            foreach (SceneTracker tracker in CurrentScenesStack[CurrentScenesStack.Count - 1])
            {
                tracker.SceneInStack?.SceneAddedOnTop();
            }
            CurrentScenesStack.Add(new List<SceneStack.SceneTracker>());

            // The new layer is empty, so this only loads the scene into it.
            ReplaceTopScenesInternal(scenePath);

            return true;
        }

        public bool PopScenesOnTop()
        {
            if (IsLoadingOrFadingOut)
            {
                return false;
            }

            // The bottom layer is never popped, which keeps the top index valid.
            if (CurrentScenesStack.Count <= 1)
            {
                return false;
            }

            UnloadCurrentTopScenes();

            CurrentScenesStack.RemoveAt(CurrentScenesStack.Count - 1);

            // Scenes in the newly exposed layer are told the layers above were cleared.
            foreach (SceneTracker scene in CurrentScenesStack[CurrentScenesStack.Count - 1])
            {
                scene.SceneInStack?.ScenesClearedOnTop();
            }

            return true;
        }

        /// <summary>
        /// Unlike the other requests, this checks only IsFadingOut, so it can add a scene to the
        /// top layer while other loads are still running.
        /// </summary>
        public void LoadSceneAtTop(string scenePath)
        {
            if (IsFadingOut)
            {
                return;
            }

            if (string.IsNullOrEmpty(scenePath))
            {
                Debug.LogWarning("Tried to load a scene that doesn't exist!");
                return;
            }

            LoadSceneAtTopInternal(scenePath);
        }

        /// <summary>
        /// Starts one delayed replacement for each layer that holds toReplacePath, and does nothing
        /// when no layer holds it. There is no return value to report refusal.
        /// </summary>
        public void TransitionReplaceScene(string toReplacePath, string replacementPath, float fadeOutTime, Action onUnloadCallback = null)
        {
            if (IsLoadingOrFadingOut)
            {
                return;
            }

            if (string.IsNullOrEmpty(replacementPath))
            {
                Debug.LogWarning("Tried to load a scene that doesn't exist!");
                return;
            }

            foreach (var list in CurrentScenesStack)
            {
                if (list.Find((scene) => scene.Path == toReplacePath) != null)
                {
                    StartCoroutine(ReplaceSceneAfter(fadeOutTime, toReplacePath, replacementPath, onUnloadCallback));
                }
            }
        }

        public bool ReplaceScene(string toReplacePath, string replacementPath)
        {
            if (IsLoadingOrFadingOut)
            {
                return false;
            }
            if (string.IsNullOrEmpty(replacementPath))
            {
                Debug.LogWarning("Tried to load a scene that doesn't exist!");
                return false;
            }

            // Asking to replace a scene with itself succeeds without reloading anything.
            if (replacementPath == toReplacePath)
            {
                return true;
            }

            return ReplaceSceneInternal(toReplacePath, replacementPath);
        }

        /// <summary>
        /// Searches layers from bottom to top and replaces only the first match. The new Loading
        /// tracker goes into that same layer, where OnSceneLoaded later finds it.
        /// </summary>
        private bool ReplaceSceneInternal(string toReplacePath, string replacementPath)
        {
            foreach (var list in CurrentScenesStack)
            {
                var sceneToReplace = list.Find((scene) => scene.Path == toReplacePath);
                if (sceneToReplace != null)
                {
                    UnloadScene(sceneToReplace);

                    list.Remove(sceneToReplace);
                    list.Add(new SceneTracker(replacementPath));
                    SceneManager.LoadSceneAsync(replacementPath, LoadSceneMode.Additive);

                    return true;
                }
            }

            Debug.LogWarning("Tried to replace a scene that's not loaded.");

            return false;
        }

        IEnumerator ReplaceSceneAfter(float fadeOutSeconds, string toReplacePath, string replacementPath, Action onUnloadCallback)
        {
            // Same fade-then-act sequence as ReplaceTopScenesAfter, but it swaps a single scene.
            IsFadingOut = true;
            BlackFade?.CrossFadeAlpha(1f, fadeOutSeconds, true);
            yield return new WaitForSecondsRealtime(fadeOutSeconds);
            onUnloadCallback?.Invoke();
            ReplaceSceneInternal(toReplacePath, replacementPath);
            IsFadingOut = false;
        }

        private void LoadSceneAtTopInternal(string scenePath)
        {
            // The tracker is added before the load starts, so OnSceneLoaded fills it in rather
            // than adding a second entry.
            CurrentScenesStack[CurrentScenesStack.Count - 1].Add(new SceneTracker(scenePath));

            SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Additive);
        }

        public bool ReplaceTopScenes(string scenePath)
        {
            if (IsLoadingOrFadingOut)
            {
                return false;
            }

            if (string.IsNullOrEmpty(scenePath))
            {
                Debug.LogWarning("Tried to load a scene that doesn't exist!");
                return false;
            }

            return ReplaceTopScenesInternal(scenePath);
        }

        private bool ReplaceTopScenesInternal(string scenePath)
        {
            // Refused while anything is loading, so the top layer's scenes all hold loaded scenes
            // when they are unloaded below.
            if(IsAnySceneLoading)
            {
                return false;
            }
            UnloadCurrentTopScenes();
            LoadSceneAtTopInternal(scenePath);

            return true;
        }
    }
}
