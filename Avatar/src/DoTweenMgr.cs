/*
 * Thin wrappers that start DOTween tweens on transforms and UI images and run an optional callback
 * when the tween finishes. Each call starts a new tween and returns nothing, so callers cannot
 * keep a handle to kill or chain it.
 */
using Avatar;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class DoTweenMgr : Singleton<DoTweenMgr>
{
    public void DoLocalMoveY(Transform trs, float time = 1f, float _distance = 200f, System.Action act = null)
    {
        // The target is relative to the current local y: at y 50 with the default distance of 200,
        // it tweens to 250 over one second.
        float _offsetY = trs.transform.localPosition.y + _distance;
        trs.DOLocalMoveY(_offsetY, time).OnStepComplete(() => {
            act?.Invoke();
        });
    }

    public void DoFade(Image img,float endvalue, float duration)
    {
        img.DOFade(endvalue, duration);
    }

    public void DoLocalMove(Transform trs, Vector3 pos, float duration, System.Action func = null, Ease ease = Ease.Linear)
    {
        trs.DOLocalMove(pos, duration).SetEase(ease).OnComplete(() =>
        {
            func?.Invoke();
        });
    }

    public void DoLocalScale(Transform trs,float endvalue,float duration, System.Action func = null)
    {
        trs.DOScale(endvalue, duration).OnComplete(() =>
        {
            func?.Invoke();
        });
    }

    public void DoMove(Transform trs, Vector3 pos, float duration, System.Action func = null, Ease ease = Ease.Linear)
    {
        trs.DOMove(pos, duration).SetEase(ease).OnComplete(() =>
        {
            func?.Invoke();
        });
    }

    public void DoLocalPath(Transform trs, Vector3[] pathPoints, float duration, System.Action func = null, Ease ease = Ease.OutQuad)
    {
        // Moves through the points in straight segments in full 3D, with a path resolution of 10.
        trs.DOLocalPath(pathPoints, duration, PathType.Linear, PathMode.Full3D, 10).SetEase(ease).OnComplete(() =>
        {
            func?.Invoke();
        });
    }
}
