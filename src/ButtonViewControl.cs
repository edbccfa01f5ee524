/*
 * ButtonViewControl shows a text through a child LabelViewControl and fades its other child view
 * controls by mouse hover or by a timed or open-ended flash. The children are looked up once into
 * cachedChildren, which the update, flash, enable and exclusion code all share. While a flash
 * coroutine runs, isFlashing stops the per-frame hover fade so the two don't fight over the same
 * children. Text can come from the inspector, from SetText, or from world data routed through
 * OnRegisterWorldControlDataProvider.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A ViewControl responsible for the display of text and 
/// how the user can use it to cause simple commands.
/// </summary>
public class ButtonViewControl : ViewControl
{
    [SerializeField]
    private bool disableAnimationsWhenBlank;
    public LabelViewControl Label
    {
        get
        {
            return newLabelViewControl;
        }
    }

    public FrameViewControl Frame
    {
        get
        {
            // Resolved on first access from the child named FrameViewControl and kept afterward.
            if(backgroundFrameViewControl == null)
            {
                backgroundFrameViewControl = transform.Find("FrameViewControl").GetComponent<FrameViewControl>();
            }

            return backgroundFrameViewControl;
        }
    }

    public void FlashButton(float duration = -1f)
    {
        // A second call while flashing is ignored, and an inactive object can't run the coroutine.
        if (isFlashing) return;
        if (!gameObject.activeSelf || !gameObject.activeInHierarchy) return;
        // A duration of zero or less stays as it is and means no deadline; a positive one becomes
        // an absolute time, so 2 seconds asked at Time.time 10 gives 12.
        flashDuration = duration;
        if (flashDuration > 0f)
        {
            flashDuration = Time.time + duration;
        }
        isFlashing = true;
        StartCoroutine(DoButtonFlash());
    }

    public void ExcludeChildFromButtonFlash(ViewControl child)
    {
        // Inactive children are included here, and since later lookups reuse the cache, an
        // excluded child stays out of every fade.
        if (cachedChildren == null)
            cachedChildren = this.GetComponentsInChildren<ViewControl>(true);

        var newChildren = cachedChildren.ToList();
        newChildren.Remove(child);
        cachedChildren = newChildren.ToArray();
    }

    IEnumerator DoButtonFlash()
    {
        if (cachedChildren == null)
            cachedChildren = this.GetComponentsInChildren<ViewControl>();
        
        bool flashUp = true;
        // Timed flashes pulse 2.5 times faster than open-ended ones.
        float speed = (flashDuration > 0f) ? 2.5f : 1f;
        while(true)
        {
            // Hovering ends any flash; a timed flash also ends once its deadline passes.
            if (IsMouseOver || (flashDuration > 0f && Time.time >= flashDuration))
                break;

            for (int i = 0; i < cachedChildren.Length; i++)
            {
                if (cachedChildren[i] is LabelViewControl) continue;

                if (flashUp)
                {
                    cachedChildren[i].Fade(speed * Time.deltaTime, 0.5f, 1f);
                }
                else
                {
                    cachedChildren[i].Fade(-speed * Time.deltaTime, 0.5f, 1f);
                }

                // flashUp is shared by all children, so the direction flips when any one of them
                // reaches exactly 1 or 0.5.
                if (cachedChildren[i].MaterialBlockAlpha == 1.0f)
                {
                    flashUp = false;
                }
                else if (cachedChildren[i].MaterialBlockAlpha == 0.5f)
                {
                    flashUp = true;
                }
            }
            yield return null;
        }
        isFlashing = false;
    }

    public void SetText(string text)
    {   
        // The label is written only on change, but the visibility steps below run on every call.
        if(text != Text)
        {
            Text = text;

            if(newLabelViewControl == null)
            {
                newLabelViewControl = GetComponentInChildren<LabelViewControl>();
            }

            newLabelViewControl.Text = text;
        }

        // A blank text hides the whole button; a later nonempty text shows it again.
        if (disableAnimationsWhenBlank && string.IsNullOrEmpty(text) && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            return;
        }

        if (disableAnimationsWhenBlank && !string.IsNullOrEmpty(text) && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    public override void OnViewControlValidate()
    {
        if(newLabelViewControl == null)
        {
            // Label is looked up by its child name so the inspector text reaches it in the editor.
            newLabelViewControl = transform.Find("LabelViewControl").GetComponent<LabelViewControl>();    
        }

        if (newLabelViewControl != null)
        {
            newLabelViewControl.Text = Text;
        }
    }

    public override void OnViewControlStart()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        if (newLabelViewControl == null)
        {
            newLabelViewControl = transform.Find("LabelViewControl").GetComponent<LabelViewControl>();
        }


        // The frame is fetched again at every start, replacing any cached one.
        backgroundFrameViewControl = transform.Find("FrameViewControl").GetComponent<FrameViewControl>();
    }

    public override void OnViewControlUpdate()
    {
        if (!ViewControl.IsGamePlaying) return;

        if (cachedChildren == null)
            cachedChildren = this.GetComponentsInChildren<ViewControl>();
        
        for(int i = 0; i < cachedChildren.Length; i++)
        {
            if (cachedChildren[i] is LabelViewControl) continue;

            // Hover fading is skipped during a flash, which takes over those children.
            if (!isFlashing)
            {
                if (IsMouseOver)
                {
                    cachedChildren[i].Fade(3.5f * Time.deltaTime, float.NaN, 0.9f);
                }
                else
                {
                    cachedChildren[i].Fade(-3.5f * Time.deltaTime, float.NaN, 0.9f);
                }
            }
        }
    }

    public override void OnViewControlEnable()
    {
        isFlashing = false;
        if (cachedChildren == null) return;
        for (int i = 0; i < cachedChildren.Length; i++)
        {
            if (cachedChildren[i] is LabelViewControl) continue;
            // Re-enabling clears the flash state and gives each non-label child a very large
            // negative step, the same sign as the not-hovered fade.
            cachedChildren[i].Fade(float.MinValue * Time.deltaTime, float.NaN, 0.9f);
        }
    }

    public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
    {
        // String data registered under dataName is passed straight to SetText.
        worldControl.RegisterViewControlForData<string>(dataName, (x) =>
            {
                this.SetText(x);
            });
    }

    [Multiline]
    public string Text = "Button";

    FrameViewControl backgroundFrameViewControl;
    LabelViewControl newLabelViewControl;
    private bool isFlashing;
    private float flashDuration;
    TextureViewControl backgroundTextureViewControl;
    ViewControl[] cachedChildren;
}
