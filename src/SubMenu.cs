/*
 * Slides menu panels in from the right edge of their parent and back out, and keeps one shared
 * static stack of open menus. A menu opens on Start. If other menus are already open, it moves its
 * x position from the parent's width to its laid-out position over 0.4 seconds and drags the
 * previous top menu along beside it. When the motion ends, an opening menu pushes itself onto the
 * history. A closing menu removes and destroys itself and every menu above it. With an empty
 * history, the first menu is pushed at once with no animation.
 */
using UnityEngine;
using System;

public class SubMenu : MonoBehaviour
{
		private RectTransform trans;
		private Canvas canvas;

		public bool isOpen;
		private bool isSetup;
		public bool isClosing;

		/// <summary>
		/// Shared by every menu. The last entry is the one on screen, and the entry before it is
		/// the one moved aside while a menu animates.
		/// </summary>
		public static System.Collections.Generic.List<SubMenu> history = new System.Collections.Generic.List<SubMenu> (); 

		private Vector2 target = Vector2.zero;
		private Vector2 start = Vector2.zero;

		public int singleId = -1;

		private float totalTime = 0.4f;
		/// <summary>
		/// Starting equal to totalTime means Update does nothing until open or close resets it to
		/// zero.
		/// </summary>
		private float curTime = 0.4f;

		void Start ()
		{
				setup ();
				open ();
		}
	
		void Update ()
		{
				if (curTime < totalTime) {
						RectTransform transFirst = null;
						//transform the last one too
						if (history.Count > 0) {
								// A menu that is already on top is closing, so the menu below
								// follows it. A menu not yet pushed is opening, so the current top
								// follows it.
								if (history [history.Count - 1] == this && history.Count > 1) {
										transFirst = history [history.Count - 2].GetComponent<RectTransform> ();
								} else if (history [history.Count - 1] != this) {
										transFirst = history [history.Count - 1].GetComponent<RectTransform> ();
								}
						}

						curTime += Time.deltaTime;
						if (curTime >= totalTime) {
								trans.anchoredPosition = target;
						} else {
								Vector2 p = trans.anchoredPosition;
								p.x = Mathf.Lerp (start.x, target.x, curTime / totalTime);
								trans.anchoredPosition = p;
						}
						
						if (transFirst != null) {
								Vector2 p = transFirst.anchoredPosition;
								// Places the neighbour one of its own widths to the left of this
								// menu. For example, this menu at x 300 with a neighbour 800 wide
								// puts the neighbour at x -500.
								p.x = trans.anchoredPosition.x - transFirst.rect.width;
								transFirst.anchoredPosition = p;
						}

						if (curTime >= totalTime) {
								trans.anchoredPosition = target;
								if (isClosing) {
										closed ();
								} else {
										opened ();
								}
						}
				}
		}

		private void setup ()
		{
				if (isSetup) {
						return;
				}
				isSetup = true;
				trans = GetComponent<RectTransform> ();
				canvas = GetComponentsInParent<Canvas> () [GetComponentsInParent<Canvas>().Length - 1];
		}

		public void open ()
		{
				setup ();
				if (history.Count == 0) {
						opened ();
				} else {
						start = target = trans.anchoredPosition;
						
						RectTransform f = trans.parent.GetComponent<RectTransform> ();

						start.x = f.rect.width;
						curTime = 0;
						isClosing = false;
				}
		}

		public void close ()
		{
				// The only remaining menu has nothing to reveal, so closing it tears it down
				// immediately without sliding.
				if (history.Count == 1 && history [0] == this) {
						closed ();
						return;
				}
				start = trans.anchoredPosition;
				
				RectTransform f = trans.parent.GetComponent<RectTransform> ();
				target.x = f.rect.width;
				target.y = start.y;
				curTime = 0;
				isClosing = true;
		}

		void opened ()
		{

				// A menu with a singleId replaces a top menu carrying the same id instead of
				// stacking on it.
				if (singleId >= 0 && history.Count > 0) {
						SubMenu sm = history [history.Count - 1];
						if (sm.singleId == singleId) {
								history.RemoveAt (history.Count - 1);
								GameObject.Destroy (sm.gameObject);
						}
				}

				history.Add (this);
				isOpen = true;
		}

		void closed ()
		{
				int c = history.IndexOf (this);
				// A menu closed before its opening slide ended was never pushed, so only it goes.
				if (c < 0) {
						GameObject.Destroy (gameObject);
						return;
				}
				// Removes and destroys this menu and every menu opened after it, working down from
				// the top.
				for (int i = history.Count - 1; i >= c; i--) {
						SubMenu sm = history [i];
						history.RemoveAt (i);
						GameObject.Destroy (sm.gameObject);
				}
		}

		public static SubMenu getCurrent ()
		{
				if (history.Count > 0) {
						return history [history.Count - 1];
				}
				return null;
		}

		public static SubMenu getPreviouse ()
		{
				if (history.Count > 1) {
						return history [history.Count - 2];
				}
				return null;
		}

		public static GameObject openSubmenu (Canvas canvas, String name)
		{
				GameObject prefab = (GameObject)Resources.Load ("prefabs/" + name);
				
				return GameObject.Instantiate (prefab, canvas.transform);
		}
}
