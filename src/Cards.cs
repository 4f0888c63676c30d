/*
 * Builds the settings screen's cards from Unity UI pieces: a framed card with a title, a fixed
 * control area and a randomized control area, plus the dice button and option pill that switch a
 * card's random entry. Every changing part adds a closure to the shared refreshers list, and each
 * closure remembers the last state it applied, so repeated refreshes touch the UI only when
 * something changes. Every focusable control is registered with nav, and each Range entry built is
 * also collected in ranges. Grid titles are gathered as cards are built and then sized together by
 * one refresher once they all have a width.
 */
namespace SuperBoplBattle;

using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Dressing for the cards: what holds focus and what paints the border, the hold-for-random
// dice, and the pills a two-way toggle becomes. The control logic all still lives in
// Controls.cs, next to the entry it drives.
public class Cards(PadNav nav, List<Action> refreshers, List<SettingsEntry> ranges)
{
	// the two strip heights. A card keeps the strip's height and width and gains the
	// informational sub-text when it has some, so every card lines up in the row.
	public const float height = 64f;
	/// <summary>
	/// With 8 of padding top and bottom, a 4 gap and a 28 sub-text strip, a stacked grid title's
	/// band is at most 100 - 16 - 4 - 28 = 52 high.
	/// </summary>
	public const float gridHeight = 100f;
	// the height of the strip's own rows: the randomized controls, the pills, the title.
	const float rowHeight = 44f;
	// the width the title gives up, and the gap that keeps it off the figures that
	// follow, so grid cards line their figures up along a record.
	const float titleWidth = 230f;
	const float titlePad = 8f;
	// the sub-text's strip and type size, sized so a line of it plus the title's largest
	// type fit inside the normal strip's height.
	const float subHeight = 28f;
	const float subFont = 16f;
	const float subGap = 4f;
	// where a stacked grid title clears the sub-text: padding, the strip, and its gap.
	const float subTop = titlePad + subHeight + subGap;
	const float left = 18f;     // the title's left edge
	const float right = 10f;    // the controls' right edge
	const float titleShare = .3f;   // each card's title holds this share of the strip
	const float infoShare = .42f;   // a randomized control's info text, above its pill
	// the randomized option's control row: a square with pips, and the white pill it
	// shares a section with.
	const float diceSize = 44;
	const float pipSize = 8;
	const float pipOffset = 11;
	const float pillWidth = 150;
	const float pillHeight = 38;
	const float switchWidth = 96;
	const float entryGap = 16;
	// the title's type size: what it takes when one line holds it at the largest size
	// that shape's height allows, and what a sentence is shrunk to so it still fits.
	const float titleMax = 24;
	const float titleMin = 12;
	const float titleFloor = 18; // below this a card row gets wider before the title shrinks
	// every grid title taking the smallest size any of them needs, decided once they are
	// all laid out rather than per card, so one long title does not shrink the rest.
	bool titlesSized;
	/// <summary>
	/// titles and titleInfos are parallel lists, appended together in card, so index i in one
	/// always matches index i in the other; titleInfos[i] says whether that title must leave room
	/// for a sub-text strip below it.
	/// </summary>
	readonly List<TextMeshProUGUI> titles = [];
	readonly List<bool> titleInfos = [];

	// a target shows and takes input only while enabled; otherwise its surface fades
	// out over the given background.
	public void gate(RectTransform target, Func<bool> enabled, Color background)
	{
		var group = target.gameObject.AddComponent<CanvasGroup>();
		var fade = target.gameObject.AddComponent<FlatFade>();
		fade.background = background;
		// shown starts at -1, which the 0/1 state never equals, so the first refresh always
		// applies the state; after that the closure returns early until enabled() changes.
		var shown = -1;
		refreshers.Add(() => {
			var now = enabled();
			if ((now ? 1 : 0) == shown) return;
			shown = now ? 1 : 0;
			fade.set(!now);
			// With blocksRaycasts off, pointer rays pass through the faded target, and with
			// interactable off its selectables stop reacting.
			group.interactable = now;
			group.blocksRaycasts = now;
		});
	}

	// a sync client's control loses its raycast while the host's round is setting it,
	// so it cannot be clicked at all while it only follows the host.
	public void hold(RectTransform target, SettingsEntry entry)
	{
		if (!entry.synced) return;                   // only synced entries follow the host
		var group = target.gameObject.AddComponent<CanvasGroup>();
		var shown = -1;
		refreshers.Add(() => {
			var following = OnlineSync.following ? 1 : 0;
			if (following == shown) return;
			shown = following;
			// Unlike gate, nothing fades here; only interactable and blocksRaycasts flip, both off
			// while OnlineSync.following is set and both back on when it clears.
			group.interactable = following == 0;
			group.blocksRaycasts = following == 0;
		});
	}

	// one settings card in the mounted strip: the title on the left, a randomized option
	// in the middle, and the fixed control on the right. Keyboard and controller
	// navigation reaches the whole card; each control's hover sentence describes its own
	// part. Grid cards also reserve the width and height to state what the option
	// changes, so a choice still reads beside its value.
	public RectTransform card(RectTransform parent, SettingCard item, bool grid)
	{
		RectTransform rect = UiKit.frame(parent, item.title, UiKit.cardFill, 3, out Image border);
		rect.gameObject.AddComponent<CardFrame>();
		// A card counts as randomized only when it has a random entry and that entry reads exactly
		// 1; a card without a random entry always shows its fixed controls.
		bool on() => item.random != null && item.random.get() == 1;
		// the title and every control stand in it, height for height.
		RectTransform strip = UiKit.rect("Row", rect);
		UiKit.stretch(strip);
		strip.offsetMin = new Vector2(left, 0);
		strip.offsetMax = new Vector2(-right, 0);
		// Outside the grid the title holds the left 30% of the strip; in the grid its fraction is
		// zero and the next line gives it a fixed 230 width instead, so titles and figures line up
		// across grid cards of any width.
		RectTransform label = holder(strip, "Title", 0, grid ? 0 : titleShare);
		if (grid) label.offsetMax = new Vector2(titleWidth, 0);  // record columns keep the edge
		// a grid card stacks the title over its sub-text only while it shows one and is
		// not randomized: that layout has the height to spare, a normal strip does not.
		bool stacked = grid && item.sub != null;
		TextMeshProUGUI title = UiKit.label(label, item.title, titleMax, Color.white, TextAlignmentOptions.Left);
		UiKit.stretch(title.rectTransform);
		title.rectTransform.offsetMax = new Vector2(-titlePad, 0);
		UiKit.fit(title, titleMin, titleMax);
		if (grid) {
			// grid titles size together once they know their lines, so a stacked title's
			// size depends on whether its sub-text shows; sort every card as it joins the
			// row, then sort the row once every card is in it.
			title.rectTransform.offsetMin = new Vector2(0, titlePad);
			title.rectTransform.offsetMax = new Vector2(-titlePad, -titlePad);
			title.enableWordWrapping = true;
			titles.Add(title);
			// True when the title shares the card with info text or a stacked pill, which costs it
			// subTop of height when sizeTitles measures it.
			titleInfos.Add(item.info != null || stacked);
			// Only the first grid card registers sizeTitles, so it runs once per refresh however
			// many grid cards exist, and it reads the lists as they stand at that moment.
			if (titles.Count == 1) refreshers.Add(sizeTitles);
		}
		// the informational text yellow, shown only in randomized mode; a grid stacks it
		// under the title instead, below the row.
		TextMeshProUGUI info = null;
		if (item.info != null) {
			info = UiKit.label(label, "", 18, UiKit.yellow, TextAlignmentOptions.Left);
			// In a normal strip the sentence fills the bottom 42% of the title area; the mode
			// refresher raises the title's bottom anchor to the same 0.42 while random mode shows,
			// so the two never overlap.
			UiKit.stretch(info.rectTransform, Vector2.zero, new Vector2(1, infoShare));
			info.rectTransform.offsetMax = new Vector2(-titlePad, 0);
			if (grid) {
				// With the top anchor dropped to the bottom edge, the offsets alone make a 28-high
				// band starting 8 above the bottom; stackTitle moves it again once the title is
				// laid out.
				info.rectTransform.anchorMax = new Vector2(1, 0);
				info.rectTransform.offsetMin = new Vector2(0, titlePad);
				info.rectTransform.offsetMax = new Vector2(-titlePad, titlePad + subHeight);
			}
			// random mode's sentence shortens as card rows narrow, down to its floor,
			// so a sentence the controls would otherwise wrap stays in its band.
			UiKit.fit(info, 10, 18);
			// the refresher sets the sentence only when it changes, so the text is not
			// laid out again every refresh just to turn up the same string.
			var shownText = "";
			refreshers.Add(() => {
				// item.info is only called while random mode shows, so its text is never computed
				// for a card showing its fixed controls.
				if (!on()) return;
				var text = item.info();
				if (text == shownText) return;
				shownText = text;
				info.text = text;
			});
		}
		nav.addHover(label, item.helpKey, item.helpTitle);
		// the control shows its own part of the option, and the random status shows its
		// own setting, so each card has a control to move between the two.
		if (item.random != null) {
			// The random entry's help key and title are overwritten here, so its hover sentence
			// uses the card's randomKey under the Randomize heading rather than its own.
			item.random.helpKey = item.randomKey;   // the lines each control's sentence uses
			item.random.helpTitle = "Randomize";
			dice(strip, item.random);
		}
		RectTransform controls = UiKit.rect("Controls", strip);
		// the controls fill the strip between the title's edge and the right edge, short
		// of the dice column.
		controls.anchorMin = new Vector2(grid ? 0 : titleShare, .5f);
		controls.anchorMax = new Vector2(1, .5f);
		controls.pivot = new Vector2(.5f, .5f);
		controls.offsetMin = new Vector2(grid ? titleWidth : 0, -22);
		// The 60 kept free on the right is the 44 dice plus a 16 gap, reserved even on a card with
		// no random entry; the ±22 vertical offsets make a 44-high band centred on the strip.
		controls.offsetMax = new Vector2(-60, 22);
		// exactly one of the two is active at a time. A wide grid card's fixed column
		// takes only half the area.
		RectTransform fixedHolder = holder(controls, "Fixed", 0, grid && item.wide ? .5f : 1);
		RectTransform randomHolder = holder(controls, "Randomized", 0, 1);
		// a randomized control's option pill, shown beside or under its controls.
		RectTransform subHolder = null;
		place(fixedHolder, item.fixedEntries, item.helpKey, item.helpTitle);
		// a grid card stacks the option pill under the title; a normal strip puts it at
		// the right edge of the controls.
		if (grid) {
			// a column of several sliders lines its captions up across the band.
			if (item.randomEntries.Length > 1) Controls.alignCaptions(randomHolder, item.randomEntries);
			place(randomHolder, item.randomEntries, item.randomKey, item.helpTitle);
			if (stacked) {
				subHolder = UiKit.rect("Option", label);
				subHolder.anchorMin = subHolder.anchorMax = subHolder.pivot = Vector2.zero;
				subHolder.anchoredPosition = new Vector2(0, titlePad);
				TextMeshProUGUI sub = pill(subHolder, item.sub);
				// Auto sizing is turned off and the size fixed at 16 before measuring, so the
				// preferred width below is taken at the size the pill will actually use.
				sub.enableAutoSizing = false;
				sub.fontSize = subFont;
				sub.margin = Vector4.zero;  // the pill's own margins pad what hugs it now
				// The pill hugs its text plus 24 of room: text 120 wide gives a 144-wide pill,
				// while any text past 198 wide is capped at 222.
				subHolder.sizeDelta = new Vector2(
					Mathf.Min(222, sub.GetPreferredValues(sub.text).x + 24), subHeight);
			}
		} else {
			if (item.sub != null) {
				// the randomized controls give up the right edge to the option pill,
				// which keeps its own fixed size, centred on the strip's height.
				randomHolder.offsetMax = new Vector2(-166, 0);
				subHolder = UiKit.rect("Option", controls);
				subHolder.anchorMin = subHolder.anchorMax = subHolder.pivot = new Vector2(1, .5f);
				subHolder.anchoredPosition = Vector2.zero;
				subHolder.sizeDelta = new Vector2(pillWidth, pillHeight);
				pill(subHolder, item.sub);
			}
			place(randomHolder, item.randomEntries, item.randomKey, item.helpTitle);
		}
		var shown = -1;
		refreshers.Add(() => {
			var state = on() ? 1 : 0;
			if (state == shown) return;
			shown = state;
			// Besides switching the two holders, this hides the pill and the info in fixed mode;
			// an inactive holder's controls also drop out of raycasts.
			fixedHolder.gameObject.SetActive(state == 0);
			randomHolder.gameObject.SetActive(state == 1);
			if (subHolder != null) subHolder.gameObject.SetActive(state == 1);
			if (info != null) info.gameObject.SetActive(state == 1);
			// a normal strip's title gives up the sentence's band while it shows.
			if (!grid && info != null) title.rectTransform.anchorMin =
				new Vector2(0, state == 1 ? infoShare : 0);
		});
		// Only grid cards with info or a stacked pill need the stacked layout, so other grid cards
		// keep the title band set when they were built.
		if (grid && (info != null || stacked)) {
			// a stacked title is laid out again whenever the mode changes or the titles
			// have been sized.
			var laid = -1;
			refreshers.Add(() => {
				// Mode and sizing are packed into one value from 0 to 3, so a change in either
				// lays the title out again; once titles are sized a randomized card goes from 1 to
				// 3 and its band is recomputed at the new font size.
				var state = (on() ? 1 : 0) + (titlesSized ? 2 : 0);
				if (state == laid) return;
				laid = state;
				stackTitle(title, info, subHolder, on());
			});
		}
		return rect;
	}

	// a grid card sorted: where its title, its sentence, and its stacked option sit. The
	// title sits in a band sized by its preferred height, capped at the tallest band the
	// card allows; the band is centred with the sub-text below it.
	static void stackTitle(
		TextMeshProUGUI title, TextMeshProUGUI info, RectTransform option, bool shown)
	{
		RectTransform rect = title.rectTransform;
		// In fixed mode the title gets back the full-height band it was built with, 8 in from top
		// and bottom.
		if (!shown) {
			rect.offsetMin = new Vector2(0, titlePad);
			rect.offsetMax = new Vector2(-titlePad, -titlePad);
			return;
		}
		// the title's own height, or the tallest one if its width has not laid out yet.
		var width = rect.rect.width;
		// This is the 52 cap: 100 less 8 padding on each side, the 4 gap and the 28 sub-text
		// strip.
		var tall = gridHeight - titlePad * 2 - subGap - subHeight;
		var height = width > 0
			? Mathf.Min(title.GetPreferredValues(title.text, width, 0).y, tall)
			: tall;
		// the band holds the title, the gap, and the sub-text centred in the strip's
		// height.
		var over = (gridHeight - height - subGap - subHeight) * .5f;
		// For a 30-high title, over = (100 - 30 - 4 - 28) / 2 = 19, so the title runs from 51
		// above the bottom to 19 below the top, and the pill and info start 19 up; at the 52 cap
		// over is 8, the same padding as fixed mode.
		rect.offsetMin = new Vector2(0, over + subHeight + subGap);
		rect.offsetMax = new Vector2(-titlePad, -over);
		if (option != null) option.anchoredPosition = new Vector2(0, over);
		if (info == null) return;
		info.rectTransform.offsetMin = new Vector2(0, over);
		info.rectTransform.offsetMax = new Vector2(-titlePad, over + subHeight);
	}

	// every grid title run at the smallest fitted size at or above the floor, once every
	// one has laid out.
	void sizeTitles()
	{
		// Once titlesSized is set this returns at once, so the row is sized only one time, by
		// whichever refresh first finds every title laid out.
		if (titlesSized) return;
		var sized = new float[titles.Count];
		// The shared size starts at the largest, 24, and only comes down to sizes that stay at or
		// above the floor of 18.
		var floor = titleMax;
		for (int i = 0; i < titles.Count; i++) {
			var width = titles[i].rectTransform.rect.width;
			if (width <= 0) return;  // not laid out yet: try again next frame
			// A title that shares its card with sub-text gets 100 - 8 - 40 = 52 of height; one
			// that does not gets 100 - 8 - 8 = 84.
			sized[i] = fitted(titles[i], width, gridHeight - titlePad - (titleInfos[i] ? subTop : titlePad));
			// Sizes below 18 do not drag the shared size down: with fitted sizes 22, 20 and 14,
			// the floor becomes 20, so the titles end up at 20, 20 and 14.
			if (sized[i] >= titleFloor) floor = Mathf.Min(floor, sized[i]);
		}
		// one size for every title in the row, unless a title needs less than it.
		for (int i = 0; i < titles.Count; i++) {
			titles[i].enableAutoSizing = false;
			titles[i].fontSize = Mathf.Min(floor, sized[i]);
		}
		titlesSized = true;
	}

	// the largest size at which every word fits the width on its own line and the whole
	// title fits the height, or the smallest size if none does.
	static float fitted(TextMeshProUGUI title, float width, float tall)
	{
		// Auto sizing is switched off so each GetPreferredValues call measures at the fontSize
		// just set; the title is left at the last size tried, which sizeTitles then overwrites.
		title.enableAutoSizing = false;
		var words = title.text.Split(' ');
		// Sizes 24 down to 13 are tried one point at a time; 12 itself is never measured and is
		// only returned when nothing larger fits.
		for (float size = titleMax; size > titleMin; size--) {
			title.fontSize = size;
			float line = 0;
			// line becomes the width of the widest single word at this size, so a size is skipped
			// when any one word is wider than the title area.
			foreach (string word in words) line = Mathf.Max(line, title.GetPreferredValues(word).x);
			if (line > width) continue;
			// the whole title fits at a size its height holds too.
			if (title.GetPreferredValues(title.text, width, 0).y <= tall) return size;
		}
		return titleMin;
	}

	// the random control: a square button with pips, read as rolling a die. In random
	// mode it turns yellow with a yellow ring and dark pips; otherwise it sits on the
	// track colour with a light ring and light pips.
	void dice(RectTransform row, SettingsEntry entry)
	{
		var square = UiKit.rect("Random", row);
		// The die sits at the strip's right edge, centred vertically, which is the space the
		// controls leave free on their right.
		square.anchorMin = square.anchorMax = new Vector2(1, .5f);
		square.pivot = new Vector2(1, .5f);
		square.anchoredPosition = Vector2.zero;
		square.sizeDelta = new Vector2(diceSize, diceSize);
		// The face is drawn white so that the button's tint colours, which soft sets, show as
		// given on it.
		var background = UiKit.fill(square, Color.white, 10);
		background.raycastTarget = true;
		Button button = square.gameObject.AddComponent<Button>();
		button.targetGraphic = background;
		// Any nonzero value turns to 0 and 0 turns to 1, matching the refresher below, which
		// treats every nonzero value as on.
		button.onClick.AddListener(() => { entry.set(entry.get() == 0 ? 1 : 0); UiKit.deselect(); });
		// the ring outlines the die's whole face, 3px wide.
		var ring = UiKit.outline(square, "Ring", Color.white, 10, 3);
		UiKit.stretch(ring.rectTransform);
		// the die's pips: five dots, as on a die's five face.
		var offsets = new[] {
			new Vector2(-1, 1), new Vector2(1, 1), Vector2.zero, new Vector2(-1, -1), new Vector2(1, -1),
		};
		var pips = new Image[offsets.Length];
		for (int i = 0; i < offsets.Length; i++) {
			var dot = UiKit.rect("Pip", square);
			dot.anchorMin = dot.anchorMax = dot.pivot = new Vector2(.5f, .5f);
			// Scaled by 11, the corner pips sit at (±11, ±11) from the centre and the fifth at the
			// centre, each 8 across.
			dot.anchoredPosition = offsets[i] * pipOffset;
			dot.sizeDelta = new Vector2(pipSize, pipSize);
			pips[i] = UiKit.fill(dot, Color.white, 4);
		}
		// The die is its own navigation stop, separate from the card's controls, with no enabled
		// check.
		nav.add(square, entry, null);
		// greyed out for a sync client, like every other randomized control it switches.
		hold(square, entry);
		var shown = -1;
		refreshers.Add(() => {
			var state = entry.get() != 0 ? 1 : 0;
			if (state == shown) return;
			shown = state;
			var on = state == 1;
			// The face colour goes through soft, so highlight and press shades follow the yellow
			// or track base instead of a fixed tint.
			soft(button, on ? UiKit.yellow : UiKit.track);
			ring.color = on ? UiKit.yellow : light;                // yellow when on, light when off
			foreach (var pip in pips) pip.color = on ? UiKit.dark : light;  // dark on yellow, light on dark
		});
	}

	// a two-way toggle as a pill: dark type on yellow while on, light type on the track
	// while off.
	TextMeshProUGUI pill(RectTransform rect, SettingsEntry entry)
	{
		// the pill is the button: a raycast image takes the clicks that reach it.
		Image image = UiKit.fill(rect, Color.white, 19);
		// The white fill is the button's target graphic and takes the raycast, so the pill's whole
		// rounded face is clickable and tinted by soft.
		image.raycastTarget = true;
		Button button = rect.gameObject.AddComponent<Button>();
		button.targetGraphic = image;
		button.onClick.AddListener(() => { entry.set(entry.get() == 0 ? 1 : 0); UiKit.deselect(); });
		TextMeshProUGUI text = UiKit.label(rect, entry.label, 18, Color.white, TextAlignmentOptions.Center);
		UiKit.stretch(text.rectTransform);
		// the pill's own margins inset the text off its rounded edges instead of the row.
		text.margin = new Vector4(right, 0, right, 0);
		UiKit.fit(text, 10, 18);
		nav.add(rect, entry, null);
		// greyed out for a sync client, like every other randomized control it switches.
		hold(rect, entry);
		var shown = -1;
		refreshers.Add(() => {
			var state = entry.get() != 0 ? 1 : 0;
			if (state == shown) return;
			shown = state;
			soft(button, state == 1 ? UiKit.yellow : UiKit.track);
			text.color = state == 1 ? UiKit.dark : light;
		});
		// The label is returned so the grid layout can fix its size and margins and measure it to
		// size the pill.
		return text;
	}

	// a button's colours from its rest colour: lighter when highlighted, darker when
	// pressed, unchanged when selected.
	public static void soft(Button button, Color normal)
	{
		// ColorBlock is a struct, so the copy is edited and then assigned back to the button for
		// the change to take effect.
		var colors = button.colors;
		colors.normalColor = normal;
		// Highlight moves the base a quarter of the way to white and press 15% toward black, while
		// selected keeps the base so a focused button does not stay lit.
		colors.highlightedColor = Color.Lerp(normal, Color.white, .25f);
		colors.selectedColor = normal;
		colors.pressedColor = Color.Lerp(normal, Color.black, .15f);
		colors.colorMultiplier = 1;
		button.colors = colors;
	}

	// a shared-strip settings card: a surface with its entries' switches spread equally
	// across it, each in its own slot with its caption beside it, without dice.
	public RectTransform band(RectTransform parent, string name, SettingsEntry[] entries)
	{
		RectTransform rect = UiKit.frame(parent, name, UiKit.cardFill, 3, out _);
		var count = entries.Length;
		for (int i = 0; i < entries.Length; i++) {
			// Each entry gets an equal slice: with three entries the slots run 0 to 1/3, 1/3 to
			// 2/3 and 2/3 to 1, each inset 18 on its left and 44 high.
			var span = (float) i / count;
			RectTransform slot = UiKit.rect(entries[i].label, rect);
			slot.anchorMin = new Vector2(span, .5f);
			slot.anchorMax = new Vector2(span + 1f / count, .5f);
			slot.pivot = new Vector2(.5f, .5f);
			slot.offsetMin = new Vector2(left, -22);
			slot.offsetMax = new Vector2(0, 22);
			var caption = toggleRow(slot, entries[i]);
			caption.enableWordWrapping = true;  // a long caption wraps within its slot
		}
		return rect;
	}

	// a card's on/off control as it shows in a mounted strip: the switch left, the caption
	// right, but without the card frame or dice.
	public TextMeshProUGUI toggleRow(RectTransform row, SettingsEntry entry)
		=> toggleRow(row, entry, null);

	// the same, with navigation told when the switch is enabled.
	public TextMeshProUGUI toggleRow(RectTransform row, SettingsEntry entry, Func<bool> enabled)
	{
		RectTransform controls = UiKit.rect("Switch", row);
		controls.anchorMin = controls.anchorMax = controls.pivot = new Vector2(0, .5f);
		controls.anchoredPosition = Vector2.zero;
		// The switch is a 96 by 44 box pinned to the row's left edge and centred vertically.
		controls.sizeDelta = new Vector2(switchWidth, rowHeight);
		// Controls.build returns the switch's own refresher, which joins the list with the rest.
		refreshers.Add(Controls.build(controls, entry));
		nav.add(row, entry, enabled);
		// a synced switch takes no clicks off-host.
		hold(controls, entry);
		TextMeshProUGUI text = UiKit.label(row, entry.label, 22, Color.white, TextAlignmentOptions.Left);
		UiKit.stretch(text.rectTransform);
		// The caption starts at 112, which is the 96 switch plus a 16 gap.
		text.rectTransform.offsetMin = new Vector2(112, 0);
		text.rectTransform.offsetMax = new Vector2(-12, 0);
		// the switch takes 96, so a caption can outgrow the strip beside it on a narrow card.
		UiKit.fit(text, titleMin, 22);
		return text;
	}

	// one control per entry, splitting the area equally, at half the gap against the
	// next slot and none at the edges.
	void place(RectTransform parent, SettingsEntry[] entries, string key, string title)
	{
		// With three entries each slot spans a third, inner edges inset 8 so neighbours sit 16
		// apart while the outer edges stay flush; with no entries nothing is placed.
		for (int count = entries.Length, i = 0; i < count; i++) {
			RectTransform holder = Cards.holder(parent, "Slot", (float) i / count, (i + 1f) / count);
			holder.offsetMin = new Vector2(i == 0 ? 0 : entryGap / 2, 0);
			holder.offsetMax = new Vector2(i == count - 1 ? 0 : -entryGap / 2, 0);
			control(holder, entries[i], key, title);
		}
	}

	// a card's control fills its slot; each entry takes the card's help key and title.
	void control(RectTransform slot, SettingsEntry entry, string key, string title)
	{
		entry.helpKey = key;
		entry.helpTitle = title;
		// Track and Range entries are marked inline; every other kind is not.
		entry.inline = entry.kind == EntryKind.Track || entry.kind == EntryKind.Range;
		RectTransform rect = UiKit.rect("Control", slot);
		UiKit.stretch(rect);
		refreshers.Add(Controls.build(rect, entry));
		// Range entries are also collected in the shared ranges list given to the constructor.
		if (entry.kind == EntryKind.Range) ranges.Add(entry);
		nav.add(slot, entry, null);
		// a sync client follows this card's numbers rather than setting them.
		hold(rect, entry);
	}

	// a slot's own sub-rectangle, edge to edge, between fractions of its width.
	static RectTransform holder(RectTransform parent, string name, float from, float to)
	{
		RectTransform rect = UiKit.rect(name, parent);
		// The holder spans the parent's full height and the horizontal fraction from from to to,
		// with no offsets of its own.
		UiKit.stretch(rect, new Vector2(from, 0), new Vector2(to, 1));
		return rect;
	}

	// the light colour for type, rings and pips on the dark surfaces.
	static readonly Color light = new(.56f, .76f, .95f, 1f);
}
