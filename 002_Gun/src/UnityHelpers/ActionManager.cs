using UnityEngine;
using System.Collections.Generic;

namespace UnityHelpers {
	/// <summary>
	/// Steps every started action once a frame with the scaled delta time. Made on first use on
	/// an object kept across scene loads, so scene changes must clear it (RemoveAllActions).
	/// </summary>
	public class ActionManager : MonoBehaviour {
		private static ActionManager self;
		private ActionsStore store = new ActionsStore();

		public static ActionManager instance {
			get {
				if(self == null) {
					GameObject gameObject = new GameObject("ActionManager");
					DontDestroyOnLoad(gameObject);
					self = gameObject.AddComponent<ActionManager>();
				}
				return self;
			}
		}
		public static void addAction(Action action) {
			instance.store.AddAction(action);
		}
		public static bool removeAction(Action action) {
			// No manager means nothing is stored; one is not made just to find that out.
			return self != null && self.store.RemoveAction(action);
		}
		public static void AbortTarget(GameObject target) {
			if(self == null) {
				return;
			}
			// Gathered first, as each abort removes its action from the store.
			List<Action> actions = new List<Action>();
			self.store.GetActionsWithTarget(target, ref actions);
			foreach(Action action in actions) {
				action.Abort();
			}
		}
		public static void PauseTypes<T1, T2>() where T1 : Component where T2 : Component {
			SetPauseForTypes<T1, T2>(true);
		}
		public static void ResumeTypes<T1, T2>() where T1 : Component where T2 : Component {
			SetPauseForTypes<T1, T2>(false);
		}
		public void RemoveAllActions() {
			store.RemoveAllActions();
		}
		private static void SetPauseForTypes<T1, T2>(bool value) where T1 : Component where T2 : Component {
			if(self == null) {
				return;
			}
			self.store.SetPauseForComponent<T1>(value);
			self.store.SetPauseForComponent<T2>(value);
		}
		private void Update() {
			store.UpdateAllActions(Time.deltaTime);
		}
	}
}
