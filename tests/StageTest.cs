using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WetlandRooftops.Tests
{
    /// <summary>
    /// Plays the host's part: the loader creates the plugin once; each test loads the stage's scene
    /// and leaves it, and the host's settings are put back after it.
    /// </summary>
    public abstract class StageTest : IDisposable
    {
        protected static readonly string Shipped;

        static StageTest()
        {
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Shipped = Plugin.Folder;
        }

        protected static StageWorld Load(bool testing = false, bool gameplay = false)
        {
            Plugin.Testing = testing || gameplay;
            Plugin.GameplayTest = gameplay;
            SceneManager.LoadScene(Plugin.Definition.cachedName);
            return UnityEngine.Object.FindObjectOfType<StageWorld>();
        }

        protected static void Leave()
        {
            if (SceneManager.GetActiveScene().name == Plugin.Definition.cachedName) SceneManager.UnloadScene(SceneManager.GetActiveScene());
        }

        protected static T Named<T>(Component root, string name) where T : Component => root.transform.Find(name).GetComponent<T>();

        protected static Vector3 V(float[] p) => new Vector3(p[0], p[1], p[2]);

        protected static void Frames(int count, float deltaTime = .1f)
        {
            for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
        }

        protected static string Output(string file) => Path.Combine(Plugin.Folder, file);

        /// <summary>
        /// Points the plugin at a copy of the shipped data in which one file is replaced, or removed
        /// when the content is null.
        /// </summary>
        protected static void UseChanged(string file, string content)
        {
            string folder = Directory.CreateTempSubdirectory("wrt-").FullName;
            foreach (string data in new[] { "layout.json", "village.meshbin", "wetlandrooftops.art", "timber-clean-hd.png", "roof-clean-hd.png", "bark-clean-hd.png", "canopy-cluster-hd.png", "heartwood-fissures.png" })
                File.Copy(Path.Combine(Shipped, data), Path.Combine(folder, data));
            if (content == null) File.Delete(Path.Combine(folder, file));
            else File.WriteAllText(Path.Combine(folder, file), content);
            Plugin.Folder = folder;
            ForgetArtBundle();
        }

        protected static void ChangeLayout(Action<JObject> change)
        {
            JObject layout = JObject.Parse(File.ReadAllText(Path.Combine(Shipped, "layout.json")));
            change(layout);
            UseChanged("layout.json", layout.ToString());
        }

        // The art bundle stays loaded for the process; a test with other data loads it again.
        static void ForgetArtBundle() => typeof(StageArt).GetField("artBundle", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        public void Dispose()
        {
            Leave();
            if (Plugin.Folder != Shipped) { Plugin.Folder = Shipped; ForgetArtBundle(); }
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
            NetworkServer.active = false;
        }
    }
}
