/*
 * Checks each frame until a main camera exists, then assigns it to the Canvas once. PlaneDistance
 * is applied only when positive, so the default of -1 keeps the Canvas's own value.
 */
using UnityEngine;

namespace CalmeTec
{
	[RequireComponent(typeof(Canvas))]
	public class UseMainCameraForCanvas : MonoBehaviour
	{
		[SerializeField]
		private float PlaneDistance = -1f;

		private bool Initialized;

		private void Update()
		{
			if (!Initialized)
			{
				if (!(Camera.main == null))
				{
					GetComponent<Canvas>().worldCamera = Camera.main;
					if (PlaneDistance > 0f)
					{
						GetComponent<Canvas>().planeDistance = PlaneDistance;
					}
					Initialized = true;
				}
			}
		}
	}
}
