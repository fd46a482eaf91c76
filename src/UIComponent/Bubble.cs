using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// Implementation of a Bubble UIComponent - similar the message bubble in the messaging app.
    /// </summary>
    /// <seealso cref="VisualElement" />
    [UxmlElement]
    public partial class Bubble : VisualElement
    {
        readonly Label m_ValueLabel;
        public static readonly string UssClassName = "bubble";
        public static readonly string ValueLabelUssClassName = "bubble__value-label";

        int m_Value;

        /// <summary>
        /// Gets or sets the value. (Value must not be below 0)
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public int Value
        {
            get => m_Value;
            set
            {
                //Checks if value is legal
                if (value >= 0)
                {
                    m_Value = value;
                    if (m_Value == 0)
                    {
                        // At zero the label keeps its previous number; the text is rewritten only
                        // when the value becomes positive again.
                        this.Hide();
                    }
                    else
                    {
                        this.Show();
                        m_ValueLabel.text = m_Value.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// The bubble starts hidden with "0", matching m_Value's default of 0, so the first
        /// positive Value shows it.
        /// </summary>
        public Bubble()
        {
            AddToClassList(UssClassName);
            m_ValueLabel = new Label("0");
            this.Hide();
            m_ValueLabel.AddToClassList(ValueLabelUssClassName);
            // Pointer events pass through the bubble to the elements beneath it.
            pickingMode = PickingMode.Ignore;
            Add(m_ValueLabel);

        }

    }
} // namespace "Dravinor.UIComponent"
