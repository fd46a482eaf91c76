// Stand-in for UnityEngine.UIElements.Background (Unity UI Toolkit): the image of a background (texture, render texture or sprite).
using System;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// This stub has only texture, sprite and render texture slots, while Unity's Background also
    /// holds a vector image.
    /// </summary>
    public struct Background : IEquatable<Background>
    {
        Texture2D m_Texture;
        Sprite m_Sprite;
        RenderTexture m_RenderTexture;

        public Texture2D texture
        {
            get => m_Texture;
            set
            {
                m_Texture = value;
                m_Sprite = null;
                m_RenderTexture = null;
            }
        }

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Texture = null;
                m_Sprite = value;
                m_RenderTexture = null;
            }
        }

        public RenderTexture renderTexture
        {
            get => m_RenderTexture;
            set
            {
                m_Texture = null;
                m_Sprite = null;
                m_RenderTexture = value;
            }
        }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromRenderTexture(RenderTexture rt) => new Background { renderTexture = rt };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };

        public bool IsEmpty() => (object)m_Texture == null && (object)m_Sprite == null && (object)m_RenderTexture == null;

        public Object GetSelectedImage() => (Object)m_Texture ?? (Object)m_Sprite ?? m_RenderTexture;

        public static implicit operator Background(Texture2D v) => FromTexture2D(v);

        public static bool operator ==(Background lhs, Background rhs) => lhs.Equals(rhs);
        public static bool operator !=(Background lhs, Background rhs) => !lhs.Equals(rhs);

        public bool Equals(Background other) =>
            ReferenceEquals(m_Texture, other.m_Texture) && ReferenceEquals(m_Sprite, other.m_Sprite) && ReferenceEquals(m_RenderTexture, other.m_RenderTexture);

        public override bool Equals(object obj) => obj is Background b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Texture, m_Sprite, m_RenderTexture);
        public override string ToString() => IsEmpty() ? "none" : GetSelectedImage()?.ToString();
    }
}
