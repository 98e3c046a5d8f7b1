 /*
  * Drives one node on the level-select map: its locked, unlocked and visible states, the dotted
  * lines to the nodes that unlock it, and keyboard or gamepad navigation across worlds. Init runs
  * first to capture the thumbnail's unlocked color and, for nodes linked to another world, to
  * attach move handlers and a helper node at the linked node's position. Completion and unlock
  * animations are not played directly; they are queued as actions on the parent LevelSelect's
  * sequencer. Those actions, the appear coroutine and UpdateState all funnel into
  * SpawnConnectionsIfNeeded and UpdateVisual, which read the HasBecome...AnimationPlayed flags.
  */
 using CalmeTec;
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelSelectNode : UnlockGraphNode {
    /// <summary>
    /// When null, this node never spawns connection lines.
    /// </summary>
    [SerializeField] DottedPath ConnectionPrefab;

    [ReorderableList, SerializeField]
    List<Graphic> BackgroundColoredImages;

    [SerializeField] UIWindow ShowWindowOnCompleteForFirstTime;

    /// <summary>
    /// Set once lines are spawned, so later calls to SpawnConnectionsIfNeeded return early.
    /// </summary>
    bool HasSpawnedConnections = false;

    LazyInitComponentInParent<LevelSelect> _LevelSelect;
    private LevelSelect LevelSelect {
        get {
            return _LevelSelect.Get(this);
        }
    }

    [SerializeField] GameObject ActiveWhenUnlocked, ActiveWhenLocked;

    /// <summary>
    /// Assigned by Init only for nodes linked to a node in another world; while null, Update leaves
    /// navigation alone.
    /// </summary>
    Selectable ExplicitNavSelectable;
    LazyInitComponent<LevelSelectButtonVisual> _Visual;
    protected LevelSelectButtonVisual Visual {
        get {
            return _Visual.Get(this);
        }
    }

    /// <summary>
    /// Any kind other than Normal starts hidden; a node without a visual component is shown.
    /// </summary>
    public override bool HideByDefault {
        get {
            if (this.Visual != null) {
                return this.Visual.Type != LevelSelectButtonVisual.LevelType.Normal;
            }
            return false;
        }
    }

    // Visual Stuff
    [SerializeField] Graphic GoalsCompleteGraphic;
    [SerializeField] GameObject VisualParent;
    [SerializeField] UnityEngine.UI.Image Thumbnail;
    /// <summary>
    /// Captured from the thumbnail in Init and shown once the unlock animation has played; it stays
    /// at the default color if there is no thumbnail.
    /// </summary>
    Color UnlockedColor;
    [SerializeField] Animator CompleteAnimator;
    [SerializeField] SoundVariants UnlockSound;
    [SerializeField] AudioSourcePlayer AudioPlayer;
    [SerializeField] Color LockedThumbnailColor;
    [ReorderableList, SerializeField]
    List<UnityEngine.UI.Image> AppearAnimatedImages;

    /// <summary>
    /// Searches the parent and everything under it, inactive objects included, so a
    /// LevelSelectWorld on a sibling or on the parent is found; returns null for a root object.
    /// </summary>
    protected LevelSelectWorld World {
        get {
            if (this.transform.parent == null) {
                return null;
            }
            return this.transform.parent.GetComponentInChildren<LevelSelectWorld>(true);
        }
    }

    /// <summary>
    /// Gives -1 when no world is found, so two nodes without a world compare as the same world.
    /// </summary>
    private int WorldIndex {
        get {
            var world = this.World;
            if (world == null) {
                return -1;
            }
            return world.WorldIndex;
        }
    }

    /// <summary>
    /// Only LevelSelectNode peers can be in another world; any other graph node counts as the same
    /// world.
    /// </summary>
    private bool InDifferentWorld(UnlockGraphNode node) {
        if (!(node is LevelSelectNode)) {
            return false;
        }

        return (node as LevelSelectNode).WorldIndex != this.WorldIndex;
    }

    /// <summary>
    /// True if any node this one unlocks lies in a different world.
    /// </summary>
    public bool UnlocksLevelInNextWorld {
        get {
            return this.Unlocks.FirstOrDefault(u => {
                return this.InDifferentWorld(u);
            }) != null;
        }
    }

    LevelSelectButtonVisual unlockedByVisual;

    public void Init() {
        if (Thumbnail != null) {
            this.UnlockedColor = Thumbnail.color;
        }

        if (ExplicitNavSelectable == null) {
            // If unlocks, then add nav connections to that node
            // (and if not unlocks, then auto nav will cover it automatically)
            var unlocksNode = this.Unlocks.FirstOrDefault(u => this.InDifferentWorld(u));
            // Only the first cross-world target is handled in each direction.
            if (unlocksNode != null) {
                ExplicitNavSelectable = GetComponentInChildren<Selectable>(true);
                ExplicitNavSelectable.gameObject.AddComponent<LevelSelectNextWorldOnMoveRight>();

                // We need to add a little prefab node in between because NextWorld will instantly change the 
                // current level, and we especially need to manaully update this node's components
                var prefabNode = new GameObject("NextWorldConnection") {
                    transform = { parent = this.transform.parent }
                };
                // The helper sits under this node's parent at the target's world position and
                // rotation; because it is unlocked by this node and shares the prefab, its own
                // SpawnConnectionsIfNeeded can draw a line back here toward the other world.
                prefabNode.AddComponent<RectTransform>();
                prefabNode.transform.position = unlocksNode.transform.position;
                prefabNode.transform.rotation = unlocksNode.transform.rotation;
                prefabNode.transform.localScale = Vector3.one;
                var prefabComponent = prefabNode.AddComponent<LevelSelectNode>();
                prefabComponent.AddUnlockedBy(this);
                prefabComponent.ConnectionPrefab = ConnectionPrefab;
            }

            // If unlocked by, then add nav connections to that node
            // (and if not unlocked by, then auto nav will cover it automatically)
            var unlockedByNode = this.UnlockedBy.FirstOrDefault(u => this.InDifferentWorld(u));
            if (unlockedByNode != null) {
                // A node linked both ways gets both handlers on the same Selectable.
                ExplicitNavSelectable = GetComponentInChildren<Selectable>(true);
                ExplicitNavSelectable.gameObject.AddComponent<LevelSelectPrevWorldOnMoveLeft>();
            }
        }
    }

    private void Update() {
        // Runs only while this node's explicit selectable is the selected object.
        if (ExplicitNavSelectable == null
            || EventSystem.current == null
            || EventSystem.current.currentSelectedGameObject != ExplicitNavSelectable.gameObject
            ) {
            return;
        }

        // With Explicit mode, FindSelectableOn* just returns the stored targets, so the mode is
        // reset to Automatic first to get real neighbours.
        ExplicitNavSelectable.navigation = new Navigation() { mode = Navigation.Mode.Automatic };

        var nav = new Navigation() {
            mode = Navigation.Mode.Explicit,
            selectOnUp = ExplicitNavSelectable.FindSelectableOnUp(),
            selectOnDown = ExplicitNavSelectable.FindSelectableOnDown(),
        };
        // A direction handled by a world-switch component is left empty, so the move event reaches
        // that handler instead of selecting a neighbour.
        if (!ExplicitNavSelectable.GetComponent<LevelSelectNextWorldOnMoveRight>()) {
            nav.selectOnRight = ExplicitNavSelectable.FindSelectableOnRight();
        }
        if (!ExplicitNavSelectable.GetComponent<LevelSelectPrevWorldOnMoveLeft>()) {
            nav.selectOnLeft = ExplicitNavSelectable.FindSelectableOnLeft();
        }

        ExplicitNavSelectable.navigation = nav;
    }

    private void SpawnConnectionsIfNeeded() {
        if (ConnectionPrefab == null) {
            // Might be disabled by behavior
            return;
        }

        // Remains true when nothing unlocks this node.
        bool allUnlockedByVisible = true;
        foreach (var unlockedBy in this.UnlockedBy) {
            if (!unlockedBy.HasBecomeUnlockedAnimationPlayed) {
                allUnlockedByVisible = false;
            }
        }


        // A metal-cape node only draws lines from metal-cape unlockers; unlockers of other kinds
        // are skipped, while unlockers without a visual still connect.
        var unlockedByMetalCape = false;
        var visual = this.GetComponent<LevelSelectButtonVisual>();
        if (visual != null && visual.Type == LevelSelectButtonVisual.LevelType.SpecialMetalCape) {
            unlockedByMetalCape = true;
        }

        // Spawn the connection lines when we can see it's unlocking
        if (!(allUnlockedByVisible && HasBecomeVisibleAnimationPlayed || HasBecomeUnlockedAnimationPlayed)) {
            return;
        }

        // And then make sure we don't spawn them multiple times
        if (HasSpawnedConnections) {
            return;
        }
        // Set before the loop, so skipped metal-cape lines are never retried on later calls.
        HasSpawnedConnections = true;

        foreach (var unlockedBy in this.UnlockedBy) {
            var unlockedByVisual = unlockedBy.GetComponent<LevelSelectButtonVisual>();

            // If we're a metal cape level, keep the outgoing path until the metal cape is beat
            if (unlockedByMetalCape && unlockedByVisual != null && unlockedByVisual.Type != LevelSelectButtonVisual.LevelType.SpecialMetalCape) {
                continue;
            }

            // The line object is parented to this node.
            var path = UnityEngine.Object.Instantiate(ConnectionPrefab, base.transform.position, base.transform.rotation, base.transform);
            // Ray2D normalizes its direction, so the distance that IntersectRay reports for this
            // node's rect is in local units along the line toward the unlocker; start is that
            // point in this node's space.
            var ray = new Ray2D(Vector2.zero, transform.InverseTransformPoint(unlockedBy.transform.position));
            float distance;
            this.GetComponent<RectTransform>().rect.IntersectRay(ray, out distance);
            var start = (Vector3)(ray.origin + distance * ray.direction);

            // The same is done in the unlocker's space, and the result is converted through world
            // space into this node's space so both ends share the line's parent space.
            var ray2 = new Ray2D(Vector2.zero, unlockedBy.transform.InverseTransformPoint(transform.position));
            float distance2;
            unlockedBy.GetComponent<RectTransform>().rect.IntersectRay(ray2, out distance2);
            var end = transform.InverseTransformPoint(unlockedBy.transform.TransformPoint(ray2.origin + distance2 * ray2.direction));

            // The path runs from the unlocker's end to this node's end.
            path.UpdateLocalPath(new Path3(end, start));
        }
    }

    /// <summary>
    /// Returns the base result unchanged, but refreshes the lock toggles, lines and visuals on
    /// every call.
    /// </summary>
    public override bool UpdateState() {
        var updated = base.UpdateState();

        if (ActiveWhenUnlocked != null) {
            ActiveWhenUnlocked.SetActive(IsUnlocked);
        }
        if (ActiveWhenLocked != null) {
            ActiveWhenLocked.SetActive(!IsUnlocked);
        }

        SpawnConnectionsIfNeeded();

        UpdateVisual();

        return updated;
    }

    protected override void ScheduleCompleteAnimation(bool unlockedForFirstTime) {
        // Completion flash, a one-second wait and the optional first-time window are queued in
        // that order on the parent LevelSelect's sequencer.
        this.LevelSelect.UnlockActionSequencer.QueueAction(0, new LevelCompleteAction(this));
        this.LevelSelect.UnlockActionSequencer.QueueWaitWithDuration(0, 1f, true);

        if (unlockedForFirstTime && ShowWindowOnCompleteForFirstTime != null) {
            this.LevelSelect.UnlockActionSequencer.QueueAction(0, new ShowWindowAction(ShowWindowOnCompleteForFirstTime, true));
        }
    }

    protected override void ScheduleBecameUnlockedAnimation() {
        // Unlock visuals are deferred to the sequencer rather than applied here.
        this.LevelSelect.UnlockActionSequencer.QueueAction(0, new LevelNodeUnlockedAction(this));
    }
    /// <summary>
    /// Plays the completion animation and marks itself complete in the same call.
    /// </summary>
    class LevelCompleteAction : SequenceableAction {
        LevelSelectNode Node;
        public bool IsComplete => _IsComplete;
        bool _IsComplete = false;

        public LevelCompleteAction(LevelSelectNode node) {
            Node = node;
        }
        public bool SkipToEnd() {
            // We need these ordered correctly and can't run them all instantly
            return true;
        }

        public void StartAction(bool calledAtSkip) {
            Node.PlayCompleteAnimation();
            _IsComplete = true;
        }
    }

    /// <summary>
    /// Completes only once the node's visible flag is set, which the appear coroutine does after
    /// its fade or SkipToEnd forces through BecomeVisibleInstant.
    /// </summary>
    public class LevelNodeShowAction : SequenceableAction {
        private LevelSelectNode Node;
        public bool IsComplete => Node.HasBecomeVisibleAnimationPlayed;

        public LevelNodeShowAction(LevelSelectNode node) {
            Node = node;
        }
        public bool SkipToEnd() {
            // We need these ordered correctly and can't run them all instantly
            if (!Node.HasBecomeVisibleAnimationPlayed) {
                Node.BecomeVisibleInstant();
            }
            return true;
        }

        public void StartAction(bool calledAtSkip) {
            if (!Node.HasBecomeVisibleAnimationPlayed) {
                Node.PlayBecomeVisible();
            }
        }
    }

    /// <summary>
    /// Plays the unlock visuals and completes immediately.
    /// </summary>
    class LevelNodeUnlockedAction : SequenceableAction {
        LevelSelectNode Node;

        public bool IsComplete { get; private set; }

        public LevelNodeUnlockedAction(LevelSelectNode node) {
            Node = node;
        }

        public bool SkipToEnd() {
            // We need these ordered correctly and can't run them all instantly
            return true;
        }

        public void StartAction(bool calledAtSkip) {
            Node.PlayBecameUnlocked();
            IsComplete = true;
        }
    }

    protected virtual void PlayCompleteAnimation() {
        SpawnConnectionsIfNeeded();

        UpdateVisual();

        if (CompleteAnimator != null) {
            CompleteAnimator.SetTrigger("Flash");
        }
        // AudioPlayer is used without a null check, so it must be assigned on any node that can be
        // completed.
        AudioPlayer.Play(UnlockSound, -1);
    }

    /// <summary>
    /// Instant path for the show action: sets the visible flag without fading, so the lines and
    /// VisualParent update at once.
    /// </summary>
    public void BecomeVisibleInstant() {
        this.HasBecomeVisibleAnimationPlayed = true;
        SpawnConnectionsIfNeeded();
        UpdateVisual();
    }
    public void PlayBecomeVisible() {
        if (VisualParent != null) {
            VisualParent.gameObject.SetActive(true);
        }

        if (AppearAnimatedImages != null) {
            foreach (var image in AppearAnimatedImages) {
                // new material so that we don't affect elements with the same material
                image.material = UnityEngine.Object.Instantiate(image.material);
                // _Fade starts at 0, and the coroutine raises it to 1 over the same 2 seconds as
                // the thumbnail fade.
                image.material.SetFloat("_Fade", 0f);
            }
        }

        if (Thumbnail != null) {
            // Activate the appear animation for this (if it's hidden, it doesn't animate)
            Thumbnail.canvasRenderer.SetAlpha(0f);
            // The false argument keeps the fade on scaled time, matching the coroutine's use of
            // Time.time.
            Thumbnail.CrossFadeAlpha(1f, 2f, false);
        }

        // Animate Appearing elements
        StartCoroutine(BecomeVisibleAnimationCoroutine(2f));
    }

    IEnumerator BecomeVisibleAnimationCoroutine(float duration) {
        // With no images the node becomes visible at once, without waiting.
        if (AppearAnimatedImages == null || AppearAnimatedImages.Count == 0) {
            HasBecomeVisibleAnimationPlayed = true;
            SpawnConnectionsIfNeeded();
            yield break;
        }

        float startTime = Time.time;
        float progress = 0f;
        while (progress < 1f) {
            // Example with duration 2: after 0.5 s progress is 0.25, so _Fade is 0.25; the last
            // pass may overshoot 1, which Min clamps.
            progress = (Time.time - startTime) / duration;
            foreach (var image in AppearAnimatedImages) {
                image.material.SetFloat("_Fade", Mathf.Min(progress, 1f));
            }
            yield return null;
        }

        // Ensure these got set right (for when progress is going to be skipped)
        foreach (var image in AppearAnimatedImages) {
            image.material.SetFloat("_Fade", 1f);
        }

        HasBecomeVisibleAnimationPlayed = true;
        SpawnConnectionsIfNeeded();
    }

    protected virtual void PlayBecameUnlocked() {
        // Unlocking implies visibility, so both flags are set together.
        HasBecomeVisibleAnimationPlayed = true;
        HasBecomeUnlockedAnimationPlayed = true;

        SpawnConnectionsIfNeeded();

        UpdateVisual();

        // Each unlocked node's spawn condition depends on this node's unlock flag, so each one
        // retries its lines now.
        foreach (var item in this.Unlocks) {
            (item as LevelSelectNode)?.SpawnConnectionsIfNeeded();
        }
    }

    /// <summary>
    /// Driven by the animation flags rather than IsUnlocked, so the map only shows what has already
    /// been animated.
    /// </summary>
    private void UpdateVisual() {
        if (VisualParent != null) {
            VisualParent.gameObject.SetActive(HasBecomeVisibleAnimationPlayed);
        }

        if (Thumbnail != null) {
            // Keeps the locked tint until the unlock animation has played.
            Thumbnail.color = HasBecomeUnlockedAnimationPlayed
                                   ? UnlockedColor
                                   : LockedThumbnailColor;
        }
        if (GoalsCompleteGraphic != null) {
            // The goals marker shows only for the PreviouslyUnlocked or ReUnlocked completion
            // states.
            GoalsCompleteGraphic.gameObject.SetActive(
                UnlockOnCompleteState == UnlockCondition.State.PreviouslyUnlocked ||
                UnlockOnCompleteState == UnlockCondition.State.ReUnlocked
            );
        }
    }

    /// <summary>
    /// Tints every listed graphic; does nothing when the list is null.
    /// </summary>
    internal void SetBackgroundColor(Color color) {
        if (BackgroundColoredImages != null) {
            foreach (var item in BackgroundColoredImages) {
                item.color = color;
            }
        }
    }
}
