/*
 * Turns raw touch input into avatar clicks, long presses and drag rotation, and is meant to be
 * polled once per frame. On touch start a raycast from the main camera reads the hit collider's
 * name, and a "Seat_N" name stores seat N under the "role" key of shared click data. Later phases
 * of the same touch emit "RoleLongClickEvent" or "RoleClickEvent" through EventMgr only if that
 * key was set, and the data is cleared when the touch ends or is cancelled. Rotation is a separate
 * per-frame handler that turns a given avatar by the horizontal drag since the previous frame.
 */
using LitJson;
using System.Linq;
using UnityEngine;

namespace Avatar
{
    public class InputMgr : Singleton<InputMgr>
    {
        float _clickStartTime = 0f;

        bool _isLongClick = false;
        /// <summary>
        /// Measured in scaled game time, so a paused or slowed time scale stretches the press
        /// needed.
        /// </summary>
        float _longClickTime = 0.3f;// 长按时间，触发长按事件

        public Transform body;

        [HideInInspector]
        public float rotationSpeed = 15.0f;
        /// <summary>
        /// Shared between phases of one touch: filled at Began, read at Stationary and Ended,
        /// cleared on reset.
        /// </summary>
        JsonData _clickdata = new JsonData();
        private Vector2 lastTouchPosition;

        private float _rotationScale = 1;

        public float RotationScale { set => _rotationScale = value; }

        public float lastClickedTime = 0f;

        // 初始化方法
        public void Init()
        {
            Singleton<DebugMgr>.Instance.Log("InputMgr Init", "AVATAR");
            // Starting the throttle clock here means a click within 0.5 s of Init is dropped.
            lastClickedTime = Time.realtimeSinceStartup;
        }

        // 设置长按时间阈值
        public void SetLongClickTime(float longClickTime) {
            _longClickTime = longClickTime;
        }

        // 处理小人点击事件
        public void HandleRoleClickEvent()
        {
            if (!IsTouchInputExists()) return;
            Touch touch = GetFirstTouch();
            // Moved is not handled, so a dragged touch can still end as a click, and a long press
            // is only detected on frames reported as Stationary.
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    HandleTouchStarted(touch);
                    break;
                case TouchPhase.Stationary:
                    HandleTouchStationary();
                    break;
                case TouchPhase.Ended:
                    HandleTouchEnded();
                    break;
                case TouchPhase.Canceled:
                    ResetTouchState();
                    break;
            }
        }

        // 判断是否存在触摸输入
        bool IsTouchInputExists()
        {
            return Input.touchCount > 0;
        }

        // 获取第一个触摸点
        Touch GetFirstTouch()
        {
            return Input.touches[0];
        }

        // 处理触摸开始事件
        void HandleTouchStarted(Touch touch)
        {
            // 记录时间
            _clickStartTime = Time.time;
            // 射线检测返回名字
            RaycastHit hit;
            if (TryGetRaycastHit(touch, out hit))
            {
                string name = hit.collider.gameObject.name;
                // Only names with exactly one underscore are examined, e.g. "Seat_3" gives
                // ["Seat","3"] and stores role 3; "Seat_A" fails parsing and stores nothing.
                string[] strs = name.Split(new char[] { '_' });
                if (strs.Length == 2)
                {
                    int index = -1;
                    if (string.Compare(strs[0], "Seat") == 0 && int.TryParse(strs[1], out index))
                    {
                        SetClickData(index);
                    }

                    // An empty role still creates the "role" key, so touching these objects emits
                    // events with an empty role.
                    if (name.Contains("microphone")) {
                        _clickdata["role"] = "";
                    }
                    
                    if (name.Equals("KTV_BoxCollider")) {
                        _clickdata["role"] = "";
                    }
                }
            }
        }

        // 尝试获取射线检测结果
        bool TryGetRaycastHit(Touch touch, out RaycastHit hit)
        {
            Ray ray = Camera.main.ScreenPointToRay(touch.position);
            return Physics.Raycast(ray, out hit);
        }

        // 设置点击数据
        void SetClickData(int clickindex)
        {
            // Seats whose user data reports a negative index are treated as empty and produce no
            // click data.
            if (Singleton<GameRoomMgr>.Instance.GetUserDataByIndex(clickindex).index >= 0)
            {
                _clickdata["role"] = clickindex;
            }
        }

        // 处理触摸固定事件
        void HandleTouchStationary()
        {
            // The _isLongClick flag makes the long-press event fire once per touch; e.g. start at
            // 10.0 s with the 0.3 s threshold, the first Stationary frame after 10.3 s emits it.
            if (IsLongClick() && !_isLongClick && _clickdata.Keys.Contains("role"))
            {
                Singleton<EventMgr>.Instance.Emit("RoleLongClickEvent", _clickdata);
                _isLongClick = true;
            }
        }

        // 判断是否为长按
        bool IsLongClick()
        {
            return Time.time - _clickStartTime > _longClickTime;
        }

        // 处理触摸结束事件
        void HandleTouchEnded()
        {
            if (!_isLongClick && _clickdata.Keys.Contains("role"))
            {
                // Uses unscaled real time, unlike the long-press check, so taps closer than 0.5 s
                // to the last emitted click are dropped regardless of time scale.
                if (Time.realtimeSinceStartup - lastClickedTime >= 0.5f)
                {
                    lastClickedTime = Time.realtimeSinceStartup;
                    Singleton<EventMgr>.Instance.Emit("RoleClickEvent", _clickdata);
                }
            }
            // The state is reset on every Ended phase, including throttled or ignored taps, so the
            // next touch starts clean. A touch that ends as Canceled is reset without a click.
            ResetTouchState();
        }

        // 重置触摸状态
        void ResetTouchState()
        {
            _isLongClick = false;
            _clickdata.Clear();
        }


        public void HandleRoleRotationEvent(BaseAvatar avatar)
        {
            // Requires exactly one finger, so a second finger halts rotation while the click
            // handler keeps reading the first touch.
            if (IsSingleTouch())
            {
                Touch touch = GetTouch();
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        RecordTouchPosition(touch.position);
                        break;
                    case TouchPhase.Moved:
                        Vector2 direction = CalculateTouchDirection(touch.position);
                        RotateAvatar(avatar, direction);
                        // Storing the position each move makes the direction a per-frame delta
                        // rather than the offset from the touch start.
                        RecordTouchPosition(touch.position);
                        break;
                }
            }
        }
        // 记录触摸位置
        void RecordTouchPosition(Vector2 position)
        {
            lastTouchPosition = position;
        }

        // 判断是否只有单个触摸点
        bool IsSingleTouch()
        {
            return Input.touchCount == 1;
        }

        // 获取触摸点
        Touch GetTouch()
        {
            return Input.GetTouch(0);
        }

        // 计算触摸方向
        Vector2 CalculateTouchDirection(Vector2 currentTouchPosition)
        {
            return currentTouchPosition - lastTouchPosition;
        }

        // 旋转角色
        void RotateAvatar(BaseAvatar avatar, Vector2 direction)
        {
            // Negated so a rightward drag turns the avatar by negative yaw; e.g. 20 px at 15 speed
            // over 0.016 s gives -4.8 degrees before scaling.
            float rotationAmount = -direction.x * rotationSpeed * Time.deltaTime;
            avatar.GetGameObject().transform.Rotate(0, rotationAmount * _rotationScale, 0);
        }

        public void Dispose()
        {
            Singleton<DebugMgr>.Instance.Log("InputMgr Dispose", "AVATAR");
        }
    }
}
