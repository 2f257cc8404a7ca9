/*
 * Generic button item with an end timestamp that notifies on change and a payload of any type. The
 * two-argument constructor writes the backing field directly, so no notification fires during
 * construction.
 */
using AIT2.Poco.Light;
using Prism.Mvvm;
using System;

namespace DalsaVia.ViewModels.Common
{
	public class InventurViewModel<T> : ButtonViewModel
	{
		private DateTime _end;
		public DateTime End {
			get => _end;
			set => SetProperty(ref _end, value);
		}

		public T RawData { get; set; }

		public InventurViewModel() { }
		public InventurViewModel(DateTime end, T rawData)
		{
			_end = end;
			RawData = rawData;
		}
	}
}
