/*
 * On its first enable only, adds a child object that keeps this object's local placement and has a
 * StageWorld component on it build the diorama.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Rendering;

namespace WetlandRooftops
{
    public sealed class DioramaView : MonoBehaviour
    {
        private bool built;

        private void OnEnable()
        {
            if (built)
                return;
            built = true;

            GameObject diorama = new GameObject("The village in miniature");
            diorama.transform.SetParent(transform, false);
            diorama.AddComponent<StageWorld>().BuildDiorama();
        }
    }
}
