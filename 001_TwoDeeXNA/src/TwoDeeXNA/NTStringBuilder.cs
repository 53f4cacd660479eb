using System.Text;

namespace TwoDeeXNA
{
    /// <summary>
    /// A string builder that is cleared and refilled each frame without making garbage: numbers
    /// are appended digit by digit instead of through ToString.
    /// </summary>
    public class NTStringBuilder
    {
        private StringBuilder m_StringBuilder;

        public NTStringBuilder()
        {
            m_StringBuilder = new StringBuilder();
        }

        public NTStringBuilder(int iCapacity)
        {
            m_StringBuilder = new StringBuilder(iCapacity);
        }

        public StringBuilder StringBuilder
        {
            get { return m_StringBuilder; }
        }

        public void Clear()
        {
            m_StringBuilder.Length = 0;
        }

        public int Length()
        {
            return m_StringBuilder.Length;
        }

        public char GetChar(int iIndex)
        {
            return m_StringBuilder[iIndex];
        }

        public void Append(string szText)
        {
            m_StringBuilder.Append(szText);
        }

        /// <summary>
        /// Appends the number in decimal, padded with leading zeros to at least iMinDigits digits.
        /// </summary>
        public void AppendNumber(int iNumber, int iMinDigits = 1)
        {
            if (iNumber < 0)
            {
                m_StringBuilder.Append('-');
                iNumber = -iNumber;
            }

            int iDigits = 1;
            for (int iRest = iNumber / 10; iRest > 0; iRest /= 10)
            {
                iDigits++;
            }

            for (int i = iDigits; i < iMinDigits; i++)
            {
                m_StringBuilder.Append('0');
            }

            int iDivisor = 1;
            for (int i = 1; i < iDigits; i++)
            {
                iDivisor *= 10;
            }

            for (; iDivisor > 0; iDivisor /= 10)
            {
                m_StringBuilder.Append((char)('0' + (iNumber / iDivisor) % 10));
            }
        }
    }
}
