// Stand-in for UnityEngine.UIElements.Button (Unity UI Toolkit): a focusable text element whose Clickable fires `clicked` on a click or submit.
using System;

namespace UnityEngine.UIElements
{
    public class Button : TextElement
    {
        public new static readonly string ussClassName = "unity-button";
        public static readonly string iconUssClassName = "unity-button--with-icon";
        public static readonly string imageUSSClassName = "unity-button__image";

        Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent) : this(default, clickEvent) { }

        public Button(Background iconImage, Action clickEvent = null)
        {
            AddToClassList(ussClassName);
            focusable = true;
            tabIndex = 0;
            clickable = new Clickable(clickEvent);
            if (!iconImage.IsEmpty()) this.iconImage = iconImage;
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                if (m_Clickable != null && m_Clickable.target == this) RemoveManipulator(m_Clickable);
                m_Clickable = value;
                if (m_Clickable != null) AddManipulator(m_Clickable);
            }
        }

        public event Action clicked
        {
            add
            {
                if (m_Clickable == null) clickable = new Clickable(value);
                else m_Clickable.clicked += value;
            }
            remove
            {
                if (m_Clickable != null) m_Clickable.clicked -= value;
            }
        }

        /// <summary>
        /// Only stored here; Unity also adds an image child and the with-icon class when an icon is
        /// set.
        /// </summary>
        public Background iconImage { get; set; }
    }
}
