// Stand-in for Unity's asset loading, scenes, networking and events (UnityEngine.AddressableAssets,
// AssetBundle, UnityEngine.SceneManagement, UnityEngine.Networking, UnityEngine.Events).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly string[] paths;
        AssetBundle(string[] paths) { this.paths = paths; }

        // A placeholder bundle is a text file: the signature line "UnityFS", then the paths of the
        // assets it holds, one a line. Null for a missing file or another format.
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            string[] lines = File.ReadAllLines(path);
            return lines.Length > 0 && lines[0] == "UnityFS" ? new AssetBundle(lines.Skip(1).ToArray()) : null;
        }

        // The bundles hold shaders only.
        public T LoadAsset<T>(string name) where T : Object =>
            paths.Contains(name) ? new Shader(Path.GetFileNameWithoutExtension(name)) as T : null;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Serves only the game's assets that the mod names, each loaded once. Prefabs stay out of the
    /// scene (no physics, no frames) until they are instantiated.
    /// </summary>
    public static class Addressables
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            string address = key.ToString();
            if (!loaded.TryGetValue(address, out Object asset)) loaded[address] = asset = Create(address);
            return new AsyncOperationHandle<T>(asset is T found ? found : default);
        }

        static Object Create(string address)
        {
            switch (address)
            {
                case "RoR2/Base/Shaders/HGStandard.shader":
                case "RoR2/Base/Shaders/HGCloudRemap.shader":
                    return new Shader(Path.GetFileNameWithoutExtension(address));
                case "RoR2/Base/foggyswamp/foggyswamp base tree ref.spm":
                case "RoR2/Base/foggyswamp/spmFSFern3.spm":
                    return Prefab(Path.GetFileNameWithoutExtension(address), typeof(MeshRenderer), typeof(CapsuleCollider));
                case "RoR2/Base/Commando/CommandoBody.prefab":
                    GameObject commando = Prefab("CommandoBody", typeof(CharacterBody));
                    CharacterBody body = commando.GetComponent<CharacterBody>();
                    body.baseJumpPower = 15;
                    body.baseMoveSpeed = 7;
                    return commando;
                case "RoR2/Base/NewtStatue/NewtStatue.prefab":
                    return Prefab("NewtStatue", typeof(UnlockableGranter));
                case "RoR2/Base/foggyswamp/dpFoggySwampMonsters.asset":
                case "RoR2/Base/foggyswamp/dpFoggySwampInteractables.asset":
                    return ScriptableObject.CreateInstance<DccsPool>();
                case "RoR2/Base/Teleporters/iscTeleporter.asset":
                    return ScriptableObject.CreateInstance<SpawnCard>();
                case "RoR2/CU8/LemurianEgg/iscLemurianEgg.asset":
                    return ScriptableObject.CreateInstance<InteractableSpawnCard>();
                default:
                    return null;
            }
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name) { asset = true };
            foreach (Type type in components) prefab.AddComponent(type);
            return prefab;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        internal int handle;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        internal static Scene active;
        static int loads;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        // The host's way to load a scene: it becomes the active scene, then sceneLoaded runs.
        public static Scene LoadScene(string name)
        {
            active = new Scene { name = name, handle = ++loads };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            return active;
        }

        // Destroys the scene's objects; new objects go to the first scene again.
        public static void UnloadScene(Scene scene)
        {
            foreach (GameObject root in Object.live.OfType<GameObject>().Where(g => !g.asset && !g.transform.parent && g.scene.handle == scene.handle).ToList())
                Object.Destroy(root);
            active = default;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.ownScene = scene;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active;
        // What the server has spawned for its clients.
        public static readonly List<GameObject> spawned = new List<GameObject>();
        public static void Spawn(GameObject obj) => spawned.Add(obj);
    }
}

namespace UnityEngine.Events
{
    // The mod only creates the event; nothing here raises it.
    public class UnityEvent<T0> { }
}
