namespace WetlandRooftops
{
    /// <summary>
    /// The stage's layout as layout.json holds it. Positions are arrays of x, y, z, sometimes with
    /// more values after them.
    /// </summary>
    internal sealed class Layout
    {
        public float horizontalExpansion, verticalExpansion, baseAltitude;
        public Swatch[] palette;
        public Point[] nodes, teleporters, lights, forest, plants, trees, treeLanterns, floatingCrystals, floatingDebris;
        public Point[] floorQuads, bridgeFloorQuads, isletFloorQuads, steppingFloorQuads;
        public Point[] padDefinitions, floatingIslets, steppingRocks;
        public float[] spawn, sailPivot, windStart, windEnd, shrine, scaleReference;
        public float[][] captureViews, captureTargets;
        public JumpConnection[] jumpConnections;
        public Solid[] colliders;
        public Route[] routes;
    }

    internal sealed class Point
    {
        public float[] p;
        public float phase, radius, inner;
        public string name, tree;
        public bool pointLight, green;
    }

    internal sealed class Swatch
    {
        public float r, g, b;
    }

    internal sealed class JumpConnection
    {
        public string name;
        public float[] a, b, lip, edge;
    }

    /// <summary>
    /// A box: position p, size s, pitch and yaw, and an optional tilt (axis x, y, z, then angle).
    /// </summary>
    internal sealed class Solid
    {
        public float[] p, s, tilt;
        public float pitch, yaw;
    }

    internal sealed class Route
    {
        public string kind;
        public float[][] points;
    }
}
