using System.Collections;
using UnityEngine;
using UWE;

namespace CallOfTheVoid.Mono.Creatures
{
    public class VoidBoomerangSpawner : MonoBehaviour
    {
        #region[Methods]

        private IEnumerator Start()
        {
            var task = PrefabDatabase.GetPrefabAsync("VoidBoomerang");
            yield return task;

            // If the lookup fails pleth is null and Instantiate will throw.
            task.TryGetPrefab(out var pleth);


            // Spawns 40 fish within a 30 m sphere, then removes the spawner so this runs once.
            for (var i = 0; i < 40; i++)
            {
                Instantiate(pleth, this.transform.position + Random.insideUnitSphere * 30, Quaternion.identity);
            }

            Destroy(this.gameObject);

            yield break;
        }

        #endregion
    }
}
