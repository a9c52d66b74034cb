/// <summary>
/// Events that carry a listener; the generic Create takes a pooled instance from the event object
/// pool and sets its listener.
/// </summary>
internal class ZGameListenEvent : ZGameEvent
{
	public ZEventListener listener;
}

internal class ZGameListenEvent<T> : ZGameListenEvent where T : ZGameEvent {

    public static ZGameListenEvent<T> Create (ZEventListener listener) {
        ZGameListenEvent<T> evt = ZEventObjectPool.Instance.GetNew<ZGameListenEvent<T>>();
        evt.listener = listener;
        return evt;
    }

}
