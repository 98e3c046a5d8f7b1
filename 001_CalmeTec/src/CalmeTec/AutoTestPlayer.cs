/*
 * Drives scene auto tests. It gathers an AutoTestActor from the root objects of each loaded scene,
 * starts each one when ready, and ticks all gathered actors from its own Update, which a caller
 * must invoke every frame. Building an instance makes it the current one; Stop clears it and
 * unsubscribes from scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CalmeTec
{
    public class AutoTestPlayer
    {
        private static AutoTestPlayer _Instance;

        public static AutoTestPlayer Instance { get => _Instance; }

        private List<AutoTestActor> Actors = new();

        public AutoTestPlayer()
        {
            _Instance = this;
            // Scenes already open before construction raise no sceneLoaded event, so they are
            // scanned here by hand; the handler ignores the mode.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                OnSceneLoaded(SceneManager.GetSceneAt(i), LoadSceneMode.Additive);
            }
            // Stop unsubscribes the handler again.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public void Stop()
        {
            _Instance = null;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A replaced or stopped player ignores events, so only the current instance gathers
            // actors.
            if (_Instance != this)
            {
                return;
            }

            AutoTestActor actor = scene.GetComponentInRootGameObjects<AutoTestActor>();
            // A scene without an actor in its root objects adds nothing.
            if (actor != null)
            {
                Actors.Add(actor);
                actor.StartTestWhenReady();
            }
        }

        public void Update()
        {
            if (_Instance != this)
            {
                return;
            }

            // Actors destroyed along with their scene compare equal to null under Unity's object
            // rules, so they are dropped before ticking.
            Actors.RemoveAll(actor => actor == null);
            foreach (var actor in Actors)
            {
                actor.UpdateTest();
            }
        }

        public static void ClearModalDialog()
        {
            if (UIWindow.CurrentModalDialog != null)
            {
                UIWindow.CurrentModalDialog.DeactivateWindow();
            }
        }
    }
}
