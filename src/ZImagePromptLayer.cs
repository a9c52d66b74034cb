/*
 * Shows image prompts one at a time. Awake hides every child, and Start queues a unit for each
 * PromptShowImage event. Update starts the next unit only when no prompt is showing. ShowText
 * shows the child whose name equals the prompt text for 4 seconds, then hides it and calls the
 * callback with that text.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ZImagePromptLayer : ZComponentBase {
    private Queue<ZCommonPromptLayer.PromptUnit> _promptTextQueue = new Queue<ZCommonPromptLayer.PromptUnit>();

    private Transform target;

    void Awake()
    {
        int childCount = this.transform.childCount;
        for (int i = 0; i < childCount; i++) {
            this.transform.GetChild(i).gameObject.SetActive(false);
        }
    }
    
    
    
    void Start () {
        var eventComp = this.GetEventComp();
        eventComp.Listen<GameEvents.PromptShowImage>((evt) =>
        {
            var promptUnit = new ZCommonPromptLayer.PromptUnit();
            promptUnit.text = evt.text;
            promptUnit.callback = evt.callback;
            _promptTextQueue.Enqueue(promptUnit);
        });
    }
     
    
    private void ShowText(ZCommonPromptLayer.PromptUnit promptUnit) {
        // If no child has that name, target becomes null, the unit is dropped without its
        // callback, and the next queued unit can start on the following frame.
        target = transform.Find(promptUnit.text);
        if (target != null) {
            target.gameObject.SetActive(true);
            
            
            // The delayed action reads the field target. Update starts no new prompt while that
            // object is active, so it still points at the shown child when the action runs.
            this.Delay(4f, () => {
                target.gameObject.SetActive(false);
                if (promptUnit.callback != null) {
                    promptUnit.callback(promptUnit.text);
                }
            });
        }

    }
    
    
	void Update () {
        
		if (_promptTextQueue.Count > 0) {
		    // Waits while the current prompt's object is still active. Only one unit is dequeued
		    // per frame.
		    if (target == null || !target.gameObject.activeSelf) {
                var promptUnit = _promptTextQueue.Dequeue();
                ShowText(promptUnit);
            }
        }
       
	}
}
