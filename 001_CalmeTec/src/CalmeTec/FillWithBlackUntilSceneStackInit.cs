/*
 * Shows a black fill at startup while no SceneStack instance exists, then checks every 0.2 seconds
 * of real time and hides the fill once one appears.
 */
using System.Collections;
using UnityEngine;

namespace CalmeTec
{
    public class FillWithBlackUntilSceneStackInit : MonoBehaviour
    {
        [SerializeField]
        private GameObject BlackFill;

        public void Awake()
        {
            if(BlackFill != null)
            {
                BlackFill.SetActive(CalmeTec.SceneStack.Instance == null);
                StartCoroutine(DisableBlackFillOnSceneStackInit());
            }
        }

        private IEnumerator DisableBlackFillOnSceneStackInit()
        {
            while(CalmeTec.SceneStack.Instance == null)
            {
                // A realtime wait keeps checking even when Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(0.2f);
            }
            BlackFill.SetActive(false);

            yield break;
        }
    }
}
