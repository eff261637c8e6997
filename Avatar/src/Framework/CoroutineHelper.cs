/*
 * Runs coroutines for classes that are not MonoBehaviours. The routines run on one hidden
 * GameObject that survives scene loads; if the engine has destroyed it, the next call makes a new
 * one. Each routine is filed under the name it was started with, so StopAllCoroutine(name) stops
 * every routine of that name. A global routine is not filed, so no group stop ends it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
/// <summary>
/// 协程工具类
/// </summary>
public class CoroutineHelper
{
    private static CoroutineHelper _instance;

    public static CoroutineHelper instance
    {
        get
        {
            if (_instance == null) _instance = new CoroutineHelper();
            return _instance;
        }
    }

    /// <summary>
    /// The component the coroutines run on. It has no code of its own.
    /// </summary>
    private class CoroutineRunner : MonoBehaviour
    {
    }

    /// <summary>
    /// Set by the wrapper when the routine has run to its end.
    /// </summary>
    private class RoutineEntry
    {
        public Coroutine coroutine;
        public bool done;
    }

    private CoroutineRunner _runner;
    // 名称 => 该名称下正在运行的协程
    private Dictionary<string, List<Coroutine>> _groups = new Dictionary<string, List<Coroutine>>();
    // 协程 => 启动时的名称
    private Dictionary<Coroutine, string> _names = new Dictionary<Coroutine, string>();

    private CoroutineRunner Runner
    {
        get
        {
            if (_runner == null)
            {
                // Routines of a destroyed runner are gone with it, so their records go too.
                _groups.Clear();
                _names.Clear();
                GameObject runnerObject = new GameObject("CoroutineHelper");
                runnerObject.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(runnerObject);
                _runner = runnerObject.AddComponent<CoroutineRunner>();
            }
            return _runner;
        }
    }

    /// <summary>
    /// 启动协程. The returned handle can be yielded to wait for the routine, or passed to
    /// StopCoroutine.
    /// </summary>
    public Coroutine DoFunc(string name, IEnumerator routine, bool isGlobal = false)
    {
        if (isGlobal)
        {
            return Runner.StartCoroutine(routine);
        }

        RoutineEntry entry = new RoutineEntry();
        entry.coroutine = Runner.StartCoroutine(Run(routine, entry));
        // A routine that ended within its first step is not filed.
        if (!entry.done)
        {
            List<Coroutine> group;
            if (!_groups.TryGetValue(name, out group))
            {
                group = new List<Coroutine>();
                _groups[name] = group;
            }
            group.Add(entry.coroutine);
            _names[entry.coroutine] = name;
        }
        return entry.coroutine;
    }

    /// <summary>
    /// 停止一个协程. The handle decides which routine stops; a null handle does nothing.
    /// </summary>
    public void StopCoroutine(string name, Coroutine coroutine)
    {
        if (coroutine == null) return;
        Runner.StopCoroutine(coroutine);
        Remove(coroutine);
    }

    /// <summary>
    /// 停止该名称下的所有协程
    /// </summary>
    public void StopAllCoroutine(string name)
    {
        List<Coroutine> group;
        if (!_groups.TryGetValue(name, out group)) return;
        _groups.Remove(name);
        foreach (Coroutine coroutine in group)
        {
            _names.Remove(coroutine);
            Runner.StopCoroutine(coroutine);
        }
    }

    /// <summary>
    /// Steps the routine itself, so that stopping the wrapper stops the routine too, and drops
    /// the record once the routine has ended.
    /// </summary>
    private IEnumerator Run(IEnumerator routine, RoutineEntry entry)
    {
        while (routine.MoveNext())
        {
            yield return routine.Current;
        }
        entry.done = true;
        if (entry.coroutine != null) Remove(entry.coroutine);
    }

    private void Remove(Coroutine coroutine)
    {
        string name;
        if (!_names.TryGetValue(coroutine, out name)) return;
        _names.Remove(coroutine);
        List<Coroutine> group = _groups[name];
        group.Remove(coroutine);
        if (group.Count == 0) _groups.Remove(name);
    }
}
}
