/*
 * Plain data holders for a unit's stat display: one unit id with two lists of rows, one for the
 * main view and one for a popup, each row holding key, title, value and upgrade text.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class StatDisplay
	{
		public int unitId;
		public List<StatDisplayDetail> stats = new List<StatDisplayDetail>();
		public List<StatDisplayDetail> popupStats = new List<StatDisplayDetail>();
	}

	public class StatDisplayDetail
	{
		public string key;
		public string title;
		public string value;
		public string upgrade;
		public bool displayPopupButton;
	}
}
