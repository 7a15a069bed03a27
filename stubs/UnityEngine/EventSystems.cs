// Stand-in for Unity's EventSystems: pointer handler interfaces, event data, EventSystem, EventTrigger, and PointerInput, through which the host points and presses.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Pointer events reach these handlers only through PointerInput below, which the host drives
	/// instead of raycasts.
	/// </summary>
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		/// <summary>
		/// Unlike Unity, where current is set by the enabled EventSystem, this searches the scene
		/// on every read.
		/// </summary>
		public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		/// <summary>
		/// Empty here; Unity declares Process abstract.
		/// </summary>
		public virtual void Process() { }
	}

	public class BaseEventData
	{
		/// <summary>
		/// The EventSystem argument is dropped, while Unity's BaseEventData keeps it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public GameObject pointerEnter;
		public GameObject pointerPress;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry e in triggers.ToArray())
				if (e.eventID == id)
					e.callback.Invoke(eventData);
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
	}

	// Stand-in only: the host's pointer. Events go to the handlers (enabled components of that interface) on the first
	// object, from the target up through its parents, that has any; enter and exit go to each object up to the common parent.
	public static class PointerInput
	{
		public static GameObject Pointed { get; private set; }
		static GameObject s_Press;

		static List<GameObject> Chain(GameObject go)
		{
			List<GameObject> l = new List<GameObject>();
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
				l.Add(t.gameObject);
			return l;
		}

		static List<T> Handlers<T>(GameObject go) where T : class
		{
			List<T> l = new List<T>();
			if (go == null || !go.activeInHierarchy)
				return l;
			foreach (Component c in go.GetComponents<Component>())
			{
				Behaviour b = c as Behaviour;
				if (c is T && (b == null || b.enabled))
					l.Add(c as T);
			}
			return l;
		}

		static PointerEventData Data()
		{
			PointerEventData d = new PointerEventData(EventSystem.current);
			// PointAt sets Pointed before sending exits, so exit handlers see the new target here,
			// while Unity sends exits with pointerEnter still on the old object.
			d.pointerEnter = Pointed;
			d.pointerPress = s_Press;
			return d;
		}

		static bool Send<T>(GameObject go, Action<T, PointerEventData> call) where T : class
		{
			List<T> hs = Handlers<T>(go);
			foreach (T h in hs)
				call(h, Data());
			return hs.Count > 0;
		}

		static GameObject HandlerObject<T>(GameObject go) where T : class
		{
			foreach (GameObject g in Chain(go))
				if (Handlers<T>(g).Count > 0)
					return g;
			return null;
		}

		public static void PointAt(GameObject target)
		{
			if (target != null && !target.activeInHierarchy)
				target = null;
			if (target == Pointed)
				return;
			List<GameObject> from = Chain(Pointed), to = Chain(target);
			Pointed = target;
			foreach (GameObject g in from)
			{
				if (to.Contains(g))
					break;
				Send<IPointerExitHandler>(g, (h, d) => h.OnPointerExit(d));
			}
			foreach (GameObject g in to)
			{
				if (from.Contains(g))
					break;
				Send<IPointerEnterHandler>(g, (h, d) => h.OnPointerEnter(d));
			}
		}

		public static void Press()
		{
			GameObject down = HandlerObject<IPointerDownHandler>(Pointed);
			s_Press = down != null ? down : HandlerObject<IPointerClickHandler>(Pointed);
			if (down != null)
				Send<IPointerDownHandler>(down, (h, d) => h.OnPointerDown(d));
		}

		public static void Release()
		{
			GameObject press = s_Press;
			if (press == null)
				return;
			Send<IPointerUpHandler>(press, (h, d) => h.OnPointerUp(d));
			if (press == HandlerObject<IPointerClickHandler>(Pointed))
				Send<IPointerClickHandler>(press, (h, d) => h.OnPointerClick(d));
			s_Press = null;
		}
	}
}
