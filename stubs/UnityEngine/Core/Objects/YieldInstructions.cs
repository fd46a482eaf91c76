// Stand-in for Unity's built-in yield instructions (Unity engine): YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate.
namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
