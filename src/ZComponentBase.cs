/*
 * A base component that lazily creates and caches a ZGameEventComponent for its GameObject, and
 * plays named clips from the Animation component on the same object.
 */
using UnityEngine;

public class ZComponentBase : MonoBehaviour {
	// cached stuff
	protected ZGameEventComponent _eventComp;
	
	public ZGameEventComponent GetEventComp()
	{
		if (_eventComp == null)
		{
			_eventComp = ZGameEventComponent.Create(gameObject);
		}
		return _eventComp;
	}

    /// <summary>
    /// Returns the clip length. If there is no Animation component or no clip with that name, it
    /// returns 0 and invokes the callback immediately; otherwise the callback is scheduled through
    /// Delay after clip.length seconds.
    /// </summary>
    public float PlayAnimation(string name, System.Action callback)
    {
        var animationComponet = GetComponent<Animation>();
        if (animationComponet == null)
        {
            if (callback != null)
                callback();
            return 0;
        }

        var clip = animationComponet.GetClip(name);
        if (clip == null)
        {
            if (callback != null)
                callback();
            return 0;
        }
        animationComponet.Play(name, PlayMode.StopAll);

        if (callback != null)
        {
            this.Delay(clip.length, callback);
        }
        return clip.length;
    }

    public void PlaySound(string name)
    {
    }
}
