/*
 * Checks the rules and failure paths behind the stage jobs, mostly by editing a copy of the
 * shipped layout or replacing one data file and then loading the stage. ChangeLayout and
 * UseChanged from StageTest point the plugin at a temporary folder. A test that tries more than
 * one change calls Leave between them, and Dispose afterwards returns the plugin to the shipped
 * folder. Failures are asserted either through the exact message of the exception Load throws or
 * through the rows of the physics report a testing load writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;

namespace WetlandRooftops.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on, mostly on a changed copy of the data.
    /// </summary>
    public sealed class RuleTests : StageTest
    {
        /// <summary>
        /// A square floor patch at height 120 as twelve numbers, corners (x0,z0), (x0,z1), (x1,z1),
        /// (x1,z0) in that order; Quad(-4, 4, -4, 4) is the 8 m square centred on the origin.
        /// </summary>
        static JArray Quad(float x0, float x1, float z0, float z1) => new JArray(x0, 120, z0, x0, 120, z1, x1, 120, z1, x1, 120, z0);

        [Fact]
        public void OnlyTheStagesOwnSceneBuildsIt()
        {
            // Loading another scene while the plugin is present must not create a StageWorld.
            Scene other = SceneManager.LoadScene("bazaar");
            Assert.Null(UnityEngine.Object.FindObjectOfType<StageWorld>());
            SceneManager.UnloadScene(other);
        }

        [Fact]
        public void NodesOffTheFloorsAreDroppedNearTwinsMergedAndAFewStrandedExcluded()
        {
            ChangeLayout(layout =>
            {
                var nodes = (JArray)layout["nodes"];
                // Node 0 moves to a point off every floor and a twin is added 0.3 m along x from
                // node 1; with the two stranded rocks that makes four nodes to discard, and the
                // layout's count already includes the three additions.
                nodes[0]["p"] = new JArray(100, 120, 100);
                nodes.Add(new JObject { ["p"] = new JArray((float)nodes[1]["p"][0] + .3f, 120, nodes[1]["p"][2]) });
                // The stepping rocks have floor but no links to the rest.
                nodes.Add(new JObject { ["p"] = new JArray(-23.5f, 120, 4.5f) });
                nodes.Add(new JObject { ["p"] = new JArray(-23.5f, 120, -4.5f) });
            });
            StageWorld world = Load();
            Assert.Equal(world.layout.nodes.Length - 4, world.groundPositions.Count);
            // The nodes that remain must still form one connected graph.
            Assert.Equal(1, world.components);
        }

        [Fact]
        public void AGapInTheBridgeDeckOrAJumpWithoutAnchorsIsRefused()
        {
            // A metre-wide gap between two bridge nodes four metres apart: only the floor probes see it.
            ChangeLayout(layout => layout["bridgeFloorQuads"] = new JArray(new JObject { ["p"] = Quad(-1.5f, 1.5f, 17.5f, 26.5f) }, new JObject { ["p"] = Quad(-1.5f, 1.5f, 27.5f, 42.5f) }));
            Assert.StartsWith("Navigation disconnected from arrival", Assert.Throws<Exception>(() => Load()).Message);
            Leave();
            // Moving the first jump's end b to (40, 120, 60) leaves it nowhere to anchor, and the
            // exact message names that jump.
            ChangeLayout(layout => layout["jumpConnections"][0]["b"] = new JArray(40, 120, 60));
            Assert.Equal("No safe jump anchors for Lantern islet hop", Assert.Throws<Exception>(() => Load()).Message);
        }

        [Fact]
        public void ACoveredTreeWellOrAnUnreachableRockFailsItsRowAndTheReport()
        {
            // An 8 m floor patch over the origin covers the Market Bough tree well, and stepping
            // rock 1 moves to z = -14 with its floor patch following it; the Null device keeps the
            // testing load from rendering views.
            ChangeLayout(layout =>
            {
                ((JArray)layout["floorQuads"]).Add(new JObject { ["p"] = Quad(-4, 4, -4, 4) });
                layout["steppingRocks"][1]["p"] = new JArray(-23.5f, 120, -14);
                layout["steppingFloorQuads"][1]["p"] = Quad(-26, -21, -16.5f, -11.5f);
            });
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
            Load(testing: true);
            JObject physics = JObject.Parse(File.ReadAllText(Output("radial-physics.json")));
            Assert.False((bool)physics["ok"]);
            // Rows with no ok field are skipped; the neighbouring tree well and the moved rock's
            // own row must still pass.
            string[] failing = physics["rows"].Where(r => r["ok"] != null && !(bool)r["ok"]).Select(r => (string)r["name"]).ToArray();
            Assert.Contains("Market Bough tree well", failing);
            Assert.Contains("Stepping rock gap 0", failing);
            Assert.DoesNotContain("Lantern Bough tree well", failing);
            Assert.DoesNotContain("Stepping rock 1", failing);
        }

        [Fact]
        public void MissingOrIncompleteArtAndABadVillageFileStopTheBuild()
        {
            // A bundle text holding the UnityFS header and four shader paths, with the mist shader
            // left out.
            string withoutMist = "UnityFS\n" + string.Concat(new[] { "Surface", "Canopy", "Mountains", "Sky" }.Select(s => $"Assets/Wetland{s}.shader\n"));
            // Each case is a file, its new content, where null removes the file, and the exact
            // message Load must throw; each UseChanged copies from the shipped folder again, and
            // Leave lets the next case load afresh.
            foreach (var (file, content, message) in new[]
            {
                ("wetlandrooftops.art", null, "Wetland Rooftops art bundle missing or invalid"),
                ("wetlandrooftops.art", withoutMist, "Wetland Rooftops shader unsupported: Assets/WetlandMist.shader"),
                ("village.meshbin", "WRT0", "Invalid village geometry"),
            })
            {
                UseChanged(file, content);
                Assert.Equal(message, Assert.Throws<Exception>(() => Load()).Message);
                Leave();
            }
        }

        [Fact]
        public void MaterialRulesAndTheVertexToneFollowThePalette()
        {
            StageWorld world = Load();
            var owned = new List<UnityEngine.Object>();
            // Builds the materials again from the palette; owned collects the objects made so they
            // can be destroyed at the end.
            Material[] materials = StageArt.CreateMaterials(world.layout.palette, owned);
            Assert.Equal(.1f, materials[10].GetFloat("_NormalStrength"));
            Assert.Equal(.14f, materials[0].GetFloat("_NormalStrength"));
            // Each listed palette index must use the canopy shader with render queue 2450.
            foreach (int canopy in new[] { 20, 21, 48, 49, 50, 51, 52 })
                Assert.Equal(("WetlandCanopy", 2450), (materials[canopy].shader.name, materials[canopy].renderQueue));
            // The three mountain materials differ by their _Layer value, 0, 1 and 2 in index
            // order.
            Assert.Equal(new[] { ("WetlandMountains", 0f), ("WetlandMountains", 1f), ("WetlandMountains", 2f) },
                new[] { 53, 54, 55 }.Select(i => (materials[i].shader.name, materials[i].GetFloat("_Layer"))));
            foreach (UnityEngine.Object made in owned) UnityEngine.Object.Destroy(made);

            // The living canopy's vertex colours carry their tone in red alone, with green, blue
            // and alpha fixed at 1, and the tone must vary; the deck timber mesh has no colours at
            // all.
            Color[] tone = Named<MeshFilter>(world, "Market Bough | living canopy").sharedMesh.colors;
            Assert.All(tone, c => Assert.True(c.g == 1 && c.b == 1 && c.a == 1 && c.r >= 0 && c.r <= 1));
            Assert.True(tone.Select(c => c.r).Distinct().Count() > 1);
            Assert.Null(Named<MeshFilter>(world, "Market Bough | deck timber").sharedMesh.colors);
        }
    }
}
