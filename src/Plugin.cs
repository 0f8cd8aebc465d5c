/*
 * Sets the mod up once, when the loader wakes its plugin: it records the plugin's folder and
 * logger, reads the test switches from the command line, and creates the stage's SceneDef and two
 * UnlockableDefs in code, the SceneDef taking an inactive diorama object as its logbook prefab. It
 * then adds StageContent.Register to the content manager's collection and, each time the scene
 * named after the definition loads, hands that scene to StageWorld.Create.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WetlandRooftops
{
    [BepInPlugin("local.wetlandrooftops", "Wetland Rooftops", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public static string Folder;
        public static ManualLogSource Log;
        public static bool Testing, GameplayTest;
        public static SceneDef Definition;
        public static UnlockableDef EnvironmentLog, NewtLog;

        private void Awake()
        {
            Folder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
            Log = Logger;
            string[] args = Environment.GetCommandLineArgs();
            GameplayTest = args.Contains("--wrt-gameplay-test");
            // A gameplay test is also a test, so either switch sets Testing.
            Testing = GameplayTest || args.Contains("--wrt-test");

            EnvironmentLog = ScriptableObject.CreateInstance<UnlockableDef>();
            EnvironmentLog.cachedName = "Logs.Stages.wetlandrooftops";
            NewtLog = ScriptableObject.CreateInstance<UnlockableDef>();
            NewtLog.cachedName = "NewtStatue.wetlandrooftops";

            // The logbook instantiates this inactive prefab and activates the copy, which builds the
            // village in miniature.
            GameObject diorama = new GameObject("Wetland Rooftops | diorama");
            diorama.SetActive(false);
            diorama.AddComponent<DioramaView>();
            Definition = ScriptableObject.CreateInstance<SceneDef>();
            Definition.cachedName = "wetlandrooftops";
            Definition.dioramaPrefab = diorama;

            ContentManager.collectContentPackProviders += StageContent.Register;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                // The handler sees every loaded scene; only this stage's scene is built.
                if (scene.name != Definition.cachedName) return;
                StageWorld.Create(scene);
                if (Testing) FindObjectOfType<StageWorld>().WriteValidation();
            };
        }
    }
}
