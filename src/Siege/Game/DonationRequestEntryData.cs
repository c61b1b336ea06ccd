/*
 * Data for one clan donation request entry, with animation state.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class DonationRequestEntryData : VirtualEntryData
	{
		public ClanMessage Message;
		public Clan Clan;
		public bool AnimateIncrease;
		public int previousDonationCount;
	}
}
