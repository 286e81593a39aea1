/*
 * Connects the music page's UI elements to its playback data and keeps them in step both ways.
 * GetBindingConnector creates a PageConnector for connection 1, hands it the page and root
 * element, and hooks its Initialize to the page's Loading event. Connect stores each target
 * element by connection id. The first Update then reads the page, its Playback object and the
 * current track, passes the values through resource converters, and writes them into the elements
 * via ElementSetters. A nested BindingListener subscribes to PropertyChanged on the page, playback
 * and track so that later changes refresh only the affected elements. Slider value callbacks write
 * volume and seek position back to Playback once the connector is active.
 */
using System;
using System.ComponentModel;
using was.droidtransfer.features.music.data;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features.music
{
    public sealed partial class MusicFeaturePage
    {
        /// <summary>
        /// Only connection id 1 yields a connector; every other id returns null. Storing the
        /// connector in bindingConnector gives the page a strong reference to it, which matters
        /// because BindingListener reaches the connector only through a WeakReference.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            if (connectionId == 1)
            {
                // The cast throws InvalidCastException if the target for id 1 is not a
                // FeaturePage.
                FeaturePage element = (FeaturePage)target;
                PageConnector bindings = new PageConnector();
                returnValue = bindings;
                // TrySetPage runs before SetRoot: it clears any listener subscriptions and records
                // this page as the data root that Update later reads from.
                bindings.TrySetPage(this);
                bindings.SetRoot(this);
                this.bindingConnector = bindings;
                // Nothing is pushed into the elements until Loading fires; OnPageLoading calls
                // Initialize, which performs the first full update.
                element.Loading += bindings.OnPageLoading;
            }
            return returnValue;
        }

        /// <summary>
        /// One static setter per target property, so every update path funnels its assignment
        /// through a single place per property kind.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        private static class ElementSetters
        {
            /// <summary>
            /// Update the UIElement.Visibility property.
            /// </summary>
            public static void SetVisibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }
            /// <summary>
            /// Update the TextBlock.Text property.
            /// </summary>
            public static void SetText(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::System.String value, global::System.String fallbackValue)
            {
                // Chooses the first non-null of converter result, fallback and empty string. For
                // example, a null converter result with fallback "x" sets "x"; with both null,
                // Text becomes "".
                global::System.String __value = value ?? fallbackValue;
                obj.Text = __value ?? string.Empty;
            }
            /// <summary>
            /// Update the FontIcon.Glyph property.
            /// </summary>
            public static void SetGlyph(global::Microsoft.UI.Xaml.Controls.FontIcon obj, global::System.String value, global::System.String fallbackValue)
            {
                global::System.String __value = value ?? fallbackValue;
                // Same null chain as SetText: a null value and a null fallback leave an empty
                // glyph, not null.
                obj.Glyph = __value ?? string.Empty;
            }
            /// <summary>
            /// Update the RangeBase.Value property.
            /// </summary>
            public static void SetValue(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, global::System.Double value)
            {
                obj.Value = value;
            }
            /// <summary>
            /// Update the Control.IsEnabled property.
            /// </summary>
            public static void SetEnabled(global::Microsoft.UI.Xaml.Controls.Control obj, global::System.Boolean value)
            {
                obj.IsEnabled = value;
            }
            /// <summary>
            /// Update the RangeBase.Maximum property.
            /// </summary>
            public static void SetMaximum(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj, global::System.Double value)
            {
                obj.Maximum = value;
            }
        }

        /// <summary>
        /// Holds the page's element references and pushes page, playback and track values into
        /// them. The phase flags separate a full refresh from single-property refreshes, and
        /// isActive gates slider write-back.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        private class PageConnector :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IBindingTarget
        {
            /// <summary>
            /// Data root read by every update and by the write-back methods. It is set by
            /// TrySetPage and by BindingListener.SetPage.
            /// </summary>
            private MusicFeaturePage ownerPage;
            /// <summary>
            /// False until the first Update completes and again after StopTracking. While false,
            /// slider callbacks do not write values back to Playback.
            /// </summary>
            private bool isActive;
            /// <summary>
            /// The sign bit, int.MinValue (-2147483648); passed for the full refresh started by
            /// Update.
            /// </summary>
            private const int UpdateAllFlag = (1 << 31);
            /// <summary>
            /// 1073741824; passed by BindingListener for refreshes triggered by PropertyChanged.
            /// </summary>
            private const int UpdateFlag = (1 << 30);
            /// <summary>
            /// Resource dictionary of the root element, resolved on first GetResource call and
            /// cached afterwards.
            /// </summary>
            private global::Microsoft.UI.Xaml.ResourceDictionary resources;
            /// <summary>
            /// Held weakly so the connector does not keep the root alive; cleared once its
            /// Resources are cached.
            /// </summary>
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> weakRoot;
            private global::Microsoft.UI.Xaml.Controls.Grid detailGrid;
            private global::Microsoft.UI.Xaml.Controls.FontIcon playIcon;
            private global::Microsoft.UI.Xaml.Controls.Slider volumeSlider;
            private global::Microsoft.UI.Xaml.Controls.FontIcon stateIcon;
            private global::Microsoft.UI.Xaml.Controls.TextBlock titleText;
            private global::Microsoft.UI.Xaml.Controls.TextBlock artistText;
            private global::Microsoft.UI.Xaml.Controls.TextBlock positionText;
            private global::Microsoft.UI.Xaml.Controls.Slider seekSlider;
            private global::Microsoft.UI.Xaml.Controls.TextBlock durationText;
            private global::Microsoft.UI.Xaml.Controls.AppBarButton playButton;
            private global::Microsoft.UI.Xaml.Controls.AppBarSeparator firstSeparator;
            private global::Microsoft.UI.Xaml.Controls.AppBarButton shuffleButton;
            private global::Microsoft.UI.Xaml.Controls.AppBarButton previousButton;
            private global::Microsoft.UI.Xaml.Controls.AppBarSeparator secondSeparator;
            private global::Microsoft.UI.Xaml.Controls.AppBarButton nextButton;
            private global::Microsoft.UI.Xaml.Controls.AppBarButton repeatButton;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem addToPlaylistItem;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem removeItem;

            /// <summary>
            /// Owns all PropertyChanged subscriptions and slider callbacks; it points back to this
            /// connector weakly.
            /// </summary>
            private BindingListener bindingListener;

            public PageConnector()
            {
                // The listener gets a weak reference to this connector, so event sources that hold
                // the listener's handlers do not keep the connector alive.
                this.bindingListener = new BindingListener(this);
            }

            /// <summary>
            /// Connect
            /// </summary>
            /// <param name="connectionId">
            /// Connection Id
            /// </param>
            /// <param name="target">
            /// Target Object
            /// </param>
            public void Connect(int connectionId, object target)
            {
                // Maps connection ids to element fields; ids not listed here are ignored, leaving
                // those fields untouched.
                switch(connectionId)
                {
                    case 14:
                        {
                            this.detailGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                        }
                        break;
                    case 15:
                        {
                            this.playIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        }
                        break;
                    case 16:
                        {
                            this.volumeSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                            // The callback is registered as soon as the slider is captured, so any
                            // later Value change, from code or from the user, reaches
                            // PushVolumeToPlayer.
                            this.bindingListener.WatchVolumeSlider(this.volumeSlider);
                        }
                        break;
                    case 20:
                        {
                            this.stateIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        }
                        break;
                    case 23:
                        {
                            this.titleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 24:
                        {
                            this.artistText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 26:
                        {
                            this.positionText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 27:
                        {
                            this.seekSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                            // Same pattern as the volume slider: Value changes route to
                            // PushSeekToPlayer.
                            this.bindingListener.WatchSeekSlider(this.seekSlider);
                        }
                        break;
                    case 28:
                        {
                            this.durationText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 39:
                        {
                            this.playButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                        }
                        break;
                    case 40:
                        {
                            this.firstSeparator = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarSeparator>(target);
                        }
                        break;
                    case 41:
                        {
                            this.shuffleButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                        }
                        break;
                    case 42:
                        {
                            this.previousButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                        }
                        break;
                    case 43:
                        {
                            this.secondSeparator = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarSeparator>(target);
                        }
                        break;
                    case 44:
                        {
                            this.nextButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                        }
                        break;
                    case 45:
                        {
                            this.repeatButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.AppBarButton>(target);
                        }
                        break;
                    case 46:
                        {
                            this.addToPlaylistItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                        }
                        break;
                    case 47:
                        {
                            this.removeItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                        }
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // The connector has no nested binding scopes, so it returns no sub-connector for
                // any id.
                return null;
            }

            /// <summary>
            /// Initialize
            /// </summary>
            public void Initialize()
            {
                // Repeated Loading or activation events do nothing once active. After StopTracking
                // resets isActive, the next Initialize performs a full refresh again.
                if (!this.isActive)
                {
                    this.Update();
                }
            }

            /// <summary>
            /// Update
            /// </summary>
            public void Update()
            {
                // isActive is set only after the full refresh. Slider Value assignments made
                // during the refresh therefore fire callbacks while isActive is still false, so
                // the values just read from Playback are not written back to it.
                this.UpdateFromPage(this.ownerPage, UpdateAllFlag);
                this.isActive = true;
            }

            /// <summary>
            /// StopTracking
            /// </summary>
            public void StopTracking()
            {
                // Detaches from the page, playback and track. Clearing isActive stops slider
                // changes from reaching Playback until the next Update.
                this.bindingListener.ClearBindings();
                this.isActive = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                // Every call throws, since no connection id here has an unloadable element to
                // release.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool TrySetPage(object newDataRoot)
            {
                // Clearing happens even when newDataRoot is null. In that case the method returns
                // false and ownerPage keeps its previous value.
                this.bindingListener.ClearBindings();

                if (newDataRoot != null)
                {
                    this.ownerPage = global::WinRT.CastExtensions.As<MusicFeaturePage>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void OnWindowActivated(object sender, WindowActivatedEventArgs e)
            {
                this.Initialize();
            }

            public void OnPageLoading(global::Microsoft.UI.Xaml.FrameworkElement sender, object args)
            {
                this.Initialize();
            }

            public void SetRoot(global::Microsoft.UI.Xaml.FrameworkElement element)
            {
                // Only GetResource reads the root, and only until the first resource lookup caches
                // its dictionary.
                this.weakRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(element);
            }

            public global::Microsoft.UI.Xaml.Data.IValueConverter GetResource(string key)
            {
                // The first call resolves the root, caches its Resources and drops the weak
                // reference; every later call uses the cache. If the root has already been
                // collected, element is null here.
                if (this.resources == null)
                {
                    global::Microsoft.UI.Xaml.FrameworkElement element;
                    this.weakRoot.TryGetTarget(out element);
                    this.resources = element.Resources;
                    this.weakRoot = null;
                }
                // Looks in the root's dictionary first, then falls back to
                // Application.Current.Resources. Either entry must be an IValueConverter or the
                // cast throws.
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(
                    this.resources.ContainsKey(key)
                        ? this.resources[key]
                        : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }

            /// <summary>
            /// SetPage runs first so that changes made after this point arrive through
            /// OnPageChanged. With a null page, only the seek slider maximum is reset, and the
            /// other elements keep their last values.
            /// </summary>
            private void UpdateFromPage(global::was.droidtransfer.features.music.MusicFeaturePage obj, int phase)
            {
                this.bindingListener.SetPage(obj);

                if (obj != null)
                {
                    // Every caller passes UpdateAllFlag or UpdateFlag, so this test passes. For
                    // example, UpdateFlag & (int.MinValue | 1073741824 | 1) = 1073741824, which is
                    // not zero.
                    if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                    {
                        // Playback is refreshed first; the six page-level flags follow, each
                        // driving its own group of buttons or separators.
                        this.UpdateFromPlayback(obj.Playback, phase);
                        this.SetControlsEnabled(obj.IsPlaybackControlsEnabled, phase);
                        this.SetControlsVisibility(obj.PlaybackControlsVisibility, phase);
                        this.SetSecondaryEnabled(obj.IsSecondaryControlsEnabled, phase);
                        this.SetSecondaryVisibility(obj.SecondaryControlsVisibility, phase);
                        this.SetRepeatEnabled(obj.IsRepeatEnabled, phase);
                        this.SetRepeatVisibility(obj.RepeatVisibility, phase);
                    }
                }
                else
                {
                    if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                    {
                        this.RefreshPlaybackFlags(phase);
                    }
                }
            }

            /// <summary>
            /// SetPlayback moves the playback subscription before the values are read. With null,
            /// only ApplyVolumeDefault runs, and the track subscription is left as it was.
            /// </summary>
            private void UpdateFromPlayback(was.droidtransfer.features.music.audio.MusicPlayback value, int phase)
            {
                this.bindingListener.SetPlayback(value);

                if (value != null)
                {
                    if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                    {
                        // Refresh order is track, volume, state, position, then duration, each
                        // through its own updater.
                        this.UpdateFromTrack(value.CurrentTrack, phase);
                        this.UpdateVolume(value.Volume, phase);
                        this.UpdatePlaybackState(value.PlaybackState, phase);
                        this.UpdatePosition(value.PlaybackPosition, phase);
                        this.UpdateDuration(value.TotalDuration, phase);
                    }
                }
                else
                {
                    if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                    {
                        this.ApplyVolumeDefault(phase);
                    }
                }
            }

            /// <summary>
            /// SetTrack is called even with null, which detaches the previous track. The converters
            /// below then receive null and decide what to show.
            /// </summary>
            private void UpdateFromTrack(was.droidtransfer.features.music.data.TrackDetail value, int phase)
            {
                this.bindingListener.SetTrack(value);

                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // The converter result is unboxed to Visibility, so it must return a boxed
                    // Visibility.
                    ElementSetters.SetVisibility(this.detailGrid, (global::Microsoft.UI.Xaml.Visibility)this.GetResource("IsNullToVisibilityConverter").Convert(value, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    // The converter parameter and the fallback both come from StringTable. If the
                    // converter returns null, SetText uses the fallback.
                    ElementSetters.SetText(this.titleText, (global::System.String)this.GetResource("TrackTitleToNowPlayingLocalizedStringConverter").Convert(value, typeof(global::System.String), StringTable.Lookup(31517), null), StringTable.Lookup(31505));
                    ElementSetters.SetText(this.artistText, (global::System.String)this.GetResource("TrackTitleToNowPlayingLocalizedStringConverter").Convert(value, typeof(global::System.String), StringTable.Lookup(30948), null), StringTable.Lookup(30967));
                }
            }

            private void UpdateVolume(double value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // The volume value selects the playIcon glyph through a converter. The
                    // fallback is null, so a null result leaves an empty glyph.
                    ElementSetters.SetGlyph(this.playIcon, (global::System.String)this.GetResource("VolumeToVolumeGlyphConverter").Convert(value, typeof(global::System.String), null, null), null);
                    // Setting Value fires OnVolumeSliderChanged. Once the connector is active,
                    // that writes this value back to Playback.Volume.
                    ElementSetters.SetValue(this.volumeSlider, value);
                }
            }

            private void UpdatePlaybackState(was.droidtransfer.features.music.audio.MusicPlaybackState value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // The glyph for stateIcon comes from the playback state through a converter,
                    // with no fallback beyond the empty string.
                    ElementSetters.SetGlyph(this.stateIcon, (global::System.String)this.GetResource("PlaybackStateToVolumeGlyphConverter").Convert(value, typeof(global::System.String), null, null), null);
                }
                // The seek slider's enabled state is refreshed together with the glyph on every
                // full or single-property update.
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // The converter result is unboxed to bool. A null or non-bool result throws
                    // here.
                    ElementSetters.SetEnabled(this.seekSlider, (global::System.Boolean)this.GetResource("PlayerPlayingToInverseBoolConverter").Convert(value, typeof(global::System.Boolean), null, null));
                }
            }

            private void UpdatePosition(double value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // Formats the position for positionText, using a StringTable entry as the
                    // converter parameter.
                    ElementSetters.SetText(this.positionText, (global::System.String)this.GetResource("PlaybackTimeSpanToPlaybackPositionFormedStringConverter").Convert(value, typeof(global::System.String), StringTable.Lookup(32688), null), null);
                    // Like the volume slider, this assignment fires OnSeekSliderChanged. When
                    // active, that writes the value to Playback.PlaybackPosition.
                    ElementSetters.SetValue(this.seekSlider, value);
                }
            }

            private void UpdateDuration(double value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // TotalDuration becomes the seek slider's upper bound, and the same value is
                    // formatted into durationText.
                    ElementSetters.SetMaximum(this.seekSlider, value);
                    ElementSetters.SetText(this.durationText, (global::System.String)this.GetResource("PlaybackTimeSpanToPlaybackTotalDurationFormedStringConverter").Convert(value, typeof(global::System.String), StringTable.Lookup(32117), null), null);
                }
            }

            /// <summary>
            /// One flag enables or disables the play, previous and next buttons together.
            /// </summary>
            private void SetControlsEnabled(bool value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    ElementSetters.SetEnabled(this.playButton, value);
                    ElementSetters.SetEnabled(this.previousButton, value);
                    ElementSetters.SetEnabled(this.nextButton, value);
                }
            }

            /// <summary>
            /// One Visibility value is applied to the three transport buttons and both separators
            /// between them.
            /// </summary>
            private void SetControlsVisibility(global::Microsoft.UI.Xaml.Visibility value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    ElementSetters.SetVisibility(this.playButton, value);
                    ElementSetters.SetVisibility(this.firstSeparator, value);
                    ElementSetters.SetVisibility(this.previousButton, value);
                    ElementSetters.SetVisibility(this.secondSeparator, value);
                    ElementSetters.SetVisibility(this.nextButton, value);
                }
            }

            /// <summary>
            /// One flag covers the shuffle button and both flyout menu items.
            /// </summary>
            private void SetSecondaryEnabled(bool value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    ElementSetters.SetEnabled(this.shuffleButton, value);
                    ElementSetters.SetEnabled(this.addToPlaylistItem, value);
                    ElementSetters.SetEnabled(this.removeItem, value);
                }
            }

            /// <summary>
            /// Unlike SetSecondaryEnabled, only the shuffle button's visibility follows this value.
            /// </summary>
            private void SetSecondaryVisibility(global::Microsoft.UI.Xaml.Visibility value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    ElementSetters.SetVisibility(this.shuffleButton, value);
                }
            }

            private void SetRepeatEnabled(bool value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    ElementSetters.SetEnabled(this.repeatButton, value);
                }
            }

            private void SetRepeatVisibility(global::Microsoft.UI.Xaml.Visibility value, int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    ElementSetters.SetVisibility(this.repeatButton, value);
                }
            }

            /// <summary>
            /// Used when the page is null or the sender is not a MusicFeaturePage. Its only effect
            /// is ApplyVolumeDefault.
            /// </summary>
            private void RefreshPlaybackFlags(int phase)
            {
                this.ApplyVolumeDefault(phase);
            }

            private void ApplyVolumeDefault(int phase)
            {
                if ((phase & (UpdateAllFlag | UpdateFlag | 1)) != 0)
                {
                    // XamlBindingHelper.ConvertValue parses a StringTable string into a Double,
                    // which becomes the seek slider's Maximum.
                    ElementSetters.SetMaximum(this.seekSlider, (global::System.Double)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Double), StringTable.Lookup(26284)));
                }
            }

            /// <summary>
            /// Runs on every volume slider Value change. It writes only when active and when both
            /// the page and its Playback exist, and it reads Playback again on each call.
            /// </summary>
            private void PushVolumeToPlayer()
            {
                if (this.isActive)
                {
                    var localDataRoot = this.ownerPage;
                    if (localDataRoot != null)
                    {
                        if (localDataRoot.Playback != null)
                        {
                            localDataRoot.Playback.Volume = this.volumeSlider.Value;
                        }
                    }
                }
            }

            /// <summary>
            /// Same guards as PushVolumeToPlayer, but the seek slider's Value goes to
            /// PlaybackPosition.
            /// </summary>
            private void PushSeekToPlayer()
            {
                if (this.isActive)
                {
                    var localDataRoot = this.ownerPage;
                    if (localDataRoot != null)
                    {
                        if (localDataRoot.Playback != null)
                        {
                            localDataRoot.Playback.PlaybackPosition = this.seekSlider.Value;
                        }
                    }
                }
            }

            /// <summary>
            /// Tracks which page, playback and track objects are subscribed and turns their
            /// PropertyChanged events into targeted connector updates. The weak owner reference
            /// lets the connector be collected while the sources are still alive.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal class BindingListener
            {
                private global::System.WeakReference<PageConnector> ownerReference;
                /// <summary>
                /// The playback object currently subscribed to; SetPlayback compares against it to
                /// avoid subscribing twice.
                /// </summary>
                private was.droidtransfer.features.music.audio.MusicPlayback playback;
                /// <summary>
                /// The track currently subscribed to; it is managed the same way by SetTrack.
                /// </summary>
                private was.droidtransfer.features.music.data.TrackDetail track;

                public BindingListener(PageConnector reference)
                {
                    this.ownerReference = new global::System.WeakReference<PageConnector>(reference);
                }

                /// <summary>
                /// Returns null once the connector has been collected. On that first miss, the
                /// reference is dropped and subscriptions are cleared, so later calls return null
                /// without retrying.
                /// </summary>
                public PageConnector GetOwner()
                {
                    PageConnector bindingObject = null;
                    if (this.ownerReference != null)
                    {
                        this.ownerReference.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            this.ownerReference = null;
                            // Here ownerReference is already null, so SetPage inside ClearBindings
                            // finds no owner and does nothing. SetPlayback and SetTrack work on
                            // this listener's own fields, so they still detach.
                            this.ClearBindings();
                        }
                    }
                    return bindingObject;
                }

                /// <summary>
                /// SetPage runs before SetPlayback and SetTrack. Each receives null, which detaches
                /// its handler.
                /// </summary>
                public void ClearBindings()
                {
                    this.SetPage(null);
                    this.SetPlayback(null);
                    this.SetTrack(null);
                }

                /// <summary>
                /// Refreshes only the element group that matches the changed property. Nothing
                /// happens once the connector has been collected.
                /// </summary>
                public void OnPageChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    PageConnector bindings = this.GetOwner();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        MusicFeaturePage dataSource = sender as MusicFeaturePage;
                        // A null or empty PropertyName means every property may have changed, so
                        // all groups are refreshed with UpdateFlag.
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdateFromPlayback(dataSource.Playback, UpdateFlag);
                                bindings.SetControlsEnabled(dataSource.IsPlaybackControlsEnabled, UpdateFlag);
                                bindings.SetControlsVisibility(dataSource.PlaybackControlsVisibility, UpdateFlag);
                                bindings.SetSecondaryEnabled(dataSource.IsSecondaryControlsEnabled, UpdateFlag);
                                bindings.SetSecondaryVisibility(dataSource.SecondaryControlsVisibility, UpdateFlag);
                                bindings.SetRepeatEnabled(dataSource.IsRepeatEnabled, UpdateFlag);
                                bindings.SetRepeatVisibility(dataSource.RepeatVisibility, UpdateFlag);
                            }
                            else
                            {
                                // The sender is not a MusicFeaturePage, so only the seek slider
                                // maximum is reset.
                                bindings.RefreshPlaybackFlags(UpdateFlag);
                            }
                            return;
                        }
                        // Each branch compares the name with one StringTable entry and refreshes a
                        // single group. Names that match none of them are ignored.
                        if (propName == StringTable.Lookup(26258))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdateFromPlayback(dataSource.Playback, UpdateFlag);
                            }
                            else
                            {
                                // Same fallback as the all-properties case when the sender is not
                                // a MusicFeaturePage.
                                bindings.RefreshPlaybackFlags(UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(26116))
                        {
                            if (dataSource != null)
                            {
                                bindings.SetControlsEnabled(dataSource.IsPlaybackControlsEnabled, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(26534))
                        {
                            if (dataSource != null)
                            {
                                bindings.SetControlsVisibility(dataSource.PlaybackControlsVisibility, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(26492))
                        {
                            if (dataSource != null)
                            {
                                bindings.SetSecondaryEnabled(dataSource.IsSecondaryControlsEnabled, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(26442))
                        {
                            if (dataSource != null)
                            {
                                bindings.SetSecondaryVisibility(dataSource.SecondaryControlsVisibility, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(26419))
                        {
                            if (dataSource != null)
                            {
                                bindings.SetRepeatEnabled(dataSource.IsRepeatEnabled, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(26610))
                        {
                            if (dataSource != null)
                            {
                                bindings.SetRepeatVisibility(dataSource.RepeatVisibility, UpdateFlag);
                            }
                        }
                    }
                }

                /// <summary>
                /// Unsubscribes from the connector's stored page before subscribing to the new one.
                /// With null, the handler is removed but ownerPage keeps its old reference.
                /// </summary>
                public void SetPage(MusicFeaturePage obj)
                {
                    PageConnector bindings = this.GetOwner();
                    if (bindings != null)
                    {
                        if (bindings.ownerPage != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.ownerPage).PropertyChanged -= this.OnPageChanged;
                        }

                        if (obj != null)
                        {
                            bindings.ownerPage = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.OnPageChanged;
                        }
                    }
                }

                /// <summary>
                /// Mirrors OnPageChanged for the playback object: a null or empty name refreshes
                /// track, volume, state, position and duration; a matching name refreshes one of
                /// them.
                /// </summary>
                public void OnPlaybackChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    PageConnector bindings = this.GetOwner();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        was.droidtransfer.features.music.audio.MusicPlayback dataSource = sender as was.droidtransfer.features.music.audio.MusicPlayback;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdateFromTrack(dataSource.CurrentTrack, UpdateFlag);
                                bindings.UpdateVolume(dataSource.Volume, UpdateFlag);
                                bindings.UpdatePlaybackState(dataSource.PlaybackState, UpdateFlag);
                                bindings.UpdatePosition(dataSource.PlaybackPosition, UpdateFlag);
                                bindings.UpdateDuration(dataSource.TotalDuration, UpdateFlag);
                            }
                            else
                            {
                                // The sender is not a MusicPlayback, so only the seek slider
                                // maximum is reset.
                                bindings.ApplyVolumeDefault(UpdateFlag);
                            }
                            return;
                        }
                        // Names that match none of the StringTable entries leave the elements
                        // unchanged.
                        if (propName == StringTable.Lookup(26384))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdateFromTrack(dataSource.CurrentTrack, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(25828))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdateVolume(dataSource.Volume, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(25827))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdatePlaybackState(dataSource.PlaybackState, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(25841))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdatePosition(dataSource.PlaybackPosition, UpdateFlag);
                            }
                        }
                        else if (propName == StringTable.Lookup(25794))
                        {
                            if (dataSource != null)
                            {
                                bindings.UpdateDuration(dataSource.TotalDuration, UpdateFlag);
                            }
                            else
                            {
                                // Same reset as in the all-properties case when the sender is not
                                // a MusicPlayback.
                                bindings.ApplyVolumeDefault(UpdateFlag);
                            }
                        }
                    }
                }

                /// <summary>
                /// The reference check means passing the same object twice changes nothing, so the
                /// handler is never attached twice to one playback. Passing a different object
                /// detaches the old one first.
                /// </summary>
                public void SetPlayback(was.droidtransfer.features.music.audio.MusicPlayback obj)
                {
                    if (this.playback != obj)
                    {
                        if (this.playback != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.playback).PropertyChanged -= this.OnPlaybackChanged;
                            // Cleared before the new object is stored, so with a null argument the
                            // field ends up null.
                            this.playback = null;
                        }

                        if (obj != null)
                        {
                            this.playback = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.OnPlaybackChanged;
                        }
                    }
                }

                /// <summary>
                /// Only calls GetOwner, which clears subscriptions if the connector has been
                /// collected; no element is updated.
                /// </summary>
                public void OnTrackChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    this.GetOwner();
                }

                /// <summary>
                /// Uses the same reference-inequality pattern as SetPlayback, keeping at most one
                /// track subscribed.
                /// </summary>
                public void SetTrack(was.droidtransfer.features.music.data.TrackDetail obj)
                {
                    if (this.track != obj)
                    {
                        if (this.track != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.track).PropertyChanged -= this.OnTrackChanged;
                            this.track = null;
                        }

                        if (obj != null)
                        {
                            this.track = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.OnTrackChanged;
                        }
                    }
                }

                /// <summary>
                /// The callback fires on every Value change, including the programmatic assignments
                /// made in UpdateVolume.
                /// </summary>
                public void WatchVolumeSlider(global::Microsoft.UI.Xaml.Controls.Slider obj)
                {
                    obj.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, this.OnVolumeSliderChanged);
                }

                /// <summary>
                /// As with the volume slider, every Value change reaches OnSeekSliderChanged,
                /// including the one made in UpdatePosition.
                /// </summary>
                public void WatchSeekSlider(global::Microsoft.UI.Xaml.Controls.Slider obj)
                {
                    obj.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, this.OnSeekSliderChanged);
                }

                /// <summary>
                /// Forwards to the connector only while it is still alive; PushVolumeToPlayer then
                /// applies its own isActive and null guards.
                /// </summary>
                private void OnVolumeSliderChanged(global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty args)
                {
                    var bindingObj = this.GetOwner();
                    if (bindingObj != null)
                    {
                        bindingObj.PushVolumeToPlayer();
                    }
                }

                /// <summary>
                /// Same forwarding as OnVolumeSliderChanged, but for seek position.
                /// </summary>
                private void OnSeekSliderChanged(global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty args)
                {
                    var bindingObj = this.GetOwner();
                    if (bindingObj != null)
                    {
                        bindingObj.PushSeekToPlayer();
                    }
                }
            }
        }
    }
}
