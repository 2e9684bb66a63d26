namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// Holds two integer settings that both stay zero until assigned, since no constructor sets
    /// them.
    /// </summary>
    public class Set
    {
        private int m_proEyeTime;
        public int ProtecteEyeTime
        {
            get { return m_proEyeTime; }
            // Stores any int unchanged, zero and negatives included.
            set { m_proEyeTime = value; }
        }
        private int m_lockScreenTime;
        public int LockScreenTime
        {
            get { return m_lockScreenTime; }
            set { m_lockScreenTime = value; }
        }
    }
}
