// Stand-in for the game's own types (RoR2, RoR2.Navigation, RoR2.ContentManagement, RoR2.UI): plain
// data holders with only the members that the mod and its host use.
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public int mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 8 };
        public static readonly LayerIndex collideWithCharacterHullOnly = new LayerIndex { intVal = 9 };
        public static readonly LayerIndex postProcess = new LayerIndex { intVal = 10 };
    }

    public enum HullClassification { Human, Golem, BeetleQueen, Count }

    [Flags]
    public enum HullMask { None = 0, Human = 1, Golem = 2, BeetleQueen = 4 }

    public struct HullDef
    {
        public float radius, height;

        // Each hull is wider and taller than the one before it.
        static readonly HullDef[] hulls =
        {
            new HullDef { radius = .5f, height = 2 },
            new HullDef { radius = 1.5f, height = 4.5f },
            new HullDef { radius = 4, height = 9 },
        };

        public static HullDef Find(HullClassification hull) => hulls[(int)hull];
    }

    public sealed class SerializableBitArray
    {
        readonly byte[] bytes;
        public SerializableBitArray(int length) { bytes = new byte[(length + 7) / 8]; }

        public bool this[int index]
        {
            get => (bytes[index >> 3] & 1 << (index & 7)) != 0;
            set { if (value) bytes[index >> 3] |= (byte)(1 << (index & 7)); else bytes[index >> 3] &= (byte)~(1 << (index & 7)); }
        }
    }

    public enum TeamIndex { None, Player }

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
        public GameObject dioramaPrefab;
    }

    public class UnlockableDef : ScriptableObject { public string cachedName; }
    public class DccsPool : ScriptableObject { }
    public class SpawnCard : ScriptableObject { }
    public class InteractableSpawnCard : SpawnCard { }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight;
    }

    public struct RangeFloat { public float min, max; }

    public class CharacterBody : MonoBehaviour { public float baseJumpPower, baseMoveSpeed; }

    public class UnlockableGranter : MonoBehaviour
    {
        public UnlockableDef unlockableDef;
        public string unlockableString;
    }

    public class JumpVolume : MonoBehaviour
    {
        public TeamIndex acceptTeam;
        public float time;
        public Vector3 jumpVelocity;
        public bool AllowAirControl, disableFallDamage;
        public string jumpSoundString;
        public UnityEvent<CharacterBody> onJump;
    }

    public class MapZone : MonoBehaviour
    {
        public enum TriggerType { TriggerExit, TriggerEnter }
        public enum ZoneType { OutOfBounds }
        public TriggerType triggerType;
        public ZoneType zoneType;
    }

    public class SceneInfo : MonoBehaviour
    {
        NodeGraph groundNodesAsset, airNodesAsset;
    }

    public class ClassicStageInfo : MonoBehaviour
    {
        public class BonusInteractibleCreditObject { }
        public int sceneDirectorInteractibleCredits, sceneDirectorMonsterCredits;
        public BonusInteractibleCreditObject[] bonusInteractibleCreditObjects;
        DccsPool monsterDccsPool, interactableDccsPool;
        public void SetMonsterDCCSP(DccsPool pool) => monsterDccsPool = pool;
        public void SetInteractableDCCSP(DccsPool pool) => interactableDccsPool = pool;
    }

    public class SpawnPoint : MonoBehaviour { }
    public class DirectorCore : MonoBehaviour { }

    public class SceneDirector : MonoBehaviour
    {
        public bool usePlacedSpawnPoints;
        public SpawnCard teleporterSpawnCard;
        public DirectorCard lumerianEgg;
        public float expRewardCoefficient, eliteBias, spawnDistanceMultiplier;
    }

    public class CombatDirector : MonoBehaviour
    {
        public string customName;
        public float creditMultiplier, minSeriesSpawnInterval, maxSeriesSpawnInterval, minRerollSpawnInterval, maxRerollSpawnInterval;
        public RangeFloat[] moneyWaveIntervals;
        public bool skipSpawnIfTooCheap;
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }
        public SceneDef sceneDef;
        void OnEnable() => instance = this;
    }

    public class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance { get; private set; }
        void OnEnable() => instance = this;
    }

    public sealed class RampFog : PostProcessEffectSettings
    {
        public ParameterOverride<float> fogIntensity = new(), fogPower = new(), fogZero = new(), fogOne = new(),
            fogHeightStart = new(), fogHeightEnd = new(), fogHeightIntensity = new(), skyboxStrength = new();
        public ParameterOverride<Color> fogColorStart = new(), fogColorMid = new(), fogColorEnd = new();
    }
}

namespace RoR2.Navigation
{
    [Flags]
    public enum NodeFlags { None = 0, NoCeiling = 1, TeleporterOK = 2, NoChestSpawn = 4, NoShrineSpawn = 8 }

    public class NodeGraph : ScriptableObject
    {
        public struct NodeIndex
        {
            public int nodeIndex;
            public NodeIndex(int nodeIndex) { this.nodeIndex = nodeIndex; }
        }

        public struct LinkListIndex
        {
            public int index;
            public uint size;
        }

        public struct Node
        {
            public Vector3 position;
            public LinkListIndex linkListIndex;
            public HullMask forbiddenHulls;
            public SerializableBitArray lineOfSightMask;
            public NodeFlags flags;
            public byte gateIndex;
        }

        public struct Link
        {
            public NodeIndex nodeIndexA, nodeIndexB;
            public float distanceScore, maxSlope, minJumpHeight;
            public int hullMask, jumpHullMask;
            public byte gateIndex;
        }

        Node[] nodes = new Node[0];
        Link[] links = new Link[0];

        // The game prepares its lookups here once the arrays are filled; the stand-in keeps them as they are.
        void Awake() { }
    }
}

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    /// <summary>
    /// In the game this collection also keeps a name for each asset; here it is a plain list that
    /// records no names.
    /// </summary>
    public class NamedAssetCollection<T> : List<T>
    {
        public void Add(T[] assets) => AddRange(assets);
    }

    public class ContentPack
    {
        public readonly NamedAssetCollection<SceneDef> sceneDefs = new NamedAssetCollection<SceneDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();

        /// <summary>
        /// The game's ContentPack holds many more asset collections and its Copy moves them all;
        /// this stub has just scene and unlockable definitions, so only those two lists are copied.
        /// </summary>
        public static void Copy(ContentPack from, ContentPack to)
        {
            to.sceneDefs.Clear();
            to.sceneDefs.AddRange(from.sceneDefs);
            to.unlockableDefs.Clear();
            to.unlockableDefs.AddRange(from.unlockableDefs);
        }
    }

    public class ContentStepArgs
    {
        public float progress;
        public void ReportProgress(float value) => progress = value;
    }

    public class LoadStaticContentAsyncArgs : ContentStepArgs { }
    public class GetContentPackAsyncArgs : ContentStepArgs { public readonly ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ContentStepArgs { }

    /// <summary>
    /// The game declares collectContentPackProviders as an event that only the game can raise; here
    /// it is a public delegate field, which lets the host invoke it directly.
    /// </summary>
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        // The host calls it to gather the providers.
        public static Action<AddContentPackProviderDelegate> collectContentPackProviders;
    }
}

namespace RoR2.UI
{
    // The logbook's stage page: it shows a stage by instantiating its diorama prefab and activating the copy.
    public static class LogBook
    {
        public static GameObject ShowStage(SceneDef stage)
        {
            GameObject view = UnityEngine.Object.Instantiate(stage.dioramaPrefab);
            view.SetActive(true);
            return view;
        }
    }
}
