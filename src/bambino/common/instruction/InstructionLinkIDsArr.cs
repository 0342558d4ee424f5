using System;

namespace bambino.common.instruction
{
	/// <summary>
	/// A growing array of link ids.
	/// </summary>
	public class InstructionLinkIDsArr
	{
		public int[] m_linksIDsArr = new int[10];
		public int m_numActualLinks;

		public void addElement(int linkID)
		{
			if (m_numActualLinks == m_linksIDsArr.Length)
			{
				Array.Resize(ref m_linksIDsArr, m_linksIDsArr.Length * 2);
			}
			m_linksIDsArr[m_numActualLinks++] = linkID;
		}

		public void reset()
		{
			m_numActualLinks = 0;
		}

		/// <summary>Appends this array's link ids to the end of the other array.</summary>
		public void copyToEndOfOtherArray(InstructionLinkIDsArr other)
		{
			for (int i = 0; i < m_numActualLinks; i++)
			{
				other.addElement(m_linksIDsArr[i]);
			}
		}

		/// <returns>the index of the link id, -1 where it is not in the array</returns>
		public int indexOfLinkInArray(int linkID)
		{
			return Array.IndexOf(m_linksIDsArr, linkID, 0, m_numActualLinks);
		}

		public bool isLinkIdInArray(int linkID)
		{
			return indexOfLinkInArray(linkID) != -1;
		}
	}
}
