// Replaces the maker's activation control (was.winui.dna.ui.ActivationUserControl), hosted by 009
// SettingsActivationPage and ActivationPage. Built in code in its plainest form: a code box, an
// Activate button and a status line. Activation always fails (see DNA); a code of the previous
// product raises OnOldActivationCodeEntered. OnActivatedSuccessfully and OnDeactivation are never
// raised, as there is no licence to gain or lose.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace was.winui.dna.ui;

public sealed class ActivationUserControl : UserControl
{
    private readonly TextBox _code = new() { PlaceholderText = "Activation code" };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap };

    public event EventHandler OnActivatedSuccessfully;
    public event EventHandler OnDeactivation;
    public event EventHandler OnCloseRegistration;
    public event EventHandler OnOldActivationCodeEntered;

    public ActivationUserControl()
    {
        var activate = new Button { Content = "Activate" };
        activate.Click += (_, _) => TryActivate();
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(_code);
        panel.Children.Add(activate);
        panel.Children.Add(_status);
        Content = panel;
    }

    private void TryActivate()
    {
        var code = _code.Text?.Trim() ?? string.Empty;
        if (code.Length > 0 && DNA.OldActivationCodePrefixList?.Any(code.StartsWith) == true)
        {
            OnOldActivationCodeEntered?.Invoke(this, EventArgs.Empty);
            return;
        }

        _status.Text = "Activation failed.";
    }
}
