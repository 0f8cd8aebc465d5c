using System.Reflection;
using UnityEngine.AddressableAssets;

namespace WetlandRooftops
{
    internal static class Assets
    {
        /// <summary>
        /// The game's asset at the given address.
        /// </summary>
        internal static T Load<T>(string key)
        {
            return Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
        }

        /// <summary>
        /// Sets a non-public field that the game leaves no other way to fill.
        /// </summary>
        internal static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Calls a non-public method without arguments.
        /// </summary>
        internal static void Call(object target, string method)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
        }
    }
}
