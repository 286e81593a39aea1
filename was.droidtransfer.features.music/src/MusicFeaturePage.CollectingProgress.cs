/*
 * Shows the progress of collecting tracks in the copy progress control and then asks for a
 * relayout of the command bar.
 */
using System.Collections.Concurrent;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using was.droidtransfer.features.data;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;
using System;
using Microsoft.UI.Xaml.Input;

namespace was.droidtransfer.features.music
{
	public sealed partial class MusicFeaturePage : FeaturePage, INotifyPropertyChanged
	{

		private async void DataStorageOnProgress( ProgressEventArgs e )
		{
			// Read before the control is made visible, so the relayout call can tell whether this
			// update is the one that revealed it.
			bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;

			copyProgressController.Visibility = Visibility.Visible;

			// The event's Target becomes the bar's maximum and Progress its current value; for
			// example, 50 of 200 fills a quarter of the bar.
			copyProgressController.ProgressMaximumValue = e.Target;
			copyProgressController.ProgressValue        = e.Progress;
			copyProgressController.ProgressString       = "Collecting tracks";

			await ForceRelayoutAsync( this.commandBar, -1, wasCollapsed );
		}
	}
}
