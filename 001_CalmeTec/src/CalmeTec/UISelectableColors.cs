/*
 * Fades a Graphic's color between the color it had when first initialized and SelectedColor as
 * selection callbacks arrive, stepping in unscaled time so the fade also runs while timeScale is
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
	public class UISelectableColors : MonoBehaviour, IUISelectedListener
	{
		[SerializeField]
		private Graphic Graphic;

		private bool Initialized;

		private Color DeselectedColor;

		[SerializeField]
		private Color SelectedColor;

		private bool IsSelected = false;

		private float SelectedT = 0f;

		[SerializeField]
		private float TransitionDuration = 0.1f;

		private void EnsureInitialized()
		{
			if (!Initialized)
			{
				Initialized = true;
				DeselectedColor = Graphic.color;
			}
		}

		private void OnEnable()
		{
			EnsureInitialized();
		}

		public void OnDeselected()
		{
			IsSelected = false;
		}

		public void OnSelected()
		{
			EnsureInitialized();
			IsSelected = true;
		}

		public void Update()
		{
			// Moves at most deltaTime/TransitionDuration per frame: with 0.1 s and 16 ms frames
			// that is 0.16, so a full fade takes about seven frames.
			SelectedT = Mathf.MoveTowards(SelectedT, (!IsSelected) ? 0f : 1f, Time.unscaledDeltaTime / TransitionDuration);
			Graphic.color = Color.Lerp(DeselectedColor, SelectedColor, SelectedT);
		}
	}
}
