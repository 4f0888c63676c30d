/*
 * Handles pointer clicks on one ability grid icon and fades that icon's images. grid and index are
 * set by whoever adds the component, and fadeImages and fadeDefaults must match index for index.
 */
namespace SuperBoplBattle;

using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A click on one of the ability grid's icons: a left click selects, a right click bans.
public class ClickHandler : MonoBehaviour, IPointerClickHandler
{
	public AbilityGrid grid;
	public int index;
	// the images that fade with their card's value, and their colours when not faded.
	public Image[] fadeImages;
	public Color[] fadeDefaults;

	/// <summary>
	/// Starts false, so a first setFaded(false) changes nothing and the images keep their current
	/// colours.
	/// </summary>
	bool faded;

	// fades or restores every fade image; called only on change, since the grid may
	// be refreshed every frame.
	public void setFaded(bool value)
	{
		if (value == faded) return;
		faded = value;
		for (int i = 0; i < fadeImages.Length; ++i)
			fadeImages[i].color = value ? fade(fadeDefaults[i]) : fadeDefaults[i];
	}

	// a qualitative fade: the colour is made more grayscale and dimmed, and its alpha
	// lowered, rather than alpha-only.
	static Color fade(Color color)
	{
		var gray = color.grayscale;
		// Pure red (1, 0, 0) has a grayscale of about 0.3, so red becomes (1 + (0.3 - 1) × 0.3) ×
		// 0.8 ≈ 0.63, green about 0.07, and alpha 0.6.
		return new(dim(color.r, gray), dim(color.g, gray), dim(color.b, gray), color.a * .6f);
	}

	static float dim(float channel, float gray)
		=> Mathf.Lerp(channel, gray, .3f) * .8f;

	// a left click selects and closes the grid, for a keyboard and mouse player; a right
	// click toggles the ban on this ability, or on all of them from the first icon.
	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left) {
			// Left clicks are ignored unless the grid's player uses keyboard and mouse.
			if (!grid.csb.UseskeyboardMouse) return;
			grid.SelectedIcon = index;
			grid.CloseGrid();
		} else if (eventData.button == PointerEventData.InputButton.Right) {
			if (!Features.bans.Value) return;
			var names = grid.abilityIcons.sprites;
			// From the first icon, a right click bans every ability if any is still allowed, and
			// allows them all if every one is banned.
			if (index == 0) BannedAbilities.setAllIn(grid.abilityIcons, !BannedAbilities.allBanned(grid.abilityIcons));
			else BannedAbilities.toggle(names[index + 1].name);
		}
	}
}
