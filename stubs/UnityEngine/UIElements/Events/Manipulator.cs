// Stand-in for UnityEngine.UIElements.Manipulator (Unity UI Toolkit): registers its callbacks when given a target, unregisters when the target changes.
namespace UnityEngine.UIElements
{
    public abstract class Manipulator : IManipulator
    {
        VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();

        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set
            {
                if (m_Target != null) UnregisterCallbacksFromTarget();
                m_Target = value;
                if (m_Target != null) RegisterCallbacksOnTarget();
            }
        }
    }
}
