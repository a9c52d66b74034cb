/*
 * Runs a prompt overlay driven by game events registered in Awake: queued text prompts, a pop-up
 * tip, resource icons that fly to or from their HUD counters, and two kinds of full-screen fade.
 * Text prompts are queued, and Update starts one only while the prompt label is inactive, so each
 * prompt ends before the next begins. Tip sequences carry the id "ShowTip", which lets a new tip
 * or a CloseTip event kill the running one. The fade root is shared: LoadingFade drives
 * fadeAnimation, ScreenFade tweens fadeImage, and each keeps its own displaying flag so a request
 * for the current state only runs its callback.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ZCommonPromptLayer : ZComponentBase
{
    /// <summary>
    /// One queued prompt: the text passed to ZLocalizeLabel and an optional callback that receives
    /// the same text once the prompt hides.
    /// </summary>
    public class PromptUnit
    {
        public delegate void Callback(string text);
        public string text;
        public Callback callback;
    }

    /// <summary>
    /// Filled by PromptShowText events and drained by Update, at most one item per frame.
    /// </summary>
    private Queue<PromptUnit> _promptTextQueue = new Queue<PromptUnit>();

    // params
    public Text promptLabel;
    public Transform tip;
    public Text promptTipLabel;

    // fade
    public GameObject fade;
    public Image fadeImage;
    public Animation fadeAnimation;
    /// <summary>
    /// Fetched lazily from fadeAnimation's GameObject on the first loading fade that finds a clip.
    /// </summary>
    private ZAnimationEvent animationEvent;
    /// <summary>
    /// Set as soon as a loading fade-in starts; cleared only inside the fade-out event handler.
    /// </summary>
    private bool loadingFadeDisplaying;
    private bool screenFadeDisplaying;

    // cached stuff
    private GameObject tipGo = null;
    /// <summary>
    /// The tip's local Y, captured at the end of Awake; ShowTip puts the tip back at this height
    /// every time.
    /// </summary>
    private float tipHeight = 0;
    /// <summary>
    /// Latest ScreenFade tween; it is completed, not just stopped, before a new fade starts, so its
    /// OnComplete callback still runs.
    /// </summary>
    private Tweener lastFadeTween;

    //prefab
    public ZFlyResIcon coinFlyPrefab;
    public ZFlyResIcon gemFlyPrefab;
    public ZFlyResIcon itemFlyPrefab;
    public ZFlyResIcon beatyFlyPrefab;

    /// <summary>
    /// Hides the tip and the four fly templates; FlyResource instantiates active copies of these
    /// templates.
    /// </summary>
    private void Awake()
    {
        tipGo = tip.gameObject;
        tipGo.SetActive(false);

        coinFlyPrefab.gameObject.SetActive(false);
        gemFlyPrefab.gameObject.SetActive(false);
        itemFlyPrefab.gameObject.SetActive(false);
        beatyFlyPrefab.gameObject.SetActive(false);

        var evtComp = GetEventComp();
        evtComp.Listen<GameEvents.PromptShowTip>(evt =>
        {
            // Kill with complete set to true forces any running tip sequence to its end state
            // before the new tip is set up.
            DG.Tweening.DOTween.Kill("ShowTip", true);
            ShowTip(evt.text);
        });
        evtComp.Listen<GameEvents.PromptShowText>(evt =>
        {
            // Prompts are only queued here; Update displays them.
            _promptTextQueue.Enqueue(new PromptUnit { text = evt.text, callback = evt.callback });
        });
        evtComp.Listen<GameEvents.CloseTip>(evt =>
        {
            // Here the sequence is killed without completing, so its OnComplete does not run and
            // the tip is hidden directly.
            DG.Tweening.DOTween.Kill("ShowTip", false);
            tipGo.SetActive(false);
        });
        evtComp.Listen<GameEvents.FlyUserResourceAnim>(evt =>
        {
            FlyResource(evt.itemId, evt.count, evt.curveType, evt.fromPos, evt.onFinish, evt.isReverse);
        });
        evtComp.Listen<GameEvents.ScreenFade>(evt =>
        {
            ScreenFade(evt.fadeIn, evt.callBack);
        });
        evtComp.Listen<GameEvents.LoadingFade>(evt =>
        {
            LoadingFade(evt.fadeIn, evt.callBack);
        });
        tipHeight = tip.localPosition.y;
    }

    /// <summary>
    /// The label starts at half scale, grows to 1.2 over 0.3s, settles to 1 in 0.1s and holds for
    /// 1.6s, so a prompt stays up about 2.0s. Hiding the label on completion also lets Update
    /// dequeue the next prompt.
    /// </summary>
    private void ShowText(PromptUnit promptUnit)
    {
        ZLocalizeLabel.SetText(promptLabel, promptUnit.text);
        promptLabel.gameObject.SetActive(true);
        promptLabel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        promptLabel.transform.localRotation = Quaternion.identity;

        // 根据要显示的文字执行动画
        DG.Tweening.Sequence sq = DG.Tweening.DOTween.Sequence();
        // 先放大到 1.2，再恢复到1
        sq.Append(promptLabel.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f));
        sq.Append(promptLabel.transform.DOScale(Vector3.one, 0.1f));
        // 停留 1.6s
        sq.AppendInterval(1.6f);
        sq.OnComplete(() =>
        {
            promptLabel.gameObject.SetActive(false);
            if (promptUnit.callback != null)
            {
                promptUnit.callback(promptUnit.text);
            }
        });
    }

    /// <summary>
    /// Does nothing while an intro is running. Otherwise it plays the tip sound, sends IntroPause,
    /// resets the tip's transform and runs the sequence: open animation, a 1.5s wait, close
    /// animation, IntroResume, then 1s more before the tip is hidden.
    /// </summary>
    private void ShowTip(string text)
    {
        Debug.LogFormat("ShowTip({0})", text);
        if (Singleton<ZIntroManager>.Instance.IsIntroRunning)
            return;

        GetEventComp().Send(GameEvents.PlaySound.Create("ui_tips"));
        GetEventComp().Send(GameEvents.IntroPause.Create());

        promptTipLabel.text = text;
        tip.localRotation = Quaternion.identity;
        tip.localScale = Vector3.one;
        tip.localPosition = new Vector3(0, tipHeight, 0);
        tipGo.SetActive(true);

        Sequence sequene = DOTween.Sequence();
        // This id is what DOTween.Kill("ShowTip", ...) in the event handlers uses to find the
        // sequence.
        sequene.SetId("ShowTip");
        sequene.AppendCallback(() =>
        {
            this.PlayObjectAnimation(gameObject, "form_tips_open");
        });
        sequene.AppendInterval(1.5f);
        sequene.AppendCallback(() =>
        {
            this.PlayObjectAnimation(gameObject, "form_tips_close");
        });
        sequene.AppendCallback(() =>
        {
            GetEventComp().Send(GameEvents.IntroResume.Create());
        });
        sequene.AppendInterval(1.0f);
        sequene.OnComplete(() =>
        {
            tipGo.SetActive(false);
        });
    }

    /// <summary>
    /// Example: three PromptShowText events arriving in one frame are shown one after another, each
    /// starting after the previous label hides, about 2s apart.
    /// </summary>
    void Update()
    {
        if (_promptTextQueue.Count > 0 && promptLabel.gameObject.activeSelf == false)
        {
            var promptUnit = _promptTextQueue.Dequeue();
            ShowText(promptUnit);
        }
    }

    /// <summary>
    /// For lang "KR" loads Fonts/GodoB from Resources, and Fonts/Arial for anything else; if the
    /// load fails, the label keeps its current font.
    /// </summary>
    private void OnLanguageChange(string lang)
    {
        if (lang == "KR")
        {
            Font font = Resources.Load("Fonts/GodoB") as Font;
            if (font != null)
            {
                promptLabel.font = font;
            }
        }
        else
        {
            Font font = Resources.Load("Fonts/Arial") as Font;
            if (font != null)
            {
                promptLabel.font = font;
            }
        }
    }

    /// <summary>
    /// Spawns a copy of the template that matches the item's type and moves it between fromPos and
    /// the HUD target for that type, in reverse when isReverse is true. It calls onFinish shortly
    /// after arrival. If the item id is not in the table or no target is found, onFinish runs at
    /// once and nothing is spawned.
    /// </summary>
    void FlyResource(int itemId, int count, FlyCurveType curveType, Vector3 fromPos, Action onFinish, bool isReverse)
    {
        string sound, soundFly;
        bool selfDisappearAnim;
        var item = ZTableManager.Instance.GetItemByID(itemId) as ZTableItem.Entry;
        if (item == null)
        {
            if (onFinish != null) 
                onFinish();
            return;
        }

        var subType = ZUserDataUtils.GetSubType(item);
        var flyType = subType;

        // A booster whose TypeParam is "fill_energy" flies to the energy counter. It keeps the
        // booster template, sound and scale, because the branches below test subType, not flyType.
        if (subType == ZUserData.ItemType.BOOSTER && item.TypeParam == "fill_energy")
            flyType = ZUserData.ItemType.ENERGY;
        
        var target = GetTargetByFlyType(flyType);
        if (target == null)
        {
            if (onFinish != null) 
                onFinish();
            return;
        }
        var targetTransform = target.GetFlyTarget().transform;

        
        bool earlyHide = false;
        GameObject itemPrefab;
        float itemEndScale;
        // Picks the template, end scale and sounds by subType. Energy types and every unlisted
        // type share the generic item template at half scale, with earlyHide set so the icon hides
        // just before onFinish.
        if (subType == ZUserData.ItemType.COIN)
        {
            itemPrefab = coinFlyPrefab.gameObject;
            itemEndScale = 1f;
            selfDisappearAnim = false;
            sound = "ui_coin";
            soundFly = "ui_coin_fly";
        }
        else if (subType == ZUserData.ItemType.GEM)
        {
            itemPrefab = gemFlyPrefab.gameObject;
            itemEndScale = 1f;
            selfDisappearAnim = false;
            sound = "ui_gem";
            soundFly = "ui_gem_fly";
        }
        else if (subType == ZUserData.ItemType.BEAUTY)
        {
            itemPrefab = beatyFlyPrefab.gameObject;
            itemEndScale = 1f;
            selfDisappearAnim = true;
            sound = "ui_beauty";
            soundFly = "ui_beauty_fly";
        }
        else if (subType == ZUserData.ItemType.ENERGY || subType == ZUserData.ItemType.UNLIMITED_ENERGY)
        {
            itemPrefab = itemFlyPrefab.gameObject;
            itemEndScale = 0.5f;
            selfDisappearAnim = false;
            sound = "ui_energy";
            soundFly = "ui_item_fly";
            earlyHide = true;
        }
        else
        {
            itemPrefab = itemFlyPrefab.gameObject;
            itemEndScale = 0.5f;
            selfDisappearAnim = false;
            sound = "ui_booster";
            soundFly = "ui_item_fly";
            earlyHide = true;
        }

        
        // The copy is created under the template's own parent; passing false keeps the template's
        // local transform values relative to that parent.
        var go = GameObject.Instantiate(itemPrefab, itemPrefab.transform.parent, false);
        go.SetActive(true);
        var flyIcon = go.GetComponent<ZFlyResIcon>();
        var trans = go.transform;

        flyIcon.Init(item, count);


        // Timeline: the appear sound and animation play at 0s, the flight sound at 0.5s, the 0.7s
        // flight ends at 1.2s with the arrival effect, onFinish runs at 1.3s and the copy is
        // destroyed at 1.8s. For a curveType other than Curve or Line no movement is appended, so
        // these callbacks fire 0.7s earlier at the start position.
        var duration = 0.7f;
        Vector3 currentPos;
        Vector3 targetPos;
        if (isReverse)
        {
            currentPos = targetTransform.position;
            targetPos = fromPos;
        }
        else
        {
            currentPos = fromPos;
            targetPos = targetTransform.position;
        }

        trans.position = currentPos;
        var evtComp = GetEventComp();
        var sequence = DOTween.Sequence();
        sequence.AppendCallback(() =>
        {
            evtComp.Send(GameEvents.PlaySound.Create(sound));
            flyIcon.PlayAnimation("fx_add_coin_appear", null);
        });
        sequence.AppendInterval(0.5f);
        sequence.AppendCallback(() =>
        {
            evtComp.Send(GameEvents.PlaySound.Create(soundFly));
        });

        if (curveType == FlyCurveType.Curve)
        {
            // Eleven points sampled at t = 0, 0.1, …, 1.0 and followed linearly by DOPath.
            Vector3[] path = new Vector3[11];
            var delta = targetPos - currentPos;
            var cross = new Vector3(-delta.y, delta.x, 0);
            // The control point is the midpoint pushed sideways by half of delta rotated 90° in
            // the XY plane. Example: from (0,0,0) to (2,0,0), delta is (2,0,0), cross is (0,2,0)
            // and cp is (1,1,0), so the path bows toward +Y.
            var cp = currentPos + delta * 0.5f + cross * 0.5f;
            for (int i = 0; i < 11; i++)
            {
                path[i] = GameUtils.CalculateCubicBezierPoint(i * 0.1f, currentPos, cp, targetPos);
            }
            sequence.Append(trans.DOPath(path, duration, PathType.Linear, PathMode.Full3D, 10));
            // A curved flight scales to the target's own targetScale, while a straight flight uses
            // itemEndScale.
            sequence.Join(trans.DOScale(target.targetScale, duration));
        }
        else if (curveType == FlyCurveType.Line)
        {
            sequence.Append(trans.DOMove(targetPos, duration).SetEase(Ease.InSine));
            sequence.Join(trans.DOScale(itemEndScale, duration));
        }

        sequence.AppendCallback(() =>
        {
            evtComp.Send(GameEvents.PlaySound.Create(sound));

            // Beauty icons play their own disappear animation; every other type triggers the
            // target's add effect at targetPos, which is fromPos when isReverse is true.
            if (selfDisappearAnim)
            {
                flyIcon.PlayAnimation("Fx_meili_disappear", null);
            }
            else
            {
                if (target != null)
                {
                    target.PlayAddEffect(targetPos);
                }
            }
        });

        sequence.AppendInterval(0.1f);
        sequence.AppendCallback(() =>
        {
            if (earlyHide)
            {
                flyIcon.gameObject.SetActive(false);
            }
            if (onFinish != null)
            {
                onFinish();
            }
        });
        sequence.AppendInterval(0.5f);
        sequence.AppendCallback(() =>
        {
            GameObject.Destroy(flyIcon.gameObject);
        });
    }

    /// <summary>
    /// Scans every T under the UI manager's hierarchy and keeps only components that are enabled,
    /// active in the hierarchy and flagged isTarget. Among several candidates, a later one replaces
    /// the current choice whenever CompareHierarchy(current, candidate) is negative. Returns null
    /// when no candidate qualifies.
    /// </summary>
    private T GetTargetByFlyType<T>() where T : ZUserResourceTarget
    {
        T[] targets = Singleton<ZUIManager>.Instance.gameObject.GetComponentsInChildren<T>();
        T finalComp = null;
        foreach (T comp in targets)
        {
            if (comp.enabled && comp.gameObject.activeInHierarchy && comp.isTarget)
            {
                if (finalComp == null)
                {
                    finalComp = comp;
                }
                if (GameUtils.CompareHierarchy(finalComp.transform, comp.transform) < 0)
                {
                    finalComp = comp;
                }
            }
        }
        return finalComp;
    }

    /// <summary>
    /// Maps an item type to the HUD component type that receives it. ENERGY and UNLIMITED_ENERGY
    /// share ZUserEnergyComp, both furniture types share ZFurnitureTarget, and any other type gives
    /// null.
    /// </summary>
    private ZUserResourceTarget GetTargetByFlyType(ZUserData.ItemType type)
    {
        ZUserResourceTarget userResourceTarget = null;

        // find target comp
        if (type == ZUserData.ItemType.COIN)
        {
            userResourceTarget = GetTargetByFlyType<ZUserCoinLabel>();
        }
        else if (type == ZUserData.ItemType.GEM)
        {
            userResourceTarget = GetTargetByFlyType<ZUserGemLabel>();
        }
        else if (type == ZUserData.ItemType.ENERGY)
        {
            userResourceTarget = GetTargetByFlyType<ZUserEnergyComp>();
        }
        else if (type == ZUserData.ItemType.UNLIMITED_ENERGY)
        {
            userResourceTarget = GetTargetByFlyType<ZUserEnergyComp>();
        }
        else if (type == ZUserData.ItemType.BEAUTY)
        {
            userResourceTarget = GetTargetByFlyType<ZBeautyValueComp>();
        }
        else if (type == ZUserData.ItemType.BOOSTER)
        {
            userResourceTarget = GetTargetByFlyType<ZBoosterTarget>();
        }
        else if (type == ZUserData.ItemType.FURNITURE || type == ZUserData.ItemType.FURNITURE_GROUP)
        {
            userResourceTarget = GetTargetByFlyType<ZFurnitureTarget>();
        }
        
        if (userResourceTarget == null)
        {
            return null;
        }

        return userResourceTarget;
    }

    /// <summary>
    /// A request for the current state only runs callBack. When fadeAnimation or its clip is
    /// missing, nothing happens and callBack is not run. Fade-in shows the fade root with the
    /// animation, registers a handler and plays the clip. Fade-out re-registers two handlers and
    /// resumes the clip; the second handler hides the overlay, clears the flag and runs callBack.
    /// </summary>
    void LoadingFade(bool fadeIn, Action callBack)
    {
        if (fadeIn == loadingFadeDisplaying)
        {
            if (callBack != null)
                callBack();
            
            return;
        }

        if (fadeAnimation != null && fadeAnimation.clip != null)
        {
            if (animationEvent == null)
            {
                animationEvent = fadeAnimation.GetComponent<ZAnimationEvent>();
            }

            if (fadeIn)
            {
                fade.SetActive(true);
                // Hides fadeImage so only the loading animation shows under the shared fade root.
                fadeImage.gameObject.SetActive(false);

                animationEvent.ClearEvent();
                animationEvent.AddEvent(() =>
                {
                    // Speed 0 holds the clip where the event fired, so the overlay keeps covering
                    // the screen until fade-out sets the speed back to 1.
                    fadeAnimation[fadeAnimation.clip.name].speed = 0;
                    if (callBack != null)
                    {
                        callBack();
                    }
                });

                fadeAnimation.gameObject.SetActive(true);
                fadeAnimation.Play();

                loadingFadeDisplaying = true;
            }
            else
            {
                animationEvent.ClearEvent();
                animationEvent.AddEvent(() =>
                {
                });
                animationEvent.AddEvent(() =>
                {
                    fade.SetActive(false);
                    fadeAnimation.gameObject.SetActive(false);
                    loadingFadeDisplaying = false;

                    if (callBack != null)
                    {
                        callBack();
                    }
                });
                fadeAnimation[fadeAnimation.clip.name].speed = 1;
            }
        }
    }

    /// <summary>
    /// Tweens fadeImage to opaque black or to transparent over 1.3s and runs callBack when the
    /// tween completes; fade-out also deactivates the fade root. A request matching
    /// screenFadeDisplaying runs callBack at once, without a tween.
    /// </summary>
    void ScreenFade(bool fadeIn, Action callBack)
    {
        if (fadeIn == screenFadeDisplaying)
        {
            if (callBack != null)
                callBack();
            return;
        }
        // Example: a fade-out requested 0.5s into a fade-in first completes the fade-in, jumping
        // to black and firing its callback, then tweens back to transparent.
        if (lastFadeTween != null)
            lastFadeTween.Kill(true);
        if (fadeIn)
        {
            // The flag is set at the start of a fade-in and cleared at the start of a fade-out.
            screenFadeDisplaying = true;

            // Hides the loading animation so only the color overlay shows under the shared fade
            // root.
            fadeAnimation.gameObject.SetActive(false);
            fadeImage.gameObject.SetActive(true);
            fade.SetActive(true);


            lastFadeTween = fadeImage.DOColor(new Color(0, 0, 0, 1f), 1.3f).OnComplete(() =>
            {
                if (callBack != null)
                {
                    callBack();
                }
            });
        }
        else
        {
            screenFadeDisplaying = false;
            lastFadeTween = fadeImage.DOColor(new Color(0, 0, 0, 0), 1.3f).OnComplete(() =>
            {
                fade.SetActive(false);
                if (callBack != null)
                {
                    callBack();
                }
            });
        }
    }
}
