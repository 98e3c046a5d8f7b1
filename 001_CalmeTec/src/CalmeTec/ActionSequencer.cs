/*
 * Runs queued actions on numbered parallel tracks, each working through its items in order and
 * moving on once the front item completes. Update advances every track each frame, and the skip
 * methods fast-forward tracks. A sync marker is one shared object placed on several tracks, with a
 * bitmask of the tracks it joins and another of those that have reached it, so a track stops there
 * until all selected tracks arrive. Skipping runs unfinished actions to their end through
 * TrySkipFirstAsAction and stops at the first one that refuses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{

public class ActionSequencer : MonoBehaviour
{
    private List<ActionSequencerTrack> Tracks = new List<ActionSequencerTrack>();

    /// <summary>
    /// Time.time holds one value for the whole frame, and SequenceableWait measures against it.
    /// </summary>
    public float Time =>
        UnityEngine.Time.time;

    public void QueueAction( int trackIndex, SequenceableAction action )
    {
        AddToTrack( trackIndex, action );
    }

    public void QueueWaitWithDuration( int trackIndex, float duration, bool skippable )
    {
        QueueAction( trackIndex, new SequenceableWait( this, duration, skippable ) );
    }

    public void SyncTrack( int trackIndex, string syncMarkerId )
    {
        SyncMarker syncMarker = new SyncMarker( syncMarkerId );
        syncMarker.TracksSelectedMask |= 1u << trackIndex;

        AddToTrack( trackIndex, syncMarker );
    }

    /// <summary>
    /// The one marker instance goes on every listed track and its mask gains a bit per track, so
    /// for tracks 0 and 2 it ends as 0b101 and completes once both reach it.
    /// </summary>
    public void SyncTracks( List<int> trackIndexes, string syncMarkerId )
    {
        SyncMarker syncMarker = new SyncMarker( syncMarkerId );
        foreach (int trackIndex in trackIndexes)
        {
            syncMarker.TracksSelectedMask |= 1u << trackIndex;
            AddToTrack( trackIndex, syncMarker );
        }
    }

    /// <summary>
    /// The first marker with this id on the lookup track chooses which tracks to skip. An unknown
    /// track or id leaves the mask empty, skips nothing and returns true; false means some selected
    /// track stopped at an action that would not skip.
    /// </summary>
    public bool SkipToNextSyncMarker( int lookupTrackIndex, string id )
    {
        if (lookupTrackIndex >= Tracks.Count)
            return true;

        ActionSequencerTrack lookupTrack = Tracks[ lookupTrackIndex ];
        uint tracksToSyncMask = 0;
        SyncMarker targetMarker = null;
        foreach (SequenceItem item in lookupTrack.Items)
        {
            if (item is SyncMarker syncMarker && syncMarker.Id == id)
            {
                tracksToSyncMask = syncMarker.TracksSelectedMask;
                targetMarker = syncMarker;
                break;
            }
        }

        bool allSkipped = true;
        for (int trackIndex = 0; trackIndex < Tracks.Count; trackIndex++)
        {
            // A track that already reached the marker, and may have removed its copy in Update,
            // has nothing before it left to skip.
            if ((( 1 << trackIndex ) & tracksToSyncMask) == 0 || targetMarker.IsTrackComplete( trackIndex ))
                continue;
            while (Tracks[ trackIndex ].Items.Count > 0)
            {
                if (Tracks[ trackIndex ].Items[ 0 ] is SyncMarker syncMarker)
                {
                    if (syncMarker.Id == id)
                    {
                        syncMarker.MarkTrackComplete( trackIndex );
                        break;
                    }
                    // An earlier marker is passed as SkipToEnd passes one: the tracks it joins
                    // are skipped to it, so it is removed.
                    if (!SkipToNextSyncMarker( trackIndex, syncMarker.Id ))
                    {
                        allSkipped = false;
                        break;
                    }
                }
                else if (!Tracks[ trackIndex ].TrySkipFirstAsAction())
                {
                    allSkipped = false;
                    break;
                }
            }
        }

        // Removal waits until every selected track has been marked, since IsComplete is true only
        // then.
        for (int trackIndex = 0; trackIndex < Tracks.Count; trackIndex++)
        {
            if ((( 1 << trackIndex ) & tracksToSyncMask) != 0 && Tracks[ trackIndex ].Items.Count > 0)
            {
                if (Tracks[ trackIndex ].Items[ 0 ] is SyncMarker syncMarker && syncMarker.Id == id && syncMarker.IsComplete)
                    Tracks[ trackIndex ].RemoveFirst();
            }
        }

        return allSkipped;
    }

    /// <summary>
    /// A marker in the way is passed by skipping the tracks it joins up to it, which also removes
    /// it, so the loop moves on to the next item.
    /// </summary>
    public bool SkipToEnd( int trackIndex )
    {
        if (trackIndex >= Tracks.Count)
            return true;

        bool allSkipped = true;
        while (Tracks[ trackIndex ].Items.Count > 0)
        {
            if (Tracks[ trackIndex ].Items[ 0 ] is SyncMarker syncMarker)
            {
                if (SkipToNextSyncMarker( trackIndex, syncMarker.Id ))
                    continue;
                allSkipped = false;
                break;
            }
            
            if (!Tracks[ trackIndex ].TrySkipFirstAsAction())
            {
                allSkipped = false;
                break;
            }
        }

        return allSkipped;
    }

    /// <summary>
    /// Queuing on track 3 with no tracks creates tracks 0 to 3, the lower ones empty. Null items
    /// are dropped.
    /// </summary>
    private void AddToTrack( int trackIndex, SequenceItem item )
    {
        if (item == null)
            return;
        while (trackIndex >= Tracks.Count)
            Tracks.Add( new ActionSequencerTrack() );
        Tracks[ trackIndex ].Items.Add( item );
    }

    public bool IsTrackComplete( int trackIndex )
    {
        if (trackIndex >= Tracks.Count)
            return true;
        return Tracks[ trackIndex ].Items.Count == 0;
    }

    /// <summary>
    /// Each pass starts the front item once and removes it when complete. It repeats while a new
    /// item reaches the front or the front item is already complete, so instant items chain within
    /// one frame. If track 1 is the last to reach a marker shared with track 0, track 1 removes its
    /// copy that frame and track 0 removes its copy the next frame.
    /// </summary>
    private void Update()
    {
        for (int trackIndex = 0; trackIndex < Tracks.Count; trackIndex++)
        {
            ActionSequencerTrack track = Tracks[ trackIndex ];
            do
            {
                if (track.Items.Count > 0 && !track.HasCalledStartActionOnFirstItem)
                    track.StartFirstActionIfNeeded( false );

                if (track.Items.Count > 0)
                {
                    if (track.Items[ 0 ] is SyncMarker syncMarker)
                        syncMarker.MarkTrackComplete( trackIndex );

                    if (track.Items[ 0 ].IsComplete)
                        track.RemoveFirst();
                }
            }
            while (track.Items.Count > 0 && (!track.HasCalledStartActionOnFirstItem || track.Items[ 0 ].IsComplete));
        }
    }

    private class ActionSequencerTrack
    {
        public ActionSequencerTrack()
        {
            Items = new List<SequenceItem>();
            HasCalledStartActionOnFirstItem = false;
        }

        public bool HasCalledStartActionOnFirstItem { get; private set; }

        public List<SequenceItem> Items;

        internal void RemoveFirst()
        {
            Items.RemoveAt( 0 );
            HasCalledStartActionOnFirstItem = false;
        }

        /// <summary>
        /// Sync markers aren't actions, so for them only the flag is set.
        /// </summary>
        internal void StartFirstActionIfNeeded( bool calledAtSkip )
        {
            if (HasCalledStartActionOnFirstItem == false)
            {
                ( Items[0] as SequenceableAction )?.StartAction( calledAtSkip );
                HasCalledStartActionOnFirstItem = true;
            }
        }

        /// <summary>
        /// Removes the front action if it is done. Otherwise it starts the action in skip mode and
        /// removes it as soon as SkipToEnd agrees, without waiting for IsComplete. Returns false
        /// for a marker at the front or an action that won't skip.
        /// </summary>
        internal bool TrySkipFirstAsAction()
        {
            if (Items[ 0 ] is SequenceableAction sequenceableAction)
            {
                if (sequenceableAction.IsComplete)
                {
                    RemoveFirst();
                    return true;
                }
                else
                {
                    StartFirstActionIfNeeded(true);
                    if (sequenceableAction.SkipToEnd())
                    {
                        RemoveFirst();
                        return true;
                    }
                }
            }

            return false;
        }
    }

    private class SyncMarker : SequenceItem
    {
        public uint TracksSelectedMask;
        private uint TracksCompleteMask = 0;
        
        public SyncMarker( string id ) { Id = id; }

        public string Id { get; private set; }

        public bool IsComplete =>
            ( TracksCompleteMask & TracksSelectedMask ) == TracksSelectedMask;

        public void MarkTrackComplete( int trackIndex )
        {
            TracksCompleteMask |= 1u << trackIndex;
        }

        public bool IsTrackComplete( int trackIndex ) =>
            ( TracksCompleteMask & ( 1u << trackIndex ) ) != 0;
    }
}

}
