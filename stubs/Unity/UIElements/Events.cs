// Part of the stand-in for Unity (UI Toolkit), which renders nothing. Written from the project's callers.
// Events are dispatched at once: to the target, then (for bubbling events) to each ancestor in turn,
// until a handler calls StopPropagation. There is no trickle-down phase.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void HandleEvent(EventBase evt);
    }

    public abstract class EventBase
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public void StopPropagation() => isPropagationStopped = true;

        // Lets an event adapt itself to each element it passes through (pointer local position).
        internal virtual void OnCurrentTarget(VisualElement element) { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        protected PointerEventBase() { bubbles = true; }
        public int pointerId { get; set; }
        // 0 left, 1 right, 2 middle; -1 when no button changed (moves).
        public int button { get; set; }
        // Panel space: pixels, top-left origin.
        public Vector2 position { get; set; }
        // In the local space of currentTarget (relative to its worldBound's top-left corner).
        public Vector2 localPosition { get; set; }

        internal override void OnCurrentTarget(VisualElement element)
        {
            var wb = element.worldBound;
            localPosition = new Vector2(position.x - wb.x, position.y - wb.y);
        }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }

    // Sent to each element the pointer left; does not bubble.
    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        public PointerLeaveEvent() { bubbles = false; }
    }

    // Sent after a layout to each element whose layout rect changed (first layout included).
    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent> { }

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public ChangeEvent() { bubbles = true; }
        public T newValue { get; set; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler h) { h.RegisterCallback(callback); return true; }
            return false;
        }
    }

    // Pointer capture: while an element holds the capture of a pointer id, that pointer's events go to it.
    public static class PointerCaptureHelper
    {
        public static void CapturePointer(this IEventHandler handler, int pointerId)
        {
            if (handler != null) RuntimePanels.captures[pointerId] = handler;
        }

        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (RuntimePanels.captures.TryGetValue(pointerId, out var h) && h == handler) RuntimePanels.captures.Remove(pointerId);
        }

        public static bool HasPointerCapture(this IEventHandler handler, int pointerId) =>
            handler != null && RuntimePanels.captures.TryGetValue(pointerId, out var h) && h == handler;
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Entry
        {
            public Delegate callback;
            public Action<EventBase> invoke;
        }

        readonly Dictionary<Type, List<Entry>> _callbacks = new Dictionary<Type, List<Entry>>();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null) return;
            if (!_callbacks.TryGetValue(typeof(TEventType), out var list)) _callbacks[typeof(TEventType)] = list = new List<Entry>();
            foreach (var en in list) if (Equals(en.callback, callback)) return; // registered once
            list.Add(new Entry { callback = callback, invoke = e => callback((TEventType)e) });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            if (callback != null && _callbacks.TryGetValue(typeof(TEventType), out var list))
                list.RemoveAll(en => Equals(en.callback, callback));
        }

        // Calls this handler's callbacks for the event's type (all of them, even after StopPropagation).
        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null || !_callbacks.TryGetValue(evt.GetType(), out var list) || list.Count == 0) return;
            foreach (var en in list.ToArray()) en.invoke(evt);
        }
    }

    internal static class EventDispatch
    {
        internal static void Send(EventBase e, IEventHandler target)
        {
            if (e == null || target == null) return;
            e.target = target;
            if (target is VisualElement ve)
            {
                for (var cur = ve; cur != null; cur = e.bubbles ? cur.parent : null)
                {
                    e.currentTarget = cur;
                    e.OnCurrentTarget(cur);
                    cur.HandleEvent(e);
                    if (e.isPropagationStopped) break;
                }
            }
            else
            {
                e.currentTarget = target;
                target.HandleEvent(e);
            }
            e.currentTarget = null;
        }
    }
}
