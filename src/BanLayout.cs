/*
 * Records one ability grid's original and shrunk layouts and whether bans are applied.
 */
using UnityEngine;

namespace SuperBoplBattle;

public class BanLayout
{
    public bool bans;
    public Vector2[] original;
    public Vector2[] shrunk;
    public float originalSize;
    public float shrunkSize;
    public GameObject row;
}
