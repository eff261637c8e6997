/*
 * Entry point the host calls into the hot-update script. Main registers delegate signatures with
 * the ILRuntime domain and initialises debugging, then creates or reuses the single main instance
 * and runs its setup. Setup sets SDK logging and the quality level before MelderixMgr starts with the
 * host's JSON parameters. Quit disposes MelderixMgr and clears the static instance, so the next Main
 * starts fresh.
 */
using System;





using Avatar;

using UnityEngine;

using LitJson;

using ILRuntime.Runtime.Enviorment;

using ILRuntime.CLR.Method;

using UnityEngine.Playables;



using Melderix.MelderixMGSDK;



public class main

{

    /// <summary>
    /// Shared instance, kept between Main calls until Quit sets it back to null.
    /// </summary>
    public static main nMain;

    public const bool isShowMelderixLog = false;

    public const int melderixLogLevel = 1;



    public static void Main(string paramsJson, ILRuntime.Runtime.Enviorment.AppDomain appdomain)

    {

        // ILRuntime needs each Func signature registered before script code can pass a lambda of
        // that shape, such as a string predicate, into host code.
        appdomain.DelegateManager.RegisterFunctionDelegate<UnityEngine.AnimationClip, System.Boolean>();

        appdomain.DelegateManager.RegisterFunctionDelegate<UnityEngine.Playables.PlayableDirector, System.Boolean>();

        appdomain.DelegateManager.RegisterFunctionDelegate<UnityEngine.AnimatorControllerParameter, System.Boolean>();

        appdomain.DelegateManager.RegisterFunctionDelegate<System.String, System.Boolean>();

        DebugMgr.Instance.Init();

        UnityEngine.Debug.Log("[Avatar]: main>>>>>Main");



        if (nMain == null)

            nMain = new main();

        nMain.InitMain(paramsJson, appdomain);

    }



    public static void Quit(string paramsJson)

    {

        UnityEngine.Debug.Log("[Avatar]: main>>>>>Quit");

        if (nMain != null)

        {

            nMain.Dispose();

        }

        nMain = null;

    }





    void InitMain(string paramsJson, ILRuntime.Runtime.Enviorment.AppDomain appdomain)

    {

        UnityEngine.Debug.Log("[Avatar]: main>>>>>InitMain");

        CloseMelderixLog();

        UnityEngine.Debug.Log("[Avatar]: main>>>>>InitMain1");

        UpdateURPAssetConfig();

        UnityEngine.Debug.Log("[Avatar]: main>>>>>InitMain2");

        MelderixMgr.Instance.Init(paramsJson);

    }



    void CloseMelderixLog()

    {

        MELDERIX.CPP.SetLogLevel(melderixLogLevel);

        MelderixLogger.setLogLevel(7);

        MELDERIX.CPP.SetDebugLog(isShowMelderixLog);

    }



    void Dispose()

    {

        UnityEngine.Debug.Log("[Avatar]: main>>>>>Dispose");

        MelderixMgr.Instance.Dispose();

    }



    void UpdateURPAssetConfig()

    {

        QualitySettings.SetQualityLevel(5);

    }



}
