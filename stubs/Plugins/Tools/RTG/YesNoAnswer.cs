// Stand-in for RTG YesNoAnswer: a vote collected from handlers; any No makes the answer no.
namespace RTG
{
    public class YesNoAnswer
    {
        int m_Yes, m_No;

        public void Yes() => m_Yes++;
        public void No() => m_No++;
        public bool HasNo => m_No > 0;
        public bool HasOnlyYes => m_Yes > 0 && m_No == 0;
    }
}
