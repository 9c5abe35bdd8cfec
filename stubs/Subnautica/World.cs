// Stand-in for the game's starting world: the scene Subnautica starts a new game with.
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player main;

    private void Awake() => main = this;
}

public static class SubnauticaWorld
{
    /// <summary>Builds the plain world a new game starts with: the player.</summary>
    public static void Create()
    {
        var player = new GameObject("Player");
        player.AddComponent<Player>();
    }
}
