/*
 * Shows a per-seat decoration chosen by an id from the user record. Ids 1 to 4 switch on one of
 * the seat node's prebuilt CP spine objects. Ids 5 to 12 name a seat spine whose material and
 * skeleton data are loaded asynchronously from a bundle and cached by name. CPEff is the entry
 * point: it records the id last applied to each seat index so an unchanged id is not replayed,
 * while StopCPCoroutine clears that record and hides both roots. Both kinds of effect end in
 * PlaySeatOrCPEff, which shows the matching root and starts a per-seat coroutine that replays the
 * spine's "animation" clip on a loop.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Avatar
{
    /// <summary>
    /// 坐下表情及CP特效
    /// </summary>
    public class SeatEffect : Singleton<SeatEffect>
    {
        /// <summary>
        /// 光栅轮，麦位上
        /// </summary>
        private const int SPOTLIGHT = 5;
        /// <summary>
        /// 钱飞，麦位上
        /// </summary>
        private const int MONEYFLY = 6;
        /// <summary>
        /// 星幻泡，麦位上
        /// </summary>
        private const int STARPHANTOM = 7;
        /// <summary>
        /// 音符组，麦位上
        /// </summary>
        private const int DANCENOTES = 8;
        /// <summary>
        /// 光环斗篷，麦位特效
        /// </summary>
        private const int VIP_GUANGXIAN = 9;
        /// <summary>
        /// Further seat-effect ids. GetSeatSpineDataName maps ids 5 to 12 to resource names and
        /// anything else to an empty string.
        /// </summary>
        private const int VIP_LIUGUANGJIAN = 10;
        private const int VIP_YUMAO = 11;
        private const int VIP_CHIBANG = 12;
        /// <summary>
        /// 索引表记录数据动态加载次数，达到两次则播放
        /// </summary>
        private Dictionary<int, int> _recordsSeatEffDataDic = new Dictionary<int, int>();
        /// <summary>
        /// Bundle path used for both the material loads and the skeleton-data loads.
        /// </summary>
        private const string ROLENODEHOLDER_PATH = "ui/rolenodeholder";
        /// <summary>
        /// 麦位材质名列表
        /// </summary>
        private List<string> _materialNameLst = new List<string>();

        /// <summary>
        /// 麦位skeletonDataAsset列表
        /// </summary>
        private List<string> _dataAssetNameLst = new List<string>();

        /// <summary>
        /// CP特效协程索引表
        /// </summary>
        private Dictionary<int, Coroutine> _cPCoroutineDic = new Dictionary<int, Coroutine>();

        /// <summary>
        /// 当前索引索引CP特效记录
        /// </summary>
        private Dictionary<int, int> _curIndexCPEff = new Dictionary<int, int>();
        /// <summary>
        /// 麦位上的材质
        /// </summary>
        private Dictionary<string, Material> _seatSpineMaterial = new Dictionary<string, Material>();

        /// <summary>
        /// 麦位上的SkeletonDataAsset
        /// </summary>
        private Dictionary<string, SkeletonDataAsset> _seatSpineDataAsset = new Dictionary<string, SkeletonDataAsset>();

        /// <summary>
        /// Does nothing unless the node has a CP group. A positive id that differs from the one
        /// recorded for this index is played and then recorded; the same id again leaves the
        /// running effect alone. A zero or negative id stops the seat's effect. The record is
        /// written after PlayCPEff returns, and the load callbacks in PlaySeatEff check it to drop
        /// results for a seat whose id has since changed.
        /// </summary>
        public void CPEff(UserData.UserModeData data, GameRoomMgr.RoleNodeObj tempnode, int index)
        {
            int useid = data.Useid;
            if (tempnode._cpSpineGroup != null)
            {
                if (useid > 0)
                {
                    if (!_curIndexCPEff.TryGetValue(index, out int value) ||
                        value != useid)
                    {
                        PlayCPEff(tempnode, useid, index);
                    }

                    _curIndexCPEff[index] = useid;
                }
                else
                {
                    StopCPCoroutine(tempnode, index);
                }
            }
        }

        public void StopCPCoroutine(GameRoomMgr.RoleNodeObj roleNode, int index)
        {
            // Stops the seat's replay loop, which is tracked by its per-index coroutine name.
            if (_cPCoroutineDic.TryGetValue(index, out Coroutine value2))
            {
                CoroutineHelper.instance.StopCoroutine($"IEPlayCPEff_{index}", value2);
            }

            if (_curIndexCPEff.ContainsKey(index))
            {
                // -1 matches no positive id. The next CPEff call for this seat therefore replays
                // even the same id, and pending load callbacks for it return early.
                _curIndexCPEff[index] = -1;
            }

            HideCpEffAndSeatEffRoot(roleNode, false, false);
        }
        /// <summary>
        /// 隐藏CP特效，显示光环幻彩等根节点
        /// </summary>
        /// <param name="roleNode"></param>
        /// <param name="isShowCpEff"></param>
        /// <param name="isShowSeatEff"></param>
        private void HideCpEffAndSeatEffRoot(GameRoomMgr.RoleNodeObj roleNode, bool isShowCpEff, bool isShowSeatEff)
        {
            GameObject cpRoot = roleNode._cpSpineGroup;
            if (cpRoot != null)
            {
                // Each root is toggled only if it exists; a null root is skipped.
                cpRoot.SetActive(isShowCpEff);
            }

            GameObject seatRoot = roleNode._seatSpineGroup;
            if (seatRoot != null)
            {
                seatRoot.SetActive(isShowSeatEff);
            }
        }
        /// <summary>
        /// 播放CP特效
        /// </summary>
        /// <param name="roleNodeObj"></param>
        /// <param name="useid"></param>
        /// <param name="index"></param>
        private void PlayCPEff(GameRoomMgr.RoleNodeObj roleNodeObj, int useid, int index)
        {
            SkeletonGraphic skeletonGraphic = null;

            //设置光环幻彩为不可见,先设置不可见，避免在麦位启用光环幻彩
            HideCpEffAndSeatEffRoot(roleNodeObj, false, false);
            // Ids above 4 are seat effects loaded by name. A node without a seat group shows
            // nothing, since both roots were just hidden.
            if (useid > 4)
            {
                //麦位特效
                if (roleNodeObj._seatSpineGroup != null)
                {
                    PlaySeatEff(roleNodeObj, useid, index);
                }
            }
            else
            {
                //CP特效
                List<GameObject> cpSpineObject = roleNodeObj._cPSpineObj;
                // Every CP object is switched off first, so only the object for this id stays on.
                for (int i = 0; i < cpSpineObject.Count; i++)
                {
                    cpSpineObject[i].SetActive(false);
                }

                if (useid > 0)
                {
                    // Ids are 1-based: id 3 picks element 2 of both _cPSpineObj and _cPSpine,
                    // which are read at the same position.
                    cpSpineObject[useid - 1].SetActive(true);
                    skeletonGraphic = roleNodeObj._cPSpine[useid - 1];
                }

                // CPEff passes only positive ids, so this is reached only when the chosen _cPSpine
                // entry is null.
                if (skeletonGraphic == null)
                {
                    Singleton<DebugMgr>.Instance.Log("PlayCPEff graphic is Null", "AVATAR");
                    return;
                }

                PlaySeatOrCPEff(index, skeletonGraphic, roleNodeObj, false);
            }
        }
        /// <summary>
        /// 播放麦位或CP特效
        /// </summary>
        /// <param name="index"></param>
        /// <param name="graphic"></param>
        /// <param name="roleNodeObj"></param>
        /// <param name="isSeatEff"></param>
        private void PlaySeatOrCPEff(int index, SkeletonGraphic graphic, GameRoomMgr.RoleNodeObj roleNodeObj, bool isSeatEff)
        {
            if (graphic == null)
            {
                Singleton<DebugMgr>.Instance.Log("graphic is Null", "AVATAR");
                return;
            }

            if (graphic.Skeleton == null || graphic.Skeleton.Data == null)
            {
                Singleton<DebugMgr>.Instance.Log("graphic.Skeleton is Null or graphic.Skeleton.Data is Null", "AVATAR");
                return;
            }

            // Shows the CP root for a CP effect or the seat root for a seat effect, and hides the
            // other one.
            HideCpEffAndSeatEffRoot(roleNodeObj, !isSeatEff, isSeatEff);
            // Only the clip named "animation" is used. If it is missing or has zero length, the
            // root stays shown but no replay loop starts.
            var ani = graphic.Skeleton.Data.FindAnimation("animation");
            float delayLate = 0;
            if (ani != null)
            {
                delayLate = ani.Duration;
            }

            if (delayLate > 0)
            {
                //重置协程
                if (_cPCoroutineDic.ContainsKey(index))
                {
                    // A loop already running for this seat is stopped before the new one is
                    // stored, so each index has one replay loop started from here at a time.
                    CoroutineHelper.instance.StopCoroutine($"IEPlayCPEff_{index}", _cPCoroutineDic[index]);
                }

                if (_cPCoroutineDic.TryGetValue(index, out Coroutine value2))
                {
                    CoroutineHelper.instance.StopCoroutine($"IEPlayCPEff_{index}", value2);
                }

                // The period is the clip length plus 3 seconds, so a 2.5-second clip replays every
                // 5.5 seconds.
                _cPCoroutineDic[index] = CoroutineHelper.instance.DoFunc($"IEPlayCPEff_{index}", IEPlayCPEff(graphic, delayLate + 3, index), false);
            }
        }
        /// <summary>
        /// Runs until it is stopped by name. A pass replays the clip only when both material and
        /// skeleton data are set; otherwise it just waits another period. Initialize(true) rebuilds
        /// the skeleton from the current assets, then the clip is set on track 0 without looping.
        /// </summary>
        private IEnumerator IEPlayCPEff(SkeletonGraphic graphic, float duration, int index)
        {
            while (true)
            {
                if (graphic.material != null && graphic.skeletonDataAsset != null)
                {
                    graphic.Initialize(true);
                    graphic.AnimationState.SetAnimation(0, "animation", false);
                }

                yield return new WaitForSeconds(duration);
            }
        }

        /// <summary>
        /// 播放麦位上的特效
        /// </summary>
        private void PlaySeatEff(GameRoomMgr.RoleNodeObj roleNodeObj, int useid, int index)
        {
            //动态加载spine
            string resName = GetSeatSpineDataName(useid);
            // Ids without a name mapping stop here with a log.
            if (string.IsNullOrEmpty(resName))
            {
                Singleton<DebugMgr>.Instance.Log("PlaySeatEff  resName is Null", "AVATAR");
                return;
            }

            //设置记录spine资源加载的次数
            if (_recordsSeatEffDataDic.ContainsKey(index))
            {
                // The seat's ready count restarts at 0 for each request. The material and the
                // skeleton data each add one when ready.
                _recordsSeatEffDataDic[index] = 0;
            }
            else
            {
                _recordsSeatEffDataDic.Add(index, 0);
            }

            //麦位上的特效
            SkeletonGraphic seatSpineRoot = roleNodeObj._seatSpineRoot;
            string materialName = resName + "_Material";
            // Names waiting to load go into a FIFO queue, and each callback takes the head; this
            // assumes loads finish in the order they were asked for. A cached name leaves the
            // queue at once from its tail, where it was just added.
            _materialNameLst.Add(materialName);
            // Clearing both assets makes a running replay loop skip its passes until the new
            // assets are set.
            seatSpineRoot.material = null;
            seatSpineRoot.skeletonDataAsset = null;
            // A cached material counts at once; otherwise the count rises in the load callback.
            if (_seatSpineMaterial.TryGetValue(materialName, out Material material))
            {
                seatSpineRoot.material = material;
                _recordsSeatEffDataDic[index]++;
                _materialNameLst.RemoveAt(_materialNameLst.Count - 1);
            }
            else
            {
                Singleton<AssetBundleMgr>.Instance.LoadResAsync(ROLENODEHOLDER_PATH, materialName, (Material _obj) =>
                {
                    if (_obj != null)
                    {
                        // The cache key is taken from the head of the queue, not from the captured
                        // materialName.
                        string name = _materialNameLst[0];
                        if (_seatSpineMaterial.ContainsKey(name))
                        {
                            _seatSpineMaterial[name] = _obj;
                        }
                        else
                        {
                            _seatSpineMaterial.Add(name, _obj);
                        }

                        _materialNameLst.RemoveAt(0);
                        // A seat whose effect changed or stopped since this request keeps only the
                        // cache entry.
                        if (_curIndexCPEff[index] != useid) return;
                        seatSpineRoot.material = _obj;
                        _recordsSeatEffDataDic[index]++;
                        // Whichever of the two assets arrives second triggers playback from here.
                        CheckPlaySeatSpineEff(index, roleNodeObj);
                    }
                    else
                    {
                        // A failed load leaves the queue too and resets the seat's count, so this
                        // request never plays.
                        _materialNameLst.RemoveAt(0);
                        _recordsSeatEffDataDic[index] = 0;
                        Singleton<DebugMgr>.Instance.Log("materialName is Null " + materialName, "AVATAR");
                    }
                });
            }

            // The skeleton data goes through the same cache, FIFO queue and ready count as the
            // material, using its own queue.
            string dataAssetName = resName + "_SkeletonData";
            _dataAssetNameLst.Add(dataAssetName);
            if (_seatSpineDataAsset.TryGetValue(dataAssetName, out SkeletonDataAsset skeletonDataAsset))
            {
                seatSpineRoot.skeletonDataAsset = skeletonDataAsset;
                _recordsSeatEffDataDic[index]++;
                _dataAssetNameLst.RemoveAt(_dataAssetNameLst.Count - 1);
            }
            else
            {
                Singleton<AssetBundleMgr>.Instance.LoadResAsync(ROLENODEHOLDER_PATH, dataAssetName,
                    (SkeletonDataAsset _obj) =>
                    {
                        if (_obj != null)
                        {
                            string name = _dataAssetNameLst[0];
                            if (_seatSpineDataAsset.ContainsKey(name))
                            {
                                _seatSpineDataAsset[name] = _obj;
                            }
                            else
                            {
                                _seatSpineDataAsset.Add(name, _obj);
                            }

                            _dataAssetNameLst.RemoveAt(0);
                            if (_curIndexCPEff[index] != useid) return;
                            seatSpineRoot.skeletonDataAsset = _obj;
                            _recordsSeatEffDataDic[index]++;
                            CheckPlaySeatSpineEff(index, roleNodeObj);
                        }
                        else
                        {
                            _dataAssetNameLst.RemoveAt(0);
                            _recordsSeatEffDataDic[index] = 0;
                            Singleton<DebugMgr>.Instance.Log("dataAssetName is Null " + dataAssetName, "AVATAR");
                        }
                    });
            }

            //即使材质或对象是从缓存中来的，当加载完毕要播放也大于2次，可能CP特效正在播放
            CheckPlaySeatSpineEff(index, roleNodeObj);
        }

        /// <summary>
        /// Plays once both assets have counted in, then resets the count to 0. For example, a
        /// cached material (1) plus loaded skeleton data (2) plays from the callback; when both are
        /// cached, the count reaches 2 before the final check in PlaySeatEff.
        /// </summary>
        private void CheckPlaySeatSpineEff(int index, GameRoomMgr.RoleNodeObj roleNodeObj)
        {
            if (_recordsSeatEffDataDic[index] >= 2)
            {
                _recordsSeatEffDataDic[index] = 0;
                PlaySeatOrCPEff(index, roleNodeObj._seatSpineRoot, roleNodeObj, true);
            }
        }

        /// <summary>
        /// Maps a seat-effect id to the base name that PlaySeatEff extends with _Material and
        /// _SkeletonData. Ids without a case return an empty string.
        /// </summary>
        private string GetSeatSpineDataName(int useid)
        {
            string materialName = string.Empty;
            switch (useid)
            {
                case SPOTLIGHT:
                    {
                        materialName = "jgd";
                        break;
                    }
                case MONEYFLY:
                    {
                        materialName = "qian";
                        break;
                    }
                case STARPHANTOM:
                    {
                        materialName = "qipao";
                        break;
                    }
                case DANCENOTES:
                    {
                        materialName = "yinfu";
                        break;
                    }
                case VIP_GUANGXIAN:
                    {
                        materialName = "guangxian";
                        break;
                    }
                case VIP_LIUGUANGJIAN:
                    {
                        materialName = "liuguangjian";
                        break;
                    }
                case VIP_YUMAO:
                    {
                        materialName = "yumao";
                        break;
                    }
                case VIP_CHIBANG:
                    {
                        materialName = "chibang";
                        break;
                    }
            }

            return materialName;
        }
    }
}
