using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Reflection;
using Windows.ApplicationModel;

namespace droid_transfer
{
    public sealed partial class AboutPage : Page
    {
        public AboutPage()
        {
            this.InitializeComponent();
            textBlockTitle.Text = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            // The package version is shown as four dot-separated parts: Major 2, Minor 4, Build 10
            // and Revision 0 give 2.4.10.0.
            var version = Windows.ApplicationModel.Package.Current.Id.Version;
            textBlockVersion.Text = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor,
                version.Build, version.Revision);
            textBlockCopyright.Text = string.Format(textBlockCopyright.Text, DateTime.Now.Year.ToString());
            textBlockCopyright.Text = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            if (App.Current.Resources["storetype"] is string storetype)
            {
                this.textBlockAppStoreVersion.Visibility = storetype.ToLower() == "ms" ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
