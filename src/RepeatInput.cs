/*
 * Hold-to-repeat for buttons. Repeater returns true on the first held step, then again after delay
 * and every interval after that, using unscaled time so a paused time scale does not stop it. With
 * 0.4 and 0.07 it fires at 0 s, at 0.4 s, then every 0.07 s. RepeatInput steps it every frame
 * while the left button is down and resets it on release, exit or disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperBoplBattle
{
	public class Repeater
	{
		readonly float delay;
		readonly float interval;
		bool holding;
		float wait;
		/// <summary>
		/// True only for the first firing of a hold and false on repeats.
		/// </summary>
		public bool initial;

		public Repeater(float delay, float interval)
		{
			this.delay = delay;
			this.interval = interval;
		}

		public bool step(bool held)
		{
			if (!held)
			{
				holding = false;
				return false;
			}
			if (!holding)
			{
				holding = true;
				initial = true;
				wait = delay;
				return true;
			}
			wait -= Time.unscaledDeltaTime;
			if (wait > 0) { return false; }
			initial = false;
			wait = interval;
			return true;
		}

		public void reset()
		{
			holding = false;
		}
	}

	public class RepeatInput : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
	{
		readonly Repeater repeater = new Repeater(0.4f, 0.07f);
		public System.Action action;
		bool held;

		public void OnPointerDown(PointerEventData data)
		{
			if (data.button != PointerEventData.InputButton.Left) { return; }
			held = true;
		}

		public void OnPointerUp(PointerEventData data)
		{
			release();
		}

		public void OnPointerExit(PointerEventData data)
		{
			release();
		}

		void OnDisable()
		{
			release();
		}

		void Update()
		{
			if (held && repeater.step(true)) { action(); }
		}

		void release()
		{
			held = false;
			// After reset, the next held step counts as a fresh first press.
			repeater.reset();
		}
	}
}
