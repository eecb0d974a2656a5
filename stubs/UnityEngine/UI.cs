// Stand-in for Unity's UI (uGUI): UnityEngine.UI widgets and the Canvas, as plain data holders (nothing is rendered).
// Setting Toggle.isOn, InputField.text or Dropdown.value fires the widget's onValueChanged when the value changes,
// as in Unity; Button.onClick fires when the host clicks the button.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string content = "";
        public string text { get { return content; } set { content = value ?? ""; } }
        public TextAnchor alignment;
        public float lineSpacing = 1f;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour
    {
        Image targetImage;
        public bool interactable = true;
        public Image image { get { return targetImage ? targetImage : (targetImage = GetComponent<Image>()); } set { targetImage = value; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(on); } }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        string content = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int caretPosition;
        public string text
        {
            get { return content; }
            set { if (content == (value ?? "")) return; content = value ?? ""; ShowText(); onValueChanged.Invoke(content); }
        }
        /// <summary>As Unity's label: the text shows in the Text of the field's first child that has one.</summary>
        void ShowText() { var label = transform.Cast<Transform>().SelectMany(c => c.GetComponents<Text>()).FirstOrDefault(); if (label != null) label.text = content; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        int current;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get { return current; }
            set
            {
                if (value == current || options.Count == 0) return;
                current = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(current);
            }
        }
        public void AddOptions(List<string> texts) { options.AddRange(texts.Select(t => new OptionData(t))); RefreshShownValue(); }
        /// <summary>The caption shows the chosen option: the Text of child 0 ("Label" in Unity's default dropdown), if there is one.</summary>
        public void RefreshShownValue()
        {
            if (transform.childCount > 0) transform.GetChild(0).GetComponent<Text>().text = options.Count > 0 ? options[Mathf.Clamp(current, 0, options.Count - 1)].text : "";
        }
        GameObject list;
        /// <summary>Opens the list of options: a "Dropdown List" child, as uGUI's Show adds; Hide (an option chosen) removes it.</summary>
        public void Show() { if (list == null) { list = new GameObject("Dropdown List"); list.transform.SetParent(transform); } }
        public void Hide() { if (list != null) Destroy(list); list = null; }
        internal override Object CloneShallow()
        {
            var copy = (Dropdown)base.CloneShallow();
            copy.list = null;
            copy.options = options.Select(o => new OptionData(o.text)).ToList();
            return copy;
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public bool childControlHeight;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
    }
}
