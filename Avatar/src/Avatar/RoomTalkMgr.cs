/*
 * Chooses talk animations from per-seat voice levels. PlayTalkAction pushes each decibel sample
 * into a three-entry window for its seat. It then tests every seat's window against four patterns
 * in a fixed order and plays the first match on the given avatar; that animation's callback starts
 * a 30-second cooldown for its pattern. A coroutine started by InitCheckReceiveMsg ticks once a
 * second, counting cooldowns down and ageing the windows of quiet seats. Init must run before
 * either of these, since it creates the seat slots and the one-second wait.
 */
using Framework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Avatar
{
    public class RoomTalkMgr : Singleton<RoomTalkMgr>
    {
        /// <summary>
        /// One window per seat, with the oldest sample first.
        /// </summary>
        private List<List<float>> _seatDecibelLst = new List<List<float>>();
        /// <summary>
        /// Realtime of each seat's last sample. A value of 0 means no sample yet, and the tick
        /// skips that seat.
        /// </summary>
        private List<float> _lastExecutionTime = new List<float>();
        /// <summary>
        /// Thresholds used by the four pattern tests below.
        /// </summary>
        private float _talkDecibel_40 = 40;
        private float _talkDecibel_10 = 10;
        private float _talkDecibel_50 = 50;
        /// <summary>
        /// 30s冷却时间
        /// </summary>
        private const float TALKCOOLINGTIME = 30;
        /// <summary>
        /// 1s内发言从0到40，播放动作CD
        /// </summary>
        private float _talkAction_0_40_1;
        /// <summary>
        /// 1s内发言从大于40到0，播放动作CD
        /// </summary>
        private float _talkAction_40_0_1;
        /// <summary>
        /// 3秒内发言小于40，大于10，播放动作CD
        /// </summary>
        private float _talkAction_10_40_3;
        /// <summary>
        /// 3秒内发言大于50，播放动作CD
        /// </summary>
        private float _talkAction_50_3;
        /// <summary>
        /// Created once in Init and reused by every pass of the check loop.
        /// </summary>
        private WaitForSeconds _waitTime10;
        public void Init()
        {
            _waitTime10 = new WaitForSeconds(1f);
            InitSeatDeci();
        }
        private void InitSeatDeci()
        {
            List<float> List0 = new List<float> { 0, 0, 0 };
            // Creates nine seats, so PlayTalkAction and the tick accept indexes 0 to 8.
            for (int i = 0; i < 9; i++)
            {
                _seatDecibelLst.Add(List0);
                _lastExecutionTime.Add(0);
            }
        }
        public void PlayTalkAction(BaseAvatar _currentAvatar, float decibel, int index)
        {
            // Stamping the time lets the tick age this window if no further sample arrives.
            _lastExecutionTime[index] = Time.realtimeSinceStartup;
            List<float> tempvalue = _seatDecibelLst[index];
            // The window shifts left and the new sample goes last: [10, 20, 30] with 45 becomes
            // [20, 30, 45]. A new list replaces the stored one rather than editing it.
            List<float> nowTemping = new List<float>();
            nowTemping.Add(tempvalue[1]);
            nowTemping.Add(tempvalue[2]);
            nowTemping.Add(decibel);
            _seatDecibelLst[index] = nowTemping;
            // Every seat's window is tested, not only the one just updated, and any match plays on
            // the passed avatar. Windows summing to zero are skipped. The else-if chain plays at
            // most one animation per seat per call, and the earlier pattern wins.
            for (int i = 0; i < _seatDecibelLst.Count; i++)
            {
                List<float> eachDecList = _seatDecibelLst[i];
                float value_2 = eachDecList[0];
                float value_1 = eachDecList[1];
                float value_0 = eachDecList[2];
                if (value_2 + value_1 + value_0 == 0)
                {
                    continue;
                }
                if (PlayStandChatSpine(value_2, value_1, value_0))
                {
                    Singleton<DebugMgr>.Instance.Log($"用户声音分贝在1秒内从0上升至40以上时，播放指定动作——n_stand_chat  {value_2}  {value_1}  {value_0}", "AVATAR");
                    // The cooldown is set only inside the callback handed to AnimMgr, so this
                    // pattern stays eligible until that callback runs.
                    Singleton<AnimMgr>.Instance.PlayRoleTalkAnimByTrigger(_currentAvatar, "n_stand_chat", () =>
                    {
                        _talkAction_0_40_1 = TALKCOOLINGTIME;
                    }, 1);
                }
                else if (PlayStandListenSpine(value_2, value_1, value_0))
                {
                    Singleton<AnimMgr>.Instance.PlayRoleTalkAnimByTrigger(_currentAvatar, "n_stand_listen", () =>
                    {
                        _talkAction_40_0_1 = TALKCOOLINGTIME;
                    }, 1);
                    Singleton<DebugMgr>.Instance.Log($"用户声音分贝在1秒内从40以上降为0时，播放指定动作——n_stand_listen  {value_2}  {value_1}  {value_0}", "AVATAR");
                }
                else if (PlayChatListenSpine(value_2, value_1, value_0))
                {
                    Singleton<AnimMgr>.Instance.PlayRoleTalkAnimByTrigger(_currentAvatar, "n_chat_listen", () =>
                    {
                        _talkAction_10_40_3 = TALKCOOLINGTIME;
                    }, 1);
                    Singleton<DebugMgr>.Instance.Log($"当分贝小于40，大于10，持续3秒以上时，播放指定动作——n_chat_listen。触发CD30秒   {value_2}  {value_1}  {value_0}", "AVATAR");
                }
                else if (PlayStandGeneralTalkSpine(value_2, value_1, value_0))
                {
                    Singleton<AnimMgr>.Instance.PlayRoleTalkAnimByTrigger(_currentAvatar, "n_stand_generaltalk", () =>
                    {
                        _talkAction_50_3 = TALKCOOLINGTIME;
                    }, 1);
                    Singleton<DebugMgr>.Instance.Log($"    ■ 当分贝大于50，持续3秒 时，播放指定动作——n_stand_generaltalk 。触发CD30秒  {value_2}  {value_1}  {value_0}", "AVATAR");
                }
            }
        }

        /// <summary>
        /// Receives the window oldest first. It matches a rise from silence in two cases: middle 0
        /// and newest at least 40, as in [5, 0, 45], or oldest 0 and middle exactly 40, as in [0,
        /// 40, 12]. &amp;&amp; binds tighter than ||, so these are separate alternatives.
        /// </summary>
        private bool PlayStandChatSpine(float value_0, float value_1, float value_2)
        {
            bool matched = false;
            if (_talkAction_0_40_1 <= 0)
            {
                matched = value_1 == 0 && value_2 >= _talkDecibel_40 || value_0 == 0 && value_1 == _talkDecibel_40;
            }
            return matched;
        }
        //判断分贝从大于40降为0
        private bool PlayStandListenSpine(float value_0, float value_1, float value_2)
        {
            bool matched = false;
            if (_talkAction_40_0_1 <= 0)
            {
                // Two cases: middle at least 40 then newest 0, as in [10, 50, 0], or oldest at
                // least 40 then middle 0, as in [60, 0, 30].
                matched = value_1 >= _talkDecibel_40 && value_2 == 0 || value_0 >= _talkDecibel_40 && value_1 == 0;
            }
            return matched;
        }

        /// <summary>
        /// All three samples must lie strictly between 10 and 40. [20, 30, 15] matches; [20, 40,
        /// 15] fails because 40 is excluded.
        /// </summary>
        private bool PlayChatListenSpine(float value_0, float value_1, float value_2)
        {
            bool matched = false;
            if (_talkAction_10_40_3 <= 0)
            {
                matched = value_0 < _talkDecibel_40 && value_0 > _talkDecibel_10
                    && value_1 < _talkDecibel_40 && value_1 > _talkDecibel_10 
                    && value_2 < _talkDecibel_40 && value_2 > _talkDecibel_10;
            }
            return matched;
        }

        /// <summary>
        /// All three samples must exceed 50, so a window holding exactly 50 does not match.
        /// </summary>
        private bool PlayStandGeneralTalkSpine(float value_0, float value_1, float value_2)
        {
            bool matched = false;
            if (_talkAction_50_3 <= 0)
            {
                matched = value_0 > _talkDecibel_50
                    && value_1 > _talkDecibel_50
                    && value_2 > _talkDecibel_50;
            }
            return matched;
        }

        /// <summary>
        /// Starts the endless one-second loop; nothing in this class stops it.
        /// </summary>
        public void InitCheckReceiveMsg()
        {
            CoroutineHelper.instance.DoFunc("IECheckReceiveMSG", IECheckReceiveMSG(), false);
        }

        private IEnumerator IECheckReceiveMSG()
        {
            while (true)
            {
                yield return _waitTime10;
                // Each cooldown falls by one per tick while it is at least 1. A 30 set by a
                // callback returns to 0 after 30 ticks, and its pattern can fire again.
                if (_talkAction_0_40_1 >= 1)
                {
                    _talkAction_0_40_1 -= 1;
                }
                if (_talkAction_40_0_1 >= 1)
                {
                    _talkAction_40_0_1 -= 1;
                }
                if (_talkAction_10_40_3 >= 1)
                {
                    _talkAction_10_40_3 -= 1;
                }
                if (_talkAction_50_3 >= 1)
                {
                    _talkAction_50_3 -= 1;
                }
                int count = _lastExecutionTime.Count;
                for (int i = 0; i < count; i++)
                {
                    float executionTime = _lastExecutionTime[i];
                    if (executionTime > 0)
                    {
                        //需要做1s,2s,3s全部为0
                        int timer = (int)(Time.realtimeSinceStartup - executionTime);
                        // timer is the whole seconds since the seat's last sample, truncated, so
                        // 2.7 s gives 2. _lastExecutionTime is not updated here, so ageing repeats
                        // on every tick until a new sample arrives. By the third second the window
                        // is all zeros.
                        if (timer >= 1)
                        {
                            List<float> tempvalue = _seatDecibelLst[i];
                            if (timer >= 3)
                            {
                                tempvalue[0] = 0;
                                tempvalue[1] = 0;
                                tempvalue[2] = 0;
                            }
                            else if (timer >= 2)
                            {
                                // After two quiet seconds only the newest sample is kept, moved
                                // into the oldest slot. Edits here happen in place and repeat on
                                // each tick, so ticks that see 1 and then 2 seconds take [20, 30,
                                // 45] to [30, 45, 0] and then to [0, 0, 0].
                                tempvalue[0] = tempvalue[2];
                                tempvalue[1] = 0;
                                tempvalue[2] = 0;

                            }
                            else if (timer >= 1)
                            {
                                // After one second the window shifts left by one and the newest
                                // slot, like the silent second, is 0.
                                tempvalue[0] = tempvalue[1];
                                tempvalue[1] = tempvalue[2];
                                tempvalue[2] = 0;
                            }
                        }
                    }
                }
            }

        }
    }
}
