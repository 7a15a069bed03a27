/*
 * A hold-to-activate button: pressing starts a timer, and holding past fillTime invokes onClick
 * with this GameObject. While held, the button mesh sits lowered by moveAmount and the progress
 * material's texture offset slides from initialOffset toward finalOffset. Releasing or exiting
 * resets the fill and shows idleOffset.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SlowButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public Material progressMaterial;
    public Transform movingButton;
    public float moveAmount;
    public float initialOffset;
    public float finalOffset;
    public float idleOffset;
    public float fillTime;

    private float fullness;
    private bool pointerIn;
    private Vector3 startPos;
    private Vector3 pushPos;

    [System.Serializable]
    public class ActivePanelEvent : UnityEvent<GameObject> { }

    [SerializeField]
    private ActivePanelEvent _onClick = new ActivePanelEvent();


    public ActivePanelEvent onClick
    {
        get { return _onClick; }
        set { _onClick = value; }
    }

    void Start()
    {
        startPos = movingButton.localPosition;
        pushPos = startPos;
        // The pushed position is the start position lowered by moveAmount on local y.
        pushPos.y -= moveAmount;
    }
    void UpdateButton()
    {
        float offset;
        if (pointerIn)
        {
            movingButton.localPosition = pushPos;
            // For example, with fillTime 2, fullness 1, initialOffset 0 and finalOffset 1, the
            // offset is 0.5.
            offset = Mathf.Lerp(initialOffset, finalOffset, fullness / fillTime);
        }
        else
        {
            movingButton.localPosition = startPos;
            offset = idleOffset;
        }
        progressMaterial.SetTextureOffset("_MainTex", new Vector2(offset, 0));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerIn = false;
        fullness = 0;
        UpdateButton();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerIn = true;
        UpdateButton();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerIn = false;
        fullness = 0;
        UpdateButton();
    }

    public void Update()
    {

        if (pointerIn)
        {
            fullness += Time.deltaTime;
            UpdateButton();
        }
        // After firing, fullness and pointerIn are cleared, so each press invokes onClick at most
        // once; the user must press again.
        if(fullness > fillTime)
        {
            fullness = 0;
            pointerIn = false;
            onClick.Invoke(gameObject);
            UpdateButton();
        }
    }
}
