/*
 * Holds a display text and value pair that sorts by TabIndex.
 */
using System;

namespace Pub_Class
{
	/// <summary>
	/// Summary description for clsListItem.
	/// </summary>
	public class ClsListItem:IComparable
	{
		public ClsListItem(int i,string t,string v)
		{
			TabIndex=i;Text=t;Value=v;
		}
		public int TabIndex;
		public string Text;
		public string Value;

		public int CompareTo(object obj)
		{
			if(obj is ClsListItem)
			{
				ClsListItem t2 = obj as ClsListItem;
				// Ordering uses only TabIndex, so two items with equal TabIndex compare as equal
				// whatever their Text or Value.
				return this.TabIndex.CompareTo(t2.TabIndex) ;
			}
			else
				throw new NotImplementedException("obj is not a Student!");
		}
	}
}
