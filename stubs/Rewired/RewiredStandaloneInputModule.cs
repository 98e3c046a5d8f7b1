// Stand-in for the Rewired plugin's UI input module, Rewired.Integration.UnityUI.RewiredStandaloneInputModule (plugin not available here).
// Each Update, while enabled and its EventSystem is EventSystem.current, it reads Rewired player 0:
// a move (either axis beyond 0.5, on press and then repeated while held) goes as OnMove to the selection's
// IMoveHandlers and navigates by Selectable.FindSelectableOn* unless used; a submit button-down goes as
// OnSubmit (the cancel button is only kept). Empty action names (as ConfigurableInputModule sets them) read as no input.
// Pointer input is not processed here (allowMouseInput/allowTouchInput are only kept).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        private bool m_MoveHeld;
        private float m_NextMoveTime;

        public bool allowMouseInput { get; set; } = true;
        public bool allowTouchInput { get; set; } = true;
        public string horizontalAxis { get; set; } = "UIHorizontal";
        public string verticalAxis { get; set; } = "UIVertical";
        public string submitButton { get; set; } = "UISubmit";
        public string cancelButton { get; set; } = "UICancel";
        public float repeatDelay { get; set; } = 0.5f;
        public float inputActionsPerSecond { get; set; } = 10f;

        private void Update()
        {
            EventSystem es = EventSystem.current;
            EventSystem own = GetComponent<EventSystem>();
            Player player = ReInput.isReady ? ReInput.players.GetPlayer(0) : null;
            if (es == null || (own != null && own != es) || player == null)
            {
                m_MoveHeld = false;
                return;
            }

            Vector2 move = new Vector2(Axis(player, horizontalAxis), Axis(player, verticalAxis));
            bool beyond = Mathf.Abs(move.x) > 0.5f || Mathf.Abs(move.y) > 0.5f;
            bool doMove = false;
            float now = Time.unscaledTime;
            if (!beyond)
            {
                m_MoveHeld = false;
            }
            else if (!m_MoveHeld)
            {
                m_MoveHeld = true;
                doMove = true;
                m_NextMoveTime = now + repeatDelay;
            }
            else if (now >= m_NextMoveTime)
            {
                doMove = true;
                m_NextMoveTime = now + 1f / Mathf.Max(inputActionsPerSecond, 0.01f);
            }

            if (es.currentSelectedGameObject == null) return;
            bool used = doMove && SendMove(es, move);
            if (!used && Pressed(player, submitButton))
                ExecuteEvents.Execute(es.currentSelectedGameObject, new BaseEventData(es), ExecuteEvents.submitHandler);
        }

        private static float Axis(Player player, string action) => string.IsNullOrEmpty(action) ? 0f : player.GetAxis(action);
        private static bool Pressed(Player player, string action) => !string.IsNullOrEmpty(action) && player.GetButtonDown(action);

        private static bool SendMove(EventSystem es, Vector2 move)
        {
            GameObject selected = es.currentSelectedGameObject;
            MoveDirection dir = Mathf.Abs(move.x) > Mathf.Abs(move.y)
                ? (move.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                : (move.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            var data = new AxisEventData(es) { moveVector = move, moveDir = dir };
            ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
            if (data.used || selected == null) return data.used;
            Selectable current = selected.GetComponent<Selectable>();
            if (current == null) return false;
            Selectable next = dir == MoveDirection.Left ? current.FindSelectableOnLeft()
                : dir == MoveDirection.Right ? current.FindSelectableOnRight()
                : dir == MoveDirection.Up ? current.FindSelectableOnUp()
                : current.FindSelectableOnDown();
            if (next != null && next.IsActive()) es.SetSelectedGameObject(next.gameObject, data);
            return data.used;
        }
    }
}
