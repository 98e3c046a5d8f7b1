 /*
  * Moving right from the selected object jumps to the next world and consumes the move event.
  */
 using UnityEngine.EventSystems;

public class LevelSelectNextWorldOnMoveRight : UnityEngine.MonoBehaviour, IMoveHandler {
    public void OnMove(AxisEventData eventData) {
        if (eventData.moveDir == MoveDirection.Right) {
            this.GetComponentInParent<LevelSelect>().NextWorld();
            eventData.Use();
        }
    }
}
