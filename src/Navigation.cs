/*
 * Builds ground and air navigation graphs for the stage by probing world-layer colliders with
 * raycasts and capsule tests, ignoring triggers. For the ground graph, layout points are snapped
 * onto walkable floor, thinned and flagged. Connect links nearby pairs, and AddJumpConnections
 * adds authored jumps. A breadth-first search over Human-passable links from the node nearest the
 * spawn then drops unreachable nodes. The air graph comes from a fixed lattice of open points.
 * Graph packs either result into a NodeGraph with per-node line-of-sight bits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace WetlandRooftops
{
    internal static class Navigation
    {
        private static int World => LayerIndex.world.mask;

        private static Vector3 V(float[] p)
        {
            return new Vector3(p[0], p[1], p[2]);
        }

        /// <summary>
        /// The capsule is raised 0.3 above p, so the floor under p does not count as an
        /// obstruction, and it is sized from the hull's radius and height. The result is true when
        /// nothing overlaps it.
        /// </summary>
        private static bool Clear(Vector3 p, int hull)
        {
            HullDef h = HullDef.Find((HullClassification)hull);
            return !Physics.CheckCapsule(p + Vector3.up * (h.radius + 0.3f), p + Vector3.up * (h.height - h.radius + 0.3f), h.radius, World, QueryTriggerInteraction.Ignore);
        }

        private static bool Floor(Vector3 p)
        {
            // The ray starts 0.8 above p and runs 1.8, so it finds floor from 0.8 above to 1.0
            // below the point.
            return Physics.Raycast(p + Vector3.up * 0.8f, Vector3.down, 1.8f, World, QueryTriggerInteraction.Ignore);
        }

        private static bool Wide(Vector3 p, float radius)
        {
            // Only the four axis directions are probed, so a gap on a diagonal still passes.
            return Floor(p + Vector3.right * radius) && Floor(p - Vector3.right * radius) && Floor(p + Vector3.forward * radius) && Floor(p - Vector3.forward * radius);
        }

        internal static NodeGraph BuildGround(Layout layout, out List<Vector3> positions, out int linkCount, out int components)
        {
            List<Vector3> points = new List<Vector3>();
            foreach (Point raw in layout.nodes)
            {
                Vector3 p = V(raw.p);
                RaycastHit hit;
                // Nodes more than 1.5 below their authored height are dropped, as are surfaces
                // whose normal has y under 0.69, which is steeper than about 46 degrees.
                if (!Physics.Raycast(p + Vector3.up, Vector3.down, out hit, 2.5f, World, QueryTriggerInteraction.Ignore) || hit.normal.y < 0.69f) continue;
                p = hit.point + Vector3.up * 0.13f;
                if (!Clear(p, (int)HullClassification.Human)) continue;
                bool duplicate = false;
                // A point within about 0.71 units (squared 0.5) of one already kept is dropped, so
                // the earlier layout node wins.
                foreach (Vector3 other in points) if ((other - p).sqrMagnitude < 0.5f) { duplicate = true; break; }
                if (!duplicate) points.Add(p);
            }
            NodeFlags[] flags = new NodeFlags[points.Count];
            HullMask[] forbidden = new HullMask[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                Vector3 p = points[i];
                flags[i] = NodeFlags.None;
                if (!Physics.Raycast(p + Vector3.up * 0.5f, Vector3.up, 60f, World, QueryTriggerInteraction.Ignore)) flags[i] |= NodeFlags.NoCeiling;
                if (!Wide(p, 2.5f)) flags[i] |= NodeFlags.NoChestSpawn | NodeFlags.NoShrineSpawn;
                // A node within about 4.47 units (squared 20) of a teleporter point gets
                // TeleporterOK only if floor reaches 7 units out and a Beetle Queen hull fits.
                foreach (Point tele in layout.teleporters) if ((p - V(tele.p)).sqrMagnitude < 20f && Wide(p, 7f) && Clear(p, (int)HullClassification.BeetleQueen)) flags[i] |= NodeFlags.TeleporterOK;
                // Each hull from Golem up to Count is forbidden when its capsule does not fit or
                // the floor does not extend its radius plus 0.2. The bit set is 1 shifted by the
                // hull's value.
                for (int hull = (int)HullClassification.Golem; hull < (int)HullClassification.Count; hull++) if (!Clear(p, hull) || !Wide(p, HullDef.Find((HullClassification)hull).radius + 0.2f)) forbidden[i] |= (HullMask)(1 << hull);
            }
            List<NodeGraph.Link>[] adj = Connect(points, forbidden, false);
            AddJumpConnections(layout, points, forbidden, adj);

            bool[] reached = new bool[points.Count];
            int start = 0; float best = float.PositiveInfinity;
            // The search starts at the node closest to the layout's spawn point.
            for (int i = 0; i < points.Count; i++) { float d = (points[i] - V(layout.spawn)).sqrMagnitude; if (d < best) { best = d; start = i; } }
            Queue<int> todo = new Queue<int>(); todo.Enqueue(start); reached[start] = true;
            // Only links whose mask includes Human are followed, and the jump links carry Human.
            while (todo.Count > 0) foreach (NodeGraph.Link link in adj[todo.Dequeue()]) { int next = link.nodeIndexB.nodeIndex; if (!reached[next] && (link.hullMask & (int)HullMask.Human) != 0) { reached[next] = true; todo.Enqueue(next); } }
            int removed = 0; foreach (bool r in reached) if (!r) removed++;
            // More than 12 stranded nodes aborts the build. Between 1 and 12 are pruned below.
            if (removed > 12) throw new Exception("Navigation disconnected from arrival: " + removed + " nodes. Refusing to spawn a broken stage.");
            if (removed > 0)
            {
                List<Vector3> connected = new List<Vector3>(); List<NodeFlags> cflags = new List<NodeFlags>(); List<HullMask> cforbidden = new List<HullMask>();
                for (int i = 0; i < points.Count; i++) if (reached[i]) { connected.Add(points[i]); cflags.Add(flags[i]); cforbidden.Add(forbidden[i]); }
                // Removing nodes shifts indices, so links and jump anchors are rebuilt on the
                // compacted list rather than kept.
                points = connected; flags = cflags.ToArray(); forbidden = cforbidden.ToArray(); adj = Connect(points, forbidden, false);
                AddJumpConnections(layout, points, forbidden, adj);
                Plugin.Log.LogInfo("Excluded " + removed + " unreachable decorative-edge nodes from spawning.");
            }
            // linkCount counts directed links, so each pair joined by Connect adds 2.
            components = CountComponents(adj); linkCount = 0; foreach (List<NodeGraph.Link> ls in adj) linkCount += ls.Count;
            if (Plugin.Testing)
            {
                StringBuilder nodes = new StringBuilder("index,x,y,z,flags,hulls\n");
                // Invariant culture keeps decimal points as periods so the comma-separated columns
                // stay intact.
                for (int i = 0; i < points.Count; i++) nodes.AppendLine(i + "," + points[i].x.ToString(CultureInfo.InvariantCulture) + "," + points[i].y.ToString(CultureInfo.InvariantCulture) + "," + points[i].z.ToString(CultureInfo.InvariantCulture) + "," + (int)flags[i] + "," + (int)forbidden[i]);
                File.WriteAllText(Path.Combine(Plugin.Folder, "ground-nodes.csv"), nodes.ToString());
                StringBuilder links = new StringBuilder("a,b,hulls,jumpHulls,minJumpHeight\n");
                foreach (List<NodeGraph.Link> ls in adj) foreach (NodeGraph.Link ln in ls) links.AppendLine(ln.nodeIndexA.nodeIndex + "," + ln.nodeIndexB.nodeIndex + "," + (int)ln.hullMask + "," + (int)ln.jumpHullMask + "," + ln.minJumpHeight.ToString(CultureInfo.InvariantCulture));
                File.WriteAllText(Path.Combine(Plugin.Folder, "ground-links.csv"), links.ToString());
            }
            positions = points;
            return Graph(points, adj, flags, forbidden, "Wetland Rooftops Ground");
        }

        /// <summary>
        /// For each authored jump, the nodes nearest its two endpoints are chosen among nodes where
        /// Human is allowed, and each pair is joined by a Human-only link in both directions.
        /// </summary>
        private static void AddJumpConnections(Layout layout, List<Vector3> ps, HullMask[] forbidden, List<NodeGraph.Link>[] lists)
        {
            if (layout.jumpConnections == null) return;
            foreach (JumpConnection c in layout.jumpConnections)
            {
                // The starting squared distance of 100 limits the search to nodes within 10 units,
                // and the check below narrows this further.
                int a = -1, b = -1; float da = 100f, db = 100f;
                for (int i = 0; i < ps.Count; i++)
                {
                    if ((forbidden[i] & HullMask.Human) != 0) continue;
                    float da2 = (ps[i] - V(c.a)).sqrMagnitude, db2 = (ps[i] - V(c.b)).sqrMagnitude; if (da2 < da) { a = i; da = da2; } if (db2 < db) { b = i; db = db2; }
                }
                // Anchors must be distinct and each within 2 units (squared 4) of its endpoint,
                // and they must be at most 6.8 apart. Otherwise the whole build throws.
                if (a < 0 || b < 0 || a == b || da > 4f || db > 4f || Vector3.Distance(ps[a], ps[b]) > 6.8f) throw new Exception("No safe jump anchors for " + c.name);
                foreach (bool reverse in new[] { false, true })
                {
                    int s = reverse ? b : a, e = reverse ? a : b;
                    // minJumpHeight 3.2 and maxSlope 90 mark the link as a jump rather than a
                    // walk.
                    lists[s].Add(new NodeGraph.Link { nodeIndexA = new NodeGraph.NodeIndex(s), nodeIndexB = new NodeGraph.NodeIndex(e), distanceScore = Vector3.Distance(ps[s], ps[e]), maxSlope = 90, minJumpHeight = 3.2f, hullMask = (int)HullMask.Human, jumpHullMask = (int)HullMask.Human, gateIndex = 0 });
                }
                Plugin.Log.LogInfo("WRT jump connection " + c.name + " distance=" + Vector3.Distance(ps[a], ps[b]));
            }
        }

        internal static NodeGraph BuildAir()
        {
            List<Vector3> points = new List<Vector3>();
            // The lattice has 15 x values, 15 z values and 5 heights (124 to 204), giving 1125
            // candidates. Only points where a Golem hull fits are kept.
            for (int x = -164; x <= 164; x += 22) for (int z = -164; z <= 164; z += 22) for (int y = 124; y <= 210; y += 20) { Vector3 p = new Vector3(x, y, z); if (Clear(p, (int)HullClassification.Golem)) points.Add(p); }
            HullMask[] forbidden = new HullMask[points.Count];
            // Air nodes forbid only the Beetle Queen, and only where its hull does not fit. The
            // flags array stays all None.
            for (int i = 0; i < forbidden.Length; i++) forbidden[i] = Clear(points[i], (int)HullClassification.BeetleQueen) ? HullMask.None : HullMask.BeetleQueen;
            List<NodeGraph.Link>[] adj = Connect(points, forbidden, true);
            return Graph(points, adj, new NodeFlags[points.Count], forbidden, "Wetland Rooftops Air");
        }

        /// <summary>
        /// Each unordered pair is tested once, which takes quadratic time, and every accepted pair
        /// gets one link in each direction with the same mask.
        /// </summary>
        private static List<NodeGraph.Link>[] Connect(List<Vector3> ps, HullMask[] forbidden, bool air)
        {
            List<NodeGraph.Link>[] adj = new List<NodeGraph.Link>[ps.Count];
            for (int i = 0; i < adj.Length; i++) adj[i] = new List<NodeGraph.Link>();
            // With the air spacing of 22, pairs 22 apart on an axis (29.7 for a diagonal with a 20
            // rise, 31.1 for a flat diagonal) fit within 33. A full 3D diagonal of about 37 does
            // not.
            float max = air ? 33f : 5.5f;
            for (int a = 0; a < ps.Count; a++) for (int b = a + 1; b < ps.Count; b++)
            {
                Vector3 delta = ps[b] - ps[a]; float distance = delta.magnitude;
                if (distance > max || distance < 0.1f) continue;
                // Ground links whose rise exceeds 0.65 of their horizontal run (about 33 degrees)
                // are skipped.
                if (!air && Mathf.Abs(delta.y) > new Vector2(delta.x, delta.z).magnitude * 0.65f) continue;
                if (!air)
                {
                    bool safe = true;
                    // Floor is sampled at most every 0.65 units. For example, a distance of 5.5
                    // gives 9 segments, so 8 interior points are checked.
                    int samples = Mathf.CeilToInt(distance / 0.65f);
                    for (int s = 1; s < samples; s++) if (!Floor(Vector3.Lerp(ps[a], ps[b], s / (float)samples))) { safe = false; break; }
                    if (!safe) continue;
                }
                int mask = 0;
                for (int h = 0; h < (int)HullClassification.Count; h++)
                {
                    // A hull is excluded when either endpoint forbids it.
                    if ((((int)forbidden[a] | (int)forbidden[b]) & (1 << h)) != 0) continue;
                    HullDef hull = HullDef.Find((HullClassification)h);
                    Vector3 bottom = ps[a] + Vector3.up * (hull.radius + 0.35f), top = ps[a] + Vector3.up * (hull.height - hull.radius + 0.35f);
                    // The hull's capsule, raised 0.35 and narrowed to 92% radius, is swept from a
                    // toward b. The hull's bit is set only if it hits nothing.
                    if (!Physics.CapsuleCast(bottom, top, hull.radius * 0.92f, delta.normalized, distance, World, QueryTriggerInteraction.Ignore)) mask |= 1 << h;
                }
                // A pair no hull can traverse gets no link at all.
                if (mask == 0) continue;
                float slope = Mathf.Abs(Mathf.Atan2(delta.y, new Vector2(delta.x, delta.z).magnitude) * Mathf.Rad2Deg);
                adj[a].Add(new NodeGraph.Link { nodeIndexA = new NodeGraph.NodeIndex(a), nodeIndexB = new NodeGraph.NodeIndex(b), distanceScore = distance, hullMask = mask, jumpHullMask = 0, gateIndex = 0, maxSlope = slope });
                adj[b].Add(new NodeGraph.Link { nodeIndexA = new NodeGraph.NodeIndex(b), nodeIndexB = new NodeGraph.NodeIndex(a), distanceScore = distance, hullMask = mask, jumpHullMask = 0, gateIndex = 0, maxSlope = slope });
            }
            return adj;
        }

        /// <summary>
        /// Counts groups of nodes joined by Human-passable links. A node with no such link counts
        /// as its own group.
        /// </summary>
        private static int CountComponents(List<NodeGraph.Link>[] adj)
        {
            bool[] seen = new bool[adj.Length]; int count = 0;
            for (int start = 0; start < adj.Length; start++)
            {
                if (seen[start]) continue;
                count++;
                Queue<int> todo = new Queue<int>(); todo.Enqueue(start); seen[start] = true;
                while (todo.Count > 0) foreach (NodeGraph.Link link in adj[todo.Dequeue()]) { int next = link.nodeIndexB.nodeIndex; if (!seen[next] && (link.hullMask & (int)HullMask.Human) != 0) { seen[next] = true; todo.Enqueue(next); } }
            }
            return count;
        }

        private static NodeGraph Graph(List<Vector3> ps, List<NodeGraph.Link>[] adj, NodeFlags[] flags, HullMask[] forbidden, string name)
        {
            NodeGraph g = ScriptableObject.CreateInstance<NodeGraph>(); g.name = name;
            NodeGraph.Node[] nodes = new NodeGraph.Node[ps.Count]; List<NodeGraph.Link> links = new List<NodeGraph.Link>();
            SerializableBitArray[] los = new SerializableBitArray[ps.Count];
            for (int i = 0; i < ps.Count; i++) los[i] = new SerializableBitArray(ps.Count);
            // Visibility is tested with a linecast 1 unit above each node and written to both bit
            // arrays, so the mask is symmetric and each node sees itself.
            for (int a = 0; a < ps.Count; a++) for (int b = a; b < ps.Count; b++) { bool visible = a == b || !Physics.Linecast(ps[a] + Vector3.up, ps[b] + Vector3.up, World, QueryTriggerInteraction.Ignore); los[a][b] = visible; los[b][a] = visible; }
            for (int i = 0; i < ps.Count; i++)
            {
                // Links are appended in node order, so each node's outgoing links are contiguous
                // starting at index with count size.
                nodes[i] = new NodeGraph.Node { position = ps[i], linkListIndex = new NodeGraph.LinkListIndex { index = links.Count, size = (uint)adj[i].Count }, forbiddenHulls = forbidden[i], lineOfSightMask = los[i], flags = flags[i], gateIndex = 0 };
                links.AddRange(adj[i]);
            }
            // The assembled arrays are stored into the graph's nodes and links fields through
            // Assets.Set before its Awake is called.
            Assets.Set(g, "nodes", nodes); Assets.Set(g, "links", links.ToArray()); Assets.Call(g, "Awake"); return g;
        }
    }
}
