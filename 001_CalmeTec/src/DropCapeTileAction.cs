/*
 * A sequenceable action that moves a list of cape tiles to their end-state pivots in one step.
 * StartAction first plays the tear-front effect on the last tile in the list, using that tile's
 * start state, then moves every tile and rebuilds its mesh. SkipToEnd does the same move without
 * the effect.
 */
using System.Collections.Generic;
using CalmeTec;
using UnityEngine;

public class DropCapeTileAction : SequenceableAction
{
    public DropCapeTileAction(LevelState startState, LevelState endState, List<CapeTile> tiles)
    {
        StartState = startState;
        EndState = endState;
        Tiles = tiles;
    }

    LevelState StartState;
    LevelState EndState;
    List<CapeTile> Tiles;

    public bool IsComplete { get; private set; }
    public bool SkipToEnd()
    {
        foreach (var tile in Tiles)
        {
            // Each pivot comes from EndState, and the mesh is rebuilt against EndState, so tiles
            // land exactly where the turn left them.
            tile.GridPivot = EndState.GetStateForObject(tile).GridPivot;
            tile.UpdateCapeTileTransformAndMesh(EndState);
        }
        return true;
    }

    public void StartAction(bool calledAtSkip)
    {
        // The last list entry is taken as the front tile; an empty list would make this index
        // throw.
        var frontFixedCapeTile = Tiles[Tiles.Count - 1];
        frontFixedCapeTile.PlayTearFrontEffect(StartState.GetStateForObject(frontFixedCapeTile) as CapeTileState);
        
        foreach (var tile in Tiles)
        {
            tile.GridPivot = EndState.GetStateForObject(tile).GridPivot;
            tile.UpdateCapeTileTransformAndMesh(EndState);
        }

        IsComplete = true;
    }
}
