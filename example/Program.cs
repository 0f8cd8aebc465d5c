// The host's part: what the game, its engine and the mod loader do to load and run the mod, and no more.
// Command line as the game's: --wrt-test, --wrt-gameplay-test, -nographics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using WetlandRooftops;

// 1. The loader creates the plugin; its Awake runs.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// 2. The content manager gathers the providers and runs their three steps.
var providers = new List<IContentPackProvider>();
ContentManager.collectContentPackProviders(providers.Add);
foreach (IContentPackProvider provider in providers)
{
    var generate = new GetContentPackAsyncArgs();
    Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
    Run(provider.GenerateContentPackAsync(generate));
    Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
    Console.WriteLine($"Content pack {provider.identifier}: scene {string.Join(", ", generate.output.sceneDefs.Select(s => s.cachedName))}; logs {string.Join(", ", generate.output.unlockableDefs.Select(u => u.cachedName))}");
}

// The player's camera renders the world layer through a post-processing layer.
var camera = new GameObject("Player camera").AddComponent<Camera>();
var layer = camera.gameObject.AddComponent<PostProcessLayer>();
layer.volumeLayer = LayerIndex.postProcess.mask;
layer.Init(ScriptableObject.CreateInstance<PostProcessResources>());
Console.WriteLine($"Before the stage: {Settings()}");

// 3. A run, on the server: the stage's scene loads, then the Stage starts with its SceneDef.
NetworkServer.active = true;
Scene scene = SceneManager.LoadScene(Plugin.Definition.cachedName);
new GameObject("Stage").AddComponent<Stage>().sceneDef = Plugin.Definition;

// 4. Three seconds of frames.
StageWorld world = UnityEngine.Object.FindObjectOfType<StageWorld>();
MeshRenderer[] renderers = world.GetComponentsInChildren<MeshRenderer>();
Console.WriteLine($"The stage: {renderers.Length} mesh renderers, {renderers.Count(r => r.sharedMaterial)} with a material, {world.GetComponentsInChildren<Collider>().Length} colliders");
Transform sails = world.transform.Find("Windmill | turning sails");
Mesh awning = world.transform.Find("awning").GetComponent<MeshFilter>().sharedMesh;
Vector3 awningMiddle = awning.vertices[12];
for (int i = 0; i < 180; i++) Engine.Frame(1 / 60f);
Console.WriteLine($"After 3 s: sails turned {2 * Math.Asin(sails.localRotation.z) * Mathf.Rad2Deg:F1} degrees, awning middle {awningMiddle} -> {awning.vertices[12]}");
Console.WriteLine($"In the stage: {Settings()}");
Transform directors = world.transform.Find("Directors");
Console.WriteLine(directors ? $"Directors active: {directors.gameObject.activeSelf}" : "No directors in validation mode");
foreach (GameObject spawned in NetworkServer.spawned)
    Console.WriteLine($"The server spawned {spawned.name}, granting {spawned.GetComponent<UnlockableGranter>().unlockableDef.cachedName}");

// 5. The logbook's view of the stage; there is no logbook without graphics.
if (SystemInfo.graphicsDeviceType != GraphicsDeviceType.Null)
{
    GameObject diorama = LogBook.ShowStage(Plugin.Definition);
    for (int i = 0; i < 30; i++) Engine.Frame(1 / 60f);
    Console.WriteLine($"Logbook diorama: {diorama.GetComponentsInChildren<Renderer>().Length} renderers, {diorama.GetComponentsInChildren<Light>().Length} lights");
    UnityEngine.Object.Destroy(diorama);
}

// 6. Leaving the stage unloads its scene.
SceneManager.UnloadScene(scene);
Console.WriteLine($"After leaving: {Settings()}");
Console.WriteLine($"The plugin's folder: {Plugin.Folder}");

string Settings() => $"far plane {camera.farClipPlane}, depth {camera.depthTextureMode}, anti-aliasing {layer.antialiasingMode}, shadow distance {QualitySettings.shadowDistance}";

static void Run(IEnumerator step)
{
    while (step.MoveNext()) { }
}
