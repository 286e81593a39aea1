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
		/// Static, so handlers stay attached across page instances until ResetEvents clears them.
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
			// A missing or non-bool stored value counts as true, so artwork export is on until the
			// user turns it off.
			get
			{
				return !(ApplicationData.Current.LocalSettings.Values[nameof(ExportMusicArtwork)] is bool exportArtwork) || exportArtwork;
			}

			set
			{
				// Skips the storage write and the change notification when the value is unchanged.
				if( ExportMusicArtwork == value )
				{
					return;
				}

				ApplicationData.Current.LocalSettings.Values[nameof(ExportMusicArtwork)] = value;
				m_OnPropertyChanged?.Invoke( null, new PropertyChangedEventArgs( nameof(ExportMusicArtwork) ) );
			}
		}

		private static MusicExportFileStructure m_CurrentMusicExportFileStructure;

		/// <summary>
		/// The configured structure that is to be used when exporting music files. This will retrieve relevant settings from the local storage.
		/// </summary>
		public static MusicExportFileStructure ExportFileStructure {
			// Built once and cached. The persistence handler below is attached only on the first
			// read, so every later change goes through that single instance.
			get
			{
				if( m_CurrentMusicExportFileStructure != null )
				{
					return m_CurrentMusicExportFileStructure;
				}

				// The defaults are seeded only while the "wasSet" flag is missing. This keeps
				// stored user choices, including None, from being overwritten on later starts.
				bool wasSet = ApplicationData.Current.LocalSettings.Values[nameof(wasSet)] is bool storedWasSet && storedWasSet;
				if( !wasSet )
				{
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.FirstComponent)]  = (int)EMusicFilePathComponent.Artist;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.SecondComponent)] = (int)EMusicFilePathComponent.Album;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.ThirdComponent)]  = (int)EMusicFilePathComponent.None;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.UnitComponent)]   = (int)EMusicFilePathComponent.TrackNumber;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.SubUnitComponent)]    = (int)EMusicFilePathComponent.SongName;
					ApplicationData.Current.LocalSettings.Values[nameof(MusicExportFileStructure.SubUnitTerminator)] = (int)EMusicFilePathComponent.None;

					ApplicationData.Current.LocalSettings.Values[nameof(wasSet)] = true;
				}

				// Every slot is read back through GetComponent, so stored values that are missing
				// or undefined come back as None.
				MusicExportFileStructure fileStructure = new MusicExportFileStructure();

				fileStructure.FirstComponent  = GetComponent( nameof(MusicExportFileStructure.FirstComponent) );
				fileStructure.SecondComponent = GetComponent( nameof(MusicExportFileStructure.SecondComponent) );
				fileStructure.ThirdComponent  = GetComponent( nameof(MusicExportFileStructure.ThirdComponent) );
				fileStructure.UnitComponent   = GetComponent( nameof(MusicExportFileStructure.UnitComponent) );
				fileStructure.SubUnitComponent    = GetComponent( nameof(MusicExportFileStructure.SubUnitComponent) );
				fileStructure.SubUnitTerminator = GetComponent( nameof(MusicExportFileStructure.SubUnitTerminator) );

				// Cached before the handler is attached. The handler only refers to the sender,
				// not to this field.
				m_CurrentMusicExportFileStructure = fileStructure;

				fileStructure.PropertyChanged += ( s, e ) =>
				{
					if( !(s is MusicExportFileStructure mefs) )
					{
						return;
					}

					switch( e.PropertyName )
					{
						case nameof(MusicExportFileStructure.FirstComponent):
							SetComponent( nameof(MusicExportFileStructure.FirstComponent), mefs.FirstComponent );
							break;

						case nameof(MusicExportFileStructure.SecondComponent):
							SetComponent( nameof(MusicExportFileStructure.SecondComponent), mefs.SecondComponent );
							break;

						case nameof(MusicExportFileStructure.ThirdComponent):
							SetComponent( nameof(MusicExportFileStructure.ThirdComponent), mefs.ThirdComponent );
							break;

						case nameof(MusicExportFileStructure.UnitComponent):
							SetComponent( nameof(MusicExportFileStructure.UnitComponent), mefs.UnitComponent );
							break;

						case nameof(MusicExportFileStructure.SubUnitComponent):
							SetComponent( nameof(MusicExportFileStructure.SubUnitComponent), mefs.SubUnitComponent );
							break;

						case nameof(MusicExportFileStructure.SubUnitTerminator):
							SetComponent( nameof(MusicExportFileStructure.SubUnitTerminator), mefs.SubUnitTerminator );
							break;

						// Unknown property names neither persist anything nor raise the page-level
						// notification.
						default:
							return;
					}

					// Raised with a null sender, because the event is static.
					m_OnPropertyChanged?.Invoke( null, new PropertyChangedEventArgs( nameof(MusicSettingsPage.ExportFileStructure) ) );
				};

				return m_CurrentMusicExportFileStructure;
			}
		}

		/// <summary>
		/// Returns None when the key is absent, holds a non-int, or holds an int outside the enum.
		/// For example, a stored 99 reads as None.
		/// </summary>
		private static EMusicFilePathComponent GetComponent( string name )
		{
			if( ApplicationData.Current.LocalSettings.Values[name] is int c )
			{
				return Enum.IsDefined( typeof(EMusicFilePathComponent), c ) ? (EMusicFilePathComponent)c : EMusicFilePathComponent.None;
			}
			return EMusicFilePathComponent.None;
		}

		/// <summary>
		/// An undefined value is stored as 0 instead of its own number.
		/// </summary>
		private static void SetComponent( string name, EMusicFilePathComponent comp )
		{
			ApplicationData.Current.LocalSettings.Values[name] = Enum.IsDefined( comp ) ? (int)comp : 0;
		}

		public MusicSettingsPage()
		{
			InitializeComponent();

			ToggleExportArtwork.IsChecked = ExportMusicArtwork;
			ToggleExportArtwork.Checked   += ( s, e ) => ExportMusicArtwork = true; 
			ToggleExportArtwork.Unchecked += ( s, e ) => ExportMusicArtwork = false;
			
			// This array order fixes each Tag: the AMM boxes get 0–2 (First–Third) and the ASM
			// boxes get 3–5 (Unit, SubUnit, Terminator). The switch below depends on that order.
			var comboboxes = new[] { AMMComponent1, AMMComponent2, AMMComponent3, ASMComponent1, ASMComponent2, ASMComponent3 };

			int componentIndex = 0;

			foreach( var cb in comboboxes )
			{
				cb.Tag = componentIndex++;

				// The items are added in enum order because SelectedIndex is cast straight to
				// EMusicFilePathComponent. Reordering or skipping an item would map selections to
				// the wrong component.
				cb.Items.Add( EMusicFilePathComponent.None );
				cb.Items.Add( EMusicFilePathComponent.Artist );
				cb.Items.Add( EMusicFilePathComponent.Album );
				cb.Items.Add( EMusicFilePathComponent.Genre );
				cb.Items.Add( EMusicFilePathComponent.Year );
				cb.Items.Add( EMusicFilePathComponent.TrackNumber );
				cb.Items.Add( EMusicFilePathComponent.SetNumber );
				cb.Items.Add( EMusicFilePathComponent.TrackCount );
				cb.Items.Add( EMusicFilePathComponent.SongName );
			}

			// Selections are set before the SelectionChanged handlers are attached, so loading
			// stored values does not write them back.
			AMMComponent1.SelectedIndex = (int)ExportFileStructure.FirstComponent;
			AMMComponent2.SelectedIndex = (int)ExportFileStructure.SecondComponent;
			AMMComponent3.SelectedIndex = (int)ExportFileStructure.ThirdComponent;
			ASMComponent1.SelectedIndex = (int)ExportFileStructure.UnitComponent;
			ASMComponent2.SelectedIndex = (int)ExportFileStructure.SubUnitComponent;
			ASMComponent3.SelectedIndex = (int)ExportFileStructure.SubUnitTerminator;

			foreach( var cb in comboboxes )
			{
				cb.SelectionChanged += ( sender, args ) =>
				{
					if( sender is ComboBox localCb )
					{
						// Tag holds a boxed int, and the constant patterns below match against it.
						switch( localCb.Tag )
						{
							case 0:
								ExportFileStructure.FirstComponent = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 1:
								ExportFileStructure.SecondComponent = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 2:
								ExportFileStructure.ThirdComponent = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 3:
								ExportFileStructure.UnitComponent = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 4:
								ExportFileStructure.SubUnitComponent = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							case 5:
								ExportFileStructure.SubUnitTerminator = (EMusicFilePathComponent)localCb.SelectedIndex;
								break;
							default:
								return;
						}
						// Refreshes the example path after each user change.
						UpdateTextBlock();
					}
				};
			}

			UpdateTextBlock();

			PropertyChanged += OnPropertyChanged;
			// Keeps the combo boxes in step when the structure is changed from somewhere else.
			ExportFileStructure.PropertyChanged += ( s, e ) =>
			{
				if( !(s is MusicExportFileStructure) )
				{
					return;
				}

				switch( e.PropertyName )
				{
					case nameof(MusicExportFileStructure.FirstComponent):
						AMMComponent1.SelectedIndex = (int)((MusicExportFileStructure)s).FirstComponent;
						break;

					case nameof(MusicExportFileStructure.SecondComponent):
						AMMComponent2.SelectedIndex = (int)((MusicExportFileStructure)s).SecondComponent;
						break;

					case nameof(MusicExportFileStructure.ThirdComponent):
						AMMComponent3.SelectedIndex = (int)((MusicExportFileStructure)s).ThirdComponent;
						break;

					case nameof(MusicExportFileStructure.UnitComponent):
						ASMComponent1.SelectedIndex = (int)((MusicExportFileStructure)s).UnitComponent;
						break;

					case nameof(MusicExportFileStructure.SubUnitComponent):
						ASMComponent2.SelectedIndex = (int)((MusicExportFileStructure)s).SubUnitComponent;
						break;

					case nameof(MusicExportFileStructure.SubUnitTerminator):
						ASMComponent3.SelectedIndex = (int)((MusicExportFileStructure)s).SubUnitTerminator;
						break;
				}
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
			var trackTestDetail = new TrackDetail( "Music/Example" );
			trackTestDetail.Artist      = EMusicFilePathComponent.Genre;
			trackTestDetail.AlbumArtist = EMusicFilePathComponent.Album;
			trackTestDetail.Album       = EMusicFilePathComponent.Artist;
			trackTestDetail.Genre       = EMusicFilePathComponent.Year;
			trackTestDetail.Track       = 2;
			trackTestDetail.TrackCount  = 1;
			trackTestDetail.Year        = (uint)DateTime.Now.Year;

			var theTest = trackTestDetail;

			ExamplePath.Text = ExtendExportPath.GetMusicDetail( ExportFileStructure, string.Empty, theTest, EMusicFilePathComponent.SongName );
		}

		/// <summary>
		/// Drops every subscriber to the static event, including pages that are still alive.
		/// </summary>
		public static void ResetEvents() => m_OnPropertyChanged = null;
	}
}
