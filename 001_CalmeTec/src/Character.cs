/*
 * Drives one grid-level character in a Unity scene: it sets up its mover, selection indicator,
 * clickable handle and materials, computes move end states, and plays the animations and sounds
 * around moves. ComputeMove writes the character's destination, head pose and vertical layer into
 * a LevelState that the caller passes in, and wraps the result in a CharacterMoveAction for the
 * Mover. OnStartMoveAnimation, PerformMoveAnimation and OnFinishMoveAnimation then play that move.
 * OldOwnerOfCapeBelow is recorded at the start of a move and read at its end. The idle animation
 * loop is stopped when a move starts and restarted when a move finishes or fails. Update ticks the
 * Mover every frame, and LateUpdate syncs the indicator and the animator's Slope parameter
 * afterwards.
 */
using CalmeTec;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[DisallowMultipleComponent]
public class Character : LevelObject, CharacterMoveRule, CharacterMoveListener
{
    /// <summary>
    /// FormerlySerializedAs lets Unity load values that were saved under the field name
    /// "MoveConfig" into this field.
    /// </summary>
    [FormerlySerializedAs("MoveConfig")]
    [SerializeField]
    private CharacterMoveConfig _MoveConfig;

    [SerializeField]
    private bool _PlayerControlEnabled = true;

    [SerializeField]
    private string _CharacterId;

    [SerializeField]
    private CharacterMaterials _CharacterMaterials;

    [SerializeField]
    protected GameObject SelectedIndicatorMarker;

    [SerializeField]
    private AudioSourcePlayer AudioPlayer;

    [SerializeField]
    private CharacterSounds Sounds;

    [SerializeField]
    private ParticleSystem MudStepEffect;

    /// <summary>
    /// Set at move start to whoever owns the cape in the starting tile, and read at move finish to
    /// tell that owner the character stepped off its cape.
    /// </summary>
    private Caped OldOwnerOfCapeBelow;

    private LazyInitComponent<Caped> _Cape = new LazyInitComponent<Caped>();

    [System.NonSerialized]
    public UnityAction OnCharacterDeselected;

    [System.NonSerialized]
    public UnityAction OnCharacterSelected;

    private LazyInitComponent<HeadTurner> _HeadTurner = new LazyInitComponent<HeadTurner>();

    [SerializeField]
    public Animator CharacterAnimator;

    [SerializeField]
    private Transform FeatherSpringOrigin;

    [SerializeField]
    private Transform FeatherDownOrigin;

    [SerializeField]
    private Transform FeatherUpOrigin;

    [SerializeField]
    private PlayableEffect TeleportEffectPrefab;

    [SerializeField]
    private CharacterIdleAnimationParams IdleAnimationParams;

    /// <summary>
    /// Handle of the running idle loop, so StopIdleAnimation can stop it; null when no loop is
    /// running.
    /// </summary>
    private Coroutine IdleAnimationCoroutine;

    public bool TriggerSet;

    /// <summary>
    /// Child transform named "Handle", looked up in Awake. Its active state follows
    /// IsPlayerControlled.
    /// </summary>
    private Transform Handle;

    [SerializeField]
    private AIBehaviour _AIBehaviour;

    [SerializeField]
    private SelectedIndicator SelectedIndicatorPrefab;

    /// <summary>
    /// Instance created in Awake from SelectedIndicatorPrefab; it stays null when no prefab is
    /// assigned, and every use checks for that.
    /// </summary>
    private SelectedIndicator SelectedIndicator;

    private SelectedMovementDirectionIndicators SelectedMovementDirectionIndicators;

    public bool PlayerControlEnabled
    {
        get => _PlayerControlEnabled;
        set
        {
            // The early return keeps Level from being notified, and the handle from being
            // refreshed, when the value does not change.
            if (value == _PlayerControlEnabled) return;
            _PlayerControlEnabled = value;
            UpdateHandleActive();
            Level.OnCharacterControlChanged(this);
        }
    }

    /// <summary>
    /// A character with an AIBehaviour never counts as player controlled, whatever
    /// PlayerControlEnabled says.
    /// </summary>
    public bool IsPlayerControlled => AIBehaviour == null && PlayerControlEnabled;

    public CharacterMoveConfig MoveConfig => _MoveConfig;

    public string CharacterId => _CharacterId;
    
    public CharacterMover Mover { get; private set; }
    public UIRayClickableSelectCharacter MoveArrowOwner { get; private set; }
    public CharacterMaterials CharacterMaterials { get => _CharacterMaterials; }

    public Vector3 SelectedIndicatorPosition => SelectedIndicatorMarker != null
        ? SelectedIndicatorMarker.transform.position
        : transform.position;

    public Caped Cape => _Cape.Get(this);

    /// <summary>
    /// Mover is created in Awake, so this property can only be read after Awake has run.
    /// </summary>
    public bool MoveInProgress => Mover.CurrentMoveAction != null;

    /// <summary>
    /// Matches tags by asset name, so any tag named "Ladylike" qualifies.
    /// </summary>
    public bool IsLadylike => GameplayTags.Find(tag => tag.name == "Ladylike") != null;
    
    /// <summary>
    /// Example: a Ladylike character with CharacterSortKey 3 gets -100 + 3 = -97, and a plain one
    /// gets 3. Without CharacterMaterials the key part is 0.
    /// </summary>
    public int SortPriority => (IsLadylike ? -100 : 0) 
        + (CharacterMaterials != null ? CharacterMaterials.CharacterSortKey : 0);
    
    public bool IsSelected => Level != null
        && Level.SelectedCharacter == this;

    /// <summary>
    /// The head drops by 0.05 units when lowered and has no offset otherwise.
    /// </summary>
    public Vector3 GetHeadPositionOffset(bool down) => down ? Vector3.down * 0.05f : Vector3.zero;

    public HeadTurner HeadTurner => _HeadTurner.Get(this);

    public AIBehaviour AIBehaviour
    {
        get => _AIBehaviour;
        set
        {
            // Unlike PlayerControlEnabled, this setter has no equality check and does not notify
            // Level; it only refreshes the handle.
            _AIBehaviour = value;
            UpdateHandleActive();
        }
    }

    public bool SelectedIndicatorDisabled
    {
        // Reads false and ignores writes when no indicator was created.
        get => SelectedIndicator != null && SelectedIndicator.Disabled;
        set
        {
            if(SelectedIndicator != null) SelectedIndicator.Disabled = value;
        }
    }

    protected override void Awake()
    {
        // The order matters: base.Awake runs first because Level.transform is used below. The
        // handle is looked up after the indicator is created, because it needs the indicator's
        // direction arrows.
        base.Awake();
        // The tear guard component is added only when the materials ask for an untearable cape and
        // the object does not already have one.
        if(CharacterMaterials != null && CharacterMaterials.UntearableCape
            && !GetComponent<DontMoveIfCapeWouldTear>())
        {
            gameObject.AddComponent<DontMoveIfCapeWouldTear>();
        }

        // When no voice interval is configured, the player gets a default minimum interval of 0.5.
        if(AudioPlayer != null && AudioPlayer.MinPlayIntervalForVoice.Count == 0)
        {
            AudioPlayer.MinPlayIntervalForVoice.Add(0.5f);
        }

        // The Mover must exist before Update runs and before anything reads MoveInProgress.
        Mover = new CharacterMover(MoveConfig, this);
        UpdateMaterials();
        
        if(SelectedIndicatorPrefab != null)
        {
            // The indicator is parented under the level, not the character. LateUpdate moves it to
            // the character every frame.
            SelectedIndicator = Instantiate(SelectedIndicatorPrefab, Level.transform);
            SelectedIndicator.Character = this;
            SelectedMovementDirectionIndicators = SelectedIndicator.GetComponent<SelectedMovementDirectionIndicators>();
            SelectedMovementDirectionIndicators.SetCharacter(this);
        }

        // The handle becomes clickable only if it has a Collider and sits on the UI layer. Without
        // an indicator prefab, the arrows passed in are null.
        Handle = transform.Find("Handle");
        if(Handle != null && Handle.GetComponent<Collider>() != null
            && Handle.gameObject.layer == LayerMask.NameToLayer("UI"))
        {
            MoveArrowOwner = Handle.gameObject.AddComponent<UIRayClickableSelectCharacter>();
            MoveArrowOwner.SetMovementDirectionIndicators(SelectedMovementDirectionIndicators);
        }
        // Runs after the handle lookup, so the handle starts hidden for AI or disabled characters.
        UpdateHandleActive();

        // Head glance handlers are subscribed only when a HeadTurner can be resolved.
        if(HeadTurner != null)
        {
            OnCharacterSelected += GlanceAtCamera;
            OnCharacterDeselected += CancelGlance;
        }

        OnCharacterSelected += PlaySelectedSound;

        // The idle loop runs only when idle params exist and are enabled. The same check guards
        // every restart below.
        if(IdleAnimationParams != null && IdleAnimationParams.IdleAnimationEnabled)
        {
            IdleAnimationCoroutine = StartCoroutine(UpdateIdleAnimationCR());
        }
    }

    private void UpdateHandleActive()
    {
        if(Handle != null) Handle.gameObject.SetActive(IsPlayerControlled);
    }

    
    private void PlaySelectedSound()
    {
        // No selection sound plays until Level reports HasSelectedFirstCharacter.
        if (Level.HasSelectedFirstCharacter)
        {
            AudioPlayer?.Play(Sounds.SelectedSound);
        }
    }
    
    public void PlayTeleportEffect()
    {
        // The effect spawns at the character's position under the character's parent, so it is not
        // a child of the character.
        Instantiate(TeleportEffectPrefab, transform.position, Quaternion.identity, transform.parent).Play();
    }

    public void ReplaceWithPrefab(GameObject prefab, Quaternion rotation)
    {
        // The replacement takes the same position and parent. The original is deactivated, not
        // destroyed.
        Instantiate(prefab, transform.position, rotation, transform.parent);
        gameObject.SetActive(false);
    }

    public IEnumerator AnimateCapeDisappearance()
    {
        if(Cape == null) yield break;
        float disappearStart = Time.time;
        // Runs for 10 seconds of game time. t starts at 1 and grows by CapeDisappearSpeed per
        // second: with a speed of 0.5, t is 1 at the start, 3 after 4 s and 6 at the end.
        while(Time.time - disappearStart < 10f)
        {
            float t = (Time.time - disappearStart) * MoveConfig.CapeDisappearSpeed + 1f;
            // The first cape piece is re-read every frame, so it may become null partway through.
            if (Cape.NextCapePiece != null)
            {
                Cape.NextCapePiece.AnimateDisappearance(t);
            }
            yield return null;
        }
    }

    public override LevelObjectState InitStateFromTransform()
    {
        // Builds the initial state from the scene placement. Position gives the grid cell, and the
        // rotated forward vector, rounded to integers and projected top-down, gives the facing.
        Vector3Int pivot = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
        Vector2Int facingDir = Vector3Int.RoundToInt(transform.rotation * Vector3.forward).ToTopDownSpace();
        CapeTile capeTile = null;
        Caped caped = GetComponent<Caped>();
        if (caped != null)
        {
            capeTile = caped.NextCapePiece;
        }
        // The AI runtime state is created fresh on every call; characters without AI get null.
        AIRuntimeState runtimeState = AIBehaviour != null 
            ? AIBehaviour.CreateRuntimeState(AIBehaviour) 
            : null;
        return new CharacterState(
            this, pivot, facingDir,
            slopeInclination: 0.5f, verticalLayer: 0, nextCapePiece: capeTile, headDown: false,
            playerControlEnabled: PlayerControlEnabled,
            aiState: runtimeState);
    }

    private void GlanceAtCamera()
    {
        // HasBoxesOnTop comes from LevelObject. A character carrying boxes does not glance at the
        // camera.
        if (HasBoxesOnTop) return;
        HeadTurner.GlanceAt(Camera.main.transform, MoveConfig.KeepGlanceOnSelect);
    }

    private void CancelGlance()
    {
        HeadTurner.CancelGlanceIfNeeded();
    }

    /// <summary>
    /// For each renderer, including inactive ones, it first swaps in the cape and helmet materials
    /// by name and then tints them. The tints use the new material's name, because after a swap the
    /// configured name no longer matches. Color.black means "leave unchanged".
    /// </summary>
    public void UpdateMaterials()
    {
        if(CharacterMaterials != null)
        {
            foreach(Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                string knightCapeMaterialName = CharacterMaterials.KnightCapeMaterialName;
                string knightHelmetMaterialName = CharacterMaterials.KnightHelmetMaterialName;

                if(CharacterMaterials.CapeMaterial != null)
                {
                    renderer.SubstituteMaterial(CharacterMaterials.KnightCapeMaterialName,
                        CharacterMaterials.CapeMaterial);
                    knightCapeMaterialName = CharacterMaterials.CapeMaterial.name;
                }

                if(CharacterMaterials.HelmetMaterial != null)
                {
                    renderer.SubstituteMaterial(CharacterMaterials.KnightHelmetMaterialName,
                        CharacterMaterials.HelmetMaterial);
                    knightHelmetMaterialName = CharacterMaterials.HelmetMaterial.name;
                }

                if(CharacterMaterials.CapeColor != Color.black)
                {
                    renderer.SubstituteMaterialColor(knightCapeMaterialName, CharacterMaterials.CapeColor);
                }

                // Feather renderers only get the cape colour with its HSV value raised by 30%, for
                // example v 0.5 becomes 0.65. They skip the helmet, halo and dress tints. Using
                // renderer.material gives each renderer its own material instance.
                if(renderer.gameObject.name == "Knight_Feather")
                {
                    Color.RGBToHSV(CharacterMaterials.CapeColor, out float h, out float s, out float v);
                    v *= 1.3f; 
                    renderer.material.SetColor("_BaseColor", Color.HSVToRGB(h, s, v));
                }
                else
                {
                    if(CharacterMaterials.HelmetColor != Color.black)
                    {
                        renderer.SubstituteMaterialColor(knightHelmetMaterialName, CharacterMaterials.HelmetColor);
                    }

                    if(CharacterMaterials.HaloColor != Color.black)
                    {
                        renderer.SubstituteMaterialColor("CharacterHalo", CharacterMaterials.HaloColor);
                    }
                    
                    if(CharacterMaterials.LadyDressColorLight != Color.black)
                    {
                        renderer.SubstituteMaterialColor("DressLight", CharacterMaterials.LadyDressColorLight);
                    }
            
                    if(CharacterMaterials.LadyDressColorDark != Color.black)
                    {
                        renderer.SubstituteMaterialColor("DressDark", CharacterMaterials.LadyDressColorDark);
                    }
                }
            }

            // Cape tiles carry their own materials, so the chain starting at the first piece is
            // updated once all renderers are done.
            Cape?.NextCapePiece?.UpdateCapeMaterials(CharacterMaterials);
        }
    }

    /// <summary>
    /// Returns true only for a cape tile at the end of a cape, meaning it has no next piece, that
    /// is connected to this character's own cape. AllowsMove passes this check to Level so such
    /// tiles do not block movement.
    /// </summary>
    private bool IgnoreCapeThatWillMoveOutOfTheWay(Grid3IntBox box)
    {
        if(Cape == null) return false;
        CapeTile capeTile = box as CapeTile;
        if(capeTile != null
            && capeTile.NextCapePiece == null // Cape tile doesn't get moved if at end of cape.
            && Cape.NextCapePiece != null
            && Cape.NextCapePiece.IsConnectedToCapeTile(capeTile))
        {
            return true;
        }
        return false;
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        // Try moving: Perform the same check as for a normal LevelObject except:
        // (1) ignore cape which will move out of the way.
        BoundsInt gridBounds = GridBounds;
        // Subtracting the pivot makes the bounds relative to the pivot, as
        // CharacterCanMoveToDirection expects alongside the pivot and destination.
        gridBounds.position -= AppliedGridPivot;
        if(!Level.CharacterCanMoveToDirection(GameplayTags, AppliedGridPivot, gridBounds, 
            destinationCoordinates,
            IgnoreCapeThatWillMoveOutOfTheWay))
        {
            return DisallowMoveReason.NotPassable;
        }

        // This rule only ever returns NotPassable or Allowed.
        return DisallowMoveReason.Allowed;
    }

    public override void OnStartMoveAnimation(CharacterState startState, CharacterState endState, 
        LevelState levelStartState, LevelState levelEndState)
    {
        // The idle loop stops before anything else, and the cape owner is read from the start tile
        // before base.OnStartMoveAnimation applies the move.
        StopIdleAnimation();
        OldOwnerOfCapeBelow = Level.GetCapedForCapeInTile(startState.GridPivot);
        base.OnStartMoveAnimation(startState, endState, levelStartState, levelEndState);

        BoundsInt startBounds = GetGridBoundsFromPivot(startState.GridPivot, 
            startState.FacingDirection.FromTopDownToWorldSpace(), Vector3Int.up);
        BoundsInt endBounds = GetGridBoundsFromPivot(endState.GridPivot, 
            endState.FacingDirection.FromTopDownToWorldSpace(), Vector3Int.up);
        // Start and end bounds are merged, so a box above either position suppresses the hop
        // trigger.
        startBounds.Encapsulate(endBounds);
        bool hasBoxOnTop = Level.GetBoxesOnTopOf(startBounds, this).Count() > 0;
        if(!hasBoxOnTop)
        {
            CharacterAnimator?.SetTriggerIfExists(MoveConfig.HopAnimationTrigger);
        }

        if(HeadTurner != null)
        {
            HeadTurner.PositionOffsetTarget = GetHeadPositionOffset(endState.HeadDown);
            HeadTurner.CancelGlanceIfNeeded();
        }

        SetFeatherSpringOrigin(endState.HeadDown);

        // The step sound is delayed by a fraction of the move: with MoveDuration 0.3 and
        // MoveSoundTime 0.5 it plays after 0.15 s.
        StartCoroutine(PlayMoveAnimationSound(levelEndState,
            Mathf.Lerp(0f, MoveConfig.MoveDuration, MoveConfig.MoveSoundTime)));
    }

    public void SetFeatherSpringOrigin(bool headDown)
    {
        if(FeatherSpringOrigin != null && FeatherDownOrigin != null && FeatherUpOrigin != null)
        {
            FeatherSpringOrigin.position = headDown ? FeatherDownOrigin.position : FeatherUpOrigin.position;
        }
    }

    public void AnimateLowerHead()
    {
        if(HeadTurner != null)
        {
            HeadTurner.PositionOffsetTarget = GetHeadPositionOffset(true);
        }
        SetFeatherSpringOrigin(true);
    }

    public void OnFailedMove(Vector2Int topDownDirection, bool continuePreviousMove, 
        DisallowMoveReason disallowReason)
    {
        // A continued move produces no feedback at all. For NotPassableForRigidCapeTile, only the
        // twitch below plays.
        if(!continuePreviousMove)
        {
            if(disallowReason != DisallowMoveReason.NotPassableForRigidCapeTile)
            {
                AudioPlayer?.Play(Sounds?.FailedMoveSound, 0);

                if(!HasBoxesOnTop)
                {
                    PlayFailedMoveAnimation(disallowReason);

                    if (HeadTurner != null && MoveConfig.TurnHeadOnFailedMove)
                    {
                        // The glance target is 10 units in the attempted direction plus 5 units
                        // forward, with a random jitter of up to 0.1.
                        HeadTurner.RelativeGlanceAt(topDownDirection.FromTopDownToWorldSpace() * 10
                         + transform.forward * 5f + UnityEngine.Random.insideUnitSphere * 0.1f);
                    }
                }
            }

            // The signed angle runs from facing to attempt, counterclockwise positive. Facing
            // (0,1) and trying (-1,0) gives +90, so Twitch_Left plays. Exactly 45 or 135 degrees
            // fall through to Left or Right.
            float angle = Vector2.SignedAngle(AppliedFacingDirection, topDownDirection);
            if (Mathf.Abs(angle) > 135f)
            {
                CharacterAnimator.SetTriggerIfExists("Twitch_Back");
            }
            else if (Mathf.Abs(angle) < 45f)
            {
                CharacterAnimator.SetTriggerIfExists("Twitch_Front");
            }
            else if(angle > 0f)
            {
                CharacterAnimator.SetTriggerIfExists("Twitch_Left");
            }
            else
            {
                CharacterAnimator.SetTriggerIfExists("Twitch_Right");
            }
        }
    }

    public void PlayFailedMoveAnimation(DisallowMoveReason disallowReason)
    {
        if(CharacterAnimator == null) return;
        // Trigger priority: the dirty-step refusal when that is the reason and the parameter
        // exists, then the generic refusal, then the hop as a fallback.
        if(disallowReason == DisallowMoveReason.NotSteppingOnDirtyTile 
            && CharacterAnimator.HasParameter(MoveConfig.RefuseDirtyStepAnimationTrigger))
        {
            CharacterAnimator.SetTrigger(MoveConfig.RefuseDirtyStepAnimationTrigger);
        }
        else if(CharacterAnimator.HasParameter(MoveConfig.RefuseStepAnimationTrigger))
        {
            CharacterAnimator.SetTrigger(MoveConfig.RefuseStepAnimationTrigger);
        }
        else
        {
            CharacterAnimator.SetTriggerIfExists(MoveConfig.HopAnimationTrigger);
        }
    }

    public void TriggerCapePulledUnderAnimation(Vector3Int capePulledDirection)
    {
        // |dot| below 0.1 means the pull is perpendicular to facing, which gives the sideways
        // stumble. A pull from the front or from behind gives the forward one.
        if(Mathf.Abs(Vector2.Dot(capePulledDirection.ToClampedTopDownDirection(),
            transform.forward.ToTopDownSpace())) < 0.1f)
        {
            CharacterAnimator.SetTriggerIfExists(MoveConfig.LoseBalanceSidewaysAnimationTrigger);
        }
        else
        {
            CharacterAnimator.SetTriggerIfExists(MoveConfig.LoseBalanceForwardAnimationTrigger);
        }
    }

    public void TriggerCharacterSupportingTriedToMoveAnimation(Vector2Int topDownDirection)
    {
        // Same perpendicular test as TriggerCapePulledUnderAnimation, applied to the attempted
        // move direction.
        if(Mathf.Abs(Vector2.Dot(topDownDirection, transform.forward.ToTopDownSpace())) < 0.1f)
        {
            CharacterAnimator.SetTriggerIfExists(MoveConfig.LoseBalanceSidewaysAnimationTrigger);
        }
        else
        {
            CharacterAnimator.SetTriggerIfExists(MoveConfig.LoseBalanceForwardAnimationTrigger);
        }
    }

    public override void StartMoveFailedAnimation(Vector2Int topDownDirection)
    {
        base.StartMoveFailedAnimation(topDownDirection);
        // The loop is stopped before restarting, so only one idle coroutine handle is kept.
        StopIdleAnimation();
        if (IdleAnimationParams != null && IdleAnimationParams.IdleAnimationEnabled)
        {
            IdleAnimationCoroutine = StartCoroutine(UpdateIdleAnimationCR());
        }
    }

    private void StopIdleAnimation()
    {
        if (IdleAnimationCoroutine != null)
        {
            StopCoroutine(IdleAnimationCoroutine);
            IdleAnimationCoroutine = null;
        }
    }

    public void OnFinishMoveAnimation(LevelState levelEndState)
    {
        Cape?.FinishMoveAnimation(levelEndState);

        LevelObjectState endState = levelEndState.GetStateForObject(this);
        // The old cape owner is notified only if the end tile no longer holds any cape.
        if (OldOwnerOfCapeBelow != null
            && Level.GetCapedForCapeInTile(endState.GridPivot) == null)
        {
            OldOwnerOfCapeBelow.OnCharacterGotOffCape(this);
        }

        if (IdleAnimationParams != null && IdleAnimationParams.IdleAnimationEnabled)
        {
            IdleAnimationCoroutine = StartCoroutine(UpdateIdleAnimationCR());
        }
    }

    private IEnumerator PlayMoveAnimationSound(LevelState levelEndState, float wait)
    {
        // The wait lets the sound line up with the foot landing. The tile is then read from the
        // level's end state, not the scene.
        yield return new WaitForSeconds(wait);

        LevelObjectState endState = levelEndState.GetStateForObject(this);
        Level.SupportTileType supportTileType = Level.GetTileStepSoundParameters(levelEndState,
            endState.GridPivot, out bool softSound, out bool skipDustEffect);
        
        // The mud particles play only on mud tiles that are not flagged to skip dust.
        bool usingMudStepEffect = supportTileType == Level.SupportTileType.Mud && !skipDustEffect;
        if(usingMudStepEffect && MudStepEffect != null)
        {
            MudStepEffect.Play();
        }
        
        AudioPlayer?.Play(Sounds?.GetStepSound(supportTileType, softSound, skipDustEffect));
        if(Cape != null)
        {
            Cape.PlayCapeMoveSound(levelEndState);
        }
    }

    public override void PerformMoveAnimation(CharacterState startState, CharacterState endState, 
        LevelState levelStartState, LevelState levelEndState, float progress)
    {
        // The step curve reshapes progress for horizontal position, rotation and slope. The
        // vertical layer below uses the raw progress.
        float horizontalProgress = MoveConfig != null ? MoveConfig.StepHorizontalOffset.Evaluate(progress) : progress;
        base.PerformMoveAnimation(startState, endState, levelStartState, levelEndState, horizontalProgress);
        // Opposite facings, such as (0,1) and (0,-1), sum to zero. In that case the rotation is
        // skipped unless InterpolateUTurnRotation is set.
        if(startState.FacingDirection + endState.FacingDirection != Vector2Int.zero
            || MoveConfig.InterpolateUTurnRotation)
        {
            // Only lerp rotation if not doing a full U-turn, so that we don't rotate by 180 degrees.
            transform.rotation = Quaternion.Slerp(Quaternion.LookRotation(startState.FacingDirection.FromTopDownToWorldSpace()),
            Quaternion.LookRotation(endState.FacingDirection.FromTopDownToWorldSpace()), horizontalProgress);
        }
        UpdateVerticalLayerTransformPosition(Mathf.Lerp(startState.VerticalLayer, endState.VerticalLayer, progress));
        DisplaySlopeInclination = Mathf.Lerp(startState.SlopeInclination, endState.SlopeInclination, horizontalProgress);
    }

    private void Update()
    {
        // The Mover is advanced every frame.
        Mover.Update();
    }

    public SequenceableAction TryAIAction(AIRuntimeState startRuntimeState, out AIRuntimeState endRuntimeState)
    {
        if (AIBehaviour != null)
        {
            // The runtime state is recreated when missing or when it belongs to another behaviour,
            // for example after AIBehaviour was reassigned.
            if(startRuntimeState == null || startRuntimeState.Behaviour != AIBehaviour)
            {
                startRuntimeState = AIBehaviour.CreateRuntimeState(AIBehaviour);
            }
            return AIBehaviour.TryAIAction(Mover, Level, Level.AppliedState, 
                AppliedGridPivot, AppliedFacingDirection, startRuntimeState, out endRuntimeState);
        }
        else
        {
            // Characters without AI return no action and a null state.
            endRuntimeState = null;
            return null;
        }
    }

    public void UpdateSelectedIndicatorPosition()
    {
        // LateUpdate calls this only when SelectedIndicator exists.
        SelectedIndicator.SetPositions(transform.position, SelectedIndicatorPosition);
    }

    /// <summary>
    /// Runs after every Update, so the indicator follows this frame's movement.
    /// </summary>
    private void LateUpdate()
    {
        if(SelectedIndicator != null)
        {
            SelectedIndicator.Selected = IsSelected;
            if(Level.PlayerController != null)
            {
                SelectedIndicator.Hover = Level.PlayerController.HoverCharacter == this;
            }
            UpdateSelectedIndicatorPosition();
            SelectedIndicator.UpdateSlopeInclination(DisplaySlopeInclination, transform.rotation);
        }

        if(CharacterAnimator != null)
        {
            CharacterAnimator.SetFloatIfExists("Slope", DisplaySlopeInclination);
        }
    }

    public void ResetAnimations()
    {
        // Resets the animator, head pose and physics proxies to their rest state.
        CharacterAnimator?.SetTriggerIfExists("Reset");
        
        if (HeadTurner != null)
        {
            HeadTurner.ResetHead();
        }

        foreach (RigidBodyProxy proxy in GetComponentsInChildren<RigidBodyProxy>())
        {
            proxy.ResetPosition();
        }
    }

    public IEnumerator UpdateIdleAnimationCR()
    {
        // First waits a random delay between the min and max. After that it loops until
        // StopIdleAnimation stops it.
        yield return new WaitForSeconds(Mathf.Lerp(IdleAnimationParams.MinIdleAnimationStartDelay,
            IdleAnimationParams.MaxIdleAnimationStartDelay, UnityEngine.Random.Range(0f, 1f)));
        while(true)
        {
            // The integer Random.Range excludes its upper bound: with 3 variants, the index is 0,
            // 1 or 2.
            CharacterAnimator.SetIntegerIfExists("Idle", 
                UnityEngine.Random.Range(0, IdleAnimationParams.NumIdleAnimationVariants));
            CharacterAnimator.SetTriggerIfExists("RandomIdleTrigger");
            AudioPlayer?.Play(Sounds.IdleAnimationSound, 0);

            float wait = Mathf.Lerp(IdleAnimationParams.MinIdleAnimationInterval, 
                IdleAnimationParams.MaxIdleAnimationInterval, UnityEngine.Random.Range(0f, 1f));
            yield return new WaitForSeconds(wait);
        }
    }

    internal CharacterMoveAction ComputeMove(LevelState startState, LevelState endStateOut,
        Vector2Int topDownDirection, Vector3Int destinationCoordinates, 
        float destinationSlope,
        Vector3Int moveMiddleCoordinates, float progressAtStart)
    {
        // startState is only read. endStateOut is changed in place, including the states of
        // characters below.
        CharacterState startCharacterState = startState.GetStateForObject(this) as CharacterState;
        CharacterState endCharacterState = endStateOut.GetStateForObject(this) as CharacterState;
        endCharacterState.GridPivot = destinationCoordinates;
        endCharacterState.FacingDirection = topDownDirection;
        endCharacterState.SlopeInclination = destinationSlope;

        Caped caped = GetComponent<Caped>();
        if(caped != null)
        {
            caped.ComputeMoveEndState(startState, endStateOut, startCharacterState, endCharacterState, moveMiddleCoordinates);
        }

        // The end bounds are taken in collider height. A box whose bottom meets their top means
        // the head is lowered; a character whose top meets their bottom gets HeadDown in the end
        // state and is passed to the move action.
        BoundsInt boundsInColumnColliderHeight = GetGridBoundsFromPivot(endCharacterState.GridPivot,
            endCharacterState.FacingDirection.FromTopDownToWorldSpace(), Vector3Int.up);
        bool headDown = false;
        Character characterBelowAtEnd = null;
        foreach (Grid3IntBox box in Level.GetBoxesVerticallyAdjacent(boundsInColumnColliderHeight, this))
        {
            if(box.GridBounds.yMin == boundsInColumnColliderHeight.yMax)
            {
                headDown = true;
            }
            else if(box.GridBounds.yMax == boundsInColumnColliderHeight.yMin)
            {
                Character character = box as Character;
                if(character != null)
                {
                    CharacterState characterBelowState = endStateOut.GetStateForObject(character) as CharacterState;
                    characterBelowState.HeadDown = true;
                    characterBelowAtEnd = character;
                }
            }
        }
        endCharacterState.HeadDown = headDown;

        // The layer at the old cell is freed before the top layer at the destination is reserved
        // in the same map.
        endStateOut.VerticalLayerMap.FreeLayer(this, startCharacterState.VerticalLayer,
            startCharacterState.GridPivot);
        endCharacterState.VerticalLayer = endStateOut.VerticalLayerMap.ReserveTopLayer(this, 
            endCharacterState.GridPivot);

        return new CharacterMoveAction(Mover, startCharacterState, endCharacterState,
            startState, endStateOut,
            moveMiddleCoordinates, characterBelowAtEnd,
            progressAtStart);
    }
}
