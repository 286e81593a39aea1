/*
 * Keeps the messaging feature's preferences in the app's local settings and gives a settings page
 * to edit them. Each option is a static property that reads its own "Messages-" key every time it
 * is accessed. Enum options are stored as ints and bools and strings are stored as is, and an
 * absent or unusable stored value gives a fixed default. A setter writes only when the new value
 * differs from what the getter returns, and then raises the static PropertyChanged event. The page
 * constructor copies each stored value into its control and then attaches handlers, which write
 * any user change back through these setters.
 */
namespace was.droidtransfer.features.messaging
{
    public sealed partial class MessagingSettingsPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Static, so it is raised with a null sender and is shared by every page instance. A
        /// subscriber stays referenced by the class until it unsubscribes. Only setters raise it,
        /// and only after a real change, so the derived CustomDetailStringForSentMessages never
        /// appears in its notifications.
        /// </summary>
        public static event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds no copy of its own: the getter reads LocalSettings each time, so a value written
        /// anywhere under the same key is seen on the next read.
        /// </summary>
        public static global::was.droidtransfer.features.messaging.data.ConversationSortOption ConversationSortOption
        {
            get
            {
                // The indexer gives null for a missing key, and a null fails the int pattern
                // below, which leads to the default.
                object o = Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ConversationSortOrder"];
                // Two checks must both pass. The stored object must be a boxed int, and that int
                // must be a declared member of the enum. A stored 99 with no such member, or a
                // value of another type, falls back to Name.
                bool result = o is int e && System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.data.ConversationSortOption), e);
                // Name is the value reported while nothing valid is stored.
                return result ? (global::was.droidtransfer.features.messaging.data.ConversationSortOption)(int)o : global::was.droidtransfer.features.messaging.data.ConversationSortOption.Name;
            }

            set
            {
                // The comparison goes through the getter, so it uses the effective value. If the
                // key is missing and Name is assigned, nothing is written and no event fires. If
                // an undefined int is stored, assigning Name also returns here and leaves that int
                // in place.
                if (value == ConversationSortOption) return;
                // Stored as the enum's int value. The constructor relies on this, because it maps
                // these numbers straight to combo box indexes.
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ConversationSortOrder"] = (int)value;
                // Raised only after the write, so a handler that reads the property sees the new
                // value.
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ConversationSortOption)));
            }
        }

        /// <summary>
        /// "is bool value &amp;&amp; value" yields false when the key is missing or holds a
        /// non-bool. False is therefore this option's default.
        /// </summary>
        public static bool HideUnknownContacts
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-HideUnknownContacts"] is bool value && value;

            set
            {
                // Assigning false while the key is absent returns here, so the key is created only
                // by the first assignment that changes the effective value.
                if (value == HideUnknownContacts) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-HideUnknownContacts"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(HideUnknownContacts)));
            }
        }

        public static bool HideEmptyConversations
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-HideEmptyConversations"] is bool value && value;

            set
            {
                if (value == HideEmptyConversations) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-HideEmptyConversations"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(HideEmptyConversations)));
            }
        }

        /// <summary>
        /// Same int-plus-IsDefined read as ConversationSortOption, with NewestToOldest as the
        /// fallback.
        /// </summary>
        public static global::was.droidtransfer.features.messaging.data.MessageSortOption MessageSortOption
        {
            get
            {
                object o = Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-MessageSortOrder"];
                bool result = o is int e && System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.data.MessageSortOption), e);
                return result ? (global::was.droidtransfer.features.messaging.data.MessageSortOption)(int)o : global::was.droidtransfer.features.messaging.data.MessageSortOption.NewestToOldest;
            }

            set
            {
                if (value == MessageSortOption) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-MessageSortOrder"] = (int)value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(MessageSortOption)));
            }
        }

        public static bool ShowContactImages
        {
            // "is not bool value || value" turns the default around. A missing or non-bool entry
            // reads as true, and only a stored false reads as false.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowContactImages"] is not bool value || value;

            set
            {
                // Because the default is true, assigning true on a fresh install is a no-op, and
                // only unchecking writes the key.
                if (value == ShowContactImages) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowContactImages"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ShowContactImages)));
            }
        }

        public static bool ShowContactAddress
        {
            // Defaults to true like ShowContactImages. In the page it is bound to
            // checkboxShowNumbersInMessages, not to a control named after the property.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowContactAddress"] is not bool value || value;

            set
            {
                if (value == ShowContactAddress) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowContactAddress"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ShowContactAddress)));
            }
        }

        public static bool EmbedMedia
        {
            // Defaults to true, and an absent key counts as enabled.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-EmbedMedia"] is not bool value || value;

            set
            {
                if (value == EmbedMedia) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-EmbedMedia"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(EmbedMedia)));
            }
        }

        public static bool AttachmentsDateTimeFileName
        {
            // Defaults to false. A key is written only when the user first turns it on.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-AttachmentsDateTimeFileName"] is bool value && value;

            set
            {
                if (value == AttachmentsDateTimeFileName) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-AttachmentsDateTimeFileName"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(AttachmentsDateTimeFileName)));
            }
        }

        /// <summary>
        /// The fallback here is Conversations, and the stored int doubles as comboBoxSearchOption's
        /// index.
        /// </summary>
        public static global::was.droidtransfer.features.messaging.data.MessageSearchOption MessageSearchOption
        {
            get
            {
                object o = Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-MessageSearchOption"];
                bool result = o is int e && System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.data.MessageSearchOption), e);
                return result ? (global::was.droidtransfer.features.messaging.data.MessageSearchOption)(int)o : global::was.droidtransfer.features.messaging.data.MessageSearchOption.Conversations;
            }

            set
            {
                if (value == MessageSearchOption) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-MessageSearchOption"] = (int)value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(MessageSearchOption)));
            }
        }

        public static bool ShowMatchingSearchOnly
        {
            // Defaults to false. The page keeps this value even while its checkbox is disabled by
            // the search-option choice.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowMatchingSearchOnly"] is bool value && value;

            set
            {
                if (value == ShowMatchingSearchOnly) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowMatchingSearchOnly"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ShowMatchingSearchOnly)));
            }
        }

        /// <summary>
        /// Enum stored as int under "Messages-ExportLayout", falling back to Standard when missing
        /// or undefined.
        /// </summary>
        public static global::was.droidtransfer.features.messaging.export.MessageExportLayout ExportLayout
        {
            get
            {
                object o = Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ExportLayout"];
                bool result = o is int e && System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.export.MessageExportLayout), e);
                return result ? (global::was.droidtransfer.features.messaging.export.MessageExportLayout)(int)o : global::was.droidtransfer.features.messaging.export.MessageExportLayout.Standard;
            }

            set
            {
                if (value == ExportLayout) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ExportLayout"] = (int)value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ExportLayout)));
            }
        }

        public static global::was.droidtransfer.features.messaging.export.MessageFontSizeStyle FontSizeStyle
        {
            get
            {
                object o = Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-FontSizeStyle"];
                bool result = o is int e && System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.export.MessageFontSizeStyle), e);
                // Medium is used whenever no valid FontSizeStyle int is stored.
                return result ? (global::was.droidtransfer.features.messaging.export.MessageFontSizeStyle)(int)o : global::was.droidtransfer.features.messaging.export.MessageFontSizeStyle.Medium;
            }

            set
            {
                if (value == FontSizeStyle) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-FontSizeStyle"] = (int)value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(FontSizeStyle)));
            }
        }

        public static global::was.droidtransfer.features.messaging.export.MessageFooterStyle FooterStyle
        {
            get
            {
                object o = Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-FooterStyle"];
                bool result = o is int e && System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.export.MessageFooterStyle), e);
                // Standard is the fallback for footer style, as for export layout, but each reads
                // its own key and enum.
                return result ? (global::was.droidtransfer.features.messaging.export.MessageFooterStyle)(int)o : global::was.droidtransfer.features.messaging.export.MessageFooterStyle.Standard;
            }

            set
            {
                if (value == FooterStyle) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-FooterStyle"] = (int)value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(FooterStyle)));
            }
        }

        public static bool AutoLoadFirstConversation
        {
            // Defaults to true, so an absent key means on.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-AutoLoadFirstConversation"] is not bool value || value;

            set
            {
                if (value == AutoLoadFirstConversation) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-AutoLoadFirstConversation"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(AutoLoadFirstConversation)));
            }
        }

        /// <summary>
        /// Defaults to false. The page shows this option inverted: its checkbox is ticked when this
        /// property is false.
        /// </summary>
        public static bool ClickToLoadMedia
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ClickToLoadMedia"] is bool value && value;

            set
            {
                if (value == ClickToLoadMedia) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ClickToLoadMedia"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ClickToLoadMedia)));
            }
        }

        /// <summary>
        /// The storage key is "Messages-ShowCustomNumberOnSentMessages", not the property name.
        /// Changing the key string would cause previously saved choices to be read as the default
        /// false.
        /// </summary>
        public static bool ShowCustomDetailOnSentMessages
        {
            // Defaults to false, and this value gates CustomDetailStringForSentMessages.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowCustomNumberOnSentMessages"] is bool value && value;

            set
            {
                if (value == ShowCustomDetailOnSentMessages) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-ShowCustomNumberOnSentMessages"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ShowCustomDetailOnSentMessages)));
            }
        }

        public static string CustomNumberOnSentMessages
        {
            // A missing key or a non-string value reads as string.Empty, so callers never get null
            // from the getter.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-CustomNumberOnSentMessages"] as string ?? string.Empty;

            set
            {
                // The text is compared as given, with no trimming, unlike BatesNumberingPrefix and
                // CustomDeviceSerial. Leading or trailing spaces are stored.
                if (value == CustomNumberOnSentMessages) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-CustomNumberOnSentMessages"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(CustomNumberOnSentMessages)));
            }
        }

        public static string CustomNameOnSentMessages
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-CustomNameOnSentMessages"] as string ?? string.Empty;

            set
            {
                // Same untrimmed comparison as the custom number, so " Me" and "Me" count as
                // different values and both get written.
                if (value == CustomNameOnSentMessages) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-CustomNameOnSentMessages"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(CustomNameOnSentMessages)));
            }
        }

        /// <summary>
        /// Read-only and derived from three other settings. It has no key of its own and raises no
        /// notification. Callers must treat null as "show nothing".
        /// </summary>
        public static string CustomDetailStringForSentMessages
        {
            get
            {
                // Returns null when the feature is off, even if a name or number is stored.
                if (!ShowCustomDetailOnSentMessages) return null;

                // Each property is read once into a local, so the checks and the formatting below
                // all use the same snapshot of settings.
                var customName = CustomNameOnSentMessages;
                var customNumber = CustomNumberOnSentMessages;

                if (!string.IsNullOrWhiteSpace(customName))
                {
                    // Equals is an ordinal, case-sensitive comparison. Name "Me" with number "+1
                    // 555 0100" passes and gives "Me (+1 555 0100)". Name "5550100" with number
                    // "5550100" fails and returns just the name.
                    if (!string.IsNullOrWhiteSpace(customNumber) && !customName.Equals(customNumber))
                    {
                        // The original untrimmed strings are formatted, so surrounding spaces
                        // stored in either value appear in the output.
                        return $"{customName} ({customNumber})";
                    }
                    else
                    {
                        // Reached when the number is empty, whitespace only, or identical to the
                        // name.
                        return customName;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(customNumber))
                {
                    // A blank or whitespace-only name with a usable number gives the number alone.
                    return customNumber;
                }

                // Both values are blank or whitespace, so there is nothing to show even though the
                // option is on.
                return null;
            }
        }

        public static bool IncludeMessageNumbering
        {
            // Defaults to false, like the other numbering and page options that follow.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludeMessageNumbering"] is bool value && value;

            set
            {
                if (value == IncludeMessageNumbering) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludeMessageNumbering"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(IncludeMessageNumbering)));
            }
        }

        public static bool IncludeBatesNumbering
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludeBatesNumbering"] is bool value && value;

            set
            {
                if (value == IncludeBatesNumbering) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludeBatesNumbering"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(IncludeBatesNumbering)));
            }
        }

        public static bool IncludeBatesNumberingPrefix
        {
            // Separate from BatesNumberingPrefix below. This one holds the on/off state and the
            // string holds the text, and the page edits them with separate controls.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludeBatesNumberingPrefix"] is bool value && value;

            set
            {
                if (value == IncludeBatesNumberingPrefix) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludeBatesNumberingPrefix"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(IncludeBatesNumberingPrefix)));
            }
        }


        public static string BatesNumberingPrefix
        {
            // Missing or non-string entries read as an empty prefix.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-BatesNumberingPrefix"] as string ?? string.Empty;

            set
            {
                // Trim is called on value directly, so the value must be non-null. Input "  ABC "
                // is stored as "ABC".
                string _value = value.Trim();

                // The comparison uses the trimmed text. If "ABC" is already stored, assigning "
                // ABC " writes nothing and raises no event. The page's text box is not updated, so
                // it keeps the spaces until the page is rebuilt.
                if (_value.Equals(BatesNumberingPrefix)) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-BatesNumberingPrefix"] = _value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(BatesNumberingPrefix)));
            }
        }

        public static bool IncludePageNumbers
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludePageNumbers"] is bool value && value;

            set
            {
                if (value == IncludePageNumbers) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-IncludePageNumbers"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(IncludePageNumbers)));
            }
        }

        public static bool UseCustomDeviceSerial
        {
            // Defaults to false. Whether the serial below is used is left to the readers of these
            // settings.
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-UseCustomDeviceSerial"] is bool value && value;

            set
            {
                if (value == UseCustomDeviceSerial) return;
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-UseCustomDeviceSerial"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(UseCustomDeviceSerial)));
            }
        }

        public static string CustomDeviceSerial
        {
            get => Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-CustomDeviceSerial"] as string ?? string.Empty;

            set
            {
                // Trimmed before comparing and storing, like BatesNumberingPrefix, so
                // whitespace-only input is stored as an empty string.
                string _value = value.Trim();

                if (_value.Equals(CustomDeviceSerial)) return;

                Windows.Storage.ApplicationData.Current.LocalSettings.Values["Messages-CustomDeviceSerial"] = _value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(CustomDeviceSerial)));
            }
        }

        /// <summary>
        /// Each control is given its stored value before its handlers are attached. Setting
        /// IsChecked or SelectedIndex can raise Checked, Unchecked or SelectionChanged, and
        /// attaching first would push the initial state back through the setters.
        /// </summary>
        public MessagingSettingsPage()
        {
            // Must run first: the named controls used below exist only after the XAML is loaded.
            this.InitializeComponent();

            // Casting the enum to int as an index assumes the combo box items are in the same
            // order as the enum's numeric values. The same holds for every combo box below.
            comboBoxSortOrder.SelectedIndex = (int)ConversationSortOption;
            comboBoxSortOrder.SelectionChanged += _comboBoxSortOrder_SelectionChanged;

            checkboxHideConversationsUnknownContacts.IsChecked = HideUnknownContacts;
            checkboxHideConversationsUnknownContacts.Checked += _checkboxHideConversationsUnknownContacts_Checked;
            checkboxHideConversationsUnknownContacts.Unchecked += _checkboxHideConversationsUnknownContacts_Unchecked;

            checkboxHideEmptyFilteredConversations.IsChecked = HideEmptyConversations;
            checkboxHideEmptyFilteredConversations.Checked += _checkboxHideEmptyFilteredConversations_Checked;
            checkboxHideEmptyFilteredConversations.Unchecked += _checkboxHideEmptyFilteredConversations_Unchecked;

            comboBoxMessagesSortOrder.SelectedIndex = (int)MessageSortOption;
            comboBoxMessagesSortOrder.SelectionChanged += _comboBoxMessagesSortOrder_SelectionChanged;

            checkboxShowContactImages.IsChecked = ShowContactImages;
            checkboxShowContactImages.Checked += _checkboxShowContactImages_Checked;
            checkboxShowContactImages.Unchecked += _checkboxShowContactImages_Unchecked;

            checkboxShowNumbersInMessages.IsChecked = ShowContactAddress;
            checkboxShowNumbersInMessages.Checked += _checkboxShowNumbersInMessages_Checked;
            checkboxShowNumbersInMessages.Unchecked += _checkboxShowNumbersInMessages_Unchecked;

            checkboxAutoLoadFirstConversation.IsChecked = AutoLoadFirstConversation;
            checkboxAutoLoadFirstConversation.Checked += _checkboxAutoLoadFirstConversation_Checked;
            checkboxAutoLoadFirstConversation.Unchecked += _checkboxAutoLoadFirstConversation_Unchecked;

            // Inverted mapping: the box is checked when ClickToLoadMedia is false, and its
            // handlers assign the opposite of the check state.
            checkboxClickToLoadMedia.IsChecked = !ClickToLoadMedia;
            checkboxClickToLoadMedia.Checked += _checkboxClickToLoadMedia_Checked;
            checkboxClickToLoadMedia.Unchecked += _checkboxClickToLoadMedia_Unchecked;

            checkBoxEmbedHTMLMedia.IsChecked = EmbedMedia;
            checkBoxEmbedHTMLMedia.Checked += _checkBoxEmbedHTMLMedia_Checked;
            checkBoxEmbedHTMLMedia.Unchecked += _checkBoxEmbedHTMLMedia_Unchecked;

            checkBoxAttachmentsDateTime.IsChecked = AttachmentsDateTimeFileName;
            checkBoxAttachmentsDateTime.Checked += _checkBoxAttachmentsDateTime_Checked;
            checkBoxAttachmentsDateTime.Unchecked += _checkBoxAttachmentsDateTime_Unchecked;

            comboBoxSearchOption.SelectedIndex = (int)MessageSearchOption;
            comboBoxSearchOption.SelectionChanged += _comboBoxSearchOption_SelectionChanged;

            // The matching-only checkbox is enabled only when index 1 is selected. This is set
            // once here and again whenever the search option changes.
            checkBoxShowMatchingSearchOnly.IsEnabled = comboBoxSearchOption.SelectedIndex == 1;
            checkBoxShowMatchingSearchOnly.IsChecked = ShowMatchingSearchOnly;
            checkBoxShowMatchingSearchOnly.Checked += _checkBoxShowMatchingSearchOnly_Checked;
            checkBoxShowMatchingSearchOnly.Unchecked += _checkBoxShowMatchingSearchOnly_Unchecked;

            comboBoxExportLayout.SelectedIndex = (int)ExportLayout;
            comboBoxExportLayout.SelectionChanged += _comboBoxExportLayout_SelectionChanged;

            comboBoxFontSizeStyle.SelectedIndex = (int)FontSizeStyle;
            comboBoxFontSizeStyle.SelectionChanged += _comboBoxFontSizeStyle_SelectionChanged;

            comboBoxFooterStyle.SelectedIndex = (int)FooterStyle;
            comboBoxFooterStyle.SelectionChanged += _comboBoxFooterStyle_SelectionChanged;

            // The two description texts are dimmed to half opacity while the custom detail option
            // is off. The text boxes stay editable either way.
            textBlockShownCustomNameDescription.Opacity = ShowCustomDetailOnSentMessages ? 1 : 0.5;
            textBlockShownCustomNumberDescription.Opacity = ShowCustomDetailOnSentMessages ? 1 : 0.5;
            checkBoxShowCustomNumber.IsChecked = ShowCustomDetailOnSentMessages;
            checkBoxShowCustomNumber.Checked += _checkBoxShowCustomNumber_Checked;
            checkBoxShowCustomNumber.Unchecked += _checkBoxShowCustomNumber_Unchecked;

            // The text boxes have no handlers attached here. Their values are saved by the
            // LostFocus handlers further down.
            textBoxCustomName.Text = CustomNameOnSentMessages;
            textBoxCustomNumber.Text = CustomNumberOnSentMessages;

            checkBoxIncludeMessageNumbering.IsChecked = IncludeMessageNumbering;
            checkBoxIncludeMessageNumbering.Checked += _checkBoxIncludeMessageNumbering_Checked;
            checkBoxIncludeMessageNumbering.Unchecked += _checkBoxIncludeMessageNumbering_Unchecked;

            checkBoxIncludeBatesNumbering.IsChecked = IncludeBatesNumbering;
            checkBoxIncludeBatesNumbering.Checked += _checkBoxIncludeBatesNumbering_Checked;
            checkBoxIncludeBatesNumbering.Unchecked += _checkBoxIncludeBatesNumbering_Unchecked;

            checkBoxIncludeBatesNumberingPrefix.IsChecked = IncludeBatesNumberingPrefix;
            checkBoxIncludeBatesNumberingPrefix.Checked += _checkBoxIncludeBatesNumberingPrefix_Checked;
            checkBoxIncludeBatesNumberingPrefix.Unchecked += _checkBoxIncludeBatesNumberingPrefix_Unchecked;
            // Shows the stored, already trimmed prefix. Later edits are saved on LostFocus.
            textBoxBatesNumberingPrefix.Text = BatesNumberingPrefix;

            checkBoxIncludePageNumbers.IsChecked = IncludePageNumbers;
            checkBoxIncludePageNumbers.Checked += _checkBoxIncludePageNumbers_Checked;
            checkBoxIncludePageNumbers.Unchecked += _checkBoxIncludePageNumbers_Unchecked;

            checkBoxUseCustomDeviceSerial.IsChecked = UseCustomDeviceSerial;
            checkBoxUseCustomDeviceSerial.Checked += _checkBoxUseCustomDeviceSerial_Checked;
            checkBoxUseCustomDeviceSerial.Unchecked += _checkBoxUseCustomDeviceSerial_Unchecked;
            // Filled from the trimmed stored serial, and saved again when the box loses focus.
            textBoxCustomDeviceSerial.Text = CustomDeviceSerial;
        }

        /// <summary>
        /// Each Checked/Unchecked pair writes a constant. The setter's change check means a
        /// repeated event causes no extra write or notification.
        /// </summary>
        private void _checkboxHideConversationsUnknownContacts_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => HideUnknownContacts = true; 
        private void _checkboxHideConversationsUnknownContacts_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => HideUnknownContacts = false; 

        private void _checkboxHideEmptyFilteredConversations_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => HideEmptyConversations = true; 
        private void _checkboxHideEmptyFilteredConversations_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => HideEmptyConversations = false; 

        /// <summary>
        /// Every combo box handler reads SelectedIndex, not the event's added items, and turns the
        /// index into an enum value by cast.
        /// </summary>
        private void _comboBoxSortOrder_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Guards against indexes with no enum member. For example, -1 when nothing is selected
            // is not stored and the previous value is kept.
            if (System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.data.ConversationSortOption), comboBoxSortOrder.SelectedIndex))
            {
                ConversationSortOption = (global::was.droidtransfer.features.messaging.data.ConversationSortOption)comboBoxSortOrder.SelectedIndex;
            }
        }

        private void _comboBoxMessagesSortOrder_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.data.MessageSortOption), comboBoxMessagesSortOrder.SelectedIndex))
            {
                MessageSortOption = (global::was.droidtransfer.features.messaging.data.MessageSortOption)comboBoxMessagesSortOrder.SelectedIndex;
            }
        }

        /// <summary>
        /// The help handlers below all route to _showTeachingTip, so opening one tip closes any
        /// other.
        /// </summary>
        private void _borderConversavtionSortOrderHelp_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _showTeachingTip(teachingTipConversationSortOrder);
        }

        private void _checkboxShowContactImages_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ShowContactImages = true; 
        private void _checkboxShowContactImages_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ShowContactImages = false; 

        private void _checkboxShowNumbersInMessages_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ShowContactAddress = true; 
        private void _checkboxShowNumbersInMessages_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ShowContactAddress = false; 

        private void _checkboxAutoLoadFirstConversation_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => AutoLoadFirstConversation = true; 
        private void _checkboxAutoLoadFirstConversation_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => AutoLoadFirstConversation = false; 

        /// <summary>
        /// Inverted on purpose to match the constructor: checking the box stores false and
        /// unchecking stores true.
        /// </summary>
        private void _checkboxClickToLoadMedia_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ClickToLoadMedia = false; 
        private void _checkboxClickToLoadMedia_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ClickToLoadMedia = true;

        private void _borderEmbedHTMLMediaHelp_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _showTeachingTip(teachingTipEmbedHTMLMedia);
        }

        private void _checkBoxEmbedHTMLMedia_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => EmbedMedia = true; 
        private void _checkBoxEmbedHTMLMedia_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => EmbedMedia = false; 

        private void _checkBoxAttachmentsDateTime_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => AttachmentsDateTimeFileName = true; 
        private void _checkBoxAttachmentsDateTime_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => AttachmentsDateTimeFileName = false; 

        private void _borderSearchOptionHelp_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _showTeachingTip(teachingTipSearchOption);
        }

        /// <summary>
        /// Runs for every selection change, including changes to indexes that IsDefined rejects
        /// below.
        /// </summary>
        private void _comboBoxSearchOption_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Updated before the enum check, so the checkbox's enabled state follows the visible
            // selection even when nothing is saved.
            checkBoxShowMatchingSearchOnly.IsEnabled = comboBoxSearchOption.SelectedIndex == 1;

            if (System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.data.MessageSearchOption), comboBoxSearchOption.SelectedIndex))
            {
                MessageSearchOption = (global::was.droidtransfer.features.messaging.data.MessageSearchOption)comboBoxSearchOption.SelectedIndex;
            }
        }

        private void _checkBoxShowMatchingSearchOnly_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ShowMatchingSearchOnly = true; 
        private void _checkBoxShowMatchingSearchOnly_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => ShowMatchingSearchOnly = false; 

        private void _comboBoxExportLayout_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.export.MessageExportLayout), comboBoxExportLayout.SelectedIndex))
            {
                ExportLayout = (global::was.droidtransfer.features.messaging.export.MessageExportLayout)comboBoxExportLayout.SelectedIndex;
            }
        }

        private void _borderExportLayout_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _showTeachingTip(teachingTipExportLayout);
        }

        private void _comboBoxFontSizeStyle_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.export.MessageFontSizeStyle), comboBoxFontSizeStyle.SelectedIndex))
            {
                FontSizeStyle = (global::was.droidtransfer.features.messaging.export.MessageFontSizeStyle)comboBoxFontSizeStyle.SelectedIndex;
            }
        }

        private void _borderFontSizeStyle_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _showTeachingTip(teachingTipFontSizeStyle);
        }

        private void _comboBoxFooterStyle_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (System.Enum.IsDefined(typeof(global::was.droidtransfer.features.messaging.export.MessageFooterStyle), comboBoxFooterStyle.SelectedIndex))
            {
                FooterStyle = (global::was.droidtransfer.features.messaging.export.MessageFooterStyle)comboBoxFooterStyle.SelectedIndex;
            }
        }

        private void _borderFooterStyle_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _showTeachingTip(teachingTipFooterStyle);
        }

        /// <summary>
        /// Opens at most one of the six tips. Each IsOpen is set to whether it is the requested
        /// tip, so passing null or a tip not listed here closes them all.
        /// </summary>
        private void _showTeachingTip(Microsoft.UI.Xaml.Controls.TeachingTip teachingTip)
        {
            // Adding a new teaching tip means adding a line here. Otherwise it would not be closed
            // when another tip opens.
            teachingTipConversationSortOrder.IsOpen = teachingTip == teachingTipConversationSortOrder;
            teachingTipEmbedHTMLMedia.IsOpen = teachingTip == teachingTipEmbedHTMLMedia;
            teachingTipExportLayout.IsOpen = teachingTip == teachingTipExportLayout;
            teachingTipFontSizeStyle.IsOpen = teachingTip == teachingTipFontSizeStyle;
            teachingTipFooterStyle.IsOpen = teachingTip == teachingTipFooterStyle;
            teachingTipSearchOption.IsOpen = teachingTip == teachingTipSearchOption;
        }

        /// <summary>
        /// Saves the flag and restores full opacity on both descriptions, mirroring the initial
        /// state set in the constructor.
        /// </summary>
        private void _checkBoxShowCustomNumber_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            ShowCustomDetailOnSentMessages = true;
            textBlockShownCustomNameDescription.Opacity = 1;
            textBlockShownCustomNumberDescription.Opacity = 1;
        }
        
        /// <summary>
        /// The stored name and number are left unchanged. Only the flag goes false, which makes
        /// CustomDetailStringForSentMessages return null.
        /// </summary>
        private void _checkBoxShowCustomNumber_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            ShowCustomDetailOnSentMessages = false;
            textBlockShownCustomNameDescription.Opacity = 0.5;
            textBlockShownCustomNumberDescription.Opacity = 0.5;
        }

        /// <summary>
        /// Saves on LostFocus rather than on each keystroke, so text typed without moving focus
        /// away is not yet stored. Name and number are saved untrimmed.
        /// </summary>
        private void _textBoxCustomName_LostFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => CustomNameOnSentMessages = textBoxCustomName.Text;
        private void _textBoxCustomNumber_LostFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => CustomNumberOnSentMessages = textBoxCustomNumber.Text;

        private void _checkBoxIncludeMessageNumbering_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludeMessageNumbering = true;
        private void _checkBoxIncludeMessageNumbering_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludeMessageNumbering = false;

        private void _checkBoxIncludeBatesNumbering_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludeBatesNumbering = true;
        private void _checkBoxIncludeBatesNumbering_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludeBatesNumbering = false;

        private void _checkBoxIncludeBatesNumberingPrefix_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludeBatesNumberingPrefix = true;
        private void _checkBoxIncludeBatesNumberingPrefix_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludeBatesNumberingPrefix = false;

        /// <summary>
        /// The setter trims the text, so the stored prefix may differ from what remains in the box.
        /// </summary>
        private void _textBoxBatesNumberingPrefix_LostFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => BatesNumberingPrefix = textBoxBatesNumberingPrefix.Text;

        private void _checkBoxIncludePageNumbers_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludePageNumbers = true;
        private void _checkBoxIncludePageNumbers_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => IncludePageNumbers = false;

        private void _checkBoxUseCustomDeviceSerial_Checked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => UseCustomDeviceSerial = true;
        private void _checkBoxUseCustomDeviceSerial_Unchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => UseCustomDeviceSerial = false;
        
        /// <summary>
        /// Committed on focus loss and trimmed by the setter. An all-space entry clears the stored
        /// serial to an empty string.
        /// </summary>
        private void _textBoxCustomDeviceSerial_LostFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => CustomDeviceSerial = textBoxCustomDeviceSerial.Text;
    }
}
