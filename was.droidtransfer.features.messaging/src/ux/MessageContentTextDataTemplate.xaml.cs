using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using WinRT;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.ux;

public class MessageContentTextDataTemplate : ResourceDictionary, IComponentConnector
{
    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    private bool contentLoaded;

    public MessageContentTextDataTemplate()
    {
        InitializeComponent();
    }

    private async void OnTextLoaded(object sender, RoutedEventArgs args)
    {
        TextBlock textBlock = sender as TextBlock;
        if (textBlock == null) return;
        if (textBlock.Tag == null && textBlock.DataContext is IMessageContent content)
            textBlock.Tag = new MessageContentLoader(content);
        MessageContentLoader loader = textBlock.Tag as MessageContentLoader;
        if (loader == null) return;
        string text = (await loader.LoadContentAsync()) as string;
        if (text != null && textBlock.Tag == loader)
        {
            textBlock.Text = text;
        }
    }

    private void OnTextDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        TextBlock textBlock = sender as TextBlock;
        if (textBlock == null) return;
        IMessageContent content = textBlock.DataContext as IMessageContent;
        MessageContentLoader loader;
        if (content == null)
        {
            MessageContentLoader previousLoader = textBlock.Tag as MessageContentLoader;
            if (previousLoader != null)
            {
                previousLoader.Dispose();
                textBlock.Tag = null;
            }
        }
        else
        {
            loader = textBlock.Tag as MessageContentLoader;
            if (loader != null)
            {
                if (loader.Content == content) return;
                loader.Dispose();
                loader = new MessageContentLoader(content);
                textBlock.Text = string.Empty;
                textBlock.Tag = loader;
            }
            else
            {
                textBlock.Text = string.Empty;
                textBlock.Tag = new MessageContentLoader(content);
            }
        }
    }

    private void OnTextUnloaded(object sender, RoutedEventArgs args)
    {
        TextBlock textBlock = sender as TextBlock;
        MessageContentLoader loader;
        if ((textBlock == null) || ((loader = textBlock.Tag as MessageContentLoader) == null) || loader.IsDisposed) return;
        loader.Dispose();
        textBlock.Tag = null;
    }

    private void OnBorderLoaded(object sender, RoutedEventArgs args)
    {
        Border border = sender as Border;
        if (border == null) return;
        Storyboard storyboard = border.Tag as Storyboard;
        if (storyboard != null)
        {
            if (storyboard.GetCurrentState() == ClockState.Active)
            {
                storyboard.Resume();
                return;
            }
            else
            {
                storyboard.Begin();
                return;
            }
        }
        Storyboard newStoryboard = LoadingAnimations.CreatePulseAnimation(border);
        newStoryboard.Begin();
        border.Tag = newStoryboard;
    }

    private void OnBorderUnloaded(object sender, RoutedEventArgs args)
    {
        Border border = sender as Border;
        if (border == null) return;
        Storyboard storyboard = border.Tag as Storyboard;
        if (storyboard == null) return;
        if (storyboard.GetCurrentState() != ClockState.Stopped) storyboard.Stop();
    }

    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
        if (contentLoaded) return;
        contentLoaded = true;
        Uri resourceLocator = new Uri(StringResources.GetString(24658));
        Application.LoadComponent(this, resourceLocator, ComponentResourceLocation.Nested);
    }

    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [DebuggerNonUserCode]
    public void Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 3:
                TextBlock textBlock = target.As<TextBlock>();
                ((FrameworkElement)textBlock).DataContextChanged += new Windows.Foundation.TypedEventHandler<Microsoft.UI.Xaml.FrameworkElement, Microsoft.UI.Xaml.DataContextChangedEventArgs>(OnTextDataContextChanged);
                ((FrameworkElement)textBlock).Loaded += new RoutedEventHandler(OnTextLoaded);
                ((FrameworkElement)textBlock).Unloaded += new RoutedEventHandler(OnTextUnloaded);
                break;
            case 4:
                Border border = target.As<Border>();
                ((FrameworkElement)border).Loaded += new RoutedEventHandler(OnBorderLoaded);
                ((FrameworkElement)border).Unloaded += new RoutedEventHandler(OnBorderUnloaded);
                break;
        }

        contentLoaded = true;
    }

    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [DebuggerNonUserCode]
    public IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        return null;
    }
}
