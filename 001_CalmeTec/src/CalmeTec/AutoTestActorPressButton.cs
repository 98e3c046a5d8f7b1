/*
 * Test actor that presses one serialized Button by invoking its onClick listeners when the test
 * starts; its UpdateTest does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
    public class AutoTestActorPressButton : AutoTestActor
    {
        [SerializeField]
        private Button Button;

        public override void StartTest()
        {
            if (Button.onClick == null)
            {
                return;
            }

            Button.onClick.Invoke();
        }

        public override void UpdateTest()
        {

        }
    }
}
