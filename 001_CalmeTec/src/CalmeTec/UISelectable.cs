/*
 * Tracks one process-wide current selection for UI elements, on top of the EventSystem's own
 * selection. Selection arrives from the EventSystem's OnSelect, from pointer hover, or from the
 * static Select overloads, and every path ends in SetCurrentSelected. That method deselects the
 * previous element before selecting the new one. Selecting shows the SetActiveWhileSelected
 * objects, notifies listener components and plays a sound only for user actions; deselecting hides
 * those objects and notifies the listeners. The owning UIWindow decides whether hover selects and
 * whether pointer exit clears the selection.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalmeTec
{
	[DisallowMultipleComponent]
	public class UISelectable : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public enum SelectReason
		{
			Default = 0,
			UserAction = 1,
			WindowGotFocus = 2,
		}

		private LazyInitComponentInParent<UIWindow> _OwnerWindow;

		private LazyInitComponentInChildren<Selectable> _Selectable;

		/// <summary>
		/// True only while the static Select overloads call SetSelectedGameObject, so an OnSelect
		/// raised inside that call is ignored and the caller's reason is kept instead of
		/// UserAction.
		/// </summary>
		private bool SelectCallbackDisabled;

		private LazyInitComponentList<IUISelectedListener> _SelectedListeners;

		[ReorderableList]
		[SerializeField]
		private List<GameObject> SetActiveWhileSelected;

		[SerializeField]
		private SoundVariants SoundOnSelected;

		[SerializeField]
		private SoundVariants SoundOnPressed;

		private UIWindow OwnerWindow => _OwnerWindow.Get(this);

		private Selectable Selectable => _Selectable.Get(this);

		public IEnumerable<IUISelectedListener> SelectedListeners => _SelectedListeners.Get(this);

		private AudioSourcePlayer AudioPlayer => AudioSourcePlayer.GlobalPlayer;

		/// <summary>
		/// Shared by every instance, so at most one element counts as selected at a time.
		/// </summary>
		private static UISelectable _CurrentSelected = null;

		private static void SetCurrentSelected(UISelectable value, SelectReason reason)
		{
			// Reselecting the current element does nothing, so its sound and listeners do not fire
			// twice.
			if (!(_CurrentSelected == value))
			{
				if (_CurrentSelected != null)
				{
					_CurrentSelected.OnDeselected();
				}
				_CurrentSelected = value;
				if (_CurrentSelected != null)
				{
					_CurrentSelected.OnSelected(reason);
				}
			}
		}

		private void Awake()
		{
			// Starts hidden so these objects appear only between OnSelected and OnDeselected.
			foreach (GameObject item in SetActiveWhileSelected)
			{
				if (item != null)
				{
					item.SetActive(value: false);
				}
			}
			if (!(SoundOnPressed == null))
			{
				Button button = GetComponent<Button>();
				if (button != null)
				{
					button.onClick.AddListener(PlayPressedSound);
				}
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			if (!SelectCallbackDisabled)
			{
				SetCurrentSelected(this, SelectReason.UserAction);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!(OwnerWindow == null) && OwnerWindow.SelectOnHover)
			{
				Select(this, SelectReason.UserAction);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Only the element that is currently selected may clear the selection, so leaving one
			// element never deselects another.
			if (!(OwnerWindow == null) && OwnerWindow.DeselectOnPointerExit && !(_CurrentSelected != this))
			{
				SetCurrentSelected(null, SelectReason.UserAction);
			}
		}

		public static void Select(GameObject obj, SelectReason reason = SelectReason.UserAction)
		{
			if (!(obj == null))
			{
				UISelectable uiSelectable = obj.GetComponentInChildren<UISelectable>();
				if (uiSelectable != null)
				{
					uiSelectable.SelectCallbackDisabled = true;
					EventSystem.current.SetSelectedGameObject(uiSelectable.Selectable.gameObject);
					uiSelectable.SelectCallbackDisabled = false;
					SetCurrentSelected(uiSelectable, reason);
				}
				else
				{
					EventSystem.current.SetSelectedGameObject(obj.GetComponentInChildren<Selectable>().gameObject);
				}
			}
		}

		public static void Select(UISelectable target, SelectReason reason = SelectReason.UserAction)
		{
			if (target != null)
			{
				target.SelectCallbackDisabled = true;
				EventSystem.current.SetSelectedGameObject(target.Selectable.gameObject);
				target.SelectCallbackDisabled = false;
				SetCurrentSelected(target, reason);
			}
		}

		private void PlayPressedSound()
		{
			AudioPlayer.Play(SoundOnPressed);
		}

		private void OnSelected(SelectReason reason)
		{
			// Selections with reason Default or WindowGotFocus, such as a window's initial
			// selection or a window regaining focus, stay silent.
			if (SoundOnSelected != null && reason == SelectReason.UserAction)
			{
				AudioPlayer.Play(SoundOnSelected);
			}
			foreach (GameObject item in SetActiveWhileSelected)
			{
				if (item != null)
				{
					item.SetActive(value: true);
				}
			}
			foreach (IUISelectedListener selectedListener in _CurrentSelected.SelectedListeners)
			{
				selectedListener.OnSelected();
			}
		}

		private void OnDeselected()
		{
			foreach (GameObject item in SetActiveWhileSelected)
			{
				if (item != null)
				{
					item.SetActive(value: false);
				}
			}
			foreach (IUISelectedListener selectedListener in _CurrentSelected.SelectedListeners)
			{
				selectedListener.OnDeselected();
			}
		}
	}
}
