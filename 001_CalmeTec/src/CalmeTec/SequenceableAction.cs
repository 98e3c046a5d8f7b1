using UnityEngine;

namespace CalmeTec {
    /// <summary>
    /// Anything a sequence can poll for completion.
    /// </summary>
    public interface SequenceItem {
        bool IsComplete { get; }
    }

    /// <summary>
    /// An action started once and then polled through IsComplete; it may be skipped to its end.
    /// </summary>
    public interface SequenceableAction : SequenceItem {
        /// <summary>Call this at the beginning of the action.</summary>
        void StartAction(bool calledAtSkip);

        /// <summary>Skips to the end. Returns false if the action could not be skipped.</summary>
        bool SkipToEnd();
    }

}
