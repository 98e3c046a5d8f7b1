/*
 * A solid cape piece that moves as a rigid transform instead of a bent mesh. It turns to face the
 * path front, hops and shows failed moves through animator triggers, and plays step sounds and a
 * mud effect. As a move rule, it refuses destinations the level says its bounds cannot pass. The
 * displayed slope is blended during a move and set exactly at the end, and LateUpdate sends it to
 * the animator each frame.
 */
using System;
using CalmeTec;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using static LevelState;
using CapeState = System.ValueTuple<LevelObjectState, CapeTileState>;
using Grid = CalmeTec.Grid3;

public class RigidCapeTile : CapeTile, CharacterMoveRule
{
    [SerializeField]
    private CalmeTec.AudioSourcePlayer AudioPlayer;
    [SerializeField]
    private CharacterSounds Sounds;

    [SerializeField]
    private Animator CharacterAnimator;

    [SerializeField]
    private Transform CapeFrontPiece;

    [SerializeField]
    private string HopAnimationTrigger;
    [SerializeField]
    private string CantMoveAnimationTrigger;

    [SerializeField]
    private ParticleSystem MudStepEffect;

    /// <summary>
    /// Hashed in OnSpawned; until then it is 0.
    /// </summary>
    private int SlopeInclinationId;

    public override void OnSpawned(Caped caped, CapePuller capePuller, int indexInCape, CharacterMaterials materials, int initialVerticalLayer, float clothWidthMultiplier)
    {
        base.OnSpawned(caped, capePuller, indexInCape, materials, initialVerticalLayer, clothWidthMultiplier);

        this.SlopeInclinationId = Animator.StringToHash("Slope");
    }

    public override void UpdateCapeTileTransformAndMesh(LevelState levelState)
    {
        base.UpdateCapeTileTransformAndMesh(levelState);

        Vector3Int pathFront = (levelState.GetStateForObject(this) as CapeTileState).PathFront;
        // Faces the integer front direction after conversion through top-down space.
        this.transform.rotation = Quaternion.LookRotation(pathFront.ToTopDownSpace().FromTopDownToWorldSpace());
    }

    public override void OnCapeStartMove(LevelState levelStartState, LevelState levelEndState, LevelObjectState pullerEndState)
    {
        base.OnCapeStartMove(levelStartState, levelEndState, pullerEndState);
        CharacterAnimator.SetTriggerIfExists(this.HopAnimationTrigger);
    }

    public override void PerformCapeMoveAnimation(LevelState levelStartState, LevelState levelEndState, float horizontalProgress)
    {
        base.PerformCapeMoveAnimation(levelStartState, levelEndState, horizontalProgress);

        var startState = (levelStartState.GetStateForObject(this) as CapeTileState);
        var endState = (levelEndState.GetStateForObject(this) as CapeTileState);

        Vector3 tangent = Path.GetTangent(this.PathFrontT);
        // Flattening the tangent makes the piece turn only around the vertical axis during the
        // move.
        tangent.y = 0f;
        this.transform.rotation = Quaternion.LookRotation(tangent);

        // The piece sits half a cell behind the front point along its facing.
        Vector3 localPosition = Path.GetPosition(this.PathFrontT, IgnoreTopSegmentLength) + this.transform.rotation * (Vector3.back) * 0.5f;

        Vector3 endPivotWorldPos = Grid.GetWorldPositionFromGridCoordinates(endState.GridPivot);

        // Height comes from the path point halfway between back and front, so on a slope it sits
        // at the average height.
        localPosition.y = Path.GetPosition((this.PathFrontT + this.PathBackT) * 0.5f, IgnoreTopSegmentLength).y;
        this.transform.position = endPivotWorldPos + localPosition;
        
        // Example: a start slope of 0, an end slope of 30 and progress 0.5 display 15.
        this.DisplaySlopeInclination = Mathf.Lerp(startState.SlopeInclination, endState.SlopeInclination, horizontalProgress);
    }

    public override void PlayCapeMoveSound(LevelState levelEndState)
    {
        base.PlayCapeMoveSound(levelEndState);
        CapeTileState capeState = levelEndState.GetStateForObject(this) as CapeTileState;
        // Step sound parameters come from the end state's pivot, where the piece lands.
        Level.SupportTileType supportTileType = this.Level.GetTileStepSoundParameters(levelEndState, capeState.GridPivot, out bool stepFloorSide, out bool stepVoid);

        if (supportTileType == global::Level.SupportTileType.Mud && !stepVoid && this.MudStepEffect != null)
        {
            this.MudStepEffect.Play();
        }

        // A missing player plays nothing; missing Sounds passes a null clip.
        AudioPlayer?.Play(Sounds?.GetStepSound(supportTileType, stepFloorSide, stepVoid), -1);
    }

    public override void OnCapeFinishMoveAnimation(LevelState levelEndState)
    {
        base.OnCapeFinishMoveAnimation(levelEndState);

        var endState = (levelEndState.GetStateForObject(this) as CapeTileState);

        this.DisplaySlopeInclination = endState.SlopeInclination;
    }

    public DisallowMoveReason AllowsMove(Vector3Int destinationCoordinates)
    {
        var boundsOffset = GridBounds;
        // Makes the bounds relative to the pivot. Bounds at (5,0,3) with pivot (5,0,3) start at
        // the origin.
        boundsOffset.position -= AppliedGridPivot;

        if (!Level.CharacterCanMoveToDirection(this.GameplayTags, AppliedGridPivot,
                                               boundsOffset, destinationCoordinates, IsConnectedToObject))
        {
            return DisallowMoveReason.NotPassableForRigidCapeTile;
        }
        return DisallowMoveReason.Allowed;
    }

    public override void TriggerCapeCantMoveAnimationOnFailedMove()
    {
        AudioPlayer?.Play(Sounds?.FailedMoveSound, -1);
        CharacterAnimator.SetTriggerIfExists(this.CantMoveAnimationTrigger);
    }

    public void LateUpdate()
    {
        if (CharacterAnimator != null)
        {
            CharacterAnimator.SetFloat(SlopeInclinationId, this.DisplaySlopeInclination);
        }

        if (CapeFrontPiece != null)
        {
            // The front piece sits ClothCapeVerticalOffset cells above the visible front.
            this.CapeFrontPiece.position = VisibleFrontWorldPosition + Grid.GetWorldVectorFromGridVector(Vector3Int.up * this.ClothCapeVerticalOffset);
        }
    }

    public override void UpdateCapeMaterials(CharacterMaterials materials)
    {
        base.UpdateCapeMaterials(materials);

        foreach (var renderer in this.GetComponentsInChildren<Renderer>(true))
        {
            // Black means no dress colour is set, so the renderers keep their own colour.
            if (materials.LadyDressColorDark != Color.black)
            {
                renderer.SubstituteMaterialColor("Lackey_Clothes", materials.LadyDressColorDark, "_BaseColor");
            }
        }
    }
}
