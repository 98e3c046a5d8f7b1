/*
 * Sizes a background RectTransform to fit the rendered text plus padding, and hides the background
 * while the text is empty; resizing runs on SetText and on enable.
 */
using TMPro;
using UnityEngine;

namespace CalmeTec
{
	public class UITextContainer : MonoBehaviour
	{
		[SerializeField]
		public TMP_Text Text;

		[SerializeField]
		public float Padding = 20f;

		[SerializeField]
		private RectTransform BGRectTransform;

		public void SetText(string text)
		{
			if (!(Text == null))
			{
				Text.SetText(text);
				ResizeBG();
			}
		}

		private void OnEnable()
		{
			ResizeBG();
		}

		private void ResizeBG()
		{
			if (!(Text == null) && !(BGRectTransform == null))
			{
				if (string.IsNullOrEmpty(Text.text))
				{
					BGRectTransform.gameObject.SetActive(value: false);
					return;
				}
				BGRectTransform.gameObject.SetActive(value: true);
				// Rebuilds the mesh now so textBounds reflects the text just set rather than the
				// previous layout.
				Text.ForceMeshUpdate();
				Bounds textBounds = Text.textBounds;
				// Expand grows the size by Padding on each axis, so 100×30 text with Padding 20
				// becomes 120×50.
				textBounds.Expand(Padding);
				// Converts from the text's units to the background's: a text scale of 1 over a
				// background scale of 2 halves the width.
				float widthScale = Text.transform.lossyScale.x / BGRectTransform.transform.lossyScale.x;
				float heightScale = Text.transform.lossyScale.y / BGRectTransform.transform.lossyScale.y;
				BGRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textBounds.size.x * widthScale);
				BGRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textBounds.size.y * heightScale);
			}
		}
	}
}
