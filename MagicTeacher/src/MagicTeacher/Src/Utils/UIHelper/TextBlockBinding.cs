/*
 * String value for WPF data binding that notifies bound controls whenever it is set.
 */
using System.ComponentModel;

namespace MagicTeacher.Src.Utils.UIHelper
{
	public class TextBlockBinding : INotifyPropertyChanged
	{
		private string textBlockVal;

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, e);
			}
		}

		public string TBBindingVal
		{
			get
			{
				return textBlockVal;
			}
			// Raises PropertyChanged on every set, even when the value is unchanged.
			set
			{
				textBlockVal = value;
				OnPropertyChanged(new PropertyChangedEventArgs("TBBindingVal"));
			}
		}
	}
}
