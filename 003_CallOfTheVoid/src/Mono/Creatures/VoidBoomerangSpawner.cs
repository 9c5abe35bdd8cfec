/*
 * Creates one Void Boomerang at its own position the first time the player is within 400 units,
 * checking distance about three times a second instead of every physics step.
 */
using UnityEngine;

namespace CallOfTheVoid.Mono.Creatures;
internal class VoidBoomerangSpawner : MonoBehaviour
{
    /// <summary>
    /// Once true, FixedUpdate returns at once, so each spawner instance creates at most one
    /// creature.
    /// </summary>
    private bool _hasSpawned = false;
    private float _timestep = 1/3f;

    private Transform _playerTransform;

    public void Start()
    {
        _playerTransform = Player.main.transform;
    }

    private void FixedUpdate()
    {
        if (_hasSpawned)
            return;

        // At a 0.02 s fixed step, the 1/3 s timer runs for 17 ticks before each check.
        if (_timestep > 0)
        {
            _timestep -= Time.deltaTime;
            return;
        }

        _timestep = 1 / 3f;

        if (Vector3.Distance(_playerTransform.position, transform.position) <= 400f)
        {
            var newBoomerang = GameObject.Instantiate(CreaturePatcher.Voidboomerang.Prefab);
            newBoomerang.transform.position = transform.position;
            _hasSpawned = true;
        }
    }
}
