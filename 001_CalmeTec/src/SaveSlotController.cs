using System.Collections;
using System.Collections.Generic;
using CalmeTec;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the slot in use, its completion, and the completion of each listed slot; loads or clears
/// saves, optionally behind an eased confirm dialog.
/// </summary>
public class SaveSlotController : MonoBehaviour
{
    // ------------------------ Serialized fields ------------------------

    [SerializeField] TMP_Text CurrentSlotText;
    [SerializeField] TMP_Text CurrentSlotUnlockedText;

    [SerializeField] private UIFullscreenEaser _DialogUI;
    [SerializeField] UIFaderController DialogFader;

    [SerializeField, ReorderableList] List<TMP_Text> SaveSlotCompleteTexts;

    bool DialogOn;

    Coroutine DeactivateDialogCR;

    // --------------------------- Properties ---------------------------
    UIFullscreenEaser DialogUI => _DialogUI;
    /// <summary>
    /// Searches inactive parents too, because the window is deactivated while the dialog is hidden.
    /// </summary>
    UIWindow DialogWindow => DialogUI == null ? null : DialogUI.GetComponentInParent<UIWindow>(true);


    // --------------------------- MonoBehaviour Methods ---------------------------


    // Called when the script instance is being loaded.
    void Awake()
    {
        // RefreshText dereferences GameManager.instance without a null check, so it waits until
        // the instance exists.
        StartCoroutine(RefreshTextOnGameManagerInit());
    }

    // Waits for the GameManager instance to be available before refreshing the displayed text.
    IEnumerator RefreshTextOnGameManagerInit()
    {
        while (GameManager.instance == null)
        {
            yield return null;
        }

        RefreshText();
    }



    // --------------------------- Event Methods ---------------------------


    // Refreshes the text displayed for the current save slot and its unlock progress.
    void RefreshText()
    {
        // Slots are zero-based but shown one-based, so slot 0 reads "Save 1".
        CurrentSlotText?.SetText("Currently in use: Save " + (GameManager.instance.CurrentSaveSlot + 1));
        CurrentSlotUnlockedText?.SetText("Completed: " + UnlockManager.GetCompletedPercentageString());

        int index = 0;
        // List position is the slot index; a null entry still advances the index so later texts
        // keep their slot.
        foreach (TMP_Text text in SaveSlotCompleteTexts)
        {
            text?.SetText(GameManager.instance.LoadSaveSlotData(index).GetCompletedPercentageString());
            index++;
        }
    }
    
    // Loads the save slot at the specified index and refreshes the displayed text.
    public void LoadSaveSlot(int slotIndex)
    {
        if (GameManager.instance == null)
        {
            return;
        }

        GameManager.instance.LoadAndUseSaveSlotData(slotIndex);
        RefreshText();
    }

    // Loads the specified save slot and transitions to the main game scene.
    public void LoadSaveSlotAndPlay(int slotIndex)
    {
        if (GameManager.instance == null || SceneStack.Instance == null)
        {
            return;
        }

        GameManager.instance.LoadAndUseSaveSlotData(slotIndex);
        GameManager.instance.TransitionFromMenuToGameScene();
    }

    // Clears the data in the current save slot and refreshes the displayed text.
    public void ClearCurrentSaveSlot()
    {
        if (GameManager.instance == null)
        {
            return;
        }

        GameManager.instance.ClearCurrentSaveSlot();
        RefreshText();

        // Clearing from the open dialog also dismisses it.
        if (DialogOn)
        {
            CancelDeleteDialog();
        }
    }

    // Shows the dialog for deleting a save slot.
    public void ShowDeleteDialog()
    {
        // With no dialog assigned, the slot is cleared at once without confirmation.
        if(DialogUI == null)
        {
            ClearCurrentSaveSlot();
            return;
        }

        // A cancel still waiting to hide the dialog must not hide it once it is shown again.
        if (DeactivateDialogCR != null)
        {
            StopCoroutine(DeactivateDialogCR);
            DeactivateDialogCR = null;
        }

        if (DialogWindow != null)
        {
            // The window must be active before it eases in; the cancel path deactivates it.
            DialogWindow.gameObject.SetActive(true);
            DialogWindow.CanHaveFocus = true;
        }

        if (DialogFader != null)
        {
            DialogFader.RequestShowFader(0.6f, this);
        }

        DialogUI.AnimateEaseIn(0.6f);
        DialogOn = true;
    }

    // Cancels the dialog for deleting a save slot.
    public void CancelDeleteDialog()
    {
        DialogUI.AnimateEaseOut(0.6f);

        if(DialogFader != null)
        {
            DialogFader.RequestHideFader(0.6f, this);
        }

        if (DialogWindow != null)
        {
            DialogWindow.CanHaveFocus = false;
        }
        // Deactivation waits the same 0.6 s as the ease-out and fader, and DialogOn stays true
        // until then.
        DeactivateDialogCR = StartCoroutine(DeactivateDialogIn(0.6f));
    }

    IEnumerator DeactivateDialogIn(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (DialogWindow != null)
        {
            DialogWindow.gameObject.SetActive(false);
        }

        DialogOn = false;
    }

}
