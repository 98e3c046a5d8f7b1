 /*
  * Moving left from the selected object jumps to the previous world and consumes the move event.
  */
 using UnityEngine.EventSystems;

public class LevelSelectPrevWorldOnMoveLeft : UnityEngine.MonoBehaviour, IMoveHandler {
    public void OnMove(AxisEventData eventData) {
        if (eventData.moveDir == MoveDirection.Left) {
            this.GetComponentInParent<LevelSelect>().PreviousWorld();
            eventData.Use();
        }
    }
}
