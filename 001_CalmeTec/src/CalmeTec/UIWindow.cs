/*
 * Manages keyboard and controller focus for a window of Selectables. A window has focus only while
 * it is allowed to, while no other scene sits on top (when configured), and while no other modal
 * dialog is above it. Static lists of active windows and a stack of open modal dialogs carry that
 * last condition across windows. Losing focus disables the window's controls, and regaining it
 * reselects the control remembered in CurrentSelected, which Update keeps in step with the
 * EventSystem. Awake must fill Controls before any focus change, because the HasFocus setter walks
 * that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CalmeTec
{
	[DisallowMultipleComponent]
	public class UIWindow : MonoBehaviour
	{
		[Tooltip("Modal dialogs automatically deny focus from other active windows.")]
		[SerializeField]
		private bool IsModalDialog;

		[SerializeField]
		private bool PreventLosingEventSystemSelection = true;

		[SerializeField]
		private bool LoseFocusIfAnotherSceneOnTop = true;

		[FormerlySerializedAs("DefaultSelectedObject")]
		[SerializeField]
		private GameObject _DefaultSelectedObject;

		[SerializeField]
		private bool _SelectOnHover = true;

		[SerializeField]
		private SceneInStack Scene;

		[SerializeField]
		private bool BakeUINavigationOnStart;

		private List<Selectable> Controls;

		private bool AnotherSceneOnTop;

		private bool _AnotherModalDialogPreventsFocus = false;

		private bool _CanHaveFocus = true;

		private bool _HasFocus = true;

		/// <summary>
		/// Last EventSystem selection that belonged to this window's own controls, restored when
		/// focus returns.
		/// </summary>
		private GameObject CurrentSelected;

		public bool SelectOnHover => _SelectOnHover;

		public bool DeselectOnPointerExit => !PreventLosingEventSystemSelection;

		public GameObject DefaultSelectedObject => _DefaultSelectedObject;

		private bool AnotherModalDialogPreventsFocus
		{
			get
			{
				return _AnotherModalDialogPreventsFocus;
			}
			set
			{
				if (_AnotherModalDialogPreventsFocus != value)
				{
					_AnotherModalDialogPreventsFocus = value;
					UpdateHasFocus();
				}
			}
		}

		public bool CanHaveFocus
		{
			get
			{
				return _CanHaveFocus;
			}
			set
			{
				if (_CanHaveFocus != value)
				{
					_CanHaveFocus = value;
					UpdateHasFocus();
				}
			}
		}

		private bool HasFocus
		{
			get
			{
				return _HasFocus;
			}
			set
			{
				if (_HasFocus != value)
				{
					_HasFocus = value;
					// Disabled controls cannot be selected or navigated to, which keeps input
					// inside the focused window.
					foreach (Selectable control in Controls)
					{
						control.enabled = _HasFocus;
					}
					if (_HasFocus)
					{
						// WindowGotFocus keeps the reselection silent in UISelectable.
						UISelectable.Select(CurrentSelected, UISelectable.SelectReason.WindowGotFocus);
					}
				}
			}
		}

		private static List<UIWindow> ActiveWindows = new List<UIWindow>();

		/// <summary>
		/// Open modal dialogs in enabling order; only the last entry may have focus.
		/// </summary>
		private static List<UIWindow> ActiveModalDialogStack = new List<UIWindow>();

		public static UIWindow CurrentModalDialog
		{
			get
			{
				if (ActiveModalDialogStack.Count > 0)
				{
					return ActiveModalDialogStack[ActiveModalDialogStack.Count - 1];
				}
				return null;
			}
		}

		private void Reset()
		{
			Scene = base.gameObject.scene.GetComponentInRootGameObjects<SceneInStack>();
		}

		private void Awake()
		{
			// Keeps a control only when its nearest UIWindow ancestor is this one, so controls of
			// a nested window belong to the inner window.
			Controls = (from control in GetComponentsInChildren<Selectable>(includeInactive: true)
				where control.GetComponentsInParent<UIWindow>(includeInactive: true)[0] == this
				select control).ToList();
			if (Scene == null)
			{
				Scene = base.gameObject.scene.GetComponentInRootGameObjects<SceneInStack>();
			}
			if (Scene != null)
			{
				Scene.OnSceneAddedOnTop = (UnityAction)Delegate.Combine(Scene.OnSceneAddedOnTop, new UnityAction(OnSceneAddedOnTop));
				Scene.OnScenesClearedOnTop = (UnityAction)Delegate.Combine(Scene.OnScenesClearedOnTop, new UnityAction(OnScenesClearedOnTop));
			}
		}

		private void OnDestroy()
		{
			// The scene may stay loaded, so its callbacks must not reach a destroyed window.
			if (Scene != null)
			{
				Scene.OnSceneAddedOnTop = (UnityAction)Delegate.Remove(Scene.OnSceneAddedOnTop, new UnityAction(OnSceneAddedOnTop));
				Scene.OnScenesClearedOnTop = (UnityAction)Delegate.Remove(Scene.OnScenesClearedOnTop, new UnityAction(OnScenesClearedOnTop));
			}
		}

		private void OnEnable()
		{
			if (IsModalDialog)
			{
				foreach (UIWindow activeWindow in ActiveWindows)
				{
					if (activeWindow != null)
					{
						// Example: with window A open, opening modal M1 blocks A; opening modal M2
						// then blocks both A and M1.
						activeWindow.AnotherModalDialogPreventsFocus = true;
					}
				}
				ActiveModalDialogStack.Add(this);
			}
			// A window opened while a modal is up starts without focus, and one opened with none up
			// (or as the new top modal) drops a block left from before it was disabled.
			AnotherModalDialogPreventsFocus = ActiveModalDialogStack.Count > 0 && ActiveModalDialogStack[ActiveModalDialogStack.Count - 1] != this;
			ActiveWindows.Add(this);
		}

		private void OnDisable()
		{
			ActiveWindows.Remove(this);
			if (IsModalDialog)
			{
				ActiveModalDialogStack.Remove(this);
				foreach (UIWindow activeWindow in ActiveWindows)
				{
					if (activeWindow != null)
					{
						// Each remaining window is unblocked only if it is now the top modal:
						// closing M2 in the example above frees M1 while A stays blocked.
						activeWindow.AnotherModalDialogPreventsFocus = ActiveModalDialogStack.Count > 0 && ActiveModalDialogStack[ActiveModalDialogStack.Count - 1] != activeWindow;
					}
				}
			}
		}

		private void OnSceneAddedOnTop()
		{
			AnotherSceneOnTop = true;
			UpdateHasFocus();
		}

		private void OnScenesClearedOnTop()
		{
			AnotherSceneOnTop = false;
			UpdateHasFocus();
		}

		private void UpdateHasFocus()
		{
			// With LoseFocusIfAnotherSceneOnTop off, scenes pushed above this one leave focus
			// untouched.
			bool blockedBySceneOnTop = LoseFocusIfAnotherSceneOnTop && AnotherSceneOnTop;
			HasFocus = CanHaveFocus && !blockedBySceneOnTop && !AnotherModalDialogPreventsFocus;
		}

		private void Start()
		{
			if (BakeUINavigationOnStart)
			{
				foreach (Selectable control in Controls)
				{
					// Freezes the neighbours found automatically at Start into explicit links, so
					// later changes do not alter navigation.
					control.navigation = new Navigation
					{
						mode = Navigation.Mode.Explicit,
						selectOnDown = control.FindSelectableOnDown(),
						selectOnUp = control.FindSelectableOnUp(),
						selectOnLeft = control.FindSelectableOnLeft(),
						selectOnRight = control.FindSelectableOnRight()
					};
				}
			}
			if (HasFocus && DefaultSelectedObject != null)
			{
				if (EventSystem.current != null)
				{
					UISelectable.Select(DefaultSelectedObject, UISelectable.SelectReason.Default);
					UpdateCurrentSelectedFromEventSystem();
				}
				else
				{
					// With no EventSystem yet, the coroutine waits one frame at a time until one
					// exists and then makes the same selection.
					StartCoroutine(InitFocusAfterEventSystemInit());
				}
			}
		}

		private IEnumerator InitFocusAfterEventSystemInit()
		{
			while (EventSystem.current == null)
			{
				yield return null;
			}
			UISelectable.Select(DefaultSelectedObject, UISelectable.SelectReason.Default);
			UpdateCurrentSelectedFromEventSystem();
		}

		private void OnPointerUp()
		{
			if (HasFocus && PreventLosingEventSystemSelection && !(CurrentSelected == null) && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == null)
			{
				EventSystem.current.SetSelectedGameObject(CurrentSelected);
			}
		}

		private void Update()
		{
			if (Pointer.CreateOnPointerUp() != null)
			{
				OnPointerUp();
			}
			UpdateCurrentSelectedFromEventSystem();
		}

		private void UpdateCurrentSelectedFromEventSystem()
		{
			GameObject currentSelectedGameObject = EventSystem.current?.currentSelectedGameObject;
			// Selections outside this window's controls are ignored, so CurrentSelected keeps the
			// last control of this window.
			if (!(currentSelectedGameObject == null) && Controls.Contains(currentSelectedGameObject.GetComponent<Selectable>()))
			{
				CurrentSelected = currentSelectedGameObject;
			}
		}

		public void Select(GameObject selectableRoot, UISelectable.SelectReason reason)
		{
			// The choice is remembered even without focus and reaches the EventSystem only if
			// focused; otherwise the HasFocus setter applies it when focus returns.
			if (Controls.Contains(selectableRoot.GetComponentInChildren<Selectable>()))
			{
				CurrentSelected = selectableRoot.GetComponentInChildren<Selectable>().gameObject;
				if (HasFocus)
				{
					UISelectable.Select(selectableRoot, reason);
				}
			}
		}

		public void DeactivateWindow()
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
