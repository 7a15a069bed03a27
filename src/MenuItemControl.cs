/*
 * Makes a UI text behave as a menu button: pointer enter shows the text in brackets, pointer exit
 * and re-enabling restore the original, and a click invokes onClick with this GameObject. Start
 * must have run before pointer events arrive, since it caches the Text and both labels.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuItemControl : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,IPointerUpHandler {

    bool highlighted;
    public float timescale = 0;

    Text textComponent;
    string initialText;
    string selectedText;
    
    [Serializable]
    public class ActivePanelEvent : UnityEvent<GameObject> {}

    /// <summary>
    /// Serialized so listeners can be wired in the inspector.
    /// </summary>
    [SerializeField]
    private ActivePanelEvent _onClick = new ActivePanelEvent();
    public ActivePanelEvent onClick {
        get {
            return _onClick;
        }
        set {
            _onClick = value;
        }
    }

    // Use this for initialization
    void Start () {
        textComponent = GetComponent<Text>();
        initialText = textComponent.text;
        // A label of Play becomes [Play].
        selectedText = string.Format("[{0}]", initialText);
    }
	
	// Update is called once per frame
	void Update () {
	    if (highlighted) {
        }
	}
	
    void OnEnable() {
        // On the first enable OnEnable runs before Start, so the Text is not cached yet.
        if (textComponent) {
            textComponent.text = initialText;
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        onClick.Invoke(this.gameObject);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        highlighted = true;
        textComponent.text = selectedText;
    }

    public void OnPointerExit(PointerEventData eventData) {
        textComponent.text = initialText;
    }

    public void OnPointerDown(PointerEventData eventData) {
        highlighted = false;
    }

    public void OnPointerUp(PointerEventData eventData) {
    }

}
