/*
 * Renders one world's select-world button. It takes the world's colour and number, wires its click
 * to LevelSelect.TrySelectWorld, and plays the unlock and completion effects that LevelSelectWorld
 * queues. The unlock effect fades the animated image's _Fade from 0 to 1 over two seconds. It then
 * sets HasUnlockAnimationCompleted, which the world's sequencer step waits on.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using CalmeTec;

public class LevelSelectWorldButton : MonoBehaviour
{
    [ReorderableList]
    [SerializeField] List<Graphic> BackgroundColoredImages;
    [SerializeField] TMP_Text Text;
    [SerializeField] Button Button;

    [SerializeField] Image AnimatedImage;
    [SerializeField] GameObject ActivateOnUnlockAnimation;
    [SerializeField] Animator UnlockAnimator;
    [SerializeField] Animator CompleteAnimator;
    [SerializeField] GameObject ActiveWhenUnlocked;
    [SerializeField] GameObject ActiveWhenComplete;
    [SerializeField] SoundVariants UnlockSound;
    [SerializeField] SoundVariants CompleteSound;

    LazyInitComponent<AudioSourcePlayer> _AudioPlayer;
    AudioSourcePlayer AudioPlayer => _AudioPlayer.Get(this);

    internal void SetBackgroundColor(Color color)
    {
        foreach (var image in this.BackgroundColoredImages)
        {
            if (image.color != color)
            {
                image.color = color;
            }
        }
    }

    /// <summary>
    /// worldNumber is one-based, so 3 shows "3" and a click selects world index 2.
    /// </summary>
    internal void SetWorldNumber(LevelSelect levelSelect, int worldNumber)
    {
        if (this.Text != null)
        {
            this.Text.SetText($"{worldNumber}");
        }
        if (Button != null)
        {
            Button.onClick.AddListener(() =>
            {
                levelSelect.TrySelectWorld(worldNumber - 1);
            });
        }
    }

    /// <summary>
    /// Finishes as soon as it starts. The two-second pause after it comes from a separate wait
    /// queued alongside it.
    /// </summary>
    public class WorldCompleteAction : SequenceableAction
    {
        public bool IsComplete => _IsComplete;
        
        LevelSelectWorldButton Button;
        bool _IsComplete;

        public WorldCompleteAction(LevelSelectWorldButton button)
        {
            Button = button;
        }

        public bool SkipToEnd()
        {
            return true;
        }

        public void StartAction(bool calledAtSkip)
        {
            Button.PlayCompleteAnimation();
            _IsComplete = true;
        }
    }

    public void PlayUnlockAnimation()
    {
        if (HasUnlockAnimationCompleted) return;

        ActiveWhenUnlocked.SetActive(true);

        // Music is ducked only when Play returns an instance.
        bool didPlay = AudioPlayer.Play(UnlockSound) != null;
        if (didPlay)
        {
            MusicPlayer.FirstInstance.DuckForDuration(this, 0.1f, 3.1f, 0.5f, 0.1f);
        }

        if (this.ActivateOnUnlockAnimation != null)
        {
            this.ActivateOnUnlockAnimation.SetActive(true);
        }
        if (this.UnlockAnimator != null)
        {
            UnlockAnimator.SetTrigger("Flash");
        }
        if (this.AnimatedImage != null)
        {
            // The material is copied first, so setting _Fade changes only this image and not
            // others sharing the material.
            AnimatedImage.material = Instantiate(AnimatedImage.material);
            AnimatedImage.material.SetFloat("_Fade", 0);
        }
        StartCoroutine(UnlockAnimationCoroutine(2.0f));
    }
    IEnumerator UnlockAnimationCoroutine(float duration) {
        float startTime = Time.time;
        float t = 0;
        while (t < 1) {
            // Progress comes from elapsed time: 1 second into a 2-second run gives t = 0.5. The
            // last frame can overshoot past 1, hence the clamp and the final set to exactly 1.
            t = (Time.time - startTime) / duration;
            if (AnimatedImage != null)
            {
                AnimatedImage.material.SetFloat("_Fade", Mathf.Min(t, 1));
            }
            yield return null;
        }
        if (AnimatedImage != null)
        {
            AnimatedImage.material.SetFloat("_Fade", 1);
        }
        HasUnlockAnimationCompleted = true;
    }

    public bool HasUnlockAnimationCompleted { get; private set; }

    /// <summary>
    /// Seeded only the first time. A world already complete then shows its completed look without
    /// animation, while later completion leaves the entry false for TryScheduleCompleteAnimation to
    /// animate.
    /// </summary>
    internal void UpdateState(int worldIndex, bool allLevelsComplete)
    {
        if (!GameManager.instance.HasWorldCompleteAnimationPlayed.ContainsKey(worldIndex))
        {
            GameManager.instance.HasWorldCompleteAnimationPlayed[worldIndex] = allLevelsComplete;
        }
        ActiveWhenComplete.SetActive(GameManager.instance.HasWorldCompleteAnimationPlayed[worldIndex]);
    }

    internal void SetUnlocked(bool unlocked)
    {
        ActiveWhenUnlocked.SetActive(unlocked);
    }

    void PlayCompleteAnimation()
    {
        ActiveWhenComplete.SetActive(true);
        if (CompleteAnimator != null)
        {
            CompleteAnimator.SetTrigger("Flash");
        }

        // Unlike the unlock effect, the music is ducked whether or not the sound plays.
        MusicPlayer.FirstInstance.DuckForDuration(this, 0.1f, 4.0f, 1.0f, 0);

        AudioPlayer.Play(CompleteSound);
    }
}
