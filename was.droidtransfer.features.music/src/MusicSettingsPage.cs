/*
 * Holds the music export settings as static properties stored in the app's local settings, along
 * with a page that edits them. ExportMusicArtwork reads and writes a single bool.
 * ExportFileStructure builds one cached MusicExportFileStructure from six stored component
 * numbers, writing a default layout on first use. Each later change to that structure is written
 * back to storage and reported through the static PropertyChanged event. The page constructor
 * fills six combo boxes and maps each one through its Tag to one component of the structure.
 * Selections flow into the cached structure and refresh an example path, and while the page is
 * loaded, structure changes flow back into the boxes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;

namespace was.droidtransfer.features.music
{
	public sealed partial class MusicSettingsPage : Page
	{
		/// <summary>
		/// Backing delegate for the static event. Subscribers stay attached across page instances
		/// until they are removed or ResetEvents clears them.
		/// </summary>
		private static PropertyChangedEventHandler m_OnPropertyChanged;

		public static event PropertyChangedEventHandler PropertyChanged
		{
			add    { m_OnPropertyChanged += value; }
			remove { m_OnPropertyChanged -= value; }
		}

		/// <summary>
		/// Whether to export artwork when exporting music files or not. These are retrieved from local app storage and persisted accordingly.
		/// </summary>
		public static bool ExportMusicArtwork {
			get
			{
				// A missing or non-bool value makes the pattern fail, so the result is true. A
				// stored false yields false, and a stored true yields true.
				return !(ApplicationData.Current.LocalSettings.Values[nameof(ExportMusicArtwork)] is bool exportArtwork) || exportArtwork;
			}

			set
			{
				// Returns early when the value is unchanged, so nothing is written and no event is
				// raised.
				if( ExportMusicArtwork == value )
				{
					return;
				}

				ApplicationData.Current.LocalSettings.Values[nameof(ExportMusicArtwork)] = value;
				// The sender is null because the property is static.
				m_OnPropertyChanged?.Invoke( null, new PropertyChangedEventArgs( nameof(ExportMusicArtwork) ) );
			}
		}

		/// <summary>
		/// Built on the first read of ExportFileStructure and returned on every later read, so all
		/// callers share one instance and its PropertyChanged subscriptions.
		/// </summary>
		private static MusicExportFileStructure m_CurrentMusicExportFileStructure;

		/// <summary>
		/// The configured structure that is to be used when exporting music files. This will retrieve relevant settings from the local storage.
		/// </summary>
		public static MusicExportFileStructure ExportFileStructure {
			get
			{
				if( m_CurrentMusicExportFileStructure != null )
				{
					return m_CurrentMusicExportFileStructure;
				}

				// The flag is stored under the key "wasSet", the name of the local variable. Once
				// it is set, the defaults below are never written again, so user choices survive
				// later reads.
				bool wasSet = ApplicationData.Current.LocalSettings.Values[nameof(wasSet)] is bool storedWasSet && storedWasSet;
				if( !wasSet )
				{
					// The default layout uses Artist and Album as folders and TrackNumber then
					// SongName as the file name, with the third slot of each set to None.
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FolderComponentA)]  = (int)EMusicFilePathComponent.Artist;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FolderComponentB)] = (int)EMusicFilePathComponent.Album;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FolderComponentC)]  = (int)EMusicFilePathComponent.None;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FileNameComponentA)]   = (int)EMusicFilePathComponent.TrackNumber;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FileNameComponentB)]    = (int)EMusicFilePathComponent.SongName;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FileNameComponentC)] = (int)EMusicFilePathComponent.None;

					ApplicationData.Current.LocalSettings.Values[nameof(wasSet)] = true;
				}

				MusicExportFileStructure fileStructure = new MusicExportFileStructure();

				// Every component is read back through GetComponent, so a value that is missing or
				// unknown becomes None.
				fileStructure.FolderComponentA  = GetComponent( nameof(MusicExportFileStructure.FolderComponentA) );
				fileStructure.FolderComponentB = GetComponent( nameof(MusicExportFileStructure.FolderComponentB) );
				fileStructure.FolderComponentC  = GetComponent( nameof(MusicExportFileStructure.FolderComponentC) );
				fileStructure.FileNameComponentA   = GetComponent( nameof(MusicExportFileStructure.FileNameComponentA) );
				fileStructure.FileNameComponentB    = GetComponent( nameof(MusicExportFileStructure.FileNameComponentB) );
				fileStructure.FileNameComponentC = GetComponent( nameof(MusicExportFileStructure.FileNameComponentC) );

				// The cache is assigned before the handler is attached. Later reads return at the
				// check above, so the write-back handler is attached only once.
				m_CurrentMusicExportFileStructure = fileStructure;

				// Writes the changed component to storage under its own name and then raises the
				// static event for ExportFileStructure. For any other property name the handler
				// returns without raising the event.
				fileStructure.PropertyChanged += ( s, e ) =>
				{
					if( !(s is MusicExportFileStructure mefs) )
					{
						return;
					}

					switch( e.PropertyName )
					{
						case nameof(MusicExportFileStructure.FolderComponentA):
							SetComponent( nameof(MusicExportFileStructure.FolderComponentA), mefs.FolderComponentA );
							break;

						case nameof(MusicExportFileStructure.FolderComponentB):
							SetComponent( nameof(MusicExportFileStructure.FolderComponentB), mefs.FolderComponentB );
							break;

						case nameof(MusicExportFileStructure.FolderComponentC):
							SetComponent( nameof(MusicExportFileStructure.FolderComponentC), mefs.FolderComponentC );
							break;

						case nameof(MusicExportFileStructure.FileNameComponentA):
							SetComponent( nameof(MusicExportFileStructure.FileNameComponentA), mefs.FileNameComponentA );
							break;

						case nameof(MusicExportFileStructure.FileNameComponentB):
							SetComponent( nameof(MusicExportFileStructure.FileNameComponentB), mefs.FileNameComponentB );
							break;

						case nameof(MusicExportFileStructure.FileNameComponentC):
							SetComponent( nameof(MusicExportFileStructure.FileNameComponentC), mefs.FileNameComponentC );
							break;

						default:
							return;
					}

					m_OnPropertyChanged?.Invoke( null, new PropertyChangedEventArgs( nameof(MusicSettingsPage.ExportFileStructure) ) );
				};

				return m_CurrentMusicExportFileStructure;
			}
		}

		private static EMusicFilePathComponent GetComponent( string name )
		{
			// Components are stored as ints. A non-int value, or a number the enum does not
			// define, yields None.
			if( ApplicationData.Current.LocalSettings.Values[name] is int c )
			{
				return Enum.IsDefined( typeof(EMusicFilePathComponent), c ) ? (EMusicFilePathComponent)c : EMusicFilePathComponent.None;
			}
			return EMusicFilePathComponent.None;
		}

		private static void SetComponent( string name, EMusicFilePathComponent comp )
		{
			// A value the enum does not define is stored as 0 instead.
			ApplicationData.Current.LocalSettings.Values[name] = Enum.IsDefined( comp ) ? (int)comp : 0;
		}

		public MusicSettingsPage()
		{
			InitializeComponent();

			// The initial state is set before the handlers are attached, so loading the page does
			// not write the setting back.
			ToggleExportArtwork.IsChecked = ExportMusicArtwork;
			ToggleExportArtwork.Checked   += ( s, e ) => ExportMusicArtwork = true; 
			ToggleExportArtwork.Unchecked += ( s, e ) => ExportMusicArtwork = false;
			
			// The array order fixes the Tags 0 to 5, which the selection handler maps to
			// FolderComponentA to C and then FileNameComponentA to C.
			var comboboxes = new[] { AMMComponent1, AMMComponent2, AMMComponent3, ASMComponent1, ASMComponent2, ASMComponent3 };

			int componentIndex = 0;

			foreach( var cb in comboboxes )
			{
				cb.Tag = componentIndex++;

				// The code converts between SelectedIndex and the enum by casting, so this item
				// order must match the enum's numeric values.
				cb.Items.Add( EMusicFilePathComponent.None );
				cb.Items.Add( EMusicFilePathComponent.Artist );
				cb.Items.Add( EMusicFilePathComponent.Album );
				cb.Items.Add( EMusicFilePathComponent.SongName );
				cb.Items.Add( EMusicFilePathComponent.Genre );
				cb.Items.Add( EMusicFilePathComponent.TrackNumber );
				cb.Items.Add( EMusicFilePathComponent.DiscNumber );
				cb.Items.Add( EMusicFilePathComponent.Year );
				cb.Items.Add( EMusicFilePathComponent.Playlist );
			}

			// The initial selections are made before SelectionChanged is subscribed, so they do
			// not write back into the structure.
			AMMComponent1.SelectedIndex = (int)ExportFileStructure.FolderComponentA;
			AMMComponent2.SelectedIndex = (int)ExportFileStructure.FolderComponentB;
			AMMComponent3.SelectedIndex = (int)ExportFileStructure.FolderComponentC;
			ASMComponent1.SelectedIndex = (int)ExportFileStructure.FileNameComponentA;
			ASMComponent2.SelectedIndex = (int)ExportFileStructure.FileNameComponentB;
			ASMComponent3.SelectedIndex = (int)ExportFileStructure.FileNameComponentC;

			foreach( var cb in comboboxes )
			{
				cb.SelectionChanged += ( sender, args ) =>
				{
					if( sender is ComboBox localCb )
					{
						// Tag holds a boxed int, which the constant patterns match. An unexpected
						// Tag returns without refreshing the preview.
						switch( localCb.Tag )
						{
							case 0:
								// Setting the property fires the structure's PropertyChanged,
								// which stores the value and raises the static event.
								ExportFileStructure.FolderComponentA = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 1:
								ExportFileStructure.FolderComponentB = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 2:
								ExportFileStructure.FolderComponentC = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 3:
								ExportFileStructure.FileNameComponentA = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 4:
								ExportFileStructure.FileNameComponentB = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 5:
								ExportFileStructure.FileNameComponentC = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							default:
								return;
						}
						// Refreshes the example path after each successful change to a component.
						UpdateTextBlock();
					}
				};
			}

			UpdateTextBlock();

			// Keeps the combo boxes in step when the shared structure is changed from outside this
			// page.
			PropertyChangedEventHandler onStructureChanged = ( s, e ) =>
			{
				if( !(s is MusicExportFileStructure) )
				{
					return;
				}

				switch( e.PropertyName )
				{
					case nameof(MusicExportFileStructure.FolderComponentA):
						AMMComponent1.SelectedIndex = (int)((MusicExportFileStructure)s).FolderComponentA;
						break;

					case nameof(MusicExportFileStructure.FolderComponentB):
						AMMComponent2.SelectedIndex = (int)((MusicExportFileStructure)s).FolderComponentB;
						break;

					case nameof(MusicExportFileStructure.FolderComponentC):
						AMMComponent3.SelectedIndex = (int)((MusicExportFileStructure)s).FolderComponentC;
						break;

					case nameof(MusicExportFileStructure.FileNameComponentA):
						ASMComponent1.SelectedIndex = (int)((MusicExportFileStructure)s).FileNameComponentA;
						break;

					case nameof(MusicExportFileStructure.FileNameComponentB):
						ASMComponent2.SelectedIndex = (int)((MusicExportFileStructure)s).FileNameComponentB;
						break;

					case nameof(MusicExportFileStructure.FileNameComponentC):
						ASMComponent3.SelectedIndex = (int)((MusicExportFileStructure)s).FileNameComponentC;
						break;
				}
			};
			// Both events outlive the page, so it is attached to them only while it is shown.
			Loaded += ( s, e ) =>
			{
				// Removing the handler before adding it means a repeated Loaded event never
				// attaches the same handler twice.
				PropertyChanged -= OnPropertyChanged;
				PropertyChanged += OnPropertyChanged;
				ExportFileStructure.PropertyChanged -= onStructureChanged;
				ExportFileStructure.PropertyChanged += onStructureChanged;
			};
			Unloaded += ( s, e ) =>
			{
				// Detaching here lets the static event and the cached structure drop their
				// references to this page.
				PropertyChanged -= OnPropertyChanged;
				ExportFileStructure.PropertyChanged -= onStructureChanged;
			};
		}

		private void OnPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
			}
		}

		private void UpdateTextBlock()
		{
			// The sample track uses the component names as its text values, so each slot shows up
			// by name in the preview. Its track number is 2, its disc is 1 and its year is the
			// current year.
			var trackTestDetail = new TrackDetail( "Music/Example" );
			trackTestDetail.Artist      = EMusicFilePathComponent.Artist.ToString();
			trackTestDetail.AlbumArtist = EMusicFilePathComponent.Artist.ToString();
			trackTestDetail.Album       = EMusicFilePathComponent.Album.ToString();
			trackTestDetail.Genre       = EMusicFilePathComponent.Genre.ToString();
			trackTestDetail.TrackNumber = 2;
			trackTestDetail.DiscNumber  = 1;
			trackTestDetail.TrackName   = EMusicFilePathComponent.SongName.ToString();
			trackTestDetail.Year        = (uint)DateTime.Now.Year;

			// Builds the path with an empty root, so the preview shows only the part made from the
			// chosen components.
			ExamplePath.Text = ExportFileStructure.CreatePath( string.Empty, trackTestDetail );
		}

		/// <summary>
		/// Drops every static subscriber at once, including any that were never removed through
		/// Unloaded.
		/// </summary>
		public static void ResetEvents() => m_OnPropertyChanged = null;
	}
}
