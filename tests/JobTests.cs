/*
 * Runs each job of the plugin end to end on the shipped data, the way the host does: register and
 * fetch the content pack, load the stage's scene, advance frames, then leave. The class inherits
 * from StageTest. Its Load sets the testing flags and loads the scene by the definition's name,
 * Frames steps the engine a tenth of a second at a time, and Leave unloads the scene. xUnit calls
 * Dispose after each test, which restores the folder, the graphics device and the server flag, so
 * every test starts from the shipped defaults. Files that a testing load writes are read back from
 * the plugin folder to check the report, the graph and the images.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace WetlandRooftops.Tests
{
    /// <summary>
    /// One test a job, through the plugin as the host runs it, on the shipped data.
    /// </summary>
    public sealed class JobTests : StageTest
    {
        /// <summary>
        /// Drives a coroutine-style step to its end on the calling thread by calling MoveNext until
        /// it returns false; the values it yields are not inspected.
        /// </summary>
        static void Run(IEnumerator step)
        {
            while (step.MoveNext()) { }
        }

        [Fact]
        public void ContentManagerStepsGiveAPackWithTheStageAndBothLogs()
        {
            // The definition is checked before any provider runs, and its diorama prefab must
            // start inactive, so that instantiating it builds nothing until it is switched on.
            Assert.Equal("wetlandrooftops", Plugin.Definition.cachedName);
            Assert.False(Plugin.Definition.dioramaPrefab.activeSelf);
            var providers = new List<IContentPackProvider>();
            // Invoking the registration delegate with providers.Add collects each provider the
            // plugin registered; Assert.Single fails on none or on more than one.
            ContentManager.collectContentPackProviders(providers.Add);
            IContentPackProvider provider = Assert.Single(providers);
            var generate = new GetContentPackAsyncArgs();
            // The steps run in the host's order, static content, then generation, then finalize;
            // only the generate arguments are kept because the pack is read from their output
            // afterwards.
            Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            Run(provider.GenerateContentPackAsync(generate));
            Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            // Both checks compare whole arrays in order, so an extra scene or log, or the two logs
            // swapped, fails.
            Assert.Equal(new[] { Plugin.Definition }, generate.output.sceneDefs);
            Assert.Equal(new[] { Plugin.EnvironmentLog, Plugin.NewtLog }, generate.output.unlockableDefs);
            Assert.All(generate.output.unlockableDefs, log => Assert.NotEmpty(log.cachedName));
        }

        [Fact]
        public void BuildGivesCollisionAndAWindJumpThatLandsOnWindEnd()
        {
            StageWorld world = Load();
            Assert.Equal(4, world.GetComponentsInChildren<MeshCollider>().Length);
            // One box collider per entry in the layout's collider list, counted by the name the
            // build gives them, so a missing or doubled collider changes the count.
            Assert.Equal(world.layout.colliders.Length, world.GetComponentsInChildren<BoxCollider>().Count(c => c.name == "Solid | structural collision"));
            // Only the trees keep capsules: the foliage copies lose theirs.
            Assert.Equal(world.layout.trees.Length, world.GetComponentsInChildren<CapsuleCollider>().Length);
            JumpVolume jump = world.GetComponentsInChildren<JumpVolume>().Single();
            // Projectile position after t = 3.7 s is start + v·t + ½·g·t², where ½·3.7·3.7 = 6.845
            // scales gravity; the jump volume's velocity must carry a body to the wind end within
            // one centimetre.
            Vector3 landing = V(world.layout.windStart) + jump.jumpVelocity * 3.7f + Physics.gravity * (.5f * 3.7f * 3.7f);
            Assert.True(Vector3.Distance(landing, V(world.layout.windEnd)) < .01f, landing.ToString());
        }

        [Fact]
        public void NavigationIsOneComponentWithAJumpLinkEachWay()
        {
            StageWorld world = Load(testing: true);
            // The whole ground graph must form a single connected component.
            Assert.Equal(1, world.components);
            // The testing load writes the graph as CSV files; Skip(1) drops the header row, and
            // the remaining link rows must match the link count the world reports.
            string[][] links = File.ReadAllLines(Output("ground-links.csv")).Skip(1).Select(l => l.Split(',')).ToArray();
            Assert.Equal(world.links, links.Length);
            // Column 3 of a link row holds its hull mask; each jump connection must give two Human
            // links, one each way, so 3 connections would give 6.
            Assert.Equal(2 * world.layout.jumpConnections.Length, links.Count(l => l[3] == ((int)HullMask.Human).ToString()));
            string[][] nodes = File.ReadAllLines(Output("ground-nodes.csv")).Skip(1).Select(l => l.Split(',')).ToArray();
            Assert.Equal(world.groundPositions.Count, nodes.Length);
            // At least one node row must have the TeleporterOK bit set in its column 4 flags.
            Assert.Contains(nodes, n => (int.Parse(n[4]) & (int)NodeFlags.TeleporterOK) != 0);
            // The three-metre bridge deck is too narrow for a Golem.
            Assert.NotEqual(0, int.Parse(nodes.Single(n => n[1] == "0" && n[3] == "29")[5]) & (int)HullMask.Golem);
        }

        [Fact]
        public void FramesTurnTheSailsWaveTheAwningAndFloatTheCrystals()
        {
            StageWorld world = Load();
            // The rest state is captured before any frame: the sails' rotation, a copy of the
            // awning's vertices and the first floating crystal's anchor from the layout.
            Transform sails = Named<Transform>(world, "Windmill | turning sails");
            Quaternion start = sails.localRotation;
            Mesh awning = Named<MeshFilter>(world, "awning").sharedMesh;
            Vector3[] rest = awning.vertices;
            Transform crystal = Named<Transform>(world, "Resonance | floating crystal cluster 0");
            Vector3 anchor = V(world.layout.floatingCrystals[0].p);
            // The crystal's mesh is centred on its own origin, so the transform's local position
            // alone tells where the cluster floats.
            Assert.True(crystal.GetComponent<MeshFilter>().sharedMesh.bounds.center.magnitude < .01f);
            float awningMoved = 0, crystalMoved = 0;
            // Ten frames of the default 0.1 s make one second; the largest motion over all frames
            // is kept, so movement seen in any single frame counts.
            for (int frame = 0; frame < 10; frame++)
            {
                Frames(1);
                Vector3[] now = awning.vertices;
                for (int i = 0; i < rest.Length; i++)
                {
                    float lift = Mathf.Abs(now[i].y - rest[i].y);
                    // Vertices whose rest z equals the mesh bounds' minimum or maximum z, the two
                    // edge rows, must not lift at all; for every other vertex the largest lift is
                    // kept.
                    if (rest[i].z == awning.bounds.min.z || rest[i].z == awning.bounds.max.z) Assert.Equal(0, lift);
                    else awningMoved = Mathf.Max(awningMoved, lift);
                }
                Vector3 offset = crystal.localPosition - anchor;
                // The crystal may only bob: x and z must equal the anchor exactly, and the height
                // must stay within 0.45 m of it.
                Assert.True(offset.x == 0 && offset.z == 0 && Mathf.Abs(offset.y) <= .45f);
                crystalMoved = Mathf.Max(crystalMoved, Mathf.Abs(offset.y));
            }
            // The turn since the start is the relative quaternion, whose angle is 2·acos(w); after
            // one second it must be 8 degrees within 1, e.g. 8° gives w = cos 4° ≈ 0.9976.
            Quaternion turn = Quaternion.Inverse(start) * sails.localRotation;
            Assert.Equal(8, 2 * System.Math.Acos(turn.w) * Mathf.Rad2Deg, 1);
            // The awning must move by at least a millimetre, but by no more than 9 centimetres at
            // its peak.
            Assert.InRange(awningMoved, .001f, .09f);
            Assert.True(crystalMoved > .001f);
            Assert.NotNull(world.GetComponentsInChildren<ReflectionProbe>().Single().customBakedTexture);
            // A crystal or stone with no entry in the layout keeps its mesh and does not float.
            Leave();
            // The stage is left first, so the reload builds from a changed copy with an empty
            // floating crystal list and no floating debris entry at all.
            ChangeLayout(l => { l["floatingCrystals"] = new JArray(); l.Remove("floatingDebris"); });
            world = Load();
            // Two frames give the animation a chance to run; both objects must still sit at their
            // own origin.
            Frames(2);
            Assert.Equal(Vector3.zero, Named<Transform>(world, "Resonance | floating crystal cluster 0").localPosition);
            Assert.Equal(Vector3.zero, Named<Transform>(world, "Levitation | Heartwood suspended stone 0").localPosition);
        }

        [Fact]
        public void ValidationWritesItsReportAndViews()
        {
            // Thirty-three numbered views, 0 to 32, plus the survivor-scale image are deleted
            // first, so finding them afterwards proves this load wrote them.
            string[] views = Enumerable.Range(0, 33).Select(i => $"unity-view-{i}.png").Append("survivor-scale.png").ToArray();
            foreach (string view in views) File.Delete(Output(view));
            StageWorld world = Load(testing: true);
            JObject physics = JObject.Parse(File.ReadAllText(Output("radial-physics.json")));
            Assert.True((bool)physics["ok"]);
            Assert.Equal(15, physics["rows"].Count());
            // The report must give the ground node count on a line of its own, ending in a
            // newline.
            Assert.Contains($"Ground nodes: {world.groundPositions.Count}\n", File.ReadAllText(Output("runtime-validation.txt")));
            // Each image must begin with the first four bytes of the PNG signature.
            foreach (string view in views)
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Output(view)).Take(4));
            // Validation alone leaves out the directors.
            Assert.Null(world.transform.Find("Directors"));
        }

        [Fact]
        public void DirectorsWaitForTheStageAndOnlyTheServerSpawnsTheStatue()
        {
            // The same checks run once as server and once as client; NetworkServer.active is
            // static, and Dispose clears it after the test.
            foreach (bool server in new[] { true, false })
            {
                NetworkServer.active = server;
                // The spawned count is taken before loading, so each pass measures only its own
                // spawns.
                int spawned = NetworkServer.spawned.Count;
                StageWorld world = Load();
                GameObject directors = Named<Transform>(world, "Directors").gameObject;
                // Three frames with no Stage object must leave the directors inactive; adding a
                // Stage whose sceneDef is this stage's definition must switch them on within two
                // frames.
                Frames(3);
                Assert.False(directors.activeSelf);
                new GameObject("Stage").AddComponent<Stage>().sceneDef = Plugin.Definition;
                Frames(2);
                Assert.True(directors.activeSelf);
                if (server)
                {
                    // On the server the last spawned object must be the statue, granting the Newt
                    // log both by reference and by its name string.
                    UnlockableGranter granter = NetworkServer.spawned.Last().GetComponent<UnlockableGranter>();
                    Assert.Same(Plugin.NewtLog, granter.unlockableDef);
                    Assert.Equal(Plugin.NewtLog.cachedName, granter.unlockableString);
                }
                // The server gains exactly one spawned object and a client none.
                Assert.Equal(spawned + (server ? 1 : 0), NetworkServer.spawned.Count);
                // Leaving at the end of each pass makes the second Load build a fresh world.
                Leave();
            }
        }

        [Fact]
        public void TheLogbookDioramaIsTheVillageInMiniatureWithoutLights()
        {
            // The copy of the prefab starts inactive, so no village exists until SetActive(true)
            // runs.
            GameObject view = UnityEngine.Object.Instantiate(Plugin.Definition.dioramaPrefab);
            Assert.Empty(view.transform.GetComponentsInChildren<StageWorld>());
            view.SetActive(true);
            try
            {
                StageWorld village = view.GetComponentsInChildren<StageWorld>().Single();
                // The village is scaled to 0.024 of full size, compared to four decimal places.
                Assert.Equal(.024f, village.transform.localScale.x, 4);
                Assert.Empty(view.GetComponentsInChildren<Light>());
                Renderer[] renderers = view.GetComponentsInChildren<Renderer>();
                Assert.NotEmpty(renderers);
                // No renderer may belong to the canopy giants or use the mountain shader; the
                // check reads each renderer's material, so each renderer here needs one or the
                // test throws.
                Assert.DoesNotContain(renderers, r => r.name.StartsWith("Canopy giants |") || r.sharedMaterial.shader.name == "WetlandMountains");
                // Switching the diorama off and on again must not build a second village.
                view.SetActive(false);
                view.SetActive(true);
                Assert.Single(view.GetComponentsInChildren<StageWorld>());
            }
            finally { UnityEngine.Object.Destroy(view); }
        }

        [Fact]
        public void LeavingPutsBackTheCameraAndQualityAndDestroysWhatTheStageMade()
        {
            // The player camera keeps the default culling mask of -1, every layer, so it counts as
            // a camera that renders the world.
            var camera = new GameObject("Player camera").AddComponent<Camera>();
            var layer = camera.gameObject.AddComponent<PostProcessLayer>();
            // A camera that does not render the world, with anti-aliasing already chosen, is left as it is.
            var overlay = new GameObject("Overlay camera").AddComponent<Camera>();
            overlay.cullingMask = 1;
            var overlayLayer = overlay.gameObject.AddComponent<PostProcessLayer>();
            overlayLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
            overlayLayer.subpixelMorphologicalAntialiasing.quality = SubpixelMorphologicalAntialiasing.Quality.Medium;
            try
            {
                StageWorld world = Load();
                Mesh awning = Named<MeshFilter>(world, "awning").sharedMesh;
                Frames(1);
                // After one frame the world camera must have the stage's far clip of 3500, a depth
                // texture and SMAA, and shadows must reach 190 m.
                Assert.Equal((3500f, DepthTextureMode.Depth, PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing, 190f),
                    (camera.farClipPlane, camera.depthTextureMode, layer.antialiasingMode, QualitySettings.shadowDistance));
                // The overlay keeps the default far clip of 1000 and its chosen Medium SMAA
                // quality.
                Assert.Equal((1000f, SubpixelMorphologicalAntialiasing.Quality.Medium), (overlay.farClipPlane, overlayLayer.subpixelMorphologicalAntialiasing.quality));
                Leave();
                // Leaving must give the camera back what it had: the 1000 far clip, no depth
                // texture, no anti-aliasing and Low SMAA quality.
                Assert.Equal((1000f, DepthTextureMode.None, PostProcessLayer.Antialiasing.None, SubpixelMorphologicalAntialiasing.Quality.Low),
                    (camera.farClipPlane, camera.depthTextureMode, layer.antialiasingMode, layer.subpixelMorphologicalAntialiasing.quality));
                // Quality settings return to their defaults of 150 m, two cascades and Medium
                // resolution.
                Assert.Equal((150f, 2, ShadowResolution.Medium), (QualitySettings.shadowDistance, QualitySettings.shadowCascades, QualitySettings.shadowResolution));
                // Assert.False uses UnityEngine.Object's bool conversion, which is false once the
                // object is destroyed, so the awning mesh the stage made must be gone.
                Assert.False(awning);
            }
            finally
            {
                // Destroyed in finally so that a failed assertion leaves no camera behind for
                // later tests.
                UnityEngine.Object.Destroy(camera.gameObject);
                UnityEngine.Object.Destroy(overlay.gameObject);
            }
        }

        [Fact]
        public void HeadlessBuildsGeometryCollisionAndNavigationWithoutArt()
        {
            // With the Null device Shader.isSupported is false, so the build must go ahead without
            // art: renderers with no material and no line renderers, yet collision, navigation and
            // the physics report; Dispose sets the device back to Vulkan.
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
            // The view is deleted first, so its absence afterwards shows this load did not write
            // it.
            File.Delete(Output("unity-view-0.png"));
            StageWorld world = Load(testing: true);
            Assert.NotEmpty(world.GetComponentsInChildren<MeshRenderer>());
            Assert.All(world.GetComponentsInChildren<MeshRenderer>(), r => Assert.Null(r.sharedMaterial));
            Assert.Equal(1, world.components);
            Assert.Single(world.GetComponentsInChildren<JumpVolume>());
            Assert.Empty(world.GetComponentsInChildren<LineRenderer>());
            Assert.True(File.Exists(Output("radial-physics.json")));
            Assert.False(File.Exists(Output("unity-view-0.png")));
        }
    }
}
