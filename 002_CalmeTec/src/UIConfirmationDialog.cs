/*
 * A dialog whose Awake wires child buttons named CancelButton and ConfirmButton to CancelAction
 * and ConfirmAction. Those run the caller-set actionOnCancel or actionToConfirm and then destroy
 * the dialog. The confirm button's label is read and written through the inherited name-based text
 * lookup.
 */
using UnityEngine.Events;
using UnityEngine.UI;

namespace CalmeTec
{
    /// <summary>
    /// Reusable all-in-one UI container prefab with buttons for executing a generic action.
    /// Hierarchy should be ConfirmationDialog, with children: ConfirmationDialogText, CancelButton, ConfirmButton
    /// </summary>
    public class UIConfirmationDialog : UIContainer
    {
        private UnityAction cancelAction;
        private UnityAction confirmAction;
        public UnityAction actionOnCancel;
        public UnityAction actionToConfirm;

        public string confirmButtonText
        {
            // Returns an empty string when no child text is named ConfirmButtonText.
            get => GetText("ConfirmButtonText");
            set => SetText("ConfirmButtonText", value);
        }

        public void CancelAction() 
        {
            actionOnCancel();
            Destroy(gameObject);            
        }

        public void ConfirmAction() 
        {
            actionToConfirm();
            Destroy(gameObject);
        }

        // Use this for initialization
        void Awake() 
        {
            cancelAction += CancelAction;
            confirmAction += ConfirmAction;

            // Without includeInactive, buttons that are inactive during Awake are not found and
            // get no listener.
            var buttons = GetComponentsInChildren<Button>();
            foreach (var button in buttons) 
            {
                // Buttons are matched by exact GameObject name. Any number of buttons with the
                // same name all get the action.
                if(button.gameObject.name == "CancelButton") 
                {
                    button.onClick.AddListener(cancelAction);
                }
                if(button.gameObject.name == "ConfirmButton")
                {
                    button.onClick.AddListener(confirmAction);
                }
            }
        }
    }
}
