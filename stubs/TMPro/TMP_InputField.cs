// Stand-in for TMPro.TMP_InputField (Unity is not here): setting text fires onValueChanged when it changes; a deselect
// (the host's way to finish typing) fires onEndEdit then onDeselect, as TextMesh Pro does.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IDeselectHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (v == m_Text) return;
                m_Text = v;
                onValueChanged.Invoke(m_Text);
            }
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }
    }
}
