/*
 * Float value for WPF data binding that notifies bound controls whenever it is set.
 */
using System.ComponentModel;

namespace MagicTeacher.Src.Utils.UIHelper
{
	public class ProgressBarBinding : INotifyPropertyChanged
	{
		private float barBindingVal;

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, e);
			}
		}

		public float BarBindingVal
		{
			get
			{
				return barBindingVal;
			}
			// Raises PropertyChanged on every set, even when the value is unchanged.
			set
			{
				barBindingVal = value;
				OnPropertyChanged(new PropertyChangedEventArgs("BarBindingVal"));
			}
		}
	}
}
