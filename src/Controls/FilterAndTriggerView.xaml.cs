using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Messages;
using SymeRex.ViewModel;

namespace SymeRex.Controls
{
	/// <summary>
	/// Logique d'interactions pour FilterAndTriggerView.xaml
	/// </summary>
	public partial class FilterAndTriggerView : Grid, IDisposable
	{
		bool _disposed;

		/// <summary>
		/// Regular constructor.
		/// </summary>
		public FilterAndTriggerView()
		{
			InitializeComponent();
		}

		#region IDisposable

		/// <summary>
		/// Destructor.
		/// </summary>
		~FilterAndTriggerView()
		{
			Dispose(false);
		}

		/// <summary>
		/// Dispose the objects.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Value of the click on OK button.
		/// </summary>
		public bool Ok { get; private set; }


		/// <summary>
		/// Event on OK button.
		/// </summary>
		/// <param name="sender">unusued.</param>
		/// <param name="e">unused.</param>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Ok is set before the close message goes out, since MVVM Light's Messenger delivers
			// it synchronously.
			Ok = true;
			Messenger.Default.Send(new CloseModalDialogMessage());
		}

		/// <summary>
		/// Event on Return button.
		/// </summary>
		/// <param name="sender">unused.</param>
		/// <param name="e">unused.</param>
		private void ReturnButton_Click(object sender, RoutedEventArgs e)
		{
			Ok = false;
			Messenger.Default.Send(new CloseModalDialogMessage());
		}

		/// <summary>
		/// Event on OK and apply Filter button.
		/// </summary>
		/// <param name="sender">unused.</param>
		/// <param name="e">unused.</param>
		private void OKAndApplyButton_Click(object sender, RoutedEventArgs e)
		{
			Ok = true;
			Messenger.Default.Send(new CloseModalDialogMessage());
			var filterAndTriggerViewModel = DataContext as FilterAndTriggerViewModel;
			if (filterAndTriggerViewModel != null && !string.IsNullOrEmpty(filterAndTriggerViewModel.FilenameTrace))
			{
				// Builds the filter file name from the trace name. "run.mplog" and "run.mp007"
				// drop six characters and "run.mplog2" drops seven, all giving "run.xml". Any
				// other name gets ".xml" appended unless it already ends with it.
				var filterFileName = filterAndTriggerViewModel.FilenameTrace;
				if (filterFileName.EndsWith(".mplog") || filterFileName.EndsWith(".mp007"))
				{
					filterFileName = filterFileName.Remove(filterFileName.Count() - 6);
				}
		
                // ".mplog2" does not end with ".mplog", so at most one of the two removals
                // applies.
                if (filterFileName.EndsWith(".mplog2"))
                {
                    filterFileName = filterFileName.Remove(filterFileName.Count() - 7);
                }

				if (!filterFileName.EndsWith(".xml"))
				{
					filterFileName = filterFileName + ".xml";
				}

				filterAndTriggerViewModel.SaveFilter(filterFileName);
				// Reopens the trace file itself, not the .xml, once the filter is saved.
				Messenger.Default.Send(new OpenTraceMessage(filterAndTriggerViewModel.FilenameTrace));
			}
		}

		/// <summary>
		/// Only marks the instance as disposed; there is nothing to release.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			_disposed = true;
		}

		/// <summary>
		/// Fixes Height at 40 below the height laid out at load, so the grid stops following its
		/// container.
		/// </summary>
		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			Height = ActualHeight - 40;
		}
	}
}
