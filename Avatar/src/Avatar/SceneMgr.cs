/*
 * Loads game scenes from hot-update asset bundles and reports when they are done. Init subscribes
 * to the loadSceneAsyn event and loads Main straight away. Each load first loads the scene's
 * bundle from <updatePath>/assetbundles, because SceneManager can only find the scene by name once
 * that bundle is loaded. It then polls the async load every frame in a coroutine. When Main
 * finishes, its bundle is released and mainSceneLoadCompleted is emitted, which is the only
 * completion event.
 */
using Avatar;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Framework;

namespace Avatar
{
/// <summary>
/// 场景管理类
/// </summary>
public class SceneMgr : Singleton<SceneMgr>
{
    /// <summary>
    /// Holds the most recently loaded scene bundle. Both load paths and Dispose use it.
    /// </summary>
    private AssetBundle _sceneBundle = null;
    private string _mainSceneAssetBundleName = "scene/main";

    private string _mainSceneName = "Main";
    /// <summary>
    /// 初始化
    /// </summary>
    public void Init()
    {
        DebugMgr.GetInstance().Log("SceneMgr Init","AVATAR");

        InitEventListener();

        LoadMainScene(_mainSceneName);

    }    

    /// <summary>
    /// 初始化事件监听
    /// </summary>
    private void InitEventListener()
    {
        EventMgr.GetInstance().AddListener(EventConst.loadSceneAsyn, LoadSceneAsyncEventCallback);
    }

    /// <summary>
    /// 取消事件监听
    /// </summary>
    private void UnsubscribeEventListener()
    {
        EventMgr.GetInstance().RemoveListener(EventConst.loadSceneAsyn, LoadSceneAsyncEventCallback);
    }

    #region 侦听事件

    private void LoadSceneAsyncEventCallback(string eventName, object udata)
    {
        // The event payload must be JsonData with string keys sceneName and sceneAssetBundleName,
        // or the casts throw.
        var data = (LitJson.JsonData)udata;
        string sceneName = (string)data["sceneName"];
        string sceneAssetBundleName = (string)data["sceneAssetBundleName"];
        LoadSceneAsync(sceneName, sceneAssetBundleName);      
    }

    #endregion

    #region private

    /// <summary>
    /// 跳转至主界面场景
    /// </summary>
    private void LoadMainScene(string sceneName)
    {
        // Reports the start of scene loading to the host before the bundle loads.
        MelderixMgr.GetInstance().UpdateLoadingProgress(ProgressUtil.SceneLoadStart);
        // This loads <updatePath>/assetbundles/scene/main synchronously.
        _sceneBundle = AssetBundle.LoadFromFile(FileUtils.GetInstance().GetUpdatePath() + "/assetbundles/" + _mainSceneAssetBundleName);
        
        CoroutineHelper.instance.DoFunc("SceneLoadAsync", SceneLoadAsync(sceneName),true);
    }

    private IEnumerator SceneLoadAsync(string sceneName)
    {
        var ao = SceneManager.LoadSceneAsync(sceneName);
        // Checks the async operation once per frame until it is done.
        while (ao.isDone == false)
        {
            yield return null;
        }
        ao.allowSceneActivation = true;
        
        if (ao.isDone)
        {
            SceneLoadAsyncCompleted(sceneName);
        }
    }

    /// <summary>
    /// 使用 LoadSceneAsync 跳转场景
    /// </summary>
    /// <param name="sceneName"></param>
    /// <param name="sceneAssetBundleName"></param>
    private void LoadSceneAsync(string sceneName, string sceneAssetBundleName)
    {

        Scene targetScene = SceneManager.GetSceneByName(sceneName);
        // Loads the bundle when no scene with this name is found, or when the loaded scene is asked
        // for again and its bundle is no longer held (a failed load releases the one before it).
        // Otherwise the scene load starts with the bundle already in memory. Main is not reloaded:
        // its bundle is released once it is up and its completion starts the views, so a load of
        // the loaded Main is refused (reported as error 500). An earlier scene's bundle is unloaded
        // first, so it does not stay in memory.
        if (!targetScene.IsValid() || (_sceneBundle == null && sceneName != _mainSceneName))
        {
            if (_sceneBundle != null)
            {
                _sceneBundle.Unload(false);
            }
            _sceneBundle = AssetBundle.LoadFromFile(FileUtils.GetInstance().GetUpdatePath() + "/assetbundles/" + sceneAssetBundleName);

        }
        CoroutineHelper.instance.DoFunc("SceneLoadAsync", SceneLoadAsync(sceneName), true);
    }

    /// <summary>
    /// 场景加载完毕回调
    /// </summary>
    private void SceneLoadAsyncCompleted(string sceneName)
    {
        switch (sceneName)
        {
            case "Main":
                // Unload(false) frees the bundle but keeps objects already built from it, so the
                // new Main scene stays intact.
                _sceneBundle.Unload(false);
                _sceneBundle = null;
                EventMgr.GetInstance().Emit(EventConst.mainSceneLoadCompleted,null);
                break;
            default:
                break;
        }
    }
    #endregion
    public void Dispose()
    {
        UnsubscribeEventListener();
        if (_sceneBundle != null)
        {
            // Unload(true) also destroys every object loaded from the bundle.
            _sceneBundle.Unload(true);
            _sceneBundle = null;
        }
        DebugMgr.GetInstance().Log("SceneMgr Dispose", "AVATAR");
    }
}
}
