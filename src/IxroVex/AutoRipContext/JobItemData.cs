/*
 * One selectable entry in a job option list: its display text, the number it stands for, and an
 * IsCurrent flag that marks the selected entry. Each setter notifies only on change.
 */
namespace IxroVex.AutoRipContext
{
	public class JobItemData : ManagedInterfaces.BindableObject
	{
		private string _itemText;
		public string ItemText
		{
			get { return _itemText; }
			set
			{
				if (value != _itemText)
				{
					_itemText = value;
					Notify("ItemText");
				}
			}
		}


		private int _itemValue;
		public int ItemValue
		{
			get { return _itemValue; }
			set
			{
				if (value != _itemValue)
				{
					_itemValue = value;
					Notify("ItemValue");
				}
			}
		}

		private bool _isCurrent;
		public bool IsCurrent
		{
			get { return _isCurrent; }
			set
			{
				if (_isCurrent != value)
				{
					_isCurrent = value;
					Notify("IsCurrent");                  
				}
			}
		}

		public JobItemData()
		{
		}

		/// <summary>
		/// Both values go through the setters, so Notify fires only where they differ from the
		/// defaults of null and 0.
		/// </summary>
		public JobItemData(string itmTxt, int val)
		{
			ItemText = itmTxt;
			ItemValue = val;
		}
	}
}
