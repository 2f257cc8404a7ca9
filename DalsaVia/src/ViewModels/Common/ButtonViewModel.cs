/*
 * Base for selectable button or list items. Visibility (true by default) and selection raise
 * change notifications through SetProperty, while the attached command is a plain property with no
 * notification.
 */
using Xamarin.Forms;
using Prism.Mvvm;
using AIT2.Poco.Light;

namespace DalsaVia.ViewModels.Common
{
    public class ButtonViewModel : BindableBase
    {
		private bool _isVisible = true;
		public bool IsVisible {
			get => _isVisible;
			set => SetProperty(ref _isVisible, value);
		}

		private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public Command Command { get; set; }
	}
}
