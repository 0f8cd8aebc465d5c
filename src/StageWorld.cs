/*
 * Builds a playable stage at run time from two data files: a JSON layout (positions, colliders,
 * lights, routes, test points) and a binary mesh file that becomes one child object per mesh.
 * Create puts a host object in the target scene and runs Build, which reads the layout, makes
 * materials, meshes, foliage, colliders and atmosphere, then node graphs, the updraft and the game
 * directors, and finally sets Ready. Several steps are skipped when no graphics device exists, so
 * the stage can be built headless. LateUpdate and Update then animate drifting stones, sails and
 * cloth and adjust cameras, keeping their original settings so OnDestroy can restore them.
 * OnDestroy also frees every mesh, material, texture and graph recorded in owned; the validation
 * methods probe the built colliders and render views to files.
 */
using BepInEx;
using Newtonsoft.Json;
using RoR2;
using RoR2.Navigation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
namespace WetlandRooftops
{
    /// <summary>
    /// Lives on the root object that Create makes; every generated child is parented under its
    /// transform, so destroying that object removes the whole stage.
    /// </summary>
    public sealed class StageWorld:MonoBehaviour
    {
        /// <summary>
        /// An animated mesh: rest holds the untouched vertex positions, working is the buffer
        /// rewritten each cloth tick, and minZ and maxZ bound the span over which the wave fades to
        /// zero.
        /// </summary>
        class Cloth{public Mesh mesh;public Vector3[] rest;public Vector3[] working;public float minZ,maxZ;}
        /// <summary>
        /// A floating object that bobs around anchor in local space; phase offsets its sine timing
        /// so separate objects do not move in step.
        /// </summary>
        class MineralDrift{public Transform transform;public Vector3 anchor;public float phase;}
        /// <summary>
        /// Ready stays false until Build finishes, and LateUpdate does nothing before then. owned
        /// collects every created asset for OnDestroy to free; the previous* quality fields are
        /// read back only when qualityConfigured was set.
        /// </summary>
        internal bool Ready;internal Layout layout;Material[] materials;List<UnityEngine.Object> owned=new List<UnityEngine.Object>();List<Cloth>cloth=new List<Cloth>();List<MineralDrift>mineralDrifts=new List<MineralDrift>();float clothTimer;bool qualityConfigured;float previousShadowDistance;int previousCascades;ShadowResolution previousShadowResolution;Transform sails;NodeGraph ground, air;
        /// <summary>
        /// Filled by the ground graph build and reported in the log and the validation text;
        /// components counts separate connected groups of ground nodes.
        /// </summary>
        internal List<Vector3> groundPositions;internal int links, components;
        /// <summary>
        /// Each camera or post-process layer is recorded the first time it is changed, so a later
        /// frame never overwrites the stored original with an already modified value.
        /// </summary>
        Dictionary<Camera,float> previousFarPlanes=new Dictionary<Camera,float>();Dictionary<Camera,DepthTextureMode> previousDepthModes=new Dictionary<Camera,DepthTextureMode>();Dictionary<PostProcessLayer,PostProcessLayer.Antialiasing> previousAntialiasing=new Dictionary<PostProcessLayer,PostProcessLayer.Antialiasing>();Dictionary<PostProcessLayer,SubpixelMorphologicalAntialiasing.Quality>previousSmaaQuality=new Dictionary<PostProcessLayer,SubpixelMorphologicalAntialiasing.Quality>();HashSet<int>preparedCameras=new HashSet<int>();
        /// <summary>
        /// Reads only the first three entries, so longer arrays (a forest entry carries scale and
        /// yaw after the position) can be passed unchanged.
        /// </summary>
        static Vector3 V(float[] p){return new Vector3(p[0],p[1],p[2]);}
        /// <summary>
        /// Stretches a point horizontally and stretches its height around baseAltitude. Example:
        /// horizontalExpansion 2, baseAltitude 100, verticalExpansion 1.5, p=(10,120,5) gives (20,
        /// 100+20×1.5=130, 10).
        /// </summary>
        internal Vector3 DesignPoint(Vector3 p){return new Vector3(p.x*layout.horizontalExpansion,layout.baseAltitude+(p.y-layout.baseAltitude)*layout.verticalExpansion,p.z*layout.horizontalExpansion);}
        /// <summary>
        /// The object is moved into the given scene before Build runs, so every child made during
        /// the build belongs to that scene.
        /// </summary>
        public static void Create(Scene scene){var go=new GameObject("Wetland Rooftops | village");SceneManager.MoveGameObjectToScene(go,scene);var w=go.AddComponent<StageWorld>();w.Build();}
        /// <summary>
        /// Passing false keeps the new object's local transform at identity, so it starts at the
        /// stage root until a position is set.
        /// </summary>
        GameObject Child(string name){var go=new GameObject(name);go.transform.SetParent(transform,false);return go;}
        /// <summary>
        /// Order matters: geometry and colliders must exist before the node graphs are built, and
        /// Systems needs both graphs to hand to the scene info.
        /// </summary>
        void Build(){
            layout=JsonConvert.DeserializeObject<Layout>(File.ReadAllText(Path.Combine(Plugin.Folder,"layout.json")));
            // Without a graphics device, an array of null materials the size of the palette is
            // made instead, so palette indexing in Geometry still works.
            if(SystemInfo.graphicsDeviceType!=GraphicsDeviceType.Null) Materials(); else materials=new Material[layout.palette.Length];
            Geometry();if(SystemInfo.graphicsDeviceType!=GraphicsDeviceType.Null)NativeFoliage();Collision();if(SystemInfo.graphicsDeviceType!=GraphicsDeviceType.Null)Atmosphere();
            // Pushes the transforms of the colliders just created into the physics scene, so the
            // raycasts made while building the graphs see them.
            Physics.SyncTransforms();
            // Both graphs are added to owned so OnDestroy frees them with the stage.
            ground=Navigation.BuildGround(layout,out groundPositions,out links,out components);owned.Add(ground);
            air=Navigation.BuildAir();owned.Add(air);
            // A single component means every ground node can reach every other; any other count is
            // only logged, and the build continues.
            if(components!=1)Plugin.Log.LogWarning($"Ground route graph has {components} connected components; inspect validation report.");
            WindShortcut();Systems();Ready=true;
            Plugin.Log.LogInfo($"Built Wetland Rooftops: {groundPositions.Count} ground nodes, {links} links, {components} components.");
        }
        /// <summary>
        /// Builds only the visual meshes, shrunk to 0.024 and offset; no colliders, graphs or
        /// directors are made, and Ready stays false, so LateUpdate's drift and camera work never
        /// runs here.
        /// </summary>
        internal void BuildDiorama() {
            layout=JsonConvert.DeserializeObject<Layout>(File.ReadAllText(Path.Combine(Plugin.Folder,"layout.json")));
            Materials();Geometry(true);transform.localScale=Vector3.one*0.024f;transform.localPosition=new Vector3(0f,-3.3f,-0.9f);
            // Lights are removed after Geometry added them, so the miniature shows no lantern
            // lights.
            foreach(var l in GetComponentsInChildren<Light>())Destroy(l);
        }
        void Materials(){materials=StageArt.CreateMaterials(layout.palette,owned);}
        /// <summary>
        /// With diorama true, some meshes are skipped; all other meshes are built the same way in
        /// both modes.
        /// </summary>
        void Geometry(bool diorama=false){
            // The file begins with the ASCII tag WRT1 and a record count; anything else throws
            // before any mesh is made.
            using(BinaryReader br=new BinaryReader(File.OpenRead(Path.Combine(Plugin.Folder,"village.meshbin")))){if(Encoding.ASCII.GetString(br.ReadBytes(4))!="WRT1")throw new Exception("Invalid village geometry");int count=br.ReadInt32();for(int k=0;k<count;k++){
                // Each record holds palette index, name byte length and vertex count, then the
                // UTF-8 name, then the triangle index count. This read order must match the file
                // layout exactly.
                int pal=br.ReadInt32();int nl=br.ReadInt32();int vc=br.ReadInt32();string nm=Encoding.UTF8.GetString(br.ReadBytes(nl));int tc=br.ReadInt32();
                // Per vertex: position, normal and uv as eight consecutive floats.
                Vector3[]verts=new Vector3[vc],normals=new Vector3[vc];Vector2[]uv=new Vector2[vc];for(int n=0;n<vc;n++){verts[n]=new Vector3(br.ReadSingle(),br.ReadSingle(),br.ReadSingle());normals[n]=new Vector3(br.ReadSingle(),br.ReadSingle(),br.ReadSingle());uv[n]=new Vector2(br.ReadSingle(),br.ReadSingle());}
                int[]tris=new int[tc];for(int n=0;n<tc;n++)tris[n]=br.ReadInt32();
                // The skip comes after the whole record has been read, so the reader stays aligned
                // on the next record.
                if(diorama&&((pal>=53&&pal<=55)||nm.StartsWith("Canopy giants |")))continue;
                // The 16-bit index format cannot address more than 65535 vertices, so larger
                // meshes switch to 32-bit indices.
                Mesh m=new Mesh{name=nm};if(vc>65535)m.indexFormat=IndexFormat.UInt32;m.vertices=verts;m.normals=normals;m.uv=uv;m.triangles=tris;
                // For these palette slots, the red channel holds smooth Perlin noise sampled at
                // 0.095 per unit of world x and z; the other channels stay at 1.
                if(pal==20||pal==21||(pal>=48&&pal<=52)) {var colour=new Color[vc];for(int n=0;n<vc;n++){float tone=Mathf.PerlinNoise(verts[n].x*.095f+27,verts[n].z*.095f+14);colour[n]=new Color(tone,1,1,1);}m.colors=colour;}
                // Floating-crystal cubes were authored in stage-centre coordinates.
                // Rebase the shared mesh to the cube centre and let its moving root
                // carry it into the canonical position.
                Vector3 sourceCentre=Vector3.zero;int crystalIndex=-1;bool drifts=false;
                // Only a name that ends in a number below floatingCrystals.Length gets its
                // vertices moved to the cube centre and a drift entry. The same centre later becomes the local
                // position of the object, so the mesh draws where it was authored while LateUpdate
                // bobs it around that anchor.
                if(nm.StartsWith("Resonance | floating crystal cluster ")&&
                   int.TryParse(nm.Substring(nm.LastIndexOf(' ')+1),out crystalIndex)&&
                   layout.floatingCrystals!=null&&crystalIndex<layout.floatingCrystals.Length) {
                    sourceCentre=V(layout.floatingCrystals[crystalIndex].p);drifts=true;
                    for(int n=0;n<vc;n++)verts[n]-=sourceCentre;
                    m.vertices=verts;
                }
                // Suspended stones use the same rebasing as crystals, but read their centre and
                // phase from floatingDebris. crystalIndex is reused as the parsed index.
                bool floatingStone=nm.StartsWith("Levitation | Heartwood suspended stone ");
                if(floatingStone&&int.TryParse(nm.Substring(nm.LastIndexOf(' ')+1),out crystalIndex)&&
                   layout.floatingDebris!=null&&crystalIndex<layout.floatingDebris.Length) {
                    sourceCentre=V(layout.floatingDebris[crystalIndex].p);drifts=true;
                    for(int n=0;n<vc;n++)verts[n]-=sourceCentre;
                    m.vertices=verts;
                }
                // Recalculated after any rebasing, so the bounds describe the vertices actually
                // stored in the mesh.
                m.RecalculateBounds();
                // Tangents are computed only for the listed palette slots.
                if(pal<=5||pal==10||pal==45||pal==16||pal==17||pal==24||(pal>=28&&pal<=31))m.RecalculateTangents();owned.Add(m);
                // Palette slots 11 and 59 cast no shadows; all others cast by default before the
                // overrides below.
                var go=Child(nm);go.AddComponent<MeshFilter>().sharedMesh=m;var r=go.AddComponent<MeshRenderer>();r.sharedMaterial=materials[pal];r.shadowCastingMode=pal==11||pal==59?ShadowCastingMode.Off:ShadowCastingMode.On;
                // For slots 10, 20 and 21, shadows turn off far from the centre or low down.
                // Example: a bounds centre at x=150, z=150 is 212 units out, more than 205, so it
                // casts none.
                if((pal==10||pal==20||pal==21)&&(new Vector2(m.bounds.center.x,m.bounds.center.z).magnitude>205||m.bounds.max.y<90))r.shadowCastingMode=ShadowCastingMode.Off;
                if(nm.StartsWith("Canopy giants |")) r.shadowCastingMode=ShadowCastingMode.Off;
                // These slots neither cast nor receive shadows, and skip light and reflection
                // probes.
                if(pal>=53&&pal<=55){r.shadowCastingMode=ShadowCastingMode.Off;r.receiveShadows=false;r.lightProbeUsage=UnityEngine.Rendering.LightProbeUsage.Off;r.reflectionProbeUsage=UnityEngine.Rendering.ReflectionProbeUsage.Off;}
                if(drifts){
                    // Placing the object at the centre its vertices were shifted by puts the mesh
                    // back where it was authored.
                    go.transform.localPosition=sourceCentre;
                    mineralDrifts.Add(new MineralDrift{
                        transform=go.transform,
                        anchor=sourceCentre,
                        phase=(floatingStone?layout.floatingDebris:
                               layout.floatingCrystals)[crystalIndex].phase
                    });
                }
                // working is a separate copy, so Update can rewrite it while rest keeps the
                // original positions.
                if(nm=="awning"){cloth.Add(new Cloth{mesh=m,rest=verts,working=(Vector3[])verts.Clone(),minZ=m.bounds.min.z,maxZ=m.bounds.max.z});}
                // The first mesh named sails creates the pivot at sailPivot; later ones reuse it.
                // Because worldPositionStays is false, each mesh keeps its local transform and is
                // placed relative to the pivot, so spinning the pivot turns them all.
                if(nm=="sails"){if(!sails){sails=Child("Windmill | turning sails").transform;sails.position=V(layout.sailPivot);}go.transform.SetParent(sails,false);}
            }}
            // Only every third entry of layout.lights becomes a light: entries 0, 3, 6 and so on.
            for(int i=0;i<layout.lights.Length;i+=3){var l=Child("Lantern warm pool");l.transform.position=V(layout.lights[i].p);var lt=l.AddComponent<Light>();lt.type=LightType.Point;lt.color=new Color(1f,.58f,.29f);lt.intensity=4;lt.range=13;lt.shadows=LightShadows.None;}
        }
        void NativeFoliage(){var treeAsset=Assets.Load<GameObject>("RoR2/Base/foggyswamp/foggyswamp base tree ref.spm");var fernAsset=Assets.Load<GameObject>("RoR2/Base/foggyswamp/spmFSFern3.spm");
            // Forest entries use p[3] as scale and p[4] as yaw; trees are 2.2 times wider than
            // their height scale. Every collider on the copy is destroyed, so these trees are
            // visual only.
            for(int i=0;i<layout.forest.Length;i++){var p=layout.forest[i];var go=UnityEngine.Object.Instantiate(treeAsset,transform);go.name="Wetland distant canopy";go.transform.position=V(p.p);go.transform.rotation=Quaternion.Euler(0,p.p[4],0);go.transform.localScale=new Vector3(p.p[3]*2.2f,p.p[3],p.p[3]*2.2f);foreach(var c in go.GetComponentsInChildren<Collider>())UnityEngine.Object.Destroy(c);}
            for(int i=0;i<layout.plants.Length;i++){var p=layout.plants[i];var go=UnityEngine.Object.Instantiate(fernAsset,transform);go.name="Wetland fern planter";go.transform.position=V(p.p);go.transform.localScale=Vector3.one*p.p[3];foreach(var c in go.GetComponentsInChildren<Collider>())UnityEngine.Object.Destroy(c);}
        }
        /// <summary>
        /// Turns a list of quads into one mesh collider on the world layer with no renderer. Null
        /// or empty lists make nothing.
        /// </summary>
        void FloorCollision(Point[]quads,string name){
            if(quads==null||quads.Length==0)return;
            Vector3[]v=new Vector3[quads.Length*4];int[]t=new int[quads.Length*6];
            // Each quad's p holds four corners as twelve floats. Quad i writes vertices from i×4
            // and indices from i×6; quad 2, for example, uses vertices 8–11.
            for(int i=0;i<quads.Length;i++){var p=quads[i].p;int vo=i*4,to=i*6;for(int n=0;n<4;n++)v[vo+n]=new Vector3(p[n*3],p[n*3+1],p[n*3+2]);
                // Two triangles share the first and third corners: (0,1,2) and (0,2,3) of the
                // quad.
                t[to]=vo;t[to+1]=vo+1;t[to+2]=vo+2;t[to+3]=vo;t[to+4]=vo+2;t[to+5]=vo+3;}
            // 32-bit indices are set unconditionally, so quad lists beyond 16383 quads (65535
            // vertices) still fit.
            Mesh m=new Mesh{name=name,indexFormat=IndexFormat.UInt32,vertices=v,triangles=t};m.RecalculateBounds();owned.Add(m);var go=Child(name);go.layer=LayerIndex.world.intVal;go.AddComponent<MeshCollider>().sharedMesh=m;
        }
        void Collision(){
            // Each quad set becomes its own child collider.
            FloorCollision(layout.floorQuads,"Solid | six circular courts with tree wells");
            FloorCollision(layout.bridgeFloorQuads,"Solid | exact catenary bridge decks");
            FloorCollision(layout.isletFloorQuads,"Solid | detached tree islands, excluded from directors");
            FloorCollision(layout.steppingFloorQuads,"Solid | optional jumpable rocks, excluded from directors");
            // The box is turned by pitch and yaw. When tilt has exactly four values, a further
            // rotation of tilt[3] degrees about the axis (tilt[0..2]) is applied on top of that.
            foreach(var c in layout.colliders){var go=Child("Solid | structural collision");go.layer=LayerIndex.world.intVal;go.transform.position=V(c.p);Quaternion rot=Quaternion.Euler(c.pitch,c.yaw,0);if(c.tilt!=null&&c.tilt.Length==4)rot=Quaternion.AngleAxis(c.tilt[3],V(c.tilt))*rot;go.transform.rotation=rot;go.AddComponent<BoxCollider>().size=V(c.s);}
            // p[3] is the trunk radius, and with eight or more values p[4..6] is a tilt axis and
            // p[7] its angle. The 100-tall capsule is centred 7 units along the tilted up axis, so
            // it reaches from about 43 below the base point to 57 above it.
            foreach(var t in layout.trees){var go=Child("Load-bearing tree collision");go.layer=LayerIndex.world.intVal;Quaternion rot=t.p.Length>=8?Quaternion.AngleAxis(t.p[7],new Vector3(t.p[4],t.p[5],t.p[6])):Quaternion.identity;go.transform.position=V(t.p)+rot*Vector3.up*7f;go.transform.rotation=rot;var cap=go.AddComponent<CapsuleCollider>();cap.radius=t.p[3]*.85f;cap.height=100;}
            // A trigger 850×100×850 centred at y 30 spans y −20 to 80. Anything the game's MapZone
            // handles entering it is treated as out of bounds.
            var recovery=Child("Wetland fall recovery");recovery.layer=LayerIndex.collideWithCharacterHullOnly.intVal;recovery.transform.position=new Vector3(0,30f,10f);var rb=recovery.AddComponent<BoxCollider>();rb.size=new Vector3(850,100,850);rb.isTrigger=true;var rz=recovery.AddComponent<MapZone>();rz.triggerType=MapZone.TriggerType.TriggerEnter;rz.zoneType=MapZone.ZoneType.OutOfBounds;
            // This box is 693×330×627 around (0,170,16.5), so it covers y 5 to 335. Leaving it,
            // rather than entering, raises the out-of-bounds response.
            var bounds=Child("Wetland outer bounds");bounds.layer=LayerIndex.collideWithCharacterHullOnly.intVal;bounds.transform.position=new Vector3(0,170f,16.5f);var ob=bounds.AddComponent<BoxCollider>();ob.size=new Vector3(693f,330f,627f);ob.isTrigger=true;var oz=bounds.AddComponent<MapZone>();oz.triggerType=MapZone.TriggerType.TriggerExit;oz.zoneType=MapZone.ZoneType.OutOfBounds;
        }
        /// <summary>
        /// Builds a player-only launch pad at windStart that lands at windEnd.
        /// </summary>
        void WindShortcut(){Vector3 a=V(layout.windStart),b=V(layout.windEnd);
            // Velocity is solved so that a + v·T + ½g·T² equals b for T = 3.7 s. Example: with
            // gravity (0,−9.81,0) and a rise of 10, the vertical part is 10/3.7 + 9.81×1.85 ≈
            // 20.85.
            var zone=Child("Windmill updraft | optional express route");zone.layer=LayerIndex.world.intVal;zone.transform.position=a;var box=zone.AddComponent<BoxCollider>();box.isTrigger=true;box.center=Vector3.up*.4f;box.size=new Vector3(3f,.9f,3f);var jv=zone.AddComponent<JumpVolume>();jv.acceptTeam=TeamIndex.Player;jv.time=3.7f;jv.jumpVelocity=(b-a)/jv.time-Physics.gravity*(jv.time*.5f);jv.AllowAirControl=false;jv.disableFallDamage=true;jv.jumpSoundString="Play_env_geyser_launch";jv.onJump=new UnityEngine.Events.UnityEvent<CharacterBody>();
            // Visual parts are added only when palette slot 11 has a material, which it lacks
            // headless. The 32 points step π/16 apart, a full circle of radius 1.5 closed by loop.
            if(materials[11]){var ring=zone.AddComponent<LineRenderer>();ring.sharedMaterial=materials[11];ring.useWorldSpace=false;ring.loop=true;ring.positionCount=32;ring.widthMultiplier=.09f;for(int i=0;i<32;i++){float t=i*Mathf.PI/16;ring.SetPosition(i,new Vector3(Mathf.Cos(t)*1.5f,.12f,Mathf.Sin(t)*1.5f));}
                // The cone is rotated −90° about x so that particles rise upward from the pad.
                var uplift=Child("Windmill updraft | visible rising air");uplift.transform.position=a;var ps=uplift.AddComponent<ParticleSystem>();var pm=ps.main;pm.startLifetime=2.6f;pm.startSpeed=3;pm.startSize=new ParticleSystem.MinMaxCurve(.24f,.6f);pm.startColor=new Color(.75f,.96f,.83f,.65f);pm.maxParticles=45;var em=ps.emission;em.rateOverTime=12;var sh=ps.shape;sh.shapeType=ParticleSystemShapeType.Cone;sh.radius=1.2f;sh.angle=4;uplift.transform.rotation=Quaternion.Euler(-90,0,0);ps.GetComponent<ParticleSystemRenderer>().sharedMaterial=StageArt.WindMaterial(owned);}
        }
        /// <summary>
        /// Overrides global quality, render and lighting settings and adds lights, volumes, mist
        /// shells, a reflection probe and pollen.
        /// </summary>
        void Atmosphere(){
            // The current shadow settings are saved first, and the flag lets OnDestroy restore
            // them only when this method ran.
            previousShadowDistance=QualitySettings.shadowDistance;previousCascades=QualitySettings.shadowCascades;previousShadowResolution=QualitySettings.shadowResolution;qualityConfigured=true;
            QualitySettings.shadowDistance=190;QualitySettings.shadowCascades=4;QualitySettings.shadowResolution=ShadowResolution.High;
            var sunGo=Child("Wetland morning | cloud-filtered sun");var sun=sunGo.AddComponent<Light>();sun.type=LightType.Directional;sun.color=new Color(1f,.94f,.82f);sun.intensity=1.35f;sun.shadows=LightShadows.Soft;sun.shadowStrength=.48f;sun.shadowBias=.035f;sun.shadowNormalBias=.18f;sunGo.transform.rotation=Quaternion.Euler(28,-42,0);RenderSettings.sun=sun;
            // The sky's sun direction is the reverse of the light's forward vector, so it points
            // from the scene toward the sun.
            var sky=new Material(StageArt.ArtShader("Assets/WetlandSky.shader"));sky.name="Wetland morning | pale overcast";sky.SetColor("_Zenith",new Color(.46f,.59f,.6f));sky.SetColor("_Horizon",new Color(.72f,.77f,.68f));sky.SetColor("_SunColor",new Color(1f,.9f,.67f));sky.SetVector("_SunDir",-sunGo.transform.forward);RenderSettings.skybox=sky;owned.Add(sky);
            RenderSettings.ambientMode=AmbientMode.Trilight;RenderSettings.ambientSkyColor=new Color(.55f,.65f,.63f);RenderSettings.ambientEquatorColor=new Color(.4f,.49f,.43f);RenderSettings.ambientGroundColor=new Color(.22f,.28f,.23f);RenderSettings.ambientIntensity=1;
            // A spherical-harmonics probe is set directly: a flat ambient term plus a light from
            // straight above.
            var ambient=new UnityEngine.Rendering.SphericalHarmonicsL2();ambient.AddAmbientLight(new Color(.32f,.39f,.34f));ambient.AddDirectionalLight(Vector3.up,new Color(.55f,.65f,.63f),.55f);RenderSettings.ambientProbe=ambient;
            RenderSettings.fog=true;RenderSettings.fogMode=FogMode.Linear;RenderSettings.fogStartDistance=55;RenderSettings.fogEndDistance=520;RenderSettings.fogColor=new Color(.64f,.72f,.65f);
            var fill=Child("Wetland morning | diffuse canopy skylight");var fillLight=fill.AddComponent<Light>();fillLight.type=LightType.Directional;fillLight.color=new Color(.7f,.81f,.78f);fillLight.intensity=.65f;fillLight.shadows=LightShadows.None;fill.transform.rotation=Quaternion.Euler(65,132,0);
            // Three amber lights sit on a circle of radius 21 at height 128; the angles are about
            // 2.09 radians apart.
            foreach(float t in new[]{.4f,2.49f,4.59f}){var l=Child("Wetland morning | residual amber root light").AddComponent<Light>();l.transform.position=new Vector3(Mathf.Cos(t)*21,128,Mathf.Sin(t)*21);l.type=LightType.Point;l.color=new Color(1f,.58f,.29f);l.intensity=3;l.range=21;l.shadows=LightShadows.None;}
            // Six lights on a radius-10 circle, each turned 2.399 radians from the last and 9
            // units higher, from y 132 up to 177.
            for(int i=0;i<6;i++){float t=i*2.399f;var l=Child("Heartwood | infused sap bounce").AddComponent<Light>();l.transform.position=new Vector3(Mathf.Cos(t)*10,132+i*9,Mathf.Sin(t)*10);l.type=LightType.Point;l.color=new Color(.1f,.9f,.58f);l.intensity=3.2f;l.range=19;l.shadows=LightShadows.None;}
            // Entries with pointLight false are skipped; green and warm lanterns differ in colour,
            // intensity and range.
            if(layout.treeLanterns!=null)foreach(var tl in layout.treeLanterns){if(!tl.pointLight)continue;var l=Child($"Tree lantern | {tl.tree}{(tl.green?" jade light":" warm light")}").AddComponent<Light>();l.transform.position=V(tl.p);l.type=LightType.Point;l.color=tl.green?new Color(.18f,1f,.37f):new Color(1,.58f,.29f);l.intensity=tl.green?1.8f:2.4f;l.range=tl.green?10:11;l.shadows=LightShadows.None;}
            // The object stays inactive while its profile is filled in, so the volume is enabled
            // only after all its settings exist.
            var pp=Child("Wetland morning | sage mist and soft daylight response");pp.SetActive(false);pp.layer=LayerIndex.postProcess.intVal;var pv=pp.AddComponent<PostProcessVolume>();pv.isGlobal=true;pv.priority=10;var profile=ScriptableObject.CreateInstance<PostProcessProfile>();owned.Add(profile);pv.sharedProfile=profile;
            // SetAllOverridesTo(true,true) marks every parameter as overriding, so each value set
            // here takes effect over lower-priority volumes.
            var fog=profile.AddSettings<RampFog>();fog.SetAllOverridesTo(true,true);fog.enabled.value=true;fog.fogIntensity.value=.48f;fog.fogPower.value=1.25f;fog.fogZero.value=.025f;fog.fogOne.value=.72f;fog.fogHeightStart.value=116f;fog.fogHeightEnd.value=94f;fog.fogHeightIntensity.value=1f;fog.fogColorStart.value=new Color(.46f,.56f,.49f,0);fog.fogColorMid.value=new Color(.61f,.69f,.61f,.24f);fog.fogColorEnd.value=new Color(.74f,.79f,.7f,.94f);fog.skyboxStrength.value=.4f;owned.Add(fog);
            var grading=profile.AddSettings<ColorGrading>();grading.SetAllOverridesTo(true,true);grading.enabled.value=true;grading.tonemapper.value=Tonemapper.ACES;grading.postExposure.value=.3f;grading.contrast.value=-7;grading.saturation.value=-9;grading.temperature.value=3;owned.Add(grading);
            var bloom=profile.AddSettings<Bloom>();bloom.SetAllOverridesTo(true,true);bloom.enabled.value=true;bloom.intensity.value=.16f;bloom.threshold.value=1.6f;bloom.softKnee.value=.5f;owned.Add(bloom);
            var ao=profile.AddSettings<AmbientOcclusion>();ao.SetAllOverridesTo(true,true);ao.enabled.value=true;ao.mode.value=AmbientOcclusionMode.ScalableAmbientObscurance;ao.intensity.value=.38f;ao.radius.value=.85f;ao.quality.value=AmbientOcclusionQuality.Medium;owned.Add(ao);
            pp.SetActive(true);
            // The cube is 316 tall centred at y −42, so it spans −200 to 116, the same range as
            // the mist material's _Bottom and _Top. Its collider is removed, so it blocks nothing.
            var ceiling=GameObject.CreatePrimitive(PrimitiveType.Cube);ceiling.name="Wetland cloud sea | ceiling 116m";ceiling.transform.SetParent(transform,false);ceiling.transform.position=new Vector3(0,-42,0);ceiling.transform.localScale=new Vector3(6000,316,6000);UnityEngine.Object.Destroy(ceiling.GetComponent<Collider>());
            var mist=new Material(StageArt.ArtShader("Assets/WetlandMist.shader"));mist.SetColor("_MistColor",new Color(.62f,.71f,.64f,1f));mist.SetFloat("_Top",116f);mist.SetFloat("_Bottom",-200f);mist.SetFloat("_Density",.15f);owned.Add(mist);var mr=ceiling.GetComponent<MeshRenderer>();mr.sharedMaterial=mist;mr.shadowCastingMode=ShadowCastingMode.Off;mr.receiveShadows=false;mr.lightProbeUsage=UnityEngine.Rendering.LightProbeUsage.Off;mr.reflectionProbeUsage=UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // This 1800-tall cube centred at 700 spans y −200 to 1600; the material's _Top is 1600
            // and its _Bottom 360.
            var upperCloud=GameObject.CreatePrimitive(PrimitiveType.Cube);upperCloud.name="Redwood heights | upper cloud bank 360m";upperCloud.transform.SetParent(transform,false);upperCloud.transform.position=new Vector3(0,700,0);upperCloud.transform.localScale=new Vector3(60000,1800,60000);UnityEngine.Object.Destroy(upperCloud.GetComponent<Collider>());
            var upperMist=new Material(StageArt.ArtShader("Assets/WetlandMist.shader"));upperMist.SetColor("_MistColor",new Color(.52f,.64f,.61f,1));upperMist.SetColor("_HorizonColor",new Color(.72f,.77f,.68f,1));upperMist.SetFloat("_Top",1600);upperMist.SetFloat("_Bottom",360);upperMist.SetFloat("_Density",.045f);upperMist.SetFloat("_Upper",1);owned.Add(upperMist);
            var upperRenderer=upperCloud.GetComponent<MeshRenderer>();upperRenderer.sharedMaterial=upperMist;upperRenderer.shadowCastingMode=ShadowCastingMode.Off;upperRenderer.receiveShadows=false;upperRenderer.lightProbeUsage=UnityEngine.Rendering.LightProbeUsage.Off;upperRenderer.reflectionProbeUsage=UnityEngine.Rendering.ReflectionProbeUsage.Off;
            // The mask is layer 0 plus the world layer. Custom mode means the probe shows only a
            // texture assigned to customBakedTexture.
            var probe=Child("Amber Rain | canopy reflection capture").AddComponent<ReflectionProbe>();probe.transform.position=new Vector3(23,131,12);probe.size=new Vector3(360,150,360);probe.mode=ReflectionProbeMode.Custom;probe.resolution=128;probe.hdr=true;probe.boxProjection=true;probe.intensity=.6f;probe.farClipPlane=650;probe.cullingMask=1|LayerIndex.world.mask;
            // The cubemap is rendered later by the coroutine, not during the build.
            StartCoroutine(CaptureReflection(probe));
            var particleMaterial=StageArt.WindMaterial(owned);
            particleMaterial.SetColor("_TintColor",new Color(.95f,.8f,.47f,.24f));
            // One emitter per pad, 5 units above it, in world space, so particles stay where they
            // were spawned. Prewarm starts it already filled.
            foreach(var pad in layout.padDefinitions){var go=Child("Amber Rain | drifting canopy pollen");go.transform.position=V(pad.p)+Vector3.up*5;var ps=go.AddComponent<ParticleSystem>();var main=ps.main;main.simulationSpace=ParticleSystemSimulationSpace.World;main.startLifetime=new ParticleSystem.MinMaxCurve(8,14);main.startSpeed=.12f;main.startSize=new ParticleSystem.MinMaxCurve(.035f,.085f);main.startColor=new Color(1,.88f,.53f,.5f);main.maxParticles=40;main.prewarm=true;var em=ps.emission;em.rateOverTime=2.2f;var sh=ps.shape;sh.shapeType=ParticleSystemShapeType.Box;sh.scale=new Vector3(pad.radius*1.2f,8,pad.radius*1.2f);ps.GetComponent<ParticleSystemRenderer>().sharedMaterial=particleMaterial;}
            Plugin.Log.LogInfo($"WRT ART: ancient Wetland rooftop civilization, daytime foggy morning, diffuse daylight, sage cloud sea; color space={QualitySettings.activeColorSpace}");
        }
        /// <summary>
        /// Waits two frames, so the capture happens after the frames in which the stage was built,
        /// then renders once into a cubemap for the probe.
        /// </summary>
        IEnumerator CaptureReflection(ReflectionProbe probe){
            yield return null;
            yield return null;
            // The probe may have been destroyed in the meantime, in which case nothing is
            // captured.
            if(!probe)yield break;
            var captureGo=Child("Validation-independent | one-time environment capture");
            // The camera is disabled, so it renders only through the explicit RenderToCubemap
            // call.
            var camera=captureGo.AddComponent<Camera>();camera.enabled=false;camera.depthTextureMode=DepthTextureMode.Depth;camera.transform.position=probe.transform.position;
            camera.clearFlags=CameraClearFlags.Skybox;camera.nearClipPlane=.3f;camera.farClipPlane=650;camera.allowHDR=true;camera.renderingPath=RenderingPath.Forward;
            camera.cullingMask=1|LayerIndex.world.mask;
            var cubemap=new RenderTexture(128,128,16,RenderTextureFormat.ARGBHalf)
            { name="Amber Rain | captured reflection", dimension=TextureDimension.Cube, useMipMap=true, autoGenerateMips=true };
            // Face mask 63 sets bits 0–5, one per cube face. The texture is added to owned even if
            // the render fails, so it is still freed.
            cubemap.Create();owned.Add(cubemap);bool rendered=camera.RenderToCubemap(cubemap,63);
            if(rendered) probe.customBakedTexture=cubemap;
            Destroy(captureGo);
            Plugin.Log.LogInfo($"WRT ART reflection ready={rendered}");
        }
        /// <summary>
        /// In test mode without the gameplay test, no game systems are created.
        /// </summary>
        void Systems(){if(Plugin.Testing && !Plugin.GameplayTest)return;
            // Kept inactive while components are configured, so they are enabled with the graphs
            // and pools already set.
            var si=Child("StageInfo");si.SetActive(false);var info=si.AddComponent<SceneInfo>();Assets.Set(info,"groundNodesAsset",ground);Assets.Set(info,"airNodesAsset",air);
            var classic=si.AddComponent<ClassicStageInfo>();classic.SetMonsterDCCSP(Assets.Load<DccsPool>("RoR2/Base/foggyswamp/dpFoggySwampMonsters.asset"));
            classic.SetInteractableDCCSP(Assets.Load<DccsPool>("RoR2/Base/foggyswamp/dpFoggySwampInteractables.asset"));classic.sceneDirectorInteractibleCredits=230;classic.sceneDirectorMonsterCredits=20;classic.bonusInteractibleCreditObjects=new ClassicStageInfo.BonusInteractibleCreditObject[0];
            si.SetActive(true);
            if(Plugin.Testing && !Plugin.GameplayTest)return;
            if(!GlobalEventManager.instance)Child("Global gameplay events").AddComponent<GlobalEventManager>();
            // Eight spawn points in a 4×2 grid, 2.2 apart, all facing yaw 35. Example: i=5 gives x
            // offset 1×2.2 and z offset 1×2.2.
            for(int i=0;i<8;i++){var sp=Child("Arrival "+i);sp.transform.position=V(layout.spawn)+new Vector3(i%4*2.2f,0,i/4*2.2f);sp.transform.rotation=Quaternion.Euler(0,35,0);sp.AddComponent<SpawnPoint>();}
            Child("Spawn director core").AddComponent<DirectorCore>();
            // The directors object stays inactive until EnableDirectors turns it on.
            var di=Child("Directors");di.SetActive(false);var d=di.AddComponent<SceneDirector>();d.usePlacedSpawnPoints=true;d.teleporterSpawnCard=Assets.Load<SpawnCard>("RoR2/Base/Teleporters/iscTeleporter.asset");d.lumerianEgg=new DirectorCard{spawnCard=Assets.Load<InteractableSpawnCard>("RoR2/CU8/LemurianEgg/iscLemurianEgg.asset"),selectionWeight=1};d.expRewardCoefficient=.2f;d.eliteBias=1;d.spawnDistanceMultiplier=1;
            // This director waits longer between waves and rerolls than the second one, and skips
            // spawns that are too cheap.
            var cd=di.AddComponent<CombatDirector>();cd.customName="Canopy slow waves";cd.creditMultiplier=.75f;cd.moneyWaveIntervals=new[]{new RangeFloat{min=4,max=6}};cd.minSeriesSpawnInterval=.5f;cd.maxSeriesSpawnInterval=2;cd.minRerollSpawnInterval=22;cd.maxRerollSpawnInterval=30;cd.skipSpawnIfTooCheap=true;
            var fd=di.AddComponent<CombatDirector>();fd.customName="Canopy fast waves";fd.creditMultiplier=.75f;fd.moneyWaveIntervals=new[]{new RangeFloat{min=2,max=4}};fd.minSeriesSpawnInterval=.1f;fd.maxSeriesSpawnInterval=1;fd.minRerollSpawnInterval=2;fd.maxRerollSpawnInterval=4;
            StartCoroutine(EnableDirectors(di));
        }
        /// <summary>
        /// Polls every frame until a Stage with a scene definition exists, waits one more frame,
        /// then activates the directors.
        /// </summary>
        IEnumerator EnableDirectors(GameObject go){while(!Stage.instance||!Stage.instance.sceneDef)yield return null;yield return null;go.SetActive(true);
            // The shrine is made only where a server is running, and NetworkServer.Spawn
            // replicates it to clients.
            if(NetworkServer.active){
                var shrine=UnityEngine.Object.Instantiate(Assets.Load<GameObject>("RoR2/Base/NewtStatue/NewtStatue.prefab"),V(layout.shrine),Quaternion.Euler(0,125,0));
                var granter=shrine.GetComponent<UnlockableGranter>();
                granter.unlockableDef=Plugin.NewtLog;
                granter.unlockableString=Plugin.NewtLog.cachedName;
                NetworkServer.Spawn(shrine);
            }
        }
        /// <summary>
        /// Records a layer's original mode only once. Only layers with no antialiasing switch to
        /// high-quality SMAA, and only their previous SMAA quality is stored; OnDestroy puts both
        /// back.
        /// </summary>
        void PrepareAntialiasing(PostProcessLayer layer){if(!previousAntialiasing.ContainsKey(layer)){previousAntialiasing.Add(layer,layer.antialiasingMode);if(layer.antialiasingMode==PostProcessLayer.Antialiasing.None){previousSmaaQuality.Add(layer,layer.subpixelMorphologicalAntialiasing.quality);layer.antialiasingMode=PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;layer.subpixelMorphologicalAntialiasing.quality=SubpixelMorphologicalAntialiasing.Quality.High;}}}
        /// <summary>
        /// Drift uses Time.time×0.43 plus phase: a ±0.45 vertical bob with small tilt. Each camera
        /// that draws the world layer gets a far plane of at least 3500 and depth textures, stored
        /// once. Post-process layers are prepared once per camera instance ID; a camera without a
        /// layer is checked again each frame.
        /// </summary>
        void LateUpdate(){if(!Ready)return;foreach(var drift in mineralDrifts){float time=Time.time*.43f+drift.phase;drift.transform.localPosition=drift.anchor+Vector3.up*(Mathf.Sin(time)*.45f);drift.transform.localRotation=Quaternion.Euler(Mathf.Sin(time*.7f)*3f,Mathf.Sin(time*.45f)*7f,Mathf.Cos(time*.8f)*2f);}foreach(var cam in Camera.allCameras){if((cam.cullingMask&LayerIndex.world.mask)!=0){if(!previousFarPlanes.ContainsKey(cam)){previousFarPlanes.Add(cam,cam.farClipPlane);cam.farClipPlane=Mathf.Max(3500,cam.farClipPlane);}if(!previousDepthModes.ContainsKey(cam)){previousDepthModes.Add(cam,cam.depthTextureMode);cam.depthTextureMode|=DepthTextureMode.Depth;}}if(preparedCameras.Contains(cam.GetInstanceID()))continue;var layer=cam.GetComponent<PostProcessLayer>();if(layer){PrepareAntialiasing(layer);layer.OnGlobalVolumesDirty();layer.OnVolumeSettingsChanged();preparedCameras.Add(cam.GetInstanceID());}}}
        /// <summary>
        /// Sails spin 8° per second. Cloth is rebuilt from rest at most every 0.05 s; wave is
        /// sin(π·t) over the z span, so it is 0 at both edges and 1 midway. Vertices there move up
        /// to ±0.09.
        /// </summary>
        void Update(){if(sails)sails.Rotate(0,0,Time.deltaTime*8,Space.Self);clothTimer+=Time.deltaTime;if(clothTimer<.05f)return;clothTimer=0;foreach(var c in cloth){for(int i=0;i<c.rest.Length;i++){var v=c.rest[i];float wave=Mathf.Sin(Mathf.PI*Mathf.InverseLerp(c.minZ,c.maxZ,v.z));v.y+=.09f*wave*Mathf.Sin(Time.time*1.4f+v.x*.31f+v.z*.45f);c.working[i]=v;}c.mesh.vertices=c.working;}}
        /// <summary>
        /// Physics checks run first; images are rendered only with a graphics device. The text
        /// summary is written in every case.
        /// </summary>
        internal void WriteValidation(){VerifyRadialPhysics();if(SystemInfo.graphicsDeviceType!=GraphicsDeviceType.Null){Capture();CaptureScale(null);}File.WriteAllText(Path.Combine(Plugin.Folder,"runtime-validation.txt"),$"Scene loaded in Unity\nGround nodes: {groundPositions.Count}\nLinks: {links}\nConnected components: {components}\nRenderers: {GetComponentsInChildren<Renderer>().Length}\nColliders: {GetComponentsInChildren<Collider>().Length}\n");}
        /// <summary>
        /// Only runs in test mode. ok is true only if every probe below passes, and each result
        /// becomes a row in radial-physics.json.
        /// </summary>
        internal void VerifyRadialPhysics(){
            if(!Plugin.Testing)return;
            bool ok=true;var rows=new List<object>();
            foreach(var pad in layout.padDefinitions){
                // The probe sits inner−1 from the pad centre and 0.5 up; the ray must find no
                // floor within 3, so the tree well is open.
                Vector3 probe=V(pad.p)+Vector3.right*(pad.inner-1)+Vector3.up*.5f;
                bool treeWell=!Physics.Raycast(probe,Vector3.down,3,LayerIndex.world.mask,QueryTriggerInteraction.Ignore);
                ok&=treeWell;rows.Add(new{name=pad.name+" tree well",ok=treeWell});
            }
            // Every railing line is an intentionally open view slot. Sample only inside
            // one actual slot, not at an arbitrary "north/south" angle.
            foreach(float degrees in new[]{-18f,-162f}) foreach(float radius in new[]{50f,78f}){
                float radians=degrees*Mathf.Deg2Rad;
                // Four probes, at two angles and two radii, cast down from y 160 to y 100 and must
                // hit nothing.
                Vector3 probe=new Vector3(Mathf.Cos(radians)*radius,160,Mathf.Sin(radians)*radius);
                bool open=!Physics.Raycast(probe,Vector3.down,60,LayerIndex.world.mask,QueryTriggerInteraction.Ignore);
                ok&=open;rows.Add(new{name="Unbridged island gap "+degrees+" at "+radius,ok=open});
            }
            // The probe is 55% of the radius from the centre and 2 above. It must hit within 3 and
            // land within 0.2 of the islet's height.
            if(layout.floatingIslets!=null)foreach(var islet in layout.floatingIslets){var probe=V(islet.p)+Vector3.right*(islet.radius*.55f)+Vector3.up*2;bool aligned=Physics.Raycast(probe,Vector3.down,out RaycastHit hit,3,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)&&Mathf.Abs(hit.point.y-islet.p[1])<.2f;ok&=aligned;rows.Add(new{islet.name,ok=aligned});}
            if(layout.steppingRocks!=null)foreach(var rock in layout.steppingRocks){var probe=V(rock.p)+Vector3.up*2;bool aligned=Physics.Raycast(probe,Vector3.down,out RaycastHit hit,3,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)&&Mathf.Abs(hit.point.y-rock.p[1])<.2f;ok&=aligned;rows.Add(new{rock.name,ok=aligned});}
            if(layout.jumpConnections!=null)foreach(var j in layout.jumpConnections){
                // The point midway between lip and edge must have no floor within 4 below, so the
                // gap is real.
                var lateralProbe=(V(j.lip)+V(j.edge))*.5f+Vector3.up;
                bool lateral=!Physics.Raycast(lateralProbe,Vector3.down,4,LayerIndex.world.mask,QueryTriggerInteraction.Ignore);
                // The landing counts only if the surface found is almost flat, with a normal y
                // above 0.95.
                bool landing=Physics.Raycast(V(j.b)+Vector3.up,Vector3.down,out RaycastHit landingHit,2,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)&&landingHit.normal.y>.95f;
                // Both directions must succeed, so the link works as a round trip.
                bool reachable=VerifyJumpArc(V(j.a),V(j.b))&&VerifyJumpArc(V(j.b),V(j.a));
                ok&=lateral&&landing&&reachable;
                rows.Add(new{j.name,lateral,landing,reachable});
            }
            if(layout.steppingRocks!=null&&layout.steppingRocks.Length>1){
                for(int i=0;i<layout.steppingRocks.Length-1;i++){
                    var from=layout.steppingRocks[i];var to=layout.steppingRocks[i+1];
                    var direction=V(to.p)-V(from.p);direction.y=0;direction.Normalize();
                    // Take-off and landing sit 0.7 inside each rock's edge along the flat
                    // direction between centres. Example: a rock of radius 2 gives a point 1.3
                    // from its centre.
                    Vector3 start=V(from.p)+direction*(from.radius-.7f);
                    Vector3 landing=V(to.p)-direction*(to.radius-.7f);
                    bool valid=VerifyJumpArc(start,landing)&&VerifyJumpArc(landing,start);
                    ok&=valid;rows.Add(new{name="Stepping rock gap "+i,ok=valid});
                }
                foreach(var pad in layout.padDefinitions){
                    if(pad.name!="Market Bough")continue;
                    // Only the first and last rocks are tested against the Market Bough pad, whose
                    // take-off point is 1 inside its radius.
                    foreach(int index in new[]{0,layout.steppingRocks.Length-1}){
                        var rock=layout.steppingRocks[index];
                        var direction=V(rock.p)-V(pad.p);direction.y=0;direction.Normalize();
                        Vector3 start=V(pad.p)+direction*(pad.radius-1f);
                        Vector3 landing=V(rock.p)-direction*(rock.radius-.7f);
                        bool valid=VerifyJumpArc(start,landing)&&VerifyJumpArc(landing,start);
                        ok&=valid;rows.Add(new{name="Market / stepping loop entry "+index,ok=valid});
                    }
                }
            }
            foreach(var route in layout.routes)for(int i=1;i<route.points.Length;i++){
                // The midpoint of each route segment, 0.8 up, must find floor within 3, so every
                // span has a deck under it.
                var p=(V(route.points[i-1])+V(route.points[i]))*.5f+Vector3.up*.8f;
                bool bridge=Physics.Raycast(p,Vector3.down,3,LayerIndex.world.mask,QueryTriggerInteraction.Ignore);
                ok&=bridge;rows.Add(new{name=route.kind+" bridge segment",ok=bridge});
            }
            File.WriteAllText(Path.Combine(Plugin.Folder,"radial-physics.json"),JsonConvert.SerializeObject(new{ok,rows},Formatting.Indented));
            Plugin.Log.LogInfo($"WRT TEST radial physical openings and bridges={ok}");
        }
        /// <summary>
        /// Simulates a Commando jump at base move speed and jump power along the flat direction, in
        /// 60 steps of 0.025 s (1.5 s). It sweeps a slightly thinner human hull between positions.
        /// If the flat direction is zero, Normalize leaves it zero and the jump is straight up.
        /// </summary>
        bool VerifyJumpArc(Vector3 start,Vector3 landing){
            HullDef hull=HullDef.Find(HullClassification.Human);
            var body=Assets.Load<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").GetComponent<CharacterBody>();
            float jump=body.baseJumpPower;float speed=body.baseMoveSpeed;
            var direction=landing-start;direction.y=0;direction.Normalize();
            Vector3 velocity=direction*speed+Vector3.up*jump;
            // Starting 0.18 above the take-off point keeps the first sweep clear of the floor it
            // starts on.
            Vector3 previous=start+Vector3.up*.18f;
            bool cleared=false;
            for(int i=1;i<=60;i++){
                float t=i*.025f;
                Vector3 current=start+Vector3.up*.18f+velocity*t+Physics.gravity*(.5f*t*t);
                Vector3 motion=current-previous;
                Vector3 bottom=previous+Vector3.up*(hull.radius+.08f);
                Vector3 top=previous+Vector3.up*(hull.height-hull.radius+.08f);
                float radius=hull.radius*.9f;
                if(Physics.CapsuleCast(bottom,top,radius,motion.normalized,out RaycastHit hit,motion.magnitude,LayerIndex.world.mask,QueryTriggerInteraction.Ignore))
                    return cleared&&i>15&&hit.normal.y>.8f&&Vector3.Distance(hit.point,landing)<9f;
                cleared|=t>.15f;
                previous=current;
            }
            // No contact within 1.5 s counts as a failure.
            return false;
        }
        /// <summary>
        /// Renders views into a 1500×950 texture and writes one PNG per view. A post-process layer
        /// is added only if PostProcessResources can be found.
        /// </summary>
        void Capture(){var go=Child("Validation camera");var cam=go.AddComponent<Camera>();cam.depthTextureMode=DepthTextureMode.Depth;cam.fieldOfView=65;cam.nearClipPlane=.15f;cam.farClipPlane=3500;cam.allowHDR=true;cam.renderingPath=RenderingPath.DeferredShading;cam.clearFlags=CameraClearFlags.Skybox;var resources=Resources.FindObjectsOfTypeAll<PostProcessResources>();Plugin.Log.LogInfo($"WRT camera post resources={resources.Length}");if(resources.Length>0){var l=go.AddComponent<PostProcessLayer>();l.volumeLayer=LayerIndex.postProcess.mask;l.volumeTrigger=go.transform;l.Init(resources[0]);l.OnGlobalVolumesDirty();l.OnVolumeSettingsChanged();}var rt=new RenderTexture(1500,950,24,RenderTextureFormat.ARGB32);rt.Create();cam.targetTexture=rt;
            // Slots 6 to 32 are filled below in fixed positions, so the array is covered exactly
            // when the layout supplies six capture views and targets.
            var eyes=new Vector3[layout.captureViews.Length+27];var looks=new Vector3[eyes.Length];for(int i=0;i<layout.captureViews.Length;i++){eyes[i]=V(layout.captureViews[i]);looks[i]=V(layout.captureTargets[i]);}
            eyes[6]=new Vector3(30,122,-112);looks[6]=new Vector3(65,70,-112);
            eyes[7]=new Vector3(17,133,-124);looks[7]=new Vector3(2,180,-75);
            eyes[8]=new Vector3(70,185,-125);looks[8]=new Vector3(0,147,0);
            eyes[9]=new Vector3(22,126,7);looks[9]=new Vector3(0,142,0);
            eyes[10]=new Vector3(45,125,-62);looks[10]=new Vector3(0,119,0);
            eyes[11]=new Vector3(40,129,-90);looks[11]=new Vector3(0,121,-62);
            eyes[12]=new Vector3(37,159,-85);looks[12]=new Vector3(62,155,-20);
            eyes[13]=new Vector3(25,125.5f,-5);looks[13]=new Vector3(17.5f,125,1f);
            eyes[14]=new Vector3(30,125,-125);looks[14]=new Vector3(400,150,-400);
            eyes[15]=new Vector3(-140,145,27);looks[15]=new Vector3(-61,152,88);
            eyes[16]=new Vector3(131,142,20);looks[16]=new Vector3(67,166,92);
            eyes[17]=new Vector3(-8,140,-180);looks[17]=new Vector3(6,165,-103);
            eyes[18]=V(layout.floatingCrystals[0].p)+new Vector3(10,3,-15);
            looks[18]=V(layout.floatingCrystals[0].p);
            eyes[19]=new Vector3(121,127,0);looks[19]=new Vector3(235,202,80);
            eyes[20]=new Vector3(-96,127,87);looks[20]=new Vector3(-218,360,126);
            eyes[21]=new Vector3(60,161,-182);looks[21]=new Vector3(0,127,-112);
            eyes[22]=new Vector3(-159,161,-69);looks[22]=new Vector3(-137,123,-40);
            eyes[23]=new Vector3(135,130,-90);looks[23]=new Vector3(135,1000,-91);
            eyes[24]=new Vector3(92,172,-212);looks[24]=new Vector3(14,157,-157);
            eyes[25]=new Vector3(80,165,-95);looks[25]=new Vector3(0,175,0);
            eyes[26]=new Vector3(12,134,-66);looks[26]=new Vector3(0,125,-77);
            // These views need at least two tree lanterns: one frames the midpoint of the first
            // two, the other the second-to-last lantern.
            var tl=(V(layout.treeLanterns[0].p)+V(layout.treeLanterns[1].p))*.5f;
            eyes[27]=tl+new Vector3(13,1,-15);looks[27]=tl+Vector3.up*1.2f;
            var last=V(layout.treeLanterns[layout.treeLanterns.Length-2].p);
            eyes[28]=last+new Vector3(8,-2,-11);looks[28]=last+Vector3.up;
            // Views 29 to 31 stand at view 0's eye and look 80 units along −x, +x and −z.
            eyes[29]=eyes[0];looks[29]=eyes[29]+new Vector3(-80,8,0);
            eyes[30]=eyes[0];looks[30]=eyes[30]+new Vector3(80,8,0);
            eyes[31]=eyes[0];looks[31]=eyes[31]+new Vector3(0,5,-80);
            eyes[32]=new Vector3(-75,170,165);looks[32]=new Vector3(0,150,0);
            // View 3 uses a 40° field of view and the rest 65°. The post layer is prepared before
            // each render, and the pixels are read back from rt through RenderTexture.active.
            for(int i=0;i<eyes.Length;i++){cam.orthographic=false;cam.fieldOfView=i==3?40:65;go.transform.position=eyes[i];go.transform.LookAt(looks[i]);var pp=cam.GetComponent<PostProcessLayer>();if(pp){PrepareAntialiasing(pp);pp.OnGlobalVolumesDirty();pp.OnVolumeSettingsChanged();}cam.Render();if(pp){var fogSettings=pp.GetSettings<RampFog>();Plugin.Log.LogInfo($"WRT fog enabled={fogSettings.enabled.value} intensity={fogSettings.fogIntensity.value}");}RenderTexture.active=rt;var tex=new Texture2D(1500,950,TextureFormat.RGB24,false);tex.ReadPixels(new Rect(0,0,1500,950),0,0);tex.Apply();File.WriteAllBytes(Path.Combine(Plugin.Folder,"unity-view-"+i+".png"),tex.EncodeToPNG());UnityEngine.Object.Destroy(tex);}RenderTexture.active=null;cam.targetTexture=null;rt.Release();UnityEngine.Object.Destroy(rt);UnityEngine.Object.Destroy(go);}
        /// <summary>
        /// Draws a capsule the size of the human hull at scaleReference and writes one image beside
        /// it. Nothing is drawn without a graphics device.
        /// </summary>
        internal void CaptureScale(CharacterBody player){if(SystemInfo.graphicsDeviceType==GraphicsDeviceType.Null)return;
            var go=Child("Validation camera | actual survivor scale");var cam=go.AddComponent<Camera>();
            cam.depthTextureMode=DepthTextureMode.Depth;cam.fieldOfView=60;cam.nearClipPlane=.1f;cam.farClipPlane=3500;cam.allowHDR=true;cam.renderingPath=RenderingPath.DeferredShading;cam.clearFlags=CameraClearFlags.Skybox;
            var resources=Resources.FindObjectsOfTypeAll<PostProcessResources>();
            if(resources.Length>0){var l=go.AddComponent<PostProcessLayer>();l.volumeLayer=LayerIndex.postProcess.mask;l.volumeTrigger=go.transform;l.Init(resources[0]);l.OnGlobalVolumesDirty();l.OnVolumeSettingsChanged();}
            var reference=V(layout.scaleReference);var hull=HullDef.Find(HullClassification.Human);
            var marker=GameObject.CreatePrimitive(PrimitiveType.Capsule);marker.name="Validation only | native human hull";marker.transform.position=reference+Vector3.up*(hull.height*.5f);
            // Unity's capsule primitive is 2 tall with radius 0.5, so a scale of (2r, h/2, 2r)
            // matches the hull. Centring it at h/2 puts its base on the reference point; its
            // collider is disabled.
            marker.transform.localScale=new Vector3(hull.radius*2,hull.height*.5f,hull.radius*2);marker.GetComponent<Renderer>().sharedMaterial=materials[13];marker.GetComponent<Collider>().enabled=false;
            Plugin.Log.LogInfo($"WRT TEST native human reference height={hull.height} radius={hull.radius}");
            go.transform.position=reference+new Vector3(-5,3.2f,-8);go.transform.LookAt(reference+new Vector3(2,2,9));
            var texture=new RenderTexture(1500,950,24,RenderTextureFormat.ARGB32);texture.Create();cam.targetTexture=texture;cam.Render();
            RenderTexture.active=texture;var pixels=new Texture2D(1500,950,TextureFormat.RGB24,false);pixels.ReadPixels(new Rect(0,0,1500,950),0,0);pixels.Apply();File.WriteAllBytes(Path.Combine(Plugin.Folder,"survivor-scale.png"),pixels.EncodeToPNG());
            RenderTexture.active=null;cam.targetTexture=null;texture.Release();UnityEngine.Object.Destroy(texture);UnityEngine.Object.Destroy(pixels);UnityEngine.Object.Destroy(go);UnityEngine.Object.Destroy(marker);
        }
        /// <summary>
        /// Stored camera and layer values are restored only for objects still alive. SMAA quality
        /// is put back before the mode, shadow settings only if Atmosphere saved them, and every
        /// living owned asset is destroyed.
        /// </summary>
        void OnDestroy(){foreach(var pair in previousFarPlanes)if(pair.Key)pair.Key.farClipPlane=pair.Value;foreach(var pair in previousSmaaQuality)if(pair.Key)pair.Key.subpixelMorphologicalAntialiasing.quality=pair.Value;foreach(var pair in previousAntialiasing)if(pair.Key)pair.Key.antialiasingMode=pair.Value;foreach(var pair in previousDepthModes)if(pair.Key)pair.Key.depthTextureMode=pair.Value;if(qualityConfigured){QualitySettings.shadowDistance=previousShadowDistance;QualitySettings.shadowCascades=previousCascades;QualitySettings.shadowResolution=previousShadowResolution;}foreach(var o in owned)if(o)UnityEngine.Object.Destroy(o);}
    }
}
