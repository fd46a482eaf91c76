// Stand-in for UnityEngine.UIElements.ITextSelection (Unity UI Toolkit): cursor and selection indexes of a text; the stand-in keeps the indexes within the text.
using System;

namespace UnityEngine.UIElements
{
    public interface ITextSelection
    {
        bool isSelectable { get; set; }
        Color cursorColor { get; set; }
        Color selectionColor { get; set; }
        int cursorIndex { get; set; }
        int selectIndex { get; set; }
        bool doubleClickSelectsWord { get; set; }
        bool tripleClickSelectsLine { get; set; }
        Vector2 cursorPosition { get; }
        bool HasSelection();
        void SelectAll();
        void SelectNone();
        void SelectRange(int cursorIndex, int selectionIndex);
    }

    internal sealed class TextSelection : ITextSelection
    {
        readonly Func<int> m_Length;
        int m_Cursor, m_Select;

        public TextSelection(Func<int> length)
        {
            m_Length = length;
        }

        int Clamp(int i) => Math.Clamp(i, 0, Math.Max(0, m_Length()));

        public bool isSelectable { get; set; } = true;
        public Color cursorColor { get; set; } = new Color(0.7f, 0.7f, 0.7f, 1);
        public Color selectionColor { get; set; } = new Color(0.24f, 0.49f, 0.91f, 0.5f);
        // An index set past the end is kept, and read within the text: code that moves the cursor before it sets the new text finds it there.
        public int cursorIndex { get => Clamp(m_Cursor); set => m_Cursor = Math.Max(0, value); }
        public int selectIndex { get => Clamp(m_Select); set => m_Select = Math.Max(0, value); }
        public bool doubleClickSelectsWord { get; set; } = true;
        public bool tripleClickSelectsLine { get; set; } = true;
        public Vector2 cursorPosition => new Vector2(0, 0);

        public bool HasSelection() => cursorIndex != selectIndex;

        public void SelectAll()
        {
            m_Select = 0;
            m_Cursor = m_Length();
        }

        public void SelectNone() => m_Select = m_Cursor = cursorIndex;

        public void SelectRange(int cursor, int selection)
        {
            cursorIndex = cursor;
            selectIndex = selection;
        }
    }
}
