/*
 * A WinUI page shows one contact's details and is its own binding source. Assigning Contact
 * recomputes a visibility flag for each detail section from the contact's lists and text fields,
 * raises change notifications, and shows or hides the ContactDetail element. Tapping a tagged
 * button opens a mailto address through the shell. ClosePanel collapses the whole page.
 */
using System.ComponentModel;
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using was.std.android.contacts.data;
using System.Diagnostics;
using was.azure.applicationinsights;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;

namespace was.droidtransfer.features;

public sealed partial class ContactsContentPage : Page, INotifyPropertyChanged
{
   public ContactsContentPage()
   {
      // The page is its own data context, so bindings in the markup read the visibility flags and
      // Contact from this instance.
      this.DataContext = this;
      this.InitializeComponent();
   }

   /// <summary>
   /// The setters below raise this with the property's name without comparing old and new values,
   /// so assigning an unchanged value still notifies.
   /// </summary>
   public event PropertyChangedEventHandler? PropertyChanged;

   /// <summary>
   /// Each section flag starts Collapsed, so sections stay hidden until a non-null Contact is
   /// assigned.
   /// </summary>
   private Visibility _EmailVisibility = Visibility.Collapsed;
   public Visibility EmailVisibility
   {
      get
      {
         return _EmailVisibility;
      }
      set
      {
         _EmailVisibility = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EmailVisibility)));
      }
   }

   private Visibility _TelephoneVisibility = Visibility.Collapsed;
   public Visibility TelephoneVisibility
   {
      get
      {
         return _TelephoneVisibility;
      }
      set
      {
         _TelephoneVisibility = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TelephoneVisibility)));
      }
   }

   private Visibility _NoteVisibility = Visibility.Collapsed;
   public Visibility NoteVisibility
   {
      get
      {
         return _NoteVisibility;
      }
      set
      {
         TypeConverter t = new StringConverter();
         t.ConvertToString(5);
         _NoteVisibility = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoteVisibility)));
      }
   }

   private Visibility _AddressVisibility = Visibility.Collapsed;
   public Visibility AddressVisibility
   {
      get
      {
         return _AddressVisibility;
      }
      set
      {
         _AddressVisibility = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AddressVisibility)));
      }
   }

   private Visibility _URLVisibility = Visibility.Collapsed;
   public Visibility URLVisibility
   {
      get
      {
         return _URLVisibility;
      }
      set
      {
         _URLVisibility = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(URLVisibility)));
      }
   }

   private Visibility _NicknameVisibility = Visibility.Collapsed;
   public Visibility NicknameVisibility
   {
      get
      {
         return _NicknameVisibility;
      }
      set
      {
         _NicknameVisibility = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NicknameVisibility)));
      }
   }

   private VCardContent? _Contact;
   public VCardContent? Contact
   {
      get
      {
         return _Contact;
      }
      set
      {
         // The backing field is stored first, so the getter returns null after a null assignment
         // while the section flags keep their previous values.
         _Contact = value;

         VCardContent? contact;
         if (value is not null) contact = value;
         else
         {
            // A null contact only hides the detail container. Neither the flags nor a change
            // notification for Contact are touched.
            ContactDetail.Visibility = Visibility.Collapsed;
            return;
         }

         // For a missing list, Count?. yields null, and null > 0 is false, so a null list and an
         // empty list both collapse the section. For example, Email null gives Collapsed, and
         // Email with 2 entries gives Visible.
         EmailVisibility = contact.Email?.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
         TelephoneVisibility = contact.Tel?.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
         // Text fields count as absent when they are null, empty or whitespace only.
         NoteVisibility = string.IsNullOrWhiteSpace(contact.Note) ? Visibility.Collapsed : Visibility.Visible;
         URLVisibility = string.IsNullOrWhiteSpace(contact.UrlString) ? Visibility.Collapsed : Visibility.Visible;
         AddressVisibility = contact.Adr?.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
         NicknameVisibility = (contact.Nickname?.Count > 0 ? Visibility.Visible : Visibility.Collapsed);

         ContactDetail.Visibility = Visibility.Visible;
         // Contact's own notification fires last, after all flags and the container have been
         // updated.
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Contact)));
      }
   }

   private bool _isCloseButtonVisible = false;
   public bool IsCloseButtonVisible
   {
      get
      {
         return _isCloseButtonVisible;
      }
      set
      {
         _isCloseButtonVisible = value;
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCloseButtonVisible)));
      }
   }

   /// <summary>
   /// The address comes from the tapped button's Tag. The handler ignores a sender that is not a
   /// Button and a tag that is not a string.
   /// </summary>
   private void LaunchUriOnClick(object sender, TappedRoutedEventArgs e)
   {
      var button = sender as Button;
      if (button is not null)
      {
         string? uri = button.Tag as string;
         if (uri is not null)
         {
            try
            {
               // The tag is prefixed with mailto: and passed to the shell through UseShellExecute,
               // so the system's registered mail handler opens it. The returned process is not
               // used.
               var t = Process.Start(new ProcessStartInfo("mailto:" + uri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
               // Launch failures are sent to Application Insights and swallowed, so a tap never
               // throws out of this handler.
               ApplicationInsights.TrackException(ex, null);
            }
         }
      }
   }

   private void ClosePanel(object sender, RoutedEventArgs e)
   {
      // Collapses the entire page, not just ContactDetail. Contact and the flags keep their
      // values.
      this.Visibility = Visibility.Collapsed;
   }

}
