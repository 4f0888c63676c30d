/*
 * Kinds of settings-editor entry, implicitly numbered 0 (Bars) through 5 (Range).
 */
using UnityEngine;

namespace SuperBoplBattle;

public enum EntryKind { Bars, Toggle, Choice, Stepper, Track, Range }
