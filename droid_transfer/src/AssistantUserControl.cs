/*
 * Runs a help assistant panel that answers questions from local article content. Loading the
 * embedding service enables the send button and loads article chunks; a failed load shows an error
 * grid and raises OnAIAgentFailedLoad. Each question is embedded, matched against the article
 * index, and sent with context about the connected device to the hosted model. Fragments arriving
 * through _onAIModelUpdate build up _currentAnswerParagraph, which each question clears first and
 * which is then rebuilt with clickable links once the call ends.
 */
namespace droid_transfer;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using was.ai.tools;
using was.droidtransfer.features;
using was.droidtransfer.features.extensions;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using droid_transfer.DeviceConnection;

/// <summary>
/// This user control contains an assistant which allows the user to ask questions and receive an answer based on local help article content.
/// </summary>
public sealed partial class AssistantUserControl : UserControl
{
  /// <summary>
  /// Write-only from outside; these three values are read only when building the extra system
  /// prompt text for a question.
  /// </summary>
  public string DeviceType { private get; set; }
  public EConnectionType? DeviceConnectionType { private get; set; }
  public EDeviceFunctionality? CurrentSelectedFeature { private get; set; }

  public event EventHandler OnAIAgentFailedLoad;
  /// <summary>
  /// Stays false until the embedding service reports a successful initialization.
  /// </summary>
  public bool AIAgentIsAvailable { get; private set; } = false;

  /// <summary>
  /// Receives streamed answer fragments; null means the next fragment starts a new left-aligned
  /// paragraph.
  /// </summary>
  private Paragraph _currentAnswerParagraph;
  private readonly AzureFoundryModel _azureFoundryModel;
  private readonly MiniLmService _miniLmService;

  private void _articleChunkStorage_OnEmptyArticleStorageFound(object sender, string e)
  {
    // Shows the reported storage location in red in the output.
    var paragraph = new Paragraph() { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(10, 0, 60, 0), FontWeight = FontWeights.Normal, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 0, 0)) };
    paragraph.Inlines.Add(new Run { Text = "Cannot find any local article context at " + e });
    textBlockOutput.Blocks.Add(paragraph);
  }

  private async Task _loadModel()
  {
    if (_miniLmService == null) return;
    // Subscribes before initializing so the completion notice cannot be missed; article chunks
    // load only after the model has initialized.
    _miniLmService.OnInitializeComplete += _miniLmService_OnInitializeComplete;
    await _miniLmService.InitializeAsync(true, true, "Assets/model_quint8_avx2.onnx", "Assets/vocab.txt");
    await ArticleChunkStorage.LoadAsync();
  }

  private void _miniLmService_OnInitializeComplete(object sender, bool e)
  {
    DispatcherQueue.TryEnqueue(() =>
    {
      // Success enables sending; failure also raises OnAIAgentFailedLoad and reveals the failure
      // grid.
      buttonSend.IsEnabled = e;
      AIAgentIsAvailable = e;
      if (e) return;
      OnAIAgentFailedLoad?.Invoke(this, EventArgs.Empty);
      gridFailedToLoadAI.Visibility = Visibility.Visible;
    });
  }

  private async Task _askQuestionAsync(string userQuestion)
  {
    if (_miniLmService == null) return;

    await DispatcherQueue.EnqueueAsync(() =>
    {
      // An empty paragraph separates this exchange from earlier output, but only if the output
      // already has content.
      if (textBlockOutput.Blocks.Count > 0) textBlockOutput.Blocks.Add(new Paragraph());
    });

    var questionEmbedding = await _miniLmService.EmbedAsync(userQuestion, 256);
    ArticleSearchChunkResult[] searchHits;
    try
    {
      // Takes the five best hits; if the search throws, the question is still sent with no article
      // context.
      searchHits = await ArticleIndex.Search(questionEmbedding, 5);
    }
    catch (Exception)
    {
      searchHits = [];
    }

    // Cleared so fragments for this answer go into a fresh paragraph, not the previous answer.
    _currentAnswerParagraph = null;
    // Questions are right-aligned with a wide left margin, mirroring the left-aligned answers.
    var questionParagraph = new Paragraph { HorizontalTextAlignment = TextAlignment.Right, TextAlignment = TextAlignment.Right, Margin = new Thickness(60, 0, 10, 0), FontWeight = FontWeights.Bold };

    await DispatcherQueue.EnqueueAsync(() =>
    {
      gridAIIntro.Visibility = Visibility.Collapsed;

      questionParagraph.Inlines.Add(new Run { Text = "\uE77B ", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 14, Foreground = new SolidColorBrush(Colors.Gray) });
      questionParagraph.Inlines.Add(new Run { Text = userQuestion + "\n" });
      textBlockOutput.Blocks.Add(questionParagraph);
      textBoxQuestion.Text = string.Empty;
    });

    string systemPromptAddition = null;
    try
    {
      //Add system prompt addition
      if (_azureFoundryModel?.IsConfigured == true)
      {
        // systemPromptAddition starts null, and += on a null string treats it as empty, so without
        // a selected feature the text begins with the device sentence.
        if (CurrentSelectedFeature != null) systemPromptAddition = $"System:The user is currently looking at the {CurrentSelectedFeature} Droid Transfer feature.\n\n";
        if (DeviceType != null)
          systemPromptAddition += " The user has connected a " + DeviceType + " to Droid Transfer.\n\n";
        else
          systemPromptAddition += " The user does not currently have a device connected to Droid Transfer.\n\n";
        if (DeviceConnectionType is { } ct)
          systemPromptAddition += " The device is connected via " + (ct == EConnectionType.WiFiConnection ? "Wi-Fi" : "USB") + ".\n\n";
        systemPromptAddition += " This install of Droid Transfer was downloaded from the Fabrikam website.\n\n";
      }

      await _azureFoundryModel.AskQuestionAsync(userQuestion, [.. searchHits],  true, systemPromptAddition);
      // The answer text is read after this pause, so fragments appended after it are not part of
      // the rebuilt paragraph.
      await Task.Delay(500);
      if (_currentAnswerParagraph is { } answerPara)
      {
        string paragraphText = string.Empty;
        // Only Run inlines contribute text; other inline types are dropped when the paragraph is
        // rebuilt.
        foreach (var text in answerPara.Inlines.OfType<Run>().Select(r => r.Text)) paragraphText += text;
        DispatcherQueue.TryEnqueue(() =>
        {
          answerPara.Inlines.Clear();
          var inlines = _parseTextWithUrls(paragraphText);
          foreach (var inline in inlines) answerPara.Inlines.Add(inline);
        });
      }
      _currentAnswerParagraph = null;
    }
    catch (Exception er)
    {
      DispatcherQueue.TryEnqueue(() =>
      {
        // Any failure while asking shows the exception message in red in the output.
        textBlockOutput.Blocks.Add(new Paragraph() { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(10, 0, 60, 0), FontWeight = FontWeights.Normal, Foreground = new SolidColorBrush(Colors.Red), Inlines = { new Run { Text = "Error: " + er.Message } } });
      });
    }
  }

  private async void _onAIModelUpdate(object sender, string e)
  {
    await DispatcherQueue.EnqueueAsync(() =>
    {
      if (_currentAnswerParagraph == null)
      {
        _currentAnswerParagraph = new Paragraph() { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(10, 0, 60, 0), FontWeight = FontWeights.Normal };
        textBlockOutput.Blocks.Add(_currentAnswerParagraph);
      }
      // Each fragment becomes its own Run, and the view scrolls to the bottom so the newest text
      // stays visible.
      _currentAnswerParagraph?.Inlines.Add(new Run { Text = e });
      scrollViewerOutput.ScrollTo(0, scrollViewerOutput.ScrollableHeight, new Microsoft.UI.Xaml.Controls.ScrollingScrollOptions(Microsoft.UI.Xaml.Controls.ScrollingAnimationMode.Enabled));
    });
  }

  /// <summary>
  /// Matches http or https followed by any non-whitespace characters, so trailing punctuation such
  /// as ")" is part of the match.
  /// </summary>
  private static readonly Regex UrlRegex = new(@"(https?://[^\s]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

  private static Inline[] _parseTextWithUrls(string text)
  {
    var inlines = new List<Inline>();
    var lastIndex = 0;
    foreach (Match match in UrlRegex.Matches(text))
    {
      // Add the text before the URL
      if (match.Index > lastIndex)
      {
        inlines.Add(new Run { Text = text[lastIndex..match.Index] });
      }

      // Add the hyperlink
      var url = match.Value.Trim('(', ')');
      var hyperlink = new Hyperlink { FontSize = 12 };
      hyperlink.Inlines.Add(new Run { Text = url });
      hyperlink.Click += async (s, e) => await Windows.System.Launcher.LaunchUriAsync(new Uri(url));

      inlines.Add(hyperlink);
      // Moves past the whole match, including any trimmed parentheses, so they are not repeated in
      // the following text run.
      lastIndex = match.Index + match.Length;
    }
    // Add the remaining text after the last match
    if (lastIndex < text.Length)
    {
      inlines.Add(new Run { Text = text[lastIndex..] });
    }
    return inlines.ToArray();
  }

  private void _onContentFilterTriggered(object sender, EventArgs e)
  {
    // The apology is added to the current answer paragraph, or to a new one if no fragment has
    // arrived yet.
    if (_currentAnswerParagraph == null)
    {
      _currentAnswerParagraph = new Paragraph() { HorizontalTextAlignment = TextAlignment.Left, Margin = new Thickness(10, 0, 60, 0), FontWeight = FontWeights.Normal };
      textBlockOutput.Blocks.Add(_currentAnswerParagraph);
    }

    DispatcherQueue.TryEnqueue(() =>
    {
      _currentAnswerParagraph?.Inlines.Add(new Run { Text = "\nSorry, I cannot answer that. Is there another question you have concerning Droid Transfer?\n" });
    });
  }

  private void _buttonAsk_Click(object sender, RoutedEventArgs e)
  {
    // Empty input is ignored; whitespace-only input is still sent, and the task is started without
    // awaiting it.
    if (string.IsNullOrEmpty(textBoxQuestion.Text)) return;
    _askQuestionAsync(textBoxQuestion.Text);
  }

  private void _textBoxQuestion_KeyDown(object sender, KeyRoutedEventArgs e)
  {
    if (e.Key != Windows.System.VirtualKey.Enter) return;
    _buttonAsk_Click(this, new RoutedEventArgs());
    // Marked handled so Enter is not processed further after triggering a send.
    e.Handled = true;
  }

  private void _buttonClose_Click(object sender, RoutedEventArgs e) => Visibility = Visibility.Collapsed;

  private void _buttonClear_Click(object sender, RoutedEventArgs e)
  {
    textBlockOutput.Blocks.Clear();
    // Clears both the visible conversation and the model's history, then shows the intro again.
    _azureFoundryModel?.ClearHistory();
    gridAIIntro.Visibility = Visibility.Visible;
  }

  public void FocusOnInputBox() => textBoxQuestion.Focus(FocusState.Keyboard);

  /// <summary>
  /// Animates the UserControl expanding down from its top.
  /// </summary>
  public void AnimateIn(double height)
  {
    // Grows from zero to the requested height, but never to less than 200; for example 150 becomes
    // 200 and 500 stays 500. Animating Height requires EnableDependentAnimation.
    var heightAnimation = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation() { From = 0, To = double.Max(height, 200), Duration = TimeSpan.FromSeconds(0.2), EnableDependentAnimation = true };
    var storyboard = new Microsoft.UI.Xaml.Media.Animation.Storyboard();
    Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(storyboard, this);
    Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(heightAnimation, "Height");
    storyboard.Children.Add(heightAnimation);
    storyboard.Completed += _animateIn_Completed;
    storyboard.Begin();
  }

  private void _animateIn_Completed(object sender, object e)
  {
    // Detaches the handler from the finished storyboard, then gives keyboard focus to the question
    // box.
    if (sender is Microsoft.UI.Xaml.Media.Animation.Storyboard sb) sb.Completed -= _animateIn_Completed;
    FocusOnInputBox();
  }
}
