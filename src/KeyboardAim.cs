/*
 * The Update patch stores the updater being run in a static field. While that field is set, the
 * ForceSetInputProfile prefix passes the ability and direction flags to apply, which may rewrite
 * the angle byte before the original runs. apply keeps state per updater: the directions held, the
 * directions pressed during the current ability hold, and whether the keys or the mouse own the
 * aim. The angle byte comes from the game's own vector conversion, reached by reflection. Calls to
 * ForceSetInputProfile outside an updater's Update are left unchanged.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace SuperBoplBattle {
    // A direction pressed while an ability is held is aimed and fired along by keyboard and mouse players. Mouse aim and gamepads are never changed, and a direction held on its own moves.
    public static class KeyboardAim {
        /// <summary>
        /// Weak keys, so an updater the game drops takes its state with it.
        /// </summary>
        private static readonly ConditionalWeakTable<InputUpdater, State> states = new ConditionalWeakTable<InputUpdater, State>();

        /// <summary>
        /// Accessors for private fields of the updater and for a static method of Player's nested
        /// InputProfile type, which is invoked with a null target.
        /// </summary>
        private static readonly AccessTools.FieldRef<InputUpdater, Vector2> mousePos = AccessTools.FieldRefAccess<InputUpdater, Vector2>("mousePos");
        private static readonly AccessTools.FieldRef<InputUpdater, Player> linkedPlayer = AccessTools.FieldRefAccess<InputUpdater, Player>("linkedPlayer");
        private static readonly MethodInfo angleByte = AccessTools.Method(AccessTools.Inner(typeof(Player), "InputProfile"), "JoyStickAngleByteFromVector");

        // How far the mouse must move, in pixels, for it to be taken as picked up again; anything less is the mouse at rest.
        private const float mouseMoved = 0.25f;

        // The updater whose input is being read at the moment, set around its Update so the profile patch knows whose input it is.
        public static InputUpdater updating;

        /// <summary>
        /// held is last frame's direction mask, and fresh holds directions pressed during the
        /// current hold that are still down. aiming is whether an ability was held last frame, and
        /// keys is whether the keys own the aim. direction is the last aim and starts pointing
        /// right.
        /// </summary>
        private class State {
            public bool keys;
            public int held;
            public int fresh;
            public bool aiming;
            public Vector2 mouse;
            public Vector2 direction = Vector2.right;
        }

        public static void apply(InputUpdater updater, bool ability0, bool ability1, bool ability2, bool up, bool left, bool down, bool right, ref byte angle) {
            Player linked = linkedPlayer.Invoke(updater);
            if (!Features.keyboardAim.Value || linked == null || !linked.UsesKeyboardAndMouse) {
                return;
            }

            State state = states.GetOrCreateValue(updater);
            Vector2 mouse = mousePos.Invoke(updater);
            // The comparison is squared, so 0.25 px becomes 0.0625 and no square root is needed.
            bool mouseMovedNow = (mouse - state.mouse).sqrMagnitude > mouseMoved * mouseMoved;
            state.mouse = mouse;

            // Direction bits: up 1, left 2, down 4, right 8; up with right gives 9.
            int keys = (up ? 1 : 0) | (left ? 2 : 0) | (down ? 4 : 0) | (right ? 8 : 0);
            bool aiming = ability0 || ability1 || ability2;
            // Only directions newly down this frame count; e.g. held 1 and now 9 gives pressed 8.
            int pressed = keys & ~state.held;
            bool starting = aiming && !state.aiming;
            // A new ability hold forgets the directions from the last one.
            if (starting) {
                state.fresh = 0;
            }
            if (aiming) {
                // Only presses made while an ability is held are added, so a direction already
                // held for moving does not aim.
                state.fresh |= pressed;
            }
            // Released directions drop out at once.
            state.fresh &= keys;
            state.held = keys;
            state.aiming = aiming;

            // A direction pressed while an ability is held hands aiming to the keys. Once no such direction is held, moving the mouse or pressing an ability again hands it back to the mouse.
            if (pressed != 0 && aiming) {
                state.keys = true;
            } else if (state.keys && state.fresh == 0 && (mouseMovedNow || starting)) {
                state.keys = false;
            }
            if (!state.keys) {
                return;
            }

            // Example: fresh 9 gives (1, 1), normalised to about (0.707, 0.707). Left with right
            // cancels to zero, which keeps the previous direction.
            float x = ((state.fresh & 8) != 0 ? 1f : 0f) - ((state.fresh & 2) != 0 ? 1f : 0f);
            float y = ((state.fresh & 1) != 0 ? 1f : 0f) - ((state.fresh & 4) != 0 ? 1f : 0f);
            if (x != 0f || y != 0f) {
                state.direction = new Vector2(x, y).normalized;
            }
            // The byte written through ref replaces the angle the game was about to store.
            angle = (byte)angleByte.Invoke(null, new object[] { (Vec2) state.direction });
        }
    }

    // Brackets an updater's reading of a player's input, so the profile patch only acts on the input being read.
    [HarmonyPatch(typeof(InputUpdater), "Update")]
    public static class KeyboardAimUpdatePatch {
        [HarmonyPrefix]
        private static void prefix(InputUpdater __instance) {
            KeyboardAim.updating = __instance;
        }

        /// <summary>
        /// A finalizer runs even if Update throws, so the stored updater never stays set after the
        /// call.
        /// </summary>
        [HarmonyFinalizer]
        private static void finalizer() {
            KeyboardAim.updating = null;
        }
    }

    [HarmonyPatch(typeof(Player), "ForceSetInputProfile")]
    public static class KeyboardAimProfilePatch {
        [HarmonyPrefix]
        private static void prefix(bool __3, bool __4, bool __5, ref byte __6, bool __7, bool __8, bool __9, bool __10) {
            if (KeyboardAim.updating == null) {
                return;
            }
            KeyboardAim.apply(KeyboardAim.updating, __3, __4, __5, __7, __8, __9, __10, ref __6);
        }
    }
}
