// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled or disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; StandIn.Engine.ApplyState(this); }
        }
        public bool isActiveAndEnabled => m_Enabled && IsAlive(this) && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
