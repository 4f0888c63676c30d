/*
 * Declares CardFrame, a MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperBoplBattle;
public class CardFrame : MonoBehaviour {}
