/*
 * Player component whose only state is whether the player is in a menu.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public bool inMenu;
}
