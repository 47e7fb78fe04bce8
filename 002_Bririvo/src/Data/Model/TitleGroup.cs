/*
 * A list of items that also carries a settable title.
 */
using System.Collections.Generic;

namespace Bririvo.Data.Model
{
	public class TitleGroup<T> : List<T>
	{
		public TitleGroup(string title)
		{
			Title = title;
		}

		public string Title { get; set; }
	}
}
